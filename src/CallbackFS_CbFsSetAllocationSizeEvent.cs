/*
 * Handler receives an open file's info and context, and the requested 64-bit AllocationSize.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsSetAllocationSizeEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext, Int64 AllocationSize);

}
