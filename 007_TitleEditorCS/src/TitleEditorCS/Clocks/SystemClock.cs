/*
 * Fallback IFDClock built on Windows timers. Each reading combines UTC wall time as a FILETIME,
 * the performance counter converted to 100 ns units and the multimedia millisecond timer. The
 * clock always reports a good status with the text OK.
 */
using System;
using System.Runtime.InteropServices;
using FDExtSrvdLib;

namespace TitleEditorCS.Clocks
{
	internal class SystemClock : IFDClock
	{
		/// <summary>
		/// Nanosecs per tick
		/// </summary>
		private const Int64 _NSECS_PER_TICK = 100;

		/// <summary>
		/// Ticks (100 nanosecs) per second
		/// </summary>
		private const Int64 _TICKS_PER_SEC = 10000000;

		/// <summary>
		/// Contains clock frequency
		/// </summary>
		private static Int64 s_freq = QueryFreq();

		/// <summary>
		/// Create SystemClock object
		/// </summary>
		public SystemClock()
		{
			
		}

		/// <summary>
		/// Takes current clock time.
		/// </summary>
		/// <param name="fileTime">Current clock time in system FILETIME format (100 nanosec since 1 Jan 1601)</param>
		/// <param name="perfTime">Current performance counter time in 100 nanosecs</param>
		/// <param name="ticks">Current time in milliseconds since system start</param>
		public void GetCurrTime(out Int64 fileTime, out Int64 perfTime, out Int64 ticks)
		{
			DateTime dt = DateTime.UtcNow;
			fileTime = dt.ToFileTimeUtc();
			// timeGetTime returns a 32-bit count, so this value stays between 0 and
			// UInt32.MaxValue and starts again from zero after passing the maximum.
			ticks = timeGetTime();
			perfTime = GetPerformanceCountersAs100ns();
		}

		private Int64 GetPerformanceCountersAs100ns()
		{
			long count;
			QueryPerformanceCounter(out count);
			// A counter that already runs at 10,000,000 per second counts in 100 ns units, so it
			// is returned unscaled.
			if (s_freq == _TICKS_PER_SEC)
				return count;

			// Whole seconds and the remainder are scaled separately, so count is never multiplied
			// by 10,000,000 as a whole, which could overflow Int64. Example: with frequency
			// 3,000,000 and count 7,500,000, the whole part is 2 × 10,000,000 = 20,000,000 and the
			// remainder gives 1,500,000 × 10,000,000 / 3,000,000 = 5,000,000, a total of
			// 25,000,000 (2.5 s).
			Int64 qwTime = (count / s_freq) * _TICKS_PER_SEC;
			Int64 timePointLess = (count % s_freq) * _TICKS_PER_SEC / s_freq;

			return qwTime + timePointLess;
		}

		/// <summary>
		/// Takes current clock status
		/// </summary>
		/// <param name="pClockStatus">Current clock status</param>
		/// <param name="pStatusDescr">Descrition details for status</param>
		public void GetClockStatus(out CClockStatusType pClockStatus, out string pStatusDescr)
		{
			pClockStatus = CClockStatusType.ClockStatus_Good;
			pStatusDescr = "OK";
		}

		private static long QueryFreq()
		{
			long freq;
			QueryPerformanceFrequency(out freq);
			return freq;
		}

		// The Windows timers through their managed equivalents, which also run where kernel32 and winmm don't.
		static bool QueryPerformanceCounter(out Int64 performanceCount)
		{
			performanceCount = System.Diagnostics.Stopwatch.GetTimestamp();
			return true;
		}

		static bool QueryPerformanceFrequency(out Int64 frequency)
		{
			frequency = System.Diagnostics.Stopwatch.Frequency;
			return true;
		}

		static UInt32 timeGetTime()
		{
			return (UInt32)Environment.TickCount;
		}
	}
}
