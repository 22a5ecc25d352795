// Stand-in for the DockPanelSuite theme packages (ThemeVS2005 and later, not served): DockPanelSuite 3.1.1 shows
// no window without a theme and ships none that works. A plain theme: tabs, captions, splitters and the docking
// indicators are drawn as flat boxes and text, so that docked windows show, dock, float and close.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace DockPanelTheme
{
  /// <summary>
  /// Sets each of the eleven extender factories to one nested Factory, whose parts paint themselves
  /// with system colours and the menu font and size tabs by their measured text. Unlike the VS2005
  /// theme, a caption has only a close box (no auto-hide pin or options button), and the pane strip
  /// has no close button, tab scrolling or window list.
  /// </summary>
  public class PlainTheme : ThemeBase
  {
    public PlainTheme()
    {
      Extender.AutoHideStripFactory = new Factory();
      Extender.AutoHideWindowFactory = new Factory();
      Extender.WindowSplitterControlFactory = new Factory();
      Extender.DockWindowFactory = new Factory();
      Extender.DockPaneSplitterControlFactory = new Factory();
      Extender.DockPaneCaptionFactory = new Factory();
      Extender.DockPaneStripFactory = new Factory();
      Extender.DockIndicatorFactory = new Factory();
      Extender.DockOutlineFactory = new Factory();
      Extender.PaneIndicatorFactory = new Factory();
      Extender.PanelIndicatorFactory = new Factory();
    }

    private class Factory : DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory,
      DockPanelExtender.IWindowSplitterControlFactory, DockPanelExtender.IDockWindowFactory,
      DockPanelExtender.IDockPaneSplitterControlFactory, DockPanelExtender.IDockPaneCaptionFactory,
      DockPanelExtender.IDockPaneStripFactory, DockPanelExtender.IDockIndicatorFactory,
      DockPanelExtender.IDockOutlineFactory, DockPanelExtender.IPaneIndicatorFactory, DockPanelExtender.IPanelIndicatorFactory
    {
      public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) { return new PlainAutoHideStrip(panel); }
      public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) { return new PlainAutoHideWindow(panel); }
      public SplitterBase CreateSplitterControl(ISplitterHost host) { return new PlainSplitter(); }
      public DockWindow CreateDockWindow(DockPanel dockPanel, DockState dockState) { return new PlainDockWindow(dockPanel, dockState); }
      public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) { return new PlainPaneSplitter(pane); }
      public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) { return new PlainCaption(pane); }
      public DockPaneStripBase CreateDockPaneStrip(DockPane pane) { return new PlainStrip(pane); }
      public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler handler) { return new DockPanel.DockDragHandler.DockIndicator(handler); }
      public DockOutlineBase CreateDockOutline() { return new PlainOutline(); }
      public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) { return new PaneIndicator(); }
      public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) { return new PanelIndicator(style); }
    }

    internal static readonly Font TextFont = SystemFonts.MenuFont;

    private class PlainDockWindow : DockWindow
    {
      public PlainDockWindow(DockPanel panel, DockState state) : base(panel, state) { }
    }

    private class PlainAutoHideWindow : DockPanel.AutoHideWindowControl
    {
      public PlainAutoHideWindow(DockPanel panel) : base(panel) { }
    }

    private class PlainSplitter : SplitterBase
    {
      public PlainSplitter() { BackColor = SystemColors.ControlDark; }
      protected override int SplitterSize { get { return 4; } }
    }

    private class PlainPaneSplitter : DockPane.SplitterControlBase
    {
      public PlainPaneSplitter(DockPane pane) : base(pane) { BackColor = SystemColors.ControlDark; }
    }

    /// <summary>Title bar of a tool window: its text, and a close box at the right.</summary>
    private class PlainCaption : DockPaneCaptionBase
    {
      public PlainCaption(DockPane pane) : base(pane) { SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true); }

      protected override int MeasureHeight() { return TextFont.Height + 6; }

      private Rectangle CloseBox
      {
        get { return new Rectangle(ClientSize.Width - Height, 0, Height, Height); }
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        bool active = DockPane.IsActivated;
        e.Graphics.Clear(active ? SystemColors.ActiveCaption : SystemColors.InactiveCaption);
        Color text = active ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText;
        TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, TextFont, new Rectangle(4, 0, Width - Height - 4, Height), text,
          TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        if (DockPane.ActiveContent != null && DockPane.ActiveContent.DockHandler.CloseButtonVisible)
        {
          TextRenderer.DrawText(e.Graphics, "x", TextFont, CloseBox, text, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
        }
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
        IDockContent content = DockPane.ActiveContent;
        if (e.Button == MouseButtons.Left && CloseBox.Contains(e.Location) && content != null
          && content.DockHandler.CloseButtonVisible && content.DockHandler.CloseButton)
        {
          DockPane.CloseActiveContent();
          return;
        }
        base.OnMouseUp(e);
      }

      protected override void OnRefreshChanges() { Invalidate(); }
    }

    /// <summary>Tabs of a pane, laid out left to right, as wide as their text.</summary>
    private class PlainStrip : DockPaneStripBase
    {
      public PlainStrip(DockPane pane) : base(pane) { SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true); }

      protected override int MeasureHeight() { return TextFont.Height + 8; }

      /// <summary>
      /// This is empty here, unlike the VS2005 strip, which scrolls its tabs to bring the given one
      /// into view. Tabs are laid out from the left whatever the strip's width, so any that do not
      /// fit are cut off at its right end.
      /// </summary>
      protected override void EnsureTabVisible(IDockContent content) { }

      protected override Rectangle GetTabBounds(Tab tab)
      {
        int x = 2;
        for (int i = 0; i < Tabs.Count; i++)
        {
          int w = TextRenderer.MeasureText(Tabs[i].Content.DockHandler.TabText ?? "", TextFont).Width + 12;
          if (Tabs[i] == tab)
          {
            return new Rectangle(x, 2, w, Height - 4);
          }
          x += w + 2;
        }
        return Rectangle.Empty;
      }

      protected override int HitTest(Point point)
      {
        for (int i = 0; i < Tabs.Count; i++)
        {
          if (GetTabBounds(Tabs[i]).Contains(point))
          {
            return i;
          }
        }
        return -1;
      }

      public override GraphicsPath GetOutline(int index)
      {
        GraphicsPath path = new GraphicsPath();
        Rectangle rc = index >= 0 && index < Tabs.Count ? GetTabBounds(Tabs[index]) : ClientRectangle;
        path.AddRectangle(RectangleToScreen(rc));
        path.AddRectangle(DockPane.RectangleToScreen(DockPane.DisplayingRectangle));
        return path;
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        e.Graphics.Clear(SystemColors.Control);
        for (int i = 0; i < Tabs.Count; i++)
        {
          Rectangle rc = GetTabBounds(Tabs[i]);
          bool active = Tabs[i].Content == DockPane.ActiveContent;
          using (Brush b = new SolidBrush(active ? SystemColors.Window : SystemColors.ControlLight))
          {
            e.Graphics.FillRectangle(b, rc);
          }
          e.Graphics.DrawRectangle(SystemPens.ControlDark, rc);
          TextRenderer.DrawText(e.Graphics, Tabs[i].Content.DockHandler.TabText, TextFont, rc, SystemColors.ControlText,
            TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
        }
      }

      protected override void OnRefreshChanges() { Invalidate(); }
    }

    /// <summary>Tabs of auto-hidden windows along the panel's edges.</summary>
    private class PlainAutoHideStrip : AutoHideStripBase
    {
      public PlainAutoHideStrip(DockPanel panel) : base(panel) { }

      protected override int MeasureHeight() { return TextFont.Height + 6; }

      private static readonly DockState[] States = { DockState.DockTopAutoHide, DockState.DockBottomAutoHide, DockState.DockLeftAutoHide, DockState.DockRightAutoHide };

      protected override Rectangle GetTabBounds(Tab tab)
      {
        foreach (DockState state in States)
        {
          Rectangle strip = GetTabStripRectangle(state);
          bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
          int pos = 0;
          foreach (Pane pane in GetPanes(state))
          {
            for (int i = 0; i < pane.AutoHideTabs.Count; i++)
            {
              int len = TextRenderer.MeasureText(pane.AutoHideTabs[i].Content.DockHandler.TabText ?? "", TextFont).Width + 12;
              if (pane.AutoHideTabs[i] == tab)
              {
                return vertical ? new Rectangle(strip.X, strip.Y + pos, strip.Width, len) : new Rectangle(strip.X + pos, strip.Y, len, strip.Height);
              }
              pos += len + 2;
            }
          }
        }
        return Rectangle.Empty;
      }

      /// <summary>The strip spans the whole panel: with no auto-hidden window it goes behind the docked windows,
      /// which a child window over them would hide.</summary>
      protected override void OnLayout(LayoutEventArgs levent)
      {
        base.OnLayout(levent);
        bool empty = true;
        foreach (DockState state in States)
        {
          empty &= GetPanes(state).Count == 0;
        }
        if (empty)
        {
          SendToBack();
        }
      }

      protected override IDockContent HitTest(Point point)
      {
        foreach (DockState state in States)
        {
          foreach (Pane pane in GetPanes(state))
          {
            for (int i = 0; i < pane.AutoHideTabs.Count; i++)
            {
              if (GetTabBounds(pane.AutoHideTabs[i]).Contains(point))
              {
                return pane.AutoHideTabs[i].Content;
              }
            }
          }
        }
        return null;
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        foreach (DockState state in States)
        {
          e.Graphics.FillRectangle(SystemBrushes.Control, GetTabStripRectangle(state));
          foreach (Pane pane in GetPanes(state))
          {
            for (int i = 0; i < pane.AutoHideTabs.Count; i++)
            {
              Rectangle rc = GetTabBounds(pane.AutoHideTabs[i]);
              e.Graphics.DrawRectangle(SystemPens.ControlDark, rc);
              TextRenderer.DrawText(e.Graphics, pane.AutoHideTabs[i].Content.DockHandler.TabText, TextFont, rc, SystemColors.ControlText,
                TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
            }
          }
        }
      }
    }

    /// <summary>Where a dragged window would land: a translucent box over that place.</summary>
    private class PlainOutline : DockOutlineBase
    {
      private readonly DragForm _form = new DragForm();

      public PlainOutline()
      {
        _form.BackColor = SystemColors.Highlight;
        _form.Opacity = 0.4;
      }

      protected override void OnShow()
      {
        Rectangle rc = Rectangle.Empty;
        if (DockTo is DockPane)
        {
          DockPane pane = (DockPane)DockTo;
          rc = pane.RectangleToScreen(pane.ClientRectangle);
        }
        else if (DockTo is DockPanel)
        {
          DockPanel panel = (DockPanel)DockTo;
          rc = panel.RectangleToScreen(panel.DockArea);
        }
        else
        {
          rc = FloatWindowBounds;
        }
        if (DockTo != null && Dock != DockStyle.Fill && ContentIndex == -1)
        {
          switch (Dock)
          {
            case DockStyle.Left: rc.Width /= 2; break;
            case DockStyle.Right: rc.X += rc.Width / 2; rc.Width -= rc.Width / 2; break;
            case DockStyle.Top: rc.Height /= 2; break;
            case DockStyle.Bottom: rc.Y += rc.Height / 2; rc.Height -= rc.Height / 2; break;
          }
        }
        _form.Bounds = rc;
        if (!_form.Visible)
        {
          _form.Show(false);
        }
        _form.BringToFront();
      }

      protected override void OnClose()
      {
        _form.Close();
      }
    }

    /// <summary>One box of an indicator: a filled square with a mark towards its side.</summary>
    internal static void PaintBox(Graphics g, Rectangle rc, DockStyle side, bool hot)
    {
      g.FillRectangle(hot ? SystemBrushes.Highlight : SystemBrushes.Window, rc);
      g.DrawRectangle(SystemPens.ControlDarkDark, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
      Rectangle mark = Rectangle.Inflate(rc, -5, -5);
      switch (side)
      {
        case DockStyle.Left: mark.Width /= 3; break;
        case DockStyle.Right: mark.X += mark.Width - mark.Width / 3; mark.Width /= 3; break;
        case DockStyle.Top: mark.Height /= 3; break;
        case DockStyle.Bottom: mark.Y += mark.Height - mark.Height / 3; mark.Height /= 3; break;
      }
      g.FillRectangle(SystemBrushes.ControlDark, mark);
    }

    private const int BoxSize = 24;

    /// <summary>The cross of five boxes over the pane under the mouse.</summary>
    private class PaneIndicator : Control, DockPanel.IPaneIndicator, DockPanel.IHitTest
    {
      private DockStyle _status = DockStyle.None;

      public PaneIndicator()
      {
        Size = new Size(BoxSize * 3, BoxSize * 3);
        GraphicsPath path = new GraphicsPath();
        foreach (DockStyle side in Sides)
        {
          path.AddRectangle(BoxOf(side));
        }
        DisplayingGraphicsPath = path;
        Region = new Region(path);
      }

      private static readonly DockStyle[] Sides = { DockStyle.Fill, DockStyle.Left, DockStyle.Right, DockStyle.Top, DockStyle.Bottom };

      private static Rectangle BoxOf(DockStyle side)
      {
        switch (side)
        {
          case DockStyle.Left: return new Rectangle(0, BoxSize, BoxSize, BoxSize);
          case DockStyle.Right: return new Rectangle(BoxSize * 2, BoxSize, BoxSize, BoxSize);
          case DockStyle.Top: return new Rectangle(BoxSize, 0, BoxSize, BoxSize);
          case DockStyle.Bottom: return new Rectangle(BoxSize, BoxSize * 2, BoxSize, BoxSize);
          default: return new Rectangle(BoxSize, BoxSize, BoxSize, BoxSize);
        }
      }

      public GraphicsPath DisplayingGraphicsPath { get; private set; }

      public DockStyle Status
      {
        get { return _status; }
        set { if (_status != value) { _status = value; Invalidate(); } }
      }

      public DockStyle HitTest(Point pt)
      {
        if (!Visible)
        {
          return DockStyle.None;
        }
        pt = PointToClient(pt);
        foreach (DockStyle side in Sides)
        {
          if (BoxOf(side).Contains(pt))
          {
            return side;
          }
        }
        return DockStyle.None;
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        foreach (DockStyle side in Sides)
        {
          PaintBox(e.Graphics, BoxOf(side), side, side == _status);
        }
      }
    }

    /// <summary>One box at an edge of the dock panel.</summary>
    private class PanelIndicator : Control, DockPanel.IPanelIndicator, DockPanel.IHitTest
    {
      private readonly DockStyle _side;
      private DockStyle _status = DockStyle.None;

      public PanelIndicator(DockStyle side)
      {
        _side = side;
        Size = new Size(BoxSize, BoxSize);
      }

      public DockStyle Status
      {
        get { return _status; }
        set { if (_status != value) { _status = value; Invalidate(); } }
      }

      public DockStyle HitTest(Point pt)
      {
        return Visible && ClientRectangle.Contains(PointToClient(pt)) ? _side : DockStyle.None;
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        PaintBox(e.Graphics, ClientRectangle, _side, _status == _side);
      }
    }
  }
}
