using System.Drawing.Design;

namespace CallbackFS
{
	#region Consts

	#endregion


	#region Enums
	#endregion

	#region Types
	#endregion

	#region Structures

	#endregion

	#region Unions

	#endregion

	#region Interfaces
	#endregion


	#region Function Prototypes
	#endregion
}
