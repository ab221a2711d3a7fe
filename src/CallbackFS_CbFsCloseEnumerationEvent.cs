using System;

namespace CallbackFS {
	/// <summary>
	/// Ends an enumeration; EnumerationContext is the value the enumeration kept.
	/// </summary>
	public delegate void CbFsCloseEnumerationEvent(CallbackFileSystem Sender, CbFsFileInfo DirectoryInfo, IntPtr EnumerationContext);
}
