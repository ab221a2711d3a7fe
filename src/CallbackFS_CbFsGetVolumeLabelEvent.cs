/*
 * Handler supplies the volume label by assigning to the ref string argument.
 */
namespace CallbackFS {
	public delegate void CbFsGetVolumeLabelEvent(CallbackFileSystem Sender, ref string VolumeLabel);
}
