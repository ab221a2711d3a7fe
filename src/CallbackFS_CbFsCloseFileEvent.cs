using System;

namespace CallbackFS {
	/// <summary>
	/// The last callback for a handle; FileHandleContext is the value the open or create callback
	/// stored.
	/// </summary>
	public delegate void CbFsCloseFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext);
}
