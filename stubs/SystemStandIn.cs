// Stand-in for the system that uses a mounted drive. On Windows, programs open, read and list the
// drive's files and the system turns that into requests to the driver; here a program names the
// request's handler and its arguments itself, and the driver stand-in (Module1) serves it.
using System;

namespace CallbackFS
{
	/// <summary>
	/// Sends requests through a mounting point as the system does for a program of this process,
	/// which the request's block records as its originator.
	/// </summary>
	public static class SystemStandIn
	{
		/// <summary>
		/// Sends the request for the handler named Request (OnReadFile, ...) with its arguments
		/// after Sender; a path stands for a CbFsFileInfo. Answers the handler's code, or 3 (path
		/// not found) when no mounted storage holds the mounting point; Args gets the ref results.
		/// </summary>
		public static UInt32 Request(String MountingPoint, String Request, params Object[] Args)
		{
			return Module1.Request(MountingPoint, Request, Args);
		}

		/// <summary>
		/// The user ejects the medium: the driver destroys the storage and fires OnStorageEjected.
		/// </summary>
		public static UInt32 Eject(String MountingPoint)
		{
			return Module1.Eject(MountingPoint);
		}
	}
}
