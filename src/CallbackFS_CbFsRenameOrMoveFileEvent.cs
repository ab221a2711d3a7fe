/*
 * Handler gets the existing file's info and the NewFileName it should take.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsRenameOrMoveFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, String NewFileName);

}
