namespace CallbackFS {
	/// <summary>
	/// Removes the file or directory.
	/// </summary>
	public delegate void CbFsDeleteFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo);
}
