/*
 * COM clock status values: Bad is 0, Better is 1 and Good is 2.
 */
using System.Runtime.InteropServices;


namespace FDExtSrvdLib
{
	public enum CClockStatusType
	{
		ClockStatus_Bad = 0,
		ClockStatus_Better = 1,
		ClockStatus_Good = 2
	}
}
