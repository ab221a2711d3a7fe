/*
 * Handler gets an unmanaged SecurityDescriptor buffer and its Length, and returns LengthNeeded by
 * ref.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsGetFileSecurityEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext, UInt32 SecurityInformation, IntPtr SecurityDescriptor, UInt32 Length, ref UInt32 LengthNeeded);
}
