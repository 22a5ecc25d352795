/*
 * Times intervals in seconds by reading the Windows high-resolution counter through Kernel32 and
 * dividing tick differences by the counter frequency, which is read once when the type is first
 * used. Finish measures from the last Start or Finish and then moves the mark to now, so repeated
 * calls time consecutive laps.
 */
using System.Runtime.InteropServices;

namespace TitleEditorCS.PerfCounters
{
	public struct PerfCounter : IPerfCounter
	{
		private long _start;
		private double _lastDelta;
		private static double s_freq = PerfCounter.QueryFreq();

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(ref long performanceCount);

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(ref long frequency);

		private static double QueryFreq()
		{
			long frequency = 0;
			PerfCounter.QueryPerformanceFrequency(ref frequency);
			return (double)frequency;
		}

		public double LastDelta
		{
			get { return _lastDelta; }
		}

		public void Start()
		{
			_start = 0;
			PerfCounter.QueryPerformanceCounter(ref _start);
		}

		public double Finish()
		{
			long finish = 0;
			PerfCounter.QueryPerformanceCounter(ref finish);
			// For example, 3000 ticks at a frequency of 1,000,000 gives 0.003 seconds.
			_lastDelta = (double)(finish - _start) / PerfCounter.s_freq;
			_start = finish;
			return _lastDelta;
		}

		public double Current
		{
			get
			{
				long current = 0;
				PerfCounter.QueryPerformanceCounter(ref current);
				return (double)current / PerfCounter.s_freq;
			}
		}

		public double FromStart
		{
			get 
			{
				long current = 0;
				PerfCounter.QueryPerformanceCounter(ref current);
				// Unlike Finish, this updates LastDelta without moving the start mark.
				return _lastDelta = (double)(current - _start) / PerfCounter.s_freq;
			}
		}

		public override string ToString()
		{
			return _lastDelta.ToString();
		}
	}
}
