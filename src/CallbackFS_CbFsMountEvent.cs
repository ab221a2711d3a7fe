/*
 * Mount handler whose only argument is the sending CallbackFileSystem.
 */
namespace CallbackFS {
	public delegate void CbFsMountEvent(CallbackFileSystem Sender);

}
