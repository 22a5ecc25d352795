/*
 * IUnknown-based Hook variant that takes the dialog choice, the dump type and an int that says
 * whether to call the previous filter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SLMiniDumpLib
{
	[ComImport]    
	[Guid("D297EBA8-FCDE-49B3-8C22-4CE4BE119F49")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]    
	public interface IHookException2    
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Hook([In] EShowDialogFlags showDialog, [In] EDumpTypeFlags dumpType, [In] int callPrevFilter);
	}
}
