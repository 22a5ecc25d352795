/*
 * Shows the installed title element types as buttons in a dockable tool window and reports which
 * type the user picks. FillElements runs once, on Load or lazily from
 * FindRegionImageIndexFromClsid, and builds one button per entry of
 * TitleProjectBase.ElementsClsids. Each button's name, description and 16x16 icon come from a
 * Config.InstalledElement, which is reused from Config when clsid and wrapper match, or else built
 * by creating the COM object (directly or through a wrapper), reading its data, releasing it and
 * caching the result. All buttons are then given the size of the largest, and the layout follows
 * the dock state. Clicking a button checks only that button and raises TitleElementSelectionEvent
 * with its clsid and image index.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using LogotypeLib;
using PritaRo;

namespace TitleEditorCS
{
    public class TypesForm : ToolWindow
    {
        /// <summary>
        /// Stays empty until FillElements measures the buttons; ResizeStrip and the auto-hide
        /// branches skip their sizing while it is empty.
        /// </summary>
        Size ButtonSize = new Size(0, 0);
        /// <summary>
        /// Blocks a nested ResizeStrip while one is already running from typesForm_SizeChanged.
        /// </summary>
        bool _reenter = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip elementsToolStrip;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.Panel panel1;

        public TypesForm()
        {
            InitializeComponent();
            // Removes the designer's toolStripButton1, so an empty Items collection means "not
            // filled yet" to FillElements and FindRegionImageIndexFromClsid.
            elementsToolStrip.Items.Clear();
            InitializeTableLayoutSettings();
        }

        /// <summary>
        /// Must be set before FillElements runs, because CreateElementButton adds each icon to this
        /// list and stores the returned index.
        /// </summary>
        public ImageList ImageList
        {
            set { elementsToolStrip.ImageList = value; }
        }


        private void InitializeTableLayoutSettings()
        {
        }

        #region Element creation
        /// <summary>
        /// With an empty wrapper the class is created directly from clsid; otherwise CreateWrapper
        /// builds it. Creation exceptions propagate to the caller. A result that is not
        /// ISLTMTitleDesign is released and null is returned.
        /// </summary>
        object CreateElement(Guid clsid, Guid wrapper)
        {
            object obj = null;
            if (Guid.Empty == wrapper)
            {
                try
                {
                    obj = ComRegistry.ClassRegistry.CreateInstance(clsid);
                    if (obj is ISLTMTitleLangId)
                    {
                        ISLTMTitleLangId titleLangId = (ISLTMTitleLangId)obj;
                        // Passes the current UI culture's LCID, e.g. 1049 for ru-RU, as a ushort.
                        titleLangId.SetLangId((ushort)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID);
                    }
                }
                catch
                {
                    throw;
                }
            }
            else
                obj = CreateWrapper(wrapper, clsid);

            if (!(obj is ISLTMTitleDesign))
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(obj)) System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }

            return obj;
        }
        /// <summary>
        /// ISLTMTitleWrapper is tested first, so an object that implements both interfaces gets the
        /// Init overload without a language id. Any other object is released and null is returned.
        /// </summary>
        object CreateWrapper(Guid wrapper, Guid clsid)
        {
            object obj = ComRegistry.ClassRegistry.CreateInstance(wrapper);
            if (obj is ISLTMTitleWrapper)
            {
                ISLTMTitleWrapper titleInterface = (ISLTMTitleWrapper)obj;
                tagSIZE tagSize = new tagSIZE();
                titleInterface.Init(tagSize, null, 1, ref clsid);
                titleInterface = null;
            }
            else if (obj is ISLTMTitleWrapper2)
            {
                ISLTMTitleWrapper2 titleInterface = (ISLTMTitleWrapper2)obj;
                tagSIZE tagSize = new tagSIZE();
                titleInterface.Init(tagSize, null, 1, ref clsid, (ushort)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID);
                titleInterface = null;
            }
            else
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(obj)) System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }

            return obj;
        }

        /// <summary>
        /// Exceptions while scanning the cache are swallowed and count as "not cached". A cached
        /// entry whose wrapper differs is removed and rebuilt. If CreateElement returns null,
        /// reading designInterface.name throws; FillElements catches that and skips the element.
        /// </summary>
        Config.InstalledElement Create(Guid clsid, Guid wrapper)
        {
            Config.InstalledElement element = null;
            try
            {
                foreach (Config.InstalledElement el in Config.Instance.InstalledElements)
                {
                    if (el.Element == clsid)
                    {
                        element = el;
                        break;
                    }
                }
            }
            catch { }

            if (element != null)
            {
                if (element.Wrapper == wrapper)
                    return element;
                else
                {
                    Config.Instance.RemoveInstalledElement(clsid);
                    element = null;
                }
            }

            object obj = CreateElement(clsid, wrapper);
            ISLTMTitleDesign designInterface = (ISLTMTitleDesign)obj;
            // This blank transparent bitmap stays as the icon when the object lacks
            // ISLTMTitleIcons.
            Bitmap bitmap = new Bitmap(16, 16, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            if (obj is ISLTMTitleIcons)
            {
                ISLTMTitleIcons icons = (ISLTMTitleIcons)obj;
                try
                {
                    LogotypeLib.SLTMSmallIcon icon = new LogotypeLib.SLTMSmallIcon();
                    // Locks the pixels so that icon.aIcon points at Scan0 and GetSmallIcon writes
                    // 16*16 = 256 32-bit pixels straight into the bitmap. Each row is 16*4 = 64
                    // bytes.
                    System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                        new Rectangle(0, 0, 16, 16),
                        System.Drawing.Imaging.ImageLockMode.ReadWrite,
                        System.Drawing.Imaging.PixelFormat.Format32bppArgb
                        );
                    try
                    {
                        icon.length = 16 * 16;
                        icon.aIcon = data.Scan0;
                        icons.GetSmallIcon(ref icon);
                    }
                    finally
                    {
                        // Unlocked in finally, before the bitmap is used anywhere else.
                        bitmap.UnlockBits(data);
                    }
                }
                catch
                {
                    // Any failure while reading the icon swaps in the TReg resource image.
                    bitmap = Properties.Resources.TReg;
                }
                icons = null;
            }
            element = new Config.InstalledElement(
                clsid, wrapper,
                bitmap,
                designInterface.name,
                designInterface.Description);
            designInterface = null;
            // Released only after name and description have been copied into element.
            if (System.Runtime.InteropServices.Marshal.IsComObject(obj)) System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
            obj = null;
            // Cached in Config, so later fills take the early return above.
            Config.Instance.AddInstalledElement(element);


            return element;
        }

        ToolStripButton CreateElementButton(Guid clsid, Guid wrapper)
        {
            Config.InstalledElement element = Create(clsid, wrapper);
            ToolStripButton button = new ToolStripButton(element.Name);
            // The top-left pixel is passed as the transparent color; the index returned by Add
            // becomes the button's ImageIndex.
            button.ImageIndex = this.elementsToolStrip.ImageList.Images.Add(element.Bitmap, element.Bitmap.GetPixel(0, 0));
            button.ToolTipText = element.Description;

            button.ImageScaling = ToolStripItemImageScaling.None;
            button.ImageAlign = ContentAlignment.MiddleLeft;
            button.TextAlign = ContentAlignment.MiddleLeft;
            button.Size = new System.Drawing.Size(130, 20);
            button.AutoSize = true;
            // A type with an empty name is labelled with its description.
            if (String.IsNullOrEmpty(button.Text))
                button.Text = button.ToolTipText;
            button.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            // The clsid in Tag is what button_Click and FindRegionImageIndexFromClsid read back.
            button.Tag = clsid;
            button.Click += new System.EventHandler(button_Click);
            return button;
        }

        private void button_Click(object sender, EventArgs e)
        {
            ToolStripButton button = sender as ToolStripButton;
            if(button == null)
                return;
            
            // Makes the buttons act as a radio group: only the clicked one stays checked.
            foreach (ToolStripButton b in this.elementsToolStrip.Items)
                b.Checked = sender.Equals(b);
            TitleElementSelectionEvent?.Invoke(sender, new TitleElementSelectionEventArg((Guid)button.Tag, button.ImageIndex));
        }

        #endregion

        #region TitleElementSelectionEvent
        public event TitleElementSelectionHandle TitleElementSelectionEvent;
        public class TitleElementSelectionEventArg : EventArgs
        {
            readonly Guid _guid = Guid.Empty;
            public Guid Guid { get { return _guid; } }

            readonly int _index = -1;
            public int Index { get { return _index; } }

            public TitleElementSelectionEventArg(Guid guid, int imageIndex)
            {
                _guid = guid;
                _index = imageIndex;
            }
        }
        public delegate void TitleElementSelectionHandle(object sender, TitleElementSelectionEventArg e);
        #endregion

        /// <summary>
        /// Returns the image index of the button whose clsid matches, filling the strip first if it
        /// is empty, or -1 when there is no match.
        /// </summary>
        public int FindRegionImageIndexFromClsid(Guid titleClsid)
        {
            if (elementsToolStrip.Items.Count == 0)
                FillElements();

            foreach (ToolStripButton button in this.elementsToolStrip.Items)
                if ((Guid)button.Tag == titleClsid)
                    return button.ImageIndex;

            return -1;
        }


        void FillElements()
        {
            // Guard so the strip is built only once.
            if (elementsToolStrip.Items.Count != 0)
                return;

            elementsToolStrip.SuspendLayout();
            System.Windows.Forms.Cursor cursor = Cursor.Current;
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            try
            {

                // Each element has its own try, so a failing element loses only its own button.
                foreach (TitleProjectBase.ElementClsid ecl in TitleProjectBase.ElementsClsids)
                    try
                    {
                        ToolStripButton button = CreateElementButton(ecl._element, ecl._wrapper);
                        elementsToolStrip.Items.Add(button);
                    }
                    catch (Exception)
                    {
                    }

                // Layout resumes before measuring, so the auto-sized widths reflect text and icon.
                // For example, buttons of 90x22 and 120x20 give 120x22 for all of them.
                elementsToolStrip.ResumeLayout();

                Size maxSize = new Size(0, 0);
                foreach (ToolStripItem button in elementsToolStrip.Items)
                {
                    maxSize.Width = Math.Max(maxSize.Width, button.Width);
                    maxSize.Height = Math.Max(maxSize.Height, button.Height);
                }
                ButtonSize = maxSize;

                foreach (ToolStripItem button in elementsToolStrip.Items)
                {
                    button.AutoSize = false;
                    button.Size = maxSize;
                }

                ResizeStrip();
                ResizeElementsToolBox();

                // The first button is shown checked at start without raising the event.
                if (elementsToolStrip.Items.Count > 0)
                    ((ToolStripButton)this.elementsToolStrip.Items[0]).Checked = true;
            }
            finally
            {
                // The cursor is restored even if building fails.
                Cursor.Current = cursor;
            }
        }

        private void TypesForm_Load(object sender, EventArgs e)
        {
            FillElements();
        }

        /// <summary>
        /// Docked and Document states use a left-to-right wrapping flow inside a top-left anchored
        /// panel that ResizeStrip sizes. Float and auto-hide states stack the buttons vertically in
        /// a panel that fills the window. In auto-hide the portion is one button width plus panel
        /// and item margins, padding and border (Width - ClientSize.Width).
        /// </summary>
        private void typesForm_DockStateChanged(object sender, EventArgs e)
        {


            SuspendLayout();

            elementsToolStrip.SuspendLayout();

            if (VisibleState == DockState.DockLeft ||
                VisibleState == DockState.DockRight ||
                VisibleState == DockState.DockTop ||
                VisibleState == DockState.DockBottom ||
                VisibleState == DockState.Document)
            {
                panel1.Dock = DockStyle.None;
                panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                elementsToolStrip.Dock = DockStyle.Fill;
                elementsToolStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
                // The cast succeeds because LayoutStyle was set to Flow on the line above.
                FlowLayoutSettings settings = elementsToolStrip.LayoutSettings as FlowLayoutSettings;
                settings.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
                settings.WrapContents = true;
            }

            else if (VisibleState == DockState.Float)
            {
                panel1.Dock = DockStyle.Fill;

                elementsToolStrip.Dock = DockStyle.Left;
                elementsToolStrip.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            }
            else if (VisibleState == DockState.DockLeftAutoHide || VisibleState == DockState.DockRightAutoHide)
            {
                if (!ButtonSize.IsEmpty)
                    this.AutoHidePortion = (ButtonSize.Width + panel1.Margin.Horizontal + elementsToolStrip.Items[0].Margin.Horizontal + Padding.Horizontal + (Width - ClientSize.Width));
                panel1.Dock = DockStyle.Fill;

                elementsToolStrip.Dock = DockStyle.Left;
                elementsToolStrip.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            }
            else if (VisibleState == DockState.DockBottomAutoHide || VisibleState == DockState.DockTopAutoHide)
            {
                if (!ButtonSize.IsEmpty)
                    this.AutoHidePortion = (ButtonSize.Width + panel1.Margin.Horizontal + elementsToolStrip.Items[0].Margin.Horizontal + Padding.Horizontal + (Width - ClientSize.Width));
                panel1.Dock = DockStyle.Fill;

                // Top and bottom auto-hide place the strip on the right rather than the left.
                elementsToolStrip.Dock = DockStyle.Right;
                elementsToolStrip.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            }

            elementsToolStrip.ResumeLayout();
            ResumeLayout();
        }

        public void ResizeElementsToolBox()
        {
        }

        /// <summary>
        /// For example, Width 300 and button width 120 give cx = 2 columns; 5 items then give cy =
        /// 3 rows. The panel becomes max(client width, 2*(120+margin)+1) wide and likewise tall, so
        /// it never shrinks below the client area. The column count uses Width, not ClientSize.
        /// </summary>
        private void ResizeStrip()
        {
            int itemsCount = elementsToolStrip.Items.Count;
            if (itemsCount == 0 || ButtonSize.IsEmpty)
                return;

            if (VisibleState == DockState.DockLeft ||
                VisibleState == DockState.DockRight ||
                VisibleState == DockState.DockTop ||
                VisibleState == DockState.DockBottom ||
                VisibleState == DockState.Document)
            {
                int cx = Math.Max(1, Width / ButtonSize.Width);
                int cy = Math.Max(1, itemsCount / cx + (itemsCount % cx != 0 ? 1 : 0));


                int w = ClientSize.Width;
                w = Math.Max(w, (cx * (ButtonSize.Width + elementsToolStrip.Items[0].Margin.Horizontal)) + 1);


                int h = ClientSize.Height;
                h = Math.Max(h, (cy * (ButtonSize.Height + elementsToolStrip.Items[0].Margin.Vertical)) + 1);


                panel1.Size = new Size(w, h);
            }
            else
                this.AutoHidePortion = (ButtonSize.Width +
                                        panel1.Margin.Horizontal +
                                        elementsToolStrip.Items[0].Margin.Horizontal + Padding.Horizontal +
                                        (Width - ClientSize.Width));
        }

        private void typesForm_Layout(object sender, LayoutEventArgs e)
        {
        }

        private void elementsToolStrip_SizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The _reenter flag resets in finally, so an exception in ResizeStrip cannot leave
        /// resizing blocked.
        /// </summary>
        private void typesForm_SizeChanged(object sender, EventArgs e)
        {
            if (_reenter)
                return;
            _reenter = true;
            try
            {
                ResizeStrip();
            }
            finally
            {
                _reenter = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer layout starts with one placeholder button, which the constructor clears.
        /// The window can float or dock left or right, and first appears auto-hidden on the left.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypesForm));
            this.elementsToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.elementsToolStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // elementsToolStrip
            // 
            resources.ApplyResources(this.elementsToolStrip, "elementsToolStrip");
            this.elementsToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.elementsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1});
            this.elementsToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.elementsToolStrip.Name = "elementsToolStrip";
            this.elementsToolStrip.Stretch = true;
            this.elementsToolStrip.SizeChanged += new System.EventHandler(this.elementsToolStrip_SizeChanged);
            // 
            // toolStripButton1
            // 
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.Margin = new System.Windows.Forms.Padding(0, 1, 0, 1);
            this.toolStripButton1.Name = "toolStripButton1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.elementsToolStrip);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // TypesForm
            // 
            this.AutoHidePortion = 130D;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel1);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "TypesForm";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockLeftAutoHide;
            this.DockStateChanged += new System.EventHandler(this.typesForm_DockStateChanged);
            this.Load += new System.EventHandler(this.TypesForm_Load);
            this.SizeChanged += new System.EventHandler(this.typesForm_SizeChanged);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.typesForm_Layout);
            this.elementsToolStrip.ResumeLayout(false);
            this.elementsToolStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
