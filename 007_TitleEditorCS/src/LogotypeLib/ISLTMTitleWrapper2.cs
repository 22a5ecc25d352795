/*
 * The same initializer as ISLTMTitleWrapper with a trailing 16-bit language identifier, the same
 * type that ISLTMTitleLangId.SetLangId accepts.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	[ComImport]    
	[Guid("B2403536-E354-402B-9E5E-9DCD0081BB0B")]                    
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISLTMTitleWrapper2    
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Init([In] tagSIZE grid, [In, MarshalAs(UnmanagedType.IUnknown)] object pICallback, 
		          [In] int bDesignMode, [In] ref Guid clsidExternal, [In] ushort langId);
	}
}
