/*
 * COM interface with two DispId-numbered calls, Hook (1) to install the exception hook and UnHook
 * (2) to remove it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SLMiniDumpLib
{
	[ComImport]    
	[Guid("4024E58E-5A2F-4CFD-BBA6-FE2B2695335C")]
	public interface IHookException    
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void Hook();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void UnHook();
	}
}
