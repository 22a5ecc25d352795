/*
 * IUnknown-based COM interface that fills a caller-supplied SLTMSmallIcon, passed by reference
 * both in and out, with a length and a pointer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	[ComImport]    
	[Guid("67380D72-FF50-45BE-A161-6D063F275E68")]    
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]        
	public interface ISLTMTitleIcons    
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetSmallIcon([In, Out] ref SLTMSmallIcon pIco);
	}
}
