// Stand-in for the title renderer's elements (COM servers, not in the repo; a renderer is not rebuilt): the
// design, runtime, alpha, chief, icon and log interfaces that PritaRo, the editor and the runtime call, over a
// list of typed properties (a changed one is reported to the host's ISLTMTitleCallback; with AlignToGrid the top
// left corner and the size snap to the grid; a size with a side below 1 is refused). Playing is a clock in frames from Start to the end of Duration; while it plays, an
// element given a target with a surface shows its picture (Draw) in a region there, at its rectangle and alpha.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using LogotypeLib;
using SLLogDllLib;
using SLTitleHelperLib;

namespace TitleElements
{
  /// <summary>
  /// Keeps an element's settings as typed properties and plays it on a clock counted in frames from
  /// a Stopwatch. Each property write goes through Check, which converts the value and enforces
  /// ranges (rectangle, point and size arrays are copied on the way in and out), then calls
  /// OnPropertyChanged, bumps the change counter and notifies the host. Status compares the clock
  /// with the _start and _end frames that Start, Stop and Abort set, and reports each change to the
  /// status callback. Run-time Init, given a target that has a surface, creates a region and
  /// subscribes to its Rendering event. On each rendered frame, OnRendering shows the region only
  /// while Status is running or stopping, sends it the rectangle, z-order and the Alpha
  /// interpolated over time, and calls Draw again only when the change counter has moved. Uninit
  /// unsubscribes and disposes the region.
  /// </summary>
  public abstract class TitleElement : ISLTMTitleDesign, ISLTMTitleRunTime2, ISLTMTitleRunTime6, IPritaRoAlpha,
    ISLTMTitleChiefElement, ISLTMTitleIcons, ISLTMTitleLog, ISLTMTitleCustomUIEditor2
  {
    public const int NameIndex = 0, ZOrderIndex = 1, PositionIndex = 2;
    const int E_FAIL = unchecked((int)0x80004005);
    protected const SLTMPropertyFlags Edit = SLTMPropertyFlags.SLTM_PropFlags_Browsable | SLTMPropertyFlags.SLTM_PropFlags_Preview | SLTMPropertyFlags.SLTM_PropFlags_Mergable;

    private readonly SLTMPropertyInfo[] _infos;
    private readonly object[] _values;
    private readonly int _durationIndex;
    private ISLTMTitleCallbackStatus _callback;
    private ISLTMTitleCallback _host;
    private ISLLSLogging _log;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private int _frameRate = 25;
    private long _start = -1, _end = -1;
    private SLTMRunTimeStatus _reported = SLTMRunTimeStatus.eStopped;
    private int _alphaFrom = 255, _alphaTo = 255;
    private long _alphaStart, _alphaEnd;
    private string _task = "";
    private bool _stopping;
    private ISLTitleRegion _region;
    private int _changes, _drawnChanges = -1;
    private tagSIZE _grid;
    private int _runZOrder;

    /// <summary>Name, ZOrder and Position first (the indexes PritaRo's specs know), then the element's own.</summary>
    protected TitleElement(string name, string description, int durationIndex, params SLTMPropertyInfo[] own)
    {
      Description = description;
      _durationIndex = durationIndex;
      _infos = new SLTMPropertyInfo[3 + own.Length];
      _infos[0] = Info("Name", SLTMKnownTypes.SLTM_Type_String, "Name of the element", name, null, Edit & ~SLTMPropertyFlags.SLTM_PropFlags_Mergable);
      _infos[1] = Info("ZOrder", SLTMKnownTypes.SLTM_Type_Int32, "Z-order, 0 = automatic", 0, new[] { 0, 100000 }, Edit);
      _infos[2] = Info("Position", SLTMKnownTypes.SLTM_Type_Rectangle, "Left, top, right, bottom", new[] { 0, 0, 160, 40 }, null, Edit);
      own.CopyTo(_infos, 3);
      _values = new object[_infos.Length];
      for (int i = 0; i < _infos.Length; i++)
      {
        _infos[i].index = i;
        _values[i] = _infos[i].defaultVal is int[] ? ((int[])_infos[i].defaultVal).Clone() : _infos[i].defaultVal;
      }
    }

    protected static SLTMPropertyInfo Info(string name, SLTMKnownTypes type, string descr, object defaultVal, object extra, SLTMPropertyFlags flags)
    {
      return new SLTMPropertyInfo { name = name, displayName = name, type = type, category = "General", descr = descr, defaultVal = defaultVal, extra = extra, attributes = flags };
    }

    #region ISLTMTitleDesign
    public string Description { get; private set; }
    public string name { get { return (string)_values[NameIndex]; } set { _values[NameIndex] = value; } }
    public tagSIZE grid { set { _grid = value; } }
    public int zOrder { get { return (int)_values[ZOrderIndex]; } set { this[ZOrderIndex] = value; } }
    public int zOrderBase { set { } }
    public int AlignToGrid { get { return 1; } }
    public tagSIZE TargetSize { set { } }
    public int PropertyCount { get { return _infos.Length; } }

    public tagRECT Rect
    {
      get { int[] r = (int[])_values[PositionIndex]; return new tagRECT { left = r[0], top = r[1], right = r[2], bottom = r[3] }; }
      set { this[PositionIndex] = new[] { value.left, value.top, value.right, value.bottom }; }
    }

    public tagPOINT Location
    {
      get { tagRECT r = Rect; return new tagPOINT { x = r.left, y = r.top }; }
      set
      {
        // AlignToGrid: the top left corner (and a new Size) snaps to the nearest grid point
        int x = Snap(value.x, _grid.cx), y = Snap(value.y, _grid.cy);
        tagRECT r = Rect;
        Rect = new tagRECT { left = x, top = y, right = x + r.right - r.left, bottom = y + r.bottom - r.top };
      }
    }

    static int Snap(int value, int grid)
    {
      return grid > 0 ? (value + Math.Sign(value) * grid / 2) / grid * grid : value;
    }

    public tagSIZE Size
    {
      get { tagRECT r = Rect; return new tagSIZE { cx = r.right - r.left, cy = r.bottom - r.top }; }
      set
      {
        int cx = Snap(value.cx, _grid.cx), cy = Snap(value.cy, _grid.cy);
        if (cx < 1 || cy < 1) throw new ArgumentException("Size below 1", "Size");
        tagRECT r = Rect;
        Rect = new tagRECT { left = r.left, top = r.top, right = r.left + cx, bottom = r.top + cy };
      }
    }

    public SLTMPropertyInfo GetPropertyInfo(int index)
    {
      return _infos[index];
    }

    public void Init(tagSIZE grid, object pICallback, int bDesignMode)
    {
      _grid = grid;
      _callback = pICallback as ISLTMTitleCallbackStatus;
      _host = pICallback as ISLTMTitleCallback;
    }

    public void BeginInit() { }
    public void EndInit() { }

    public object this[int index]
    {
      get { return _values[index] is int[] ? ((int[])_values[index]).Clone() : _values[index]; }
      set { _values[index] = Check(_infos[index], value); OnPropertyChanged(index); _changes++; if (_host != null) _host.OnPropertyValueChanged(index); }
    }

    public object get_Prop(int index) { return this[index]; }
    public void set_Prop(int index, object val) { this[index] = val; }

    /// <summary>The value in the element's own form, or ArgumentException for a wrong kind or a value out of range.</summary>
    static object Check(SLTMPropertyInfo info, object value)
    {
      switch (info.type)
      {
        case SLTMKnownTypes.SLTM_Type_Int32:
        case SLTMKnownTypes.SLTM_Type_Enum:
        case SLTMKnownTypes.SLTM_Type_Color:
          int i = Convert.ToInt32(value);
          int max = info.type == SLTMKnownTypes.SLTM_Type_Enum ? ((string[])info.extra).Length - 1 : info.extra is int[] ? ((int[])info.extra)[1] : int.MaxValue;
          int min = info.extra is int[] ? ((int[])info.extra)[0] : info.type == SLTMKnownTypes.SLTM_Type_Color ? int.MinValue : 0;
          if (i < min || i > max) throw new ArgumentException(info.name + " out of range", info.name);
          return i;
        case SLTMKnownTypes.SLTM_Type_Int64:
          return Convert.ToInt64(value);
        case SLTMKnownTypes.SLTM_Type_Double:
          double d = Convert.ToDouble(value);
          double[] range = (double[])info.extra;
          if (d < range[0] || d > range[1]) throw new ArgumentException(info.name + " out of range", info.name);
          return d;
        case SLTMKnownTypes.SLTM_Type_Rectangle:
        case SLTMKnownTypes.SLTM_Type_Point:
        case SLTMKnownTypes.SLTM_Type_Size:
          int[] a = (int[])value;
          if (a.Length != (info.type == SLTMKnownTypes.SLTM_Type_Rectangle ? 4 : 2)) throw new ArgumentException(info.name, info.name);
          return a.Clone();
        default:
          return value == null ? "" : value.ToString();
      }
    }

    /// <summary>Called after a property changed, e.g. to check a file.</summary>
    protected virtual void OnPropertyChanged(int index) { }
    #endregion

    #region ISLTMTitleRunTime2
    long Now { get { return (long)(_clock.Elapsed.TotalSeconds * _frameRate); } }
    int DurationFrames { get { return (int)((double)_values[_durationIndex] * _frameRate); } }

    public void Init(object target, object resHolder, int zOrder, int frameRate)
    {
      _frameRate = frameRate > 0 ? frameRate : 25;
      _runZOrder = zOrder;
      ISLTitleSurface surface = target as ISLTitleSurface;
      if (surface != null)
      {
        _region = (ISLTitleRegion)surface.CreateTitleRectRegion(resHolder, 0, 0);
        SLTitleRegionClass region = _region as SLTitleRegionClass;
        if (region != null) region.Rendering += OnRendering;
        _drawnChanges = -1;
      }
      Trace("TitleState", "Init");
    }

    public void Uninit()
    {
      _start = _end = -1;
      SLTitleRegionClass region = _region as SLTitleRegionClass;
      _region = null;
      if (region != null)
      {
        region.Rendering -= OnRendering;
        region.Dispose();
      }
    }

    /// <summary>Before each frame of the target: the region is shown while the element plays, at its rectangle,
    /// z-order and alpha, with its picture drawn again after a change.</summary>
    void OnRendering(long frame)
    {
      ISLTitleRegion region = _region;
      if (region == null) return;
      SLTMRunTimeStatus status = Status;
      bool shown = status == SLTMRunTimeStatus.eRunning || status == SLTMRunTimeStatus.eStopping;
      region.SetActive(shown ? 1 : 0, shown ? 1 : 0, 0);
      if (!shown) return;
      tagRECT r = Rect;
      CRegionInfo info = new CRegionInfo { x0 = r.left, y0 = r.top, x1 = r.right, y1 = r.bottom, z = _runZOrder != 0 ? _runZOrder : zOrder, alfa = Alpha, ShowLastHalfShot = 1 };
      CSLTitleRegionPlacementFlds taken;
      region.SetParameters(CSLTitleRegionPlacementFlds.SLTRG_All, out taken, ref info);
      int changes = _changes;
      if (changes != _drawnChanges && r.right > r.left && r.bottom > r.top)
      {
        DrawShot(region, r.right - r.left, r.bottom - r.top);
        _drawnChanges = changes;
      }
    }

    /// <summary>Draws the element's picture and writes it into the region as its next shot (B, G, R, A bytes).</summary>
    void DrawShot(ISLTitleRegion region, int dx, int dy)
    {
      byte[] pixels = new byte[dx * dy * 4];
      using (Bitmap bitmap = new Bitmap(dx, dy, PixelFormat.Format32bppArgb))
      {
        using (Graphics g = Graphics.FromImage(bitmap))
        {
          Draw(g, new Rectangle(0, 0, dx, dy));
        }
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, dx, dy), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        for (int y = 0; y < dy; y++)
          Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * dx * 4, dx * 4);
        bitmap.UnlockBits(data);
      }
      IntPtr address = Marshal.AllocHGlobal(IntPtr.Size);
      try
      {
        uint size;
        region.GetShotBuff((uint)pixels.Length, (uint)pixels.Length, address, out size, 0);
        Marshal.Copy(pixels, 0, Marshal.ReadIntPtr(address), pixels.Length);
        CTitleShotInfo shot = new CTitleShotInfo { DataType = CTitleShotDataType.TitleShotDataType_BGRA, ShotNumber = _changes, dx = dx, dy = dy };
        region.ConfirmShotSize(0, (uint)pixels.Length, ref shot);
      }
      finally
      {
        Marshal.FreeHGlobal(address);
      }
    }

    /// <summary>The element's picture in <paramref name="rc"/> (its rectangle's size), on a transparent ground.</summary>
    protected abstract void Draw(Graphics g, Rectangle rc);

    public string TaskName { get { return _task; } }

    /// <summary>The element's task: a file that gives its content (see ApplyTask); "" returns to the defaults.</summary>
    public void LoadTask(string task)
    {
      if (!String.IsNullOrEmpty(task) && !File.Exists(task))
        throw new COMException("Task file not found: " + task, E_FAIL);
      ApplyTask(task ?? "");
      _task = task ?? "";
      _changes++;
    }

    protected abstract void ApplyTask(string task);
    public abstract string GetFileMask();

    public void GetTaskInfo(string task, out int loop, out int duration)
    {
      int ex, latency;
      GetTaskInfoEx(task, ETaskType.typAll, out ex, out duration, out latency);
      loop = Loopped;
    }

    public void GetTaskInfoEx(string task, ETaskType taskType, out int durationEx, out int duration, out int latency)
    {
      EMediaPresent media;
      GetTaskInfoEx2(task, taskType, out durationEx, out duration, out latency, out media);
    }

    public void GetTaskInfoEx2(string task, ETaskType taskType, out int durationEx, out int duration, out int latency, out EMediaPresent media)
    {
      media = String.IsNullOrEmpty(task) ? EMediaPresent.mpNone : File.Exists(task) ? EMediaPresent.mpPresent : EMediaPresent.mpError;
      duration = DurationFrames;
      durationEx = Loopped == 1 ? duration : 0;
      latency = 0;
    }

    public SLTMRunTimeStatus Status
    {
      get
      {
        long now = Now;
        SLTMRunTimeStatus status = _start < 0 || now >= _end ? SLTMRunTimeStatus.eStopped
          : now < _start ? SLTMRunTimeStatus.eStarting
          : _stopping ? SLTMRunTimeStatus.eStopping : SLTMRunTimeStatus.eRunning;
        if (status != _reported)
        {
          SLTMRunTimeStatus old = _reported;
          _reported = status;
          Trace("TitleState", status.ToString());
          if (_callback != null) _callback.OnStatusChanged(old, status);
        }
        return status;
      }
    }

    public void Start(int atShot, int tDuration)
    {
      _stopping = false;
      _start = Now + Math.Max(atShot, 0);
      _end = Loopped == 0 ? _start + DurationFrames : long.MaxValue;
      SLTMRunTimeStatus status = Status;
    }

    public void Stop(int atShot, int tDuration)
    {
      ((ISLTMTitleChiefElement)this).Stop(atShot, tDuration);
    }

    public void StartPreview()
    {
      Start(0, 0);
    }

    public void StopPreview()
    {
      Abort(0);
    }

    public void Abort(int tDuration)
    {
      _end = Now;
      SLTMRunTimeStatus status = Status;
    }

    public int Loopped { get; set; }

    public void GetPlayInfo(out int currTime, out int restTime, out int allDuration, out int loopped)
    {
      long now = Now;
      bool playing = _start >= 0 && now < _end;
      currTime = playing ? (int)Math.Max(now - _start, 0) : 0;
      restTime = playing && _end != long.MaxValue ? (int)(_end - now) : 0;
      allDuration = DurationFrames;
      loopped = Loopped;
    }
    #endregion

    #region IPritaRoAlpha
    public int Alpha
    {
      get
      {
        long now = Now;
        if (now >= _alphaEnd) return _alphaTo;
        if (now <= _alphaStart) return _alphaFrom;
        return (int)(_alphaFrom + (_alphaTo - _alphaFrom) * (now - _alphaStart) / (_alphaEnd - _alphaStart));
      }
      set { _alphaFrom = _alphaTo = value; _alphaStart = _alphaEnd = Now; }
    }

    /// <summary>From the current alpha to <paramref name="toAlpha"/>, beginning in tStart frames, over tDuration frames.</summary>
    public void Interpolate(double tStart, double tDuration, int toAlpha)
    {
      _alphaFrom = Alpha;
      _alphaTo = toAlpha;
      _alphaStart = Now + (long)Math.Max(tStart, 0);
      _alphaEnd = _alphaStart + (long)Math.Max(tDuration, 0);
    }
    #endregion

    #region ISLTMTitleChiefElement, ISLTMTitleLog, ISLTMTitleIcons
    public int IsChief { get; set; }

    int ISLTMTitleChiefElement.Stop(int atShot, int tDuration)
    {
      long stop = Now + Math.Max(atShot, 0) + Math.Max(tDuration, 0);
      if (_start >= 0 && stop < _end) { _end = stop; _stopping = true; }
      SLTMRunTimeStatus status = Status;
      return (int)Math.Min(_end, int.MaxValue);
    }

    public void SetLogObject(object iUnknown)
    {
      _log = iUnknown as ISLLSLogging;
    }

    void Trace(string type, string message)
    {
      if (_log != null) _log.Log(type, message);
    }

    /// <summary>The live boards the element plays on: command 0 asks for their family (LiveBoardsConfig.xml of 005).</summary>
    public string GetCustomParams(int propertyIndex, uint cmd)
    {
      return cmd == 0 ? "FD300" : "";
    }

    /// <summary>A blank 16×16 icon (.ico bytes) in memory the caller owns.</summary>
    public void GetSmallIcon(ref SLTMSmallIcon pIco)
    {
      byte[] ico = new byte[6 + 16 + 40 + 16 * 16 * 4 + 16 * 4];
      BitConverter.GetBytes((short)1).CopyTo(ico, 2);
      BitConverter.GetBytes((short)1).CopyTo(ico, 4);
      ico[6] = 16; ico[7] = 16;
      BitConverter.GetBytes((short)1).CopyTo(ico, 10);
      BitConverter.GetBytes((short)32).CopyTo(ico, 12);
      BitConverter.GetBytes(ico.Length - 22).CopyTo(ico, 14);
      BitConverter.GetBytes(22).CopyTo(ico, 18);
      BitConverter.GetBytes(40).CopyTo(ico, 22);
      BitConverter.GetBytes(16).CopyTo(ico, 26);
      BitConverter.GetBytes(32).CopyTo(ico, 30);
      BitConverter.GetBytes((short)1).CopyTo(ico, 34);
      BitConverter.GetBytes((short)32).CopyTo(ico, 36);
      pIco.length = ico.Length;
      pIco.aIcon = Marshal.AllocCoTaskMem(ico.Length);
      Marshal.Copy(ico, 0, pIco.aIcon, ico.Length);
    }
    #endregion
  }
}
