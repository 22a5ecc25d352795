/*
 * COM interface for a title's design properties, addressed by the DispIds shown. Description (2)
 * is read-only, name (6) is read-write and grid (10), a tagSIZE, can only be set. Strings cross
 * the COM boundary as BSTR.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	[ComImport]    
	[TypeIdentifier]    
	[Guid("31D9B777-0F77-422B-B837-75D1FDE02DA1")]                    
	public interface ISLTMTitleDesign    
	{
		[DispId(2)]
		string Description
		{
			[DispId(2)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(6)]
		string name
		{
			[DispId(6)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			get;
			[DispId(6)]
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			set;
		}



		[DispId(10)]
		tagSIZE grid
		{
			[DispId(10)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			set;
		}
	}
}
