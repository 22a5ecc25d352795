// Stand-in for the maker's Win32 wrapper (namespace Win32, not in the repo): the DIB colour-table use that
// GDI.SetDIBitsToDevice takes.
namespace Win32
{
  public static class BitmapHelper
  {
    public enum DIB
    {
      /// <summary>The colour table holds RGB values.</summary>
      RGB_COLORS = 0
    }
  }
}
