using System;

namespace CallbackFS {
	/// <summary>
	/// Reports one entry a call; EnumerationContext is kept from call to call until Restart starts
	/// over.
	/// </summary>
	public delegate void CbFsEnumerateDirectoryEvent(CallbackFileSystem Sender, CbFsFileInfo DirectoryInfo, ref IntPtr EnumerationContext, String Mask, Boolean Restart, ref Boolean FileFound, ref String FileName, ref DateTime CreationTime, ref DateTime LastAccessTime, ref DateTime LastWriteTime, ref Int64 EndOfFile, ref Int64 AllocationSize, ref Int64 FileId, ref UInt32 FileAttributes);
}
