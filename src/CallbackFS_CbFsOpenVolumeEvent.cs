/*
 * Volume-open handler whose only argument is the sending CallbackFileSystem.
 */
namespace CallbackFS {
	public delegate void CbFsOpenVolumeEvent(CallbackFileSystem Sender);
}
