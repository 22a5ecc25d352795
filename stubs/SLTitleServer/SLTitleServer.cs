// Stand-in for the output board's title server (COM, not in the repo; a board is not rebuilt): one PAL board
// whose server target renders frames from the regions made on its surface (each region's last shot, at its
// rectangle, z-order and alpha) and hands them, with silence for sound, to the render helper; the title target
// that connects to it, the board's target manager found by its CLSID, and the board's software-ID check, which
// always refuses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SLTitleHelperLib;
using SLTitleServerLib;

namespace SLTitleServerLib
{
  /// <summary>The coclass interface of the server target, as the type library names it.</summary>
  [ComImport, Guid("760679AA-0E34-4A48-8451-E9E440DFC6DE"), CoClass(typeof(SLTitleServerTargetClass))]
  public interface SLTitleServerTarget : ISLTitleServerTarget
  {
  }

  /// <summary>The frame target of one board: its size and frame rate, its regions, the frame being rendered.</summary>
  [Guid("3F0A8C21-9B4E-4D7A-A1C6-7E5D2B9F0C34")]
  public class SLTitleServerTargetClass : SLTitleServerTarget, ISLTitleSurface, ISLTitleServerSoundTarget, ISLTitleServerTargetTimesEx
  {
    private CTargetParams _params = new CTargetParams { m_DX = 720, m_DY = 576, m_FrameRate = 25, m_UpperFirst = 1 };
    private CSoundTargetParams _sound;
    private readonly List<SLTitleRegionClass> _regions = new List<SLTitleRegionClass>();
    private byte[] _frame = new byte[0];

    public CTargetParams TargetParams
    {
      get { return _params; }
    }

    /// <summary>The number of the frame the next RenderFrame_1 renders.</summary>
    public long Frame { get; private set; }

    public void SetTargetParams(ref CTargetParams pTargetParams)
    {
      _params = pTargetParams;
    }

    public void NextFrame(int ShotsToSkip)
    {
      Frame += ShotsToSkip;
    }

    /// <summary>The stand-in takes its time from the frame numbers alone.</summary>
    public void SetTargetAnchorTimes(ulong ShowGlobalShot, uint SystemTimeInMs, ulong SystemTimeAsFileTime, ulong PerformanceCounterIn100ns)
    {
    }

    public void SetTargetTimes(ulong RenderGlobalShot, ulong ShowGlobalShot)
    {
      Frame = (long)RenderGlobalShot;
    }

    public object CreateTitleRectRegion(object pUnkResourceHolder, int FifoSize, int MinFifoSize)
    {
      SLTitleRegionClass region = new SLTitleRegionClass(this, _params.m_DX, _params.m_DY);
      lock (_regions)
      {
        _regions.Add(region);
      }
      return region;
    }

    internal void Remove(SLTitleRegionClass region)
    {
      lock (_regions)
      {
        _regions.Remove(region);
      }
    }

    public void SetSoundTargetParams(ref CSoundTargetParams pSoundTargetParams, int MaxSoundShotsNmb)
    {
      _sound = pSoundTargetParams;
    }

    /// <summary>
    /// Composes the frame: black, then the active regions from the lowest z up, each blended at its alpha; hands it
    /// to the helper (32-bit B, G, R, A, top row first) and, when sound is set, one frame's silence.
    /// </summary>
    public void RenderFrame_1(ISLTitleRenderHelper_1 pRenderHelper)
    {
      int dx = _params.m_DX, dy = _params.m_DY;
      if (_frame.Length != dx * dy * 4)
      {
        _frame = new byte[dx * dy * 4];
      }
      Array.Clear(_frame, 0, _frame.Length);
      SLTitleRegionClass[] regions;
      lock (_regions)
      {
        regions = _regions.ToArray();
      }
      foreach (SLTitleRegionClass region in regions)
      {
        region.OnRendering(Frame);
      }
      foreach (SLTitleRegionClass region in regions.OrderBy(r => r.Z))
      {
        region.DrawTo(_frame, dx, dy, Frame);
      }
      pRenderHelper.PutBuffer(dx, dy, dx * 4, _frame.Length, ref _frame[0]);
      ISLTitleRenderSoundHelper soundHelper = pRenderHelper as ISLTitleRenderSoundHelper;
      if (_sound.m_Valid != 0 && soundHelper != null && _sound.m_FrameRate > 0)
      {
        PutSilence(soundHelper);
      }
    }

    private void PutSilence(ISLTitleRenderSoundHelper soundHelper)
    {
      double samplesPerFrame = _sound.m_SampleRate / _sound.m_FrameRate;
      int samples = (int)((Frame + 1) * samplesPerFrame) - (int)(Frame * samplesPerFrame);
      int size = samples * _sound.m_SampleSize;
      IntPtr buffer = Marshal.AllocHGlobal(Math.Max(size, 1));
      try
      {
        Marshal.Copy(new byte[size], 0, buffer, size);
        CSoundShotDescriptor shot = new CSoundShotDescriptor { m_MaxSize = size, m_Size = size, m_Buffer = buffer };
        soundHelper.PutSoundBuffers(1, ref shot);
      }
      finally
      {
        Marshal.FreeHGlobal(buffer);
      }
    }
  }

