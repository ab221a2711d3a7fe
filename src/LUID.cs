/*
 * Sequential layout keeps the Windows LUID shape: the unsigned low 32 bits come first, then the
 * signed high 32 bits.
 */
using System;
using System.Runtime.InteropServices;

namespace CallbackFS {
	[StructLayout(LayoutKind.Sequential)]
	public struct LUID {
		public UInt32 LowPart;
		public Int32 HighPart;
	}
}
