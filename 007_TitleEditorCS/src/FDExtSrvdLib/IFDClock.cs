/*
 * COM clock interface implemented by SystemClock and by the objects AnchorClock creates from clock
 * devices. GetCurrTime returns FILETIME, 100 ns performance time and millisecond ticks;
 * GetClockStatus returns a status and a BSTR description.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace FDExtSrvdLib
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("F1E46502-D993-4DA3-B8CD-D8CD991DAE26")]
	public interface IFDClock
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetCurrTime(out long pFileTime, out long pPerfTime, out long pTicks);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetClockStatus(out CClockStatusType pClockStatus, [MarshalAs(UnmanagedType.BStr)] out string pStatusDescr);
	}
}
