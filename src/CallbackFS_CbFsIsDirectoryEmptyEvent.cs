using System;

namespace CallbackFS {
	/// <summary>
	/// Despite its name, FileInfo here is a plain path string.
	/// </summary>
	public delegate void CbFsIsDirectoryEmptyEvent(CallbackFileSystem Sender, String FileInfo, ref Boolean IsEmpty);

}
