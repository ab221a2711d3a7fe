namespace CallbackFS {
	/// <summary>
	/// Writes out what is buffered for the file.
	/// </summary>
	public delegate void CbFsFlushFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo);
}
