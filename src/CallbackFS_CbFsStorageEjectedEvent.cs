/*
 * Storage-ejected handler whose only argument is the sending CallbackFileSystem.
 */
namespace CallbackFS {
	public delegate void CbFsStorageEjectedEvent(CallbackFileSystem Sender);

}
