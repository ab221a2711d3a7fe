using System;

namespace CallbackFS {
	/// <summary>
	/// Reports one stream of the file a call, with a context kept from call to call.
	/// </summary>
	public delegate void CbFsEnumerateNamedStreamsEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, ref IntPtr NamedStreamContext, ref String StreamName, ref Int64 StreamSize, ref Int64 StreamAllocationSize, ref Boolean NamedStreamFound);
}