  /// <summary>The target manager of the board kind the runtime uses by default: one board, index 0.</summary>
  [Guid("DD02FC80-7D6E-440B-BF32-1A29774DDC1A")]
  public class SLTMTitleServerTargetMgr : ISLTitleServerTargetMgr, ISLTitleServerTargetMgrExt
  {
    const int E_INVALIDARG = unchecked((int)0x80070057);

    public void get_TargetByIndex(int index, out object target)
    {
      if (index != 0)
      {
        throw new COMException(String.Format("No board #{0}", index), E_INVALIDARG);
      }
      target = new SLTitleServerTargetClass();
    }

    public void get_TargetInfoByIndex(int index, out string info, out sbyte developerMode)
    {
      info = index == 0 ? "Stand-in board #0" : null;
      developerMode = 0;
    }
  }
}

namespace SLTitleHelperLib
{
  /// <summary>The coclass interface of the title target, as the type library names it.</summary>
  [ComImport, Guid("A551C773-8D88-408C-95D3-3BBB5764CD5A"), CoClass(typeof(SLTitleTargetClass))]
  public interface SLTitleTarget : ISLTitleTarget
  {
  }

  /// <summary>The title target: connected to a board's server target, it gives that target's parameters and surface.</summary>
  [Guid("6C2B9E40-1D7F-4A35-B8E2-90F4C3A5D617")]
  public class SLTitleTargetClass : SLTitleTarget, ISLTitleSurface, DrasaNorLib.IDrasaNor
  {
    private object _peer;

    public void ConnectPearTarget(object pIUnk)
    {
      _peer = pIUnk;
    }

    private SLTitleServerTargetClass Peer
    {
      get
      {
        SLTitleServerTargetClass peer = _peer as SLTitleServerTargetClass;
        if (peer == null)
        {
          throw new COMException("The title target is not connected", unchecked((int)0x80004005));
        }
        return peer;
      }
    }

    public CTargetParams GetTargetParams()
    {
      var p = Peer.TargetParams;
      return new CTargetParams { m_DX = p.m_DX, m_DY = p.m_DY, m_FrameRate = p.m_FrameRate, m_UpperFieldTimerShift = p.m_UpperFieldTimerShift, m_LowerFieldTimerShift = p.m_LowerFieldTimerShift, m_UpperFirst = p.m_UpperFirst };
    }

    public object CreateTitleRectRegion(object pUnkResourceHolder, int FifoSize, int MinFifoSize)
    {
      return Peer.CreateTitleRectRegion(pUnkResourceHolder, FifoSize, MinFifoSize);
    }

    /// <summary>The board's software-ID check: a licence check, which this stand-in always refuses.</summary>
    public void CheckSoftwareID(uint id, out int isCorrect)
    {
      isCorrect = 0;
    }
  }

  /// <summary>
  /// A rectangle of the target: its placement (position, z-order, alpha, alpha ramp), whether it is shown, and the
  /// last shot written into it (32-bit B, G, R, A), which it shows until the next.
  /// </summary>
  public class SLTitleRegionClass : ISLTitleRegion, IDisposable
  {
    private readonly SLTitleServerLib.SLTitleServerTargetClass _server;
    private readonly object _sync = new object();
    private CRegionInfo _info;
    private bool _active;
    private long _activeFrom;
    private IntPtr _buffer = IntPtr.Zero;
    private int _bufferSize;
    private byte[] _shot;
    private int _shotDx, _shotDy, _shotNumber;

    internal SLTitleRegionClass(SLTitleServerLib.SLTitleServerTargetClass server, int dx, int dy)
    {
      _server = server;
      _info = new CRegionInfo { x1 = dx, y1 = dy, alfa = 255, ToAlfa = 255 };
    }

    /// <summary>Raised on the render thread before each frame is composed, with the frame's number: the owner may
    /// write a new shot or placement for it.</summary>
    public event Action<long> Rendering;

    internal int Z
    {
      get { lock (_sync) return _info.z; }
    }

    /// <summary>Takes the whole placement; the fields named in flds come back in prtflds as taken.</summary>
    public void SetParameters(CSLTitleRegionPlacementFlds flds, out CSLTitleRegionPlacementFlds prtflds, ref CRegionInfo pRegionInfo)
    {
      lock (_sync)
      {
        int currShot = _info.CurrShot, globalShot = _info.GlobalShot;
        _info = pRegionInfo;
        _info.CurrShot = currShot;
        _info.GlobalShot = globalShot;
      }
      prtflds = flds;
    }

