/*
 * Keeps a window's restored bounds, its minimized and maximized state, its offset within its
 * screen, and whether it shares a screen with its owner, all as persisted attributes. When the
 * window's native handle is created, the stored values are applied first. Only then are the state,
 * size and move events hooked, so each later change is copied back by GetPosition. SetPosition
 * raises NoGet while it moves the window, so its own intermediate changes are not read back.
 */
using System;
using System.Windows;
using System.Xml.Linq;

namespace Common
{
  // Saves and restores Window position, size, state and position relative to owner

  public class ElemWindowPos : Elem
  {
    public AttrRect Bounds;
    public AttrPoint RelativePosition;
    public AttrBool Valid, Maximized, Minimized, WithParent;

    public Window Wnd;
    bool NoGet;

    public ElemWindowPos(Elem parent, XName name, Window wnd) : base(parent, name)
    {
      Bounds = new AttrRect(this, "Bounds", new Rect(0, 0, 0, 0));
      RelativePosition = new AttrPoint(this, "RelativePosition", new Point(0, 0));
      Valid = new AttrBool(this, "Valid", false);
      Maximized = new AttrBool(this, "Maximized", false);
      Minimized = new AttrBool(this, "Minimized", false);
      WithParent = new AttrBool(this, "WithParent", true);

      Wnd = wnd;
      Wnd.SourceInitialized += Wnd_SourceInitialized;
    }

    void Wnd_SourceInitialized(object sender, EventArgs e)
    {
      SetPosition();
      Wnd.StateChanged += Wnd_StateChanged;
      Wnd.SizeChanged += Wnd_SizeChanged;
      Wnd.LocationChanged += Wnd_LocationChanged;
    }

    void Wnd_StateChanged(object sender, EventArgs e)
    {
      if (!NoGet)
        GetPosition();
    }

    void Wnd_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (!NoGet)
        GetPosition();
    }

    void Wnd_LocationChanged(object sender, EventArgs e)
    {
      if (!NoGet)
        GetPosition();
    }

    public void GetPosition()
    {
      Rect bnd = Wnd.RestoreBounds;
      Bounds.Val = bnd;

      Minimized.Val = Wnd.WindowState == WindowState.Minimized;
      // While minimized, the previous Maximized value is kept, so a window minimized from
      // maximized comes back maximized.
      Maximized.Val = Wnd.WindowState == WindowState.Minimized ? Maximized.Val : Wnd.WindowState == WindowState.Maximized;

      Screen screen = Screen.FromRect(bnd);
      // Offset from the screen's top-left corner, used to place the window on the owner's screen
      // when the saved screen differs.
      RelativePosition.Val = new Point(bnd.X - screen.Bounds.X, bnd.Y - screen.Bounds.Y);
      
      Window parent = Wnd.Owner ?? Application.Current.MainWindow;
      // With no owner and no main window, WithParent keeps its last value.
      if (parent != null)
        WithParent.Val = screen == Screen.FromRect(parent.RestoreBounds);
        
      // SetPosition does nothing until this has run at least once.
      Valid.Val = true;
    }
    
    static double Clamp(double value, double min, double max)
    {
      return value < min ? min : value > max ? max : value;
    }
    
    public void SetPosition()
    {
      if (!Valid.Val)
        return;

      NoGet = true;

      Rect rect = Bounds.Val;
      Screen screen = Screen.FromRect(rect);

      if (WithParent.Val)
      {
        Window parent = Wnd.Owner ?? Application.Current.MainWindow;
        // A main window is its own fallback parent, so it is not moved between screens unless it
        // has an owner.
        if (parent != Wnd)
        {
          Screen parentScreen = Screen.FromRect(parent.RestoreBounds);
          // Example: a saved offset of (50, 30) with the owner on a screen starting at (1920, 0)
          // puts the window at (1970, 30), keeping the saved size.
          if (screen != parentScreen)
          {
            screen = parentScreen;
            rect = new Rect(screen.Bounds.Left + RelativePosition.Val.X,
              screen.Bounds.Top + RelativePosition.Val.Y,
              rect.Width,
              rect.Height);
          }
        }
      }

      const double margin = 100;

      // Size and position below apply to the normal state, so the window is made normal first and
      // the saved state is reapplied afterwards.
      Wnd.WindowState = WindowState.Normal;
      
      // Fixed-size windows keep their current size, and the clamping below uses that size.
      if (Wnd.ResizeMode == ResizeMode.CanResize ||
        Wnd.ResizeMode == ResizeMode.CanResizeWithGrip)
      {
        Wnd.Width = rect.Width;
        Wnd.Height = rect.Height;
      }
      
      // At least margin units stay visible: on a working area spanning 0 to 1920 with width 800,
      // Left is clamped to -700 through 1820.
      Wnd.Left = Clamp(rect.Left, screen.WorkingArea.Left - Wnd.Width + margin, screen.WorkingArea.Right - margin);
      // Top is never above the working area, so the top edge of the window can't be placed off the
      // top of the screen.
      Wnd.Top = Clamp(rect.Top, screen.WorkingArea.Top, screen.WorkingArea.Bottom - margin);

      if (Maximized.Val)
        Wnd.WindowState = WindowState.Maximized;
      // Minimized is applied last, so it wins when both flags are set.
      if (Minimized.Val)
        Wnd.WindowState = WindowState.Minimized;

      NoGet = false;
    }
    
    /// <summary>
    /// Brings a minimized window back to the state recorded in Maximized.
    /// </summary>
    public void Restore()
    {
      Wnd.WindowState = Maximized.Val ? WindowState.Maximized : WindowState.Normal;
    }
  }
}
