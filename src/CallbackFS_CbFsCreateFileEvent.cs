using System;

namespace CallbackFS {
	/// <summary>
	/// Like the open-file callback, with the attributes of the new file; FileHandleContext is
	/// handed back to later per-handle callbacks.
	/// </summary>
	public delegate void CbFsCreateFileEvent(CallbackFileSystem Sender, String FileName, UInt32 DesiredAccess, UInt32 FileAttributes, UInt32 ShareMode, ref IntPtr FileHandleContext);
}
