// Stand-in for the maker's ExtendedInterface library, namespace ExtendedInterface.TV (not in the repo):
// TV standards and the default screen size.
using System;
using System.Drawing;

namespace ExtendedInterface.TV
{
  public enum EStandard { PAL720x576, NTSC720x480, PALHALF352x576, NTSCHALF352x480, Custom }

  public static class TVStandardHelper
  {
    /// <summary>The screen size used when none is known (PAL).</summary>
    public static Size defScreenSize = new Size(720, 576);

    /// <summary>The standard with this frame rate and screen size; Custom when none has both.
    /// <paramref name="fieldOrder"/> is not part of the match (the caller passes -1).</summary>
    public static EStandard GetFromParam(double frameRate, Size screenSize, int fieldOrder)
    {
      bool pal = Math.Abs(frameRate - 25) < 0.01;
      bool ntsc = Math.Abs(frameRate - 29.97) < 0.01 || Math.Abs(frameRate - 30000.0 / 1001) < 0.01;
      if (pal && screenSize == new Size(720, 576)) return EStandard.PAL720x576;
      if (ntsc && screenSize == new Size(720, 480)) return EStandard.NTSC720x480;
      if (pal && screenSize == new Size(352, 576)) return EStandard.PALHALF352x576;
      if (ntsc && screenSize == new Size(352, 480)) return EStandard.NTSCHALF352x480;
      return EStandard.Custom;
    }
  }
}
