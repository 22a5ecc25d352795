/*
 * Hosts the screen control inside a fill-docked, auto-scrolling panel and positions it by hand:
 * centred on each axis where the panel is larger than the zoomed screen, and pinned to the edge
 * with a scrollbar where it is not. Panel size changes and the project-wide screen-size event both
 * lead to PanelResized; the event first refreshes the panel's scroll minimum from ZoomedSize.
 */
using System;
using System.Windows.Forms;

namespace TitleEditorCS
{
    public partial class ScreenForm : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        public ScreenForm()
        {
            InitializeComponent();
            
            // With auto-size and docking off, Left and Top set in PanelResized stay as set.
            screenControl1.AutoSize = false;
            screenControl1.Dock = DockStyle.None;
            panel1.AutoSize = false;
            panel1.Dock = DockStyle.Fill;

            // Scroll extent follows the zoomed screen, so scrollbars are only needed once the
            // panel is smaller than it.
            panel1.AutoScrollMinSize = screenControl1.ZoomedSize;
            screenControl1.Size = screenControl1.ZoomedSize;   // the kept display settings

            ProjectConfig.ScreenSizeChangedEvent += new ProjectConfig.ScreenSizeChangedHandle(ProjectConfig_ScreenSizeChangedEvent);
        }

        void ProjectConfig_ScreenSizeChangedEvent(object sender, ProjectConfig.ScreenSizeChangedEventArgs e)
        {
            // Fires when the screen settings are changed
            panel1.AutoScrollMinSize = screenControl1.ZoomedSize;

            // Minimized windows are not re-laid out
            if (WindowState != FormWindowState.Minimized)
            {
                PanelResized();
            }
        }

        public ScreenControl ScreenControl
        {
            get { return screenControl1; }
        }

        private void panel1_Resize(object sender, EventArgs e)
        {
        }

        private void panel1_SizeChanged(object sender, EventArgs e)
        {
            // Fires when docked, undocked, or resized
            if (WindowState != FormWindowState.Minimized)
            {
                PanelResized();
            }
        }

        private void PanelResized()
        {
            // Each axis is handled on its own; for example a client width of 900 with a zoomed
            // width of 720 gives Left = 90.
            if ((panel1.ClientSize.Width - screenControl1.ZoomedSize.Width) > 0)
            {
                panel1.HorizontalScroll.Visible = false;
                screenControl1.Left = (panel1.ClientSize.Width - screenControl1.ZoomedSize.Width) / 2;
            }
            else
            {
                if (screenControl1.Left != 0)
                {
                    // Scrolling starts from the screen's left edge once it no longer fits.
                    screenControl1.Left = 0;
                }
                panel1.HorizontalScroll.Visible = true;
            }

            if ((panel1.ClientSize.Height - screenControl1.ZoomedSize.Height) > 0)
            {
                panel1.VerticalScroll.Visible = false;
                // Same rule vertically: a 600-high client with a zoomed height of 576 gives Top =
                // 12, and integer division drops any odd pixel.
                screenControl1.Top = (panel1.ClientSize.Height - screenControl1.ZoomedSize.Height) / 2;
            }
            else
            {
                if (screenControl1.Top != 0)
                {
                    screenControl1.Top = 0;
                }
                panel1.VerticalScroll.Visible = true;
            }
        }

        private void panel1_Move(object sender, EventArgs e)
        {

        }

        private void screenControl1_LocationChanged(object sender, EventArgs e)
        {
        }
    }
}
