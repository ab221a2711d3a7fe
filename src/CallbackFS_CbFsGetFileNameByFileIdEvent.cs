/*
 * Handler returns, by ref, the path and its length for a 64-bit FileId.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsGetFileNameByFileIdEvent(CallbackFileSystem Sender, Int64 FileId, ref string FilePath, ref UInt16 FilePathLength);

}
