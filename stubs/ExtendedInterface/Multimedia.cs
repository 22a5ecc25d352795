// Stand-in for the maker's ExtendedInterface library, namespace ExtendedInterface.Multimedia (not in the repo):
// a periodic timer (the maker's wraps the multimedia timer) built on System.Threading.Timer.
using System;
using System.ComponentModel;
using System.Threading;

namespace ExtendedInterface.Multimedia
{
  [Flags]
  public enum TimerMode
  {
    /// <summary>Ticks once after Period.</summary>
    OneShot = 0,
    /// <summary>Ticks every Period milliseconds until stopped.</summary>
    Periodic = 1,
    /// <summary>Tick is raised from the timer's callback.</summary>
    CallbackFunction = 2
  }

  public class Timer : Component
  {
    private readonly object _lock = new object();
    private System.Threading.Timer _timer;
    private int _period = 10;
    private bool _running;
    private int _ticking;

    public TimerMode Mode { get; set; }

    /// <summary>Resolution in milliseconds (kept; System.Threading.Timer has none to set).</summary>
    public int Resolution { get; set; }

    /// <summary>Period in milliseconds; applies at once to a running timer.</summary>
    public int Period
    {
      get { return _period; }
      set
      {
        lock (_lock)
        {
          _period = Math.Max(1, value);
          if (_running)
          {
            _timer.Change(_period, (Mode & TimerMode.Periodic) != 0 ? _period : Timeout.Infinite);
          }
        }
      }
    }

    /// <summary>When set, Tick is raised on this object's thread (e.g. a control's UI thread).</summary>
    public ISynchronizeInvoke SynchronizingObject { get; set; }

    public event EventHandler Tick;

    public void Start()
    {
      lock (_lock)
      {
        if (_running)
        {
          return;
        }
        _running = true;
        if (_timer == null)
        {
          _timer = new System.Threading.Timer(OnTimer);
        }
        _timer.Change(_period, (Mode & TimerMode.Periodic) != 0 ? _period : Timeout.Infinite);
      }
    }

    public void Stop()
    {
      lock (_lock)
      {
        _running = false;
        if (_timer != null)
        {
          _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
      }
    }

    private void OnTimer(object state)
    {
      if (!_running)
      {
        return;
      }
      if ((Mode & TimerMode.Periodic) == 0)
      {
        _running = false;
      }
      ISynchronizeInvoke sync = SynchronizingObject;
      // Like the multimedia timer's one callback thread: a tick that comes while the last one still runs is dropped.
      if (Interlocked.CompareExchange(ref _ticking, 1, 0) != 0)
      {
        return;
      }
      try
      {
        if (sync != null && sync.InvokeRequired)
        {
          // Asynchronous, so a Stop() waiting on the UI thread can't deadlock with a tick.
          sync.BeginInvoke(new EventHandler(RaiseTick), new object[] { this, EventArgs.Empty });
        }
        else
        {
          RaiseTick(this, EventArgs.Empty);
        }
      }
      catch (InvalidOperationException)
      {
        // the synchronizing control has no handle any more
      }
      finally
      {
        Interlocked.Exchange(ref _ticking, 0);
      }
    }

    private void RaiseTick(object sender, EventArgs e)
    {
      EventHandler tick = Tick;
      if (_running || (Mode & TimerMode.Periodic) == 0)
      {
        if (tick != null)
        {
          tick(this, e);
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        Stop();
        if (_timer != null)
        {
          _timer.Dispose();
          _timer = null;
        }
      }
      base.Dispose(disposing);
    }
  }
}
