// Stand-in for the maker's Win32 P/Invoke wrapper (namespace Win32, not in the repo): user32/gdi32/kernel32
// don't exist here, so device contexts are managed Graphics objects of the window and a DIB is drawn
// with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Win32
{
  [StructLayout(LayoutKind.Sequential)]
  public struct BITMAPINFOHEADER
  {
    public int biSize;
    public int biWidth;
    public int biHeight;
    public short biPlanes;
    public short biBitCount;
    public int biCompression;
    public int biSizeImage;
    public int biXPelsPerMeter;
    public int biYPelsPerMeter;
    public int biClrUsed;
    public int biClrImportant;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct RGBQUAD
  {
    public byte rgbBlue;
    public byte rgbGreen;
    public byte rgbRed;
    public byte rgbReserved;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct BITMAPINFO
  {
    public BITMAPINFOHEADER bmiHeader;
    public RGBQUAD bmiColors;
  }

  /// <summary>A device context handle; callers take it as an IntPtr or as an int.</summary>
  public struct HDC
  {
    private readonly IntPtr _value;

    public HDC(IntPtr value)
    {
      _value = value;
    }

    public static implicit operator IntPtr(HDC hdc)
    {
      return hdc._value;
    }

    public static implicit operator int(HDC hdc)
    {
      return hdc._value.ToInt32();
    }
  }

  public static class User
  {
    private static readonly Dictionary<IntPtr, Graphics> _contexts = new Dictionary<IntPtr, Graphics>();
    private static int _lastHandle;

    /// <summary>A drawing context of the window <paramref name="hWnd"/>; IntPtr.Zero when there is none.</summary>
    public static HDC GetDC(IntPtr hWnd)
    {
      Control control = Control.FromHandle(hWnd);
      Graphics graphics;
      try
      {
        graphics = control != null ? control.CreateGraphics() : Graphics.FromHwnd(hWnd);
      }
      catch (Exception)
      {
        return new HDC(IntPtr.Zero);
      }
      lock (_contexts)
      {
        IntPtr handle = new IntPtr(++_lastHandle);
        _contexts.Add(handle, graphics);
        return new HDC(handle);
      }
    }

    public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
    {
      Graphics graphics;
      lock (_contexts)
      {
        if (!_contexts.TryGetValue(hDC, out graphics))
        {
          return 0;
        }
        _contexts.Remove(hDC);
      }
      graphics.Dispose();
      return 1;
    }

    internal static Graphics FromDC(IntPtr hDC)
    {
      lock (_contexts)
      {
        Graphics graphics;
        return _contexts.TryGetValue(hDC, out graphics) ? graphics : null;
      }
    }
  }

  public static class GDI
  {
    /// <summary>
    /// Draws rows of a 32-bit DIB (top-down when biHeight is negative) at (xDest, yDest): the
    /// <paramref name="width"/> x <paramref name="height"/> part starting at (xSrc, ySrc). Returns the number of rows drawn.
    /// </summary>
    public static int SetDIBitsToDevice(IntPtr hdc, int xDest, int yDest, int width, int height, int xSrc, int ySrc,
      int startScan, int numScans, IntPtr bits, ref BITMAPINFO bmi, int colorUse)
    {
      Graphics graphics = User.FromDC(hdc);
      if (graphics == null || bits == IntPtr.Zero || bmi.bmiHeader.biBitCount != 32 || numScans <= 0)
      {
        return 0;
      }
      int dibWidth = bmi.bmiHeader.biWidth;
      using (Bitmap dib = new Bitmap(dibWidth, numScans, dibWidth * 4, PixelFormat.Format32bppRgb, bits))
      {
        if (bmi.bmiHeader.biHeight > 0)
        {
          dib.RotateFlip(RotateFlipType.RotateNoneFlipY);
        }
        graphics.DrawImage(dib, new Rectangle(xDest, yDest, width, height), new Rectangle(xSrc, ySrc, width, height), GraphicsUnit.Pixel);
      }
      return numScans;
    }
  }

  public static class Kernel
  {
    /// <summary>The LCID of the current thread's culture.</summary>
    public static int GetThreadLocale()
    {
      return CultureInfo.CurrentCulture.LCID;
    }
  }
}
