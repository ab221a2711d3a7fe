using System;

namespace CallbackFS {
	/// <summary>
	/// The file or directory that a request is about.
	/// </summary>
	public class CbFsFileInfo {
		private String mFileName;

		public CbFsFileInfo(String FileName) { mFileName = FileName; }

		public String FileName { get { return mFileName; } }
	}
}
