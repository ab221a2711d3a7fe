using System;

namespace CallbackFS {
	/// <summary>
	/// The handler answers through the ref parameter.
	/// </summary>
	public delegate void CbFsCanFileBeDeletedEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, ref Boolean CanBeDeleted);
}
