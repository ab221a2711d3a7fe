using System;

namespace CallbackFS {
	/// <summary>
	/// Reports through the ref parameters whether the file exists, its times, sizes, id and
	/// attributes.
	/// </summary>
	public delegate void CbFsGetFileInfoEvent(CallbackFileSystem Sender, String FileName, ref Boolean FileExists, ref DateTime CreationTime, ref DateTime LastAccessTime, ref DateTime LastWriteTime, ref Int64 EndOfFile, ref Int64 AllocationSize, ref Int64 FileId, ref UInt32 FileAttributes);
}
