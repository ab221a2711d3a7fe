/*
 * Write handler mirrors the read shape: Buffer, Position and BytesToWrite go in, and BytesWritten
 * comes back by ref.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsWriteFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext, Int64 Position, byte[] Buffer, Int32 BytesToWrite, ref Int32 BytesWritten);

}
