/*
 * Handler receives an open file's info and context, and the new 64-bit EndOfFile.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsSetEndOfFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext, Int64 EndOfFile);
}
