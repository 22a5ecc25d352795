/*
 * Picks one time source at construction and turns its readings into TimeStamp values.
 */
using System;
using System.Linq;
using FDExtSrvd;
using FDExtSrvdLib;

namespace TitleEditorCS.Clocks
{
	public class AnchorClock
	{
		/// <summary>
		/// In case of global FD clock is found - returned here
		/// otherwise system clock is returned.
		/// </summary>
		private IFDClock FDClock { get; set; }

		/// <summary>
		/// Constructor for AnchorClock object.
		/// Trying to find global FD clock object,
		/// otherwise return system clock.
		/// </summary>
		public AnchorClock()
		{
			// Uses the first clock device found. An exception, an empty device list or an object
			// without IFDClock all end in the SystemClock fallback, so FDClock is never null after
			// construction.
			try
			{
				var xClocks = 
					FDExtObjectsEnumerator.FillFDDevices(CFDObjType.FDObjType_Clock).ToArray();
				if (xClocks != null && xClocks.Length > 0)
				{
					FDClock = FDExtObjectsEnumerator.CreateObject(xClocks[0]) as IFDClock;
				}
			}
			catch (System.Exception)
			{
				FDClock = null;
			}
			if (FDClock == null)
				FDClock = new SystemClock();
		}

		/// <summary>
		/// Taking actual time stamp
		/// </summary>
		/// <param name="ShowGlobalShot">GraphicsPlayout Global Show shot</param>
		/// <returns>Actual time</returns>
		public TimeStamp GetTimeStamp(long ShowGlobalShot)
		{
			Int64 fileTime, nsTime, ticks;
			// The three out values go to SystemTimeAsFileTime, PerformanceCounterIn100ns and
			// SystemTimeInMs, in that order.
			FDClock.GetCurrTime(out fileTime, out nsTime, out ticks);
			return new TimeStamp(ShowGlobalShot, fileTime, nsTime, ticks);
		}
	}
}