    public void GetParameters(out CRegionInfo pRegionInfo)
    {
      lock (_sync)
      {
        _info.GlobalShot = (int)_server.Frame;
        _info.CurrShot = _shotNumber;
        pRegionInfo = _info;
      }
    }

    /// <summary>Shown from frame AtShot on while Active; hidden when not.</summary>
    public void SetActive(int Active, int Running, int AtShot)
    {
      lock (_sync)
      {
        _active = Active != 0;
        _activeFrom = AtShot;
      }
    }

    /// <summary>Writes at pAddr the address of a buffer of cb bytes for the next shot.</summary>
    public void GetShotBuff(uint cb, uint min_cb, IntPtr pAddr, out uint rt_cb, int Timeout)
    {
      lock (_sync)
      {
        if (_bufferSize < (int)cb)
        {
          if (_buffer != IntPtr.Zero)
          {
            Marshal.FreeHGlobal(_buffer);
          }
          _buffer = Marshal.AllocHGlobal((int)cb);
          _bufferSize = (int)cb;
        }
        Marshal.WriteIntPtr(pAddr, _buffer);
        rt_cb = cb;
      }
    }

    /// <summary>The shot of Info.dx x Info.dy pixels, cb bytes after skip_cb in the buffer, is complete.</summary>
    public void ConfirmShotSize(uint skip_cb, uint cb, ref CTitleShotInfo Info)
    {
      lock (_sync)
      {
        if (Info.DataType != CTitleShotDataType.TitleShotDataType_BGRA || Info.dx * Info.dy * 4 > (int)cb || skip_cb + cb > _bufferSize)
        {
          throw new COMException("Only 32-bit BGRA shots that fit the buffer are taken", unchecked((int)0x80070057));
        }
        _shot = new byte[Info.dx * Info.dy * 4];
        Marshal.Copy(_buffer + (int)skip_cb, _shot, 0, _shot.Length);
        _shotDx = Info.dx;
        _shotDy = Info.dy;
        _shotNumber = Info.ShotNumber;
      }
    }

    internal void OnRendering(long frame)
    {
      Action<long> rendering = Rendering;
      if (rendering != null)
      {
        rendering(frame);
      }
    }

    /// <summary>The alpha at <paramref name="frame"/>: alfa, or with a ramp (ToAlfaShot after FromAlfaShot) alfa up to
    /// FromAlfaShot, ToAlfa from ToAlfaShot on and the straight line between.</summary>
    private static int AlphaAt(CRegionInfo info, long frame)
    {
      if (info.ToAlfaShot <= info.FromAlfaShot || frame <= info.FromAlfaShot)
      {
        return info.alfa;
      }
      if (frame >= info.ToAlfaShot)
      {
        return info.ToAlfa;
      }
      return (int)(info.alfa + (info.ToAlfa - info.alfa) * (frame - info.FromAlfaShot) / (info.ToAlfaShot - info.FromAlfaShot));
    }

    /// <summary>Blends the last shot into the frame at the region's rectangle (clipped to the frame and the shot).</summary>
    internal void DrawTo(byte[] frame, int frameDx, int frameDy, long frameNumber)
    {
      lock (_sync)
      {
        if (!_active || frameNumber < _activeFrom || _shot == null)
        {
          return;
        }
        int alpha = Math.Max(0, Math.Min(255, AlphaAt(_info, frameNumber)));
        int x0 = Math.Max(_info.x0, 0), y0 = Math.Max(_info.y0, 0);
        int x1 = Math.Min(Math.Min(_info.x1, frameDx), _info.x0 + _shotDx);
        int y1 = Math.Min(Math.Min(_info.y1, frameDy), _info.y0 + _shotDy);
        for (int y = y0; y < y1; y++)
        {
          int src = ((y - _info.y0) * _shotDx + (x0 - _info.x0)) * 4;
          int dst = (y * frameDx + x0) * 4;
          for (int x = x0; x < x1; x++, src += 4, dst += 4)
          {
            int a = _shot[src + 3] * alpha / 255;
            if (a == 255)
            {
              Buffer.BlockCopy(_shot, src, frame, dst, 4);
            }
            else if (a > 0)
            {
              for (int c = 0; c < 3; c++)
              {
                frame[dst + c] = (byte)((_shot[src + c] * a + frame[dst + c] * (255 - a)) / 255);
              }
              frame[dst + 3] = (byte)(a + frame[dst + 3] * (255 - a) / 255);
            }
          }
        }
      }
    }

    /// <summary>Leaves the target and frees the shot buffer.</summary>
    public void Dispose()
    {
      _server.Remove(this);
      lock (_sync)
      {
        if (_buffer != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(_buffer);
          _buffer = IntPtr.Zero;
          _bufferSize = 0;
        }
      }
    }
  }
}

namespace DrasaNorLib
{
  /// <summary>The board's software-ID check.</summary>
  public interface IDrasaNor
  {
    void CheckSoftwareID(uint id, out int isCorrect);
  }
}
