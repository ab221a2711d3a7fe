/*
 * Int-backed storage kinds are numbered 0 to 3 and listed out of numeric order.
 */
namespace CallbackFS {
	public enum CbFsStorageType : int {
		stCDROM = 1,
		stDisk = 0,
		stDiskPnP = 3,
		stVirtualDisk = 2
	}
}
