/*
 * Handler gets an unmanaged SecurityDescriptor pointer, its byte Length, and the
 * SecurityInformation parts that apply.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsSetFileSecurityEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext, UInt32 SecurityInformation, IntPtr SecurityDescriptor, UInt32 Length);
}
