// Stand-in for the output board's title server (COM, not in the repo; a board is not rebuilt): one PAL board
// whose server target takes the frame parameters and renders nothing, the title target that connects to it,
// the board's target manager found by its CLSID, and the board's software-ID check, which always refuses.
using System;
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

  /// <summary>The frame target of one board: its size and frame rate; frames are counted, not drawn.</summary>
  [Guid("3F0A8C21-9B4E-4D7A-A1C6-7E5D2B9F0C34")]
  public class SLTitleServerTargetClass : SLTitleServerTarget
  {
    private CTargetParams _params = new CTargetParams { m_DX = 720, m_DY = 576, m_FrameRate = 25, m_UpperFirst = 1 };

    public CTargetParams TargetParams
    {
      get { return _params; }
    }

    public long Frame { get; private set; }

    public void SetTargetParams(ref CTargetParams pTargetParams)
    {
      _params = pTargetParams;
    }

    public void NextFrame(int ShotsToSkip)
    {
      Frame += ShotsToSkip + 1;
    }

    public void RenderFrame_1(ISLTitleRenderHelper_1 pRenderHelper)
    {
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

  /// <summary>The title target: connected to a board's server target, it gives that target's parameters.</summary>
  [Guid("6C2B9E40-1D7F-4A35-B8E2-90F4C3A5D617")]
  public class SLTitleTargetClass : SLTitleTarget, DrasaNorLib.IDrasaNor
  {
    private object _peer;

    public void ConnectPearTarget(object pIUnk)
    {
      _peer = pIUnk;
    }

    public CTargetParams GetTargetParams()
    {
      SLTitleServerTargetClass peer = _peer as SLTitleServerTargetClass;
      if (peer == null)
      {
        throw new COMException("The title target is not connected", unchecked((int)0x80004005));
      }
      var p = peer.TargetParams;
      return new CTargetParams { m_DX = p.m_DX, m_DY = p.m_DY, m_FrameRate = p.m_FrameRate, m_UpperFieldTimerShift = p.m_UpperFieldTimerShift, m_LowerFieldTimerShift = p.m_LowerFieldTimerShift, m_UpperFirst = p.m_UpperFirst };
    }

    /// <summary>The board's software-ID check: a licence check, which this stand-in always refuses.</summary>
    public void CheckSoftwareID(uint id, out int isCorrect)
    {
      isCorrect = 0;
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
