using System;
using System.Drawing.Design;
using System.Runtime.InteropServices;

namespace CallbackFS
{
	#region Consts

	#endregion


	#region Enums
	#endregion

	#region Types
	#endregion

	#region Structures

	/// <summary>
	/// The driver's block for the request being served: who sent it and how long it may take.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct CBFS_VCB
	{
		public IntPtr OriginatorToken;
		public UInt32 Timeout;
	}

	#endregion

	#region Unions

	#endregion

	#region Interfaces
	#endregion


	#region Function Prototypes
	#endregion
}
