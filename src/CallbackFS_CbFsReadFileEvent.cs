/*
 * Read handler gets a managed Buffer, a 64-bit Position and BytesToRead, and returns BytesRead by
 * ref.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsReadFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext, Int64 Position, byte[] Buffer, Int32 BytesToRead, ref Int32 BytesRead);

}
