/*
 * A handler type that receives only the component raising it.
 */
namespace CallbackFS {
	public delegate void CbFsCloseVolumeEvent(CallbackFileSystem Sender);
}
