/*
 * Handler reports total and free volume size, counted in sectors, through ref arguments.
 */
using System;

namespace CallbackFS {
	public delegate void CbFsGetVolumeSizeEvent(CallbackFileSystem Sender, ref Int64 TotalNumberOfSectors, ref Int64 NumberOfFreeSectors);

}
