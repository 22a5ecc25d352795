/*
 * Describes a stopwatch: Start marks a point, Finish measures from it.
 */
namespace TitleEditorCS.PerfCounters
{
	public interface IPerfCounter
	{
		double LastDelta { get; }
		void Start();
		double Finish();
		double Current { get; }
		double FromStart { get; }
	}	
}
