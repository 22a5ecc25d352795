// Stand-in for the maker's ExtendedInterface library, namespace ExtendedInterface.PerfCounters (not in the repo):
// counters of the seconds passed since Start, on System.Diagnostics.Stopwatch.
using System.Diagnostics;

namespace ExtendedInterface.PerfCounters
{
  public interface IPerfCounter
  {
    /// <summary>Starts (restarts) the measurement.</summary>
    void Start();

    /// <summary>Seconds since Start, plus Offset.</summary>
    double FromStart { get; }

    /// <summary>Seconds added to FromStart.</summary>
    double Offset { set; }
  }

  public class StopWatchCounter : IPerfCounter
  {
    private readonly Stopwatch _watch = new Stopwatch();
    private double _offset;

    public virtual void Start()
    {
      _watch.Reset();
      _watch.Start();
    }

    public virtual double FromStart
    {
      get { return _watch.Elapsed.TotalSeconds + _offset; }
    }

    public double Offset
    {
      set { _offset = value; }
    }
  }

  /// <summary>The multimedia-timer counter: time in whole steps of <c>resolution</c> milliseconds.</summary>
  public class MMediaCounter : StopWatchCounter
  {
    private readonly uint _resolution;

    public MMediaCounter(uint resolution)
    {
      _resolution = resolution == 0 ? 1u : resolution;
    }

    public override double FromStart
    {
      get
      {
        double ms = base.FromStart * 1000.0;
        return System.Math.Floor(ms / _resolution) * _resolution / 1000.0;
      }
    }
  }
}
