/*
 * Handler receives the path plus access and share masks, and returns an opaque handle context by
 * ref.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsOpenFileEvent(CallbackFileSystem Sender, String FileName, UInt32 DesiredAccess, UInt32 ShareMode, ref IntPtr FileHandleContext);

}
