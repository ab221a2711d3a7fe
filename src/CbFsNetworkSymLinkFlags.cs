/*
 * Each value is a distinct single bit, so the flags combine with bitwise OR.
 */
namespace CallbackFS {
	public enum CbFsNetworkSymLinkFlags : int {
		nsmAllowMapAsDrive = 0x00000001,
		nsmHiddenShare = 0x00000002,
		nsmReadNetworkAccess = 0x00000004,
		nsmWriteNetworkAccess = 0x00000008
	}
}
