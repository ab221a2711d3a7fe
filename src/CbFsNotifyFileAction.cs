/*
 * File change kinds are numbered 1 to 4, and declaration order differs from numeric order.
 */
namespace CallbackFS {
	public enum CbFsNotifyFileAction : int {
		fanMetaDataModified = 0x00000004,
		fanModified = 0x00000003,
		fanRemoved = 0x00000002,
		fanAdded = 0x00000001
	}
}
