using System;

namespace CallbackFS {
	/// <summary>
	/// Reports through the ref parameter whether the directory FileName holds no entries.
	/// </summary>
	public delegate void CbFsIsDirectoryEmptyEvent(CallbackFileSystem Sender, String FileName, ref Boolean IsEmpty);

}
