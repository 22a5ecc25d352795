/*
 * IUnknown-based COM interface with a single call that passes a 16-bit language identifier to the
 * title object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	[ComImport]    
	[Guid("4130C6E5-9A3E-403D-8781-58F9E90EF3F4")]                    
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISLTMTitleLangId    
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetLangId([In] UInt16 langId);
	}
}
