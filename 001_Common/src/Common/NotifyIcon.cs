/*
 * Wraps a Windows Forms tray icon for a WPF program. A left click raises Click, a double click
 * raises DoubleClick, and a right click opens a WPF ContextMenu near the mouse in place of a Forms
 * menu. Tooltip text, visibility and the icon pass straight through to the Forms object.
 */
using System;
using Microsoft.Win32;
using FormsIcon = System.Windows.Forms.NotifyIcon;
using WFMouse = System.Windows.Forms.MouseEventArgs;
using WFButtons = System.Windows.Forms.MouseButtons;
using WFControl = System.Windows.Forms.Control;
using WFScreen = System.Windows.Forms.Screen;
using WPFIcon = System.Drawing.Icon;
using WPFMI = System.Windows.Controls.MenuItem;
using WPFCM = System.Windows.Controls.ContextMenu;
using WPFPM = System.Windows.Controls.Primitives.PlacementMode;
using WPFPoint = System.Windows.Point;
using WPFRect = System.Windows.Rect;
using WPFVector = System.Windows.Vector;

namespace Common
{
public class NotifyIcon {
	public FormsIcon FormsIcon;
	public event EventHandler Click;
	public event EventHandler DoubleClick;
	protected WPFCM _ContextMenu;
	public NotifyIcon () {
		FormsIcon = new FormsIcon();
		FormsIcon.MouseClick += FormsIcon_MouseClick;
		FormsIcon.DoubleClick += FormsIcon_DoubleClick;
	}
	public WPFCM ContextMenu { get { return _ContextMenu; } set { _ContextMenu = value; } }
	public string ToolTip { get { return FormsIcon.Text	; } set { FormsIcon.Text = value; } }
	public bool Visible { get { return FormsIcon.Visible	; } set { FormsIcon.Visible = value; } }
	public void SetIcon (Type type, string icon) {	FormsIcon.Icon = new WPFIcon(type,icon);	}
	private void FormsIcon_DoubleClick(object sender, EventArgs e) { if(DoubleClick!=null) DoubleClick(sender,e); }
	/// <summary>
	/// The middle button and any other button are ignored. The right-click position is converted
	/// with Screen.From before the menu is placed.
	/// </summary>
	private void FormsIcon_MouseClick(object sender, WFMouse e) {
		if(e.Button == WFButtons.Left) {
			if(Click!=null) Click(sender,e);
		} else if(e.Button == WFButtons.Right) ShowContextMenu(Screen.From(WFControl.MousePosition));
	}
	public void ShowContextMenu (WPFPoint screenpoint) {
		if(_ContextMenu==null) return;
		_ContextMenu.Placement = WPFPM.Top;
		// With Placement Top, a 1 by 1 rectangle at the point opens the menu just above the spot
		// that was clicked.
		_ContextMenu.PlacementRectangle = new WPFRect(screenpoint,new WPFVector(1,1));
		_ContextMenu.IsOpen = true;
	}
}
}
