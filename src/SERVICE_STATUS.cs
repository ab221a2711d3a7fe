/*
 * Seven int fields in sequential layout match the Windows SERVICE_STATUS structure for interop;
 * CharSet has no effect because there are no string fields.
 */
using System.Runtime.InteropServices;

namespace CallbackFS {
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	public struct SERVICE_STATUS {
		public int serviceType;
		public int currentState;
		public int controlsAccepted;
		public int win32ExitCode;
		public int serviceSpecificExitCode;
		public int checkPoint;
		public int waitHint;
	}
}
