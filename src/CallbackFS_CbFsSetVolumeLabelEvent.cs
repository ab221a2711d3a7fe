/*
 * Handler receives the new VolumeLabel string and returns nothing to the caller.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsSetVolumeLabelEvent(CallbackFileSystem Sender, String VolumeLabel);
}
