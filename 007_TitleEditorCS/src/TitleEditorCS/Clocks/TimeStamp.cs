/*
 * Immutable value that pairs one show shot number with the three readings from an IFDClock;
 * AnchorClock.GetTimeStamp builds it. The setters are private, so the values are fixed at
 * construction. The constructor chains to this() so that the struct's auto-property setters may be
 * called inside it. A default instance holds zero in every property.
 */
using System;

namespace TitleEditorCS.Clocks
{
	/// <summary>
	/// Time local stamp consist absolute counters and time marker.
	/// </summary>
	public struct TimeStamp
	{
		/// <summary>
		/// Current Global GraphicsPlayout Shot
		/// </summary>
		public Int64 ShowGlobalShot { get; private set; }

		/// <summary>
		/// Current time obtained from OS
		/// </summary>
		public Int64 SystemTimeAsFileTime { get; private set; }

		/// <summary>
		/// Current time obtained from GraphicsPlayout stream clock
		/// </summary>
		public Int64 PerformanceCounterIn100ns { get; private set; }

		/// <summary>
		/// Current time obtained from OS (milliseconds version)
		/// </summary>
		public Int64 SystemTimeInMs { get; private set; }

		/// <summary>
		/// Create TimeStamp struct.
		/// </summary>
		/// <param name="showGlobalShot">Current Global GraphicsPlayout Shot</param>
		/// <param name="systemTimeAsFileTime">Current time obtained from OS</param>
		/// <param name="performanceCounterIn100ns">Current time obtained 
		/// from FDClock board stream clock</param>
		/// <param name="systemTimeInMs">Current time obtained from FDClock board</param>
		public TimeStamp(Int64 showGlobalShot, Int64 systemTimeAsFileTime,
			Int64 performanceCounterIn100ns, Int64 systemTimeInMs)
			: this()
		{
			ShowGlobalShot = showGlobalShot;
			SystemTimeAsFileTime = systemTimeAsFileTime;
			PerformanceCounterIn100ns = performanceCounterIn100ns;
			SystemTimeInMs = systemTimeInMs;
		}
	}
}
