/*
 * Handler receives three managed DateTime timestamps and a raw 32-bit attribute mask for an open
 * file.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsSetFileAttributesEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext, DateTime CreationTime, DateTime LastAccessTime, DateTime LastWriteTime, UInt32 FileAttributes);

}
