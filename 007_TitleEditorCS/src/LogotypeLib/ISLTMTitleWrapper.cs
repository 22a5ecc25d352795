/*
 * IUnknown-based COM initializer that takes a grid size, a callback object marshaled as IUnknown,
 * an int design-mode flag and a GUID passed by reference.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	[ComImport]    
	[Guid("40E1BC67-658D-4F5D-9479-7F2D8E2AC871")]                    
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISLTMTitleWrapper    
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Init([In] tagSIZE grid, [In, MarshalAs(UnmanagedType.IUnknown)] object pICallback, 
		          [In] int bDesignMode, [In] ref Guid clsidExternal);
	}
}
