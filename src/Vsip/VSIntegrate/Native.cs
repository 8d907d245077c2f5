using System;
using System.Runtime.InteropServices;

namespace Vsip.VSIntegrate
{
	/// <summary>
	/// Required for passing native interfaces to TypeDescriptor.
	/// </summary>
	/// <remarks>
	/// Taken from MSDN - how to sink inactive objects in a native call.
	/// http://support.microsoft.com/kb/247730
	/// </remarks>
	[Guid("00020400-0000-0000-C000-000000000046")]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface IDispatch
	{
		/// <summary>
		/// Declared as IUnknown-based so these are the first vtable slots after IUnknown, matching
		/// IDispatch's order; only leading methods may be declared.
		/// </summary>
		uint GetTypeInfoCount();
		System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo(uint iTInfo, int lcid);
		// we do not need any more methods than these
	}

	/// <summary>
	/// Required for passing native interfaces to TypeDescriptor.
	/// </summary>
	/// <remarks>
	/// Taken from MSDN - how to sink inactive objects in a native call.
	/// http://support.microsoft.com/kb/247730
	/// </remarks>
	[Guid("B196B283-BAB4-101A-B69C-00AA00341D07")]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IProvideClassInfo
	{
		/// <summary>
		/// Only this one method is declared; the slot order must match the native interface.
		/// </summary>
		System.Runtime.InteropServices.ComTypes.ITypeInfo GetClassInfo();
	}

	/// <summary>
	/// Command ids must equal the ids in the package's command table, or the handlers will not be
	/// reached.
	/// </summary>
	internal static class PkgCmdIDList
	{
		public const uint cmdidEAProjectView = 0x101;
		public const uint cmdIDAttachDetachModel = 0x104;
		public const uint cmdidEACVShowUML =    0x105;
		public const uint cmdidEACVShowMemberUML =  0x106;
		public const uint cmdidEASOLShowUML = 0x107;
	}

}
