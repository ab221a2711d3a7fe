/*
 * Handler returns the volume's 32-bit identifier through the ref VolumeID argument.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsGetVolumeIdEvent(CallbackFileSystem Sender, ref UInt32 VolumeID);

}
