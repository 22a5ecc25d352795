/*
 * A Windows Forms screen seen in WPF units (device-independent pixels at the system DPI). Two Screen
 * values are == when they are the same monitor.
 */
using System;
using System.Windows;
using Drawing = System.Drawing;
using WFScreen = System.Windows.Forms.Screen;

namespace Common {
  public class Screen {
    /// <summary>
    /// Scale is read once, on first use of the class, as the horizontal DPI of the screen's device
    /// context divided by 96. For example, 144 DPI gives 1.5, so a 1920-pixel-wide monitor reports
    /// a width of 1280. A later change of DPI does not reach it.
    /// </summary>
    static readonly double Scale = GetScale();
    readonly WFScreen FormsScreen;

    Screen(WFScreen screen) { FormsScreen = screen; }

    static double GetScale() {
      using (Drawing.Graphics g = Drawing.Graphics.FromHwnd(IntPtr.Zero))
        return g.DpiX / 96.0;
    }

    static Rect ToRect(Drawing.Rectangle r) { return new Rect(r.X / Scale, r.Y / Scale, r.Width / Scale, r.Height / Scale); }

    /// <summary>
    /// Scales back to device pixels, truncating in each int cast, and lets Windows Forms pick the
    /// monitor that holds the largest part of the rectangle.
    /// </summary>
    public static Screen FromRect(Rect rect) {
      return new Screen(WFScreen.FromRectangle(new Drawing.Rectangle((int)(rect.X * Scale), (int)(rect.Y * Scale), (int)(rect.Width * Scale), (int)(rect.Height * Scale))));
    }

    public static Point From(Drawing.Point point) { return new Point(point.X / Scale, point.Y / Scale); }

    public Rect Bounds { get { return ToRect(FormsScreen.Bounds); } }
    public Rect WorkingArea { get { return ToRect(FormsScreen.WorkingArea); } }

    /// <summary>
    /// Two null Screens are ==. Otherwise the wrapped Forms screens decide, so separate wrappers of
    /// one monitor compare equal.
    /// </summary>
    public static bool operator ==(Screen a, Screen b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
    public static bool operator !=(Screen a, Screen b) { return !(a == b); }
    public override bool Equals(object obj) { Screen other = obj as Screen; return other != null && FormsScreen.Equals(other.FormsScreen); }
    public override int GetHashCode() { return FormsScreen.GetHashCode(); }
  }
}
