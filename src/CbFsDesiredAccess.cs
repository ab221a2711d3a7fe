namespace CallbackFS {
	/// <summary>
	/// Single-bit values, so read and write combine with bitwise OR.
	/// </summary>
	public enum CbFsDesiredAccess : int {
		daRead = 0x00000001,
		daWrite = 0x00000002
	}
}
