/*
 * Hosts a dockable tool window holding a multi-select tree view, a toolbar and a context menu.
 * New-object, move-up and move-down clicks call Project directly, while cut, copy, delete,
 * select-all, load, save, script and template commands are raised as public events for the owner
 * to handle. Toolbar button states are refreshed from Project.UIFlags on every Application.Idle,
 * and context-menu item states are refreshed each time the menu opens. The constructor rescales
 * icon sizes once when the DPI scale differs from the one the form was designed at.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using ExtendedInterface.Windows.Forms;

namespace TitleEditorCS
{
	public partial class TreeForm : ToolWindow
	{
        private System.Windows.Forms.ToolStrip objectsToolStrip;
        private System.Windows.Forms.ToolStripButton newObjectToolStripButton;
        private System.Windows.Forms.ToolStripButton treeDeleteObjectToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripButton treeMoveUpToolStripButton;
        private System.Windows.Forms.ToolStripButton treeMoveDownToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripButton treeLoadTaskToolStripButton;
        private System.Windows.Forms.ToolStripButton treeSaveTaskToolStripButton;
        private ExtendedInterface.Windows.Forms.TreeViewMS treeViewMS1;
        /// <summary>
        /// State image list for the tree view; its images are resized by the constructor when the
        /// DPI scale changes.
        /// </summary>
        private System.Windows.Forms.ImageList imageListEye;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem createNewTitleObjectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveUpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveDownToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem cutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem loadTaskToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveTaskAsToolStripMenuItem;

        /// <summary>
        /// Returns the ratio of the current auto-scale dimensions to the designed 6x13 font size,
        /// for example (1.5, 1.5) when the current size is 9x19.5. A zero dimension leaves that
        /// axis at 1.0 so the division is skipped.
        /// </summary>
        private PointF GetDpiScale()
        {
            var oldSize = new SizeF(6, 13);
            SizeF curSize = CurrentAutoScaleDimensions;
            float fx = 1.0f, fy = 1.0f;

            if (curSize.Width != 0)
                fx = curSize.Width / oldSize.Width;

            if (curSize.Height != 0)
                fy = curSize.Height / oldSize.Height;

            return new PointF(fx, fy);
        }

        public TreeForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Rescaling is decided on X alone, within a 0.01 tolerance, but the new sizes use each
            // axis's own factor; at a scale of 1.5, icons become 24x24.
            PointF scale = GetDpiScale();

            if (Math.Abs(scale.X - 1.0f) > 0.01f)
            {
                // AutoSize is turned off and back on around the image-size change so the strip
                // lays itself out again at the new image size.
                contextMenuStrip1.AutoSize = false;
                contextMenuStrip1.ImageScalingSize = new Size((int)(16 * scale.X), (int)(16 * scale.Y));
                contextMenuStrip1.AutoSize = true;

                objectsToolStrip.AutoSize = false;
                objectsToolStrip.ImageScalingSize = new Size((int)(16 * scale.X), (int)(16 * scale.Y));
                objectsToolStrip.AutoSize = true;

                // Changing ImageSize on an ImageList discards its images, so they are copied out
                // first and re-added in the same order, keeping each state index pointing at the
                // same picture at the new size.
                var existingImages = new System.Collections.Generic.List<Image>();
                foreach (Image image in imageListEye.Images)
                    existingImages.Add(image);

                imageListEye.ImageSize = new Size((int)(16 * scale.X), (int)(16 * scale.Y));
                imageListEye.Images.Clear();
                imageListEye.Images.AddRange(existingImages.ToArray());
            }

            // From here on, UpdateUI runs whenever the message loop goes idle.
            Application.Idle += new EventHandler(Application_Idle);
		}

        /// <summary>
        /// Write-only; the assigned list is passed straight to the tree view and nothing is kept in
        /// this form.
        /// </summary>
        public ImageList ImageList
        {
            set
            {
                treeViewMS1.ImageList = value;
            }
        }

        /// <summary>
        /// Each button is enabled when its bit in Project.UIFlags is set; Load shares the
        /// UI_SAVETASK bit with Save. Delete is also held off while a node label is being edited.
        /// </summary>
        private void UpdateUI()
        {
            MainForm.UIFlags uiFlags = Project.UIFlags;
            treeSaveTaskToolStripButton.Enabled = ((uiFlags & MainForm.UIFlags.UI_SAVETASK) > 0);
            treeLoadTaskToolStripButton.Enabled = ((uiFlags & MainForm.UIFlags.UI_SAVETASK) > 0);
            treeDeleteObjectToolStripButton.Enabled = ((uiFlags & MainForm.UIFlags.UI_DELETEOBJ) > 0) && (_bDisableDelete == false);
            treeMoveUpToolStripButton.Enabled = ((uiFlags & MainForm.UIFlags.UI_MOVEOBJUP) > 0);
            treeMoveDownToolStripButton.Enabled = ((uiFlags & MainForm.UIFlags.UI_MOVEOBJDOWN) > 0);

            bool bScriptEnabled = false;
            try
            {
                // Registry.GetValue returns null when the key is absent, so the cast throws and
                // the empty catch leaves scripting disabled; a present key without the value
                // yields the default 0, which also disables it.
                bScriptEnabled = (int)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\BelnoTia\\FDTitle", "ScriptEnable", 0) != 0;
            }
            catch
            {
            }

            // The script button is hidden unless the registry value is nonzero, and only then is
            // its enabled state asked of Project.
            createScriptToolStripButton.Visible = bScriptEnabled;
            if (bScriptEnabled)
            {
                createScriptToolStripButton.Enabled = Project.IsObjectSelAndCanAddScript();
            }
        }

        /// <summary>
        /// Called on every idle cycle, so any exception from the state queries is dropped and the
        /// buttons keep their previous states.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            try
            {
                UpdateUI();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raised by the matching menu items and buttons; with no subscriber the click does
        /// nothing.
        /// </summary>
        public event EventHandler CutHandler;
        public event EventHandler CopyHandler;
        public event EventHandler DeleteHandler;
        public event EventHandler SelectAllHandler;
        public event EventHandler LoadTaskHandler;
        public event EventHandler SaveTaskHandler;
        public event EventHandler CreateScriptHandler;
        public event EventHandler ImportObjectTemplateHandler;
        public event EventHandler ExportObjectTemplateHandler;
        public event EventHandler UpdateScriptHandler;

        public ExtendedInterface.Windows.Forms.TreeViewMS TreeView
        {
            get { return treeViewMS1; }
        }

        private void miNewGroup_Click(object sender, EventArgs e)
        {
            Project.OnNewObject();
        }

        private void miMoveUp_Click(object sender, EventArgs e)
        {
            Project.OnMoveUp();
        }

        private void miMoveDown_Click(object sender, EventArgs e)
        {
            Project.OnMoveDown();
        }

        /// <summary>
        /// The save toolbar button and the "Save Task As" menu item both route here.
        /// </summary>
        private void miSaveTask_Click(object sender, EventArgs e)
        {
            // The delegate is copied to a local before the null check, so a subscriber removed in
            // between cannot cause a null call.
            EventHandler handler = SaveTaskHandler;
            if (handler != null)
                handler(sender, e);
        }

        private void miLoadTask_Click(object sender, EventArgs e)
        {
            EventHandler handler = LoadTaskHandler;
            if (handler != null)
                handler(sender, e);
        }

        private void treeView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                TreeNode node = treeViewMS1.GetNodeAt(e.X, e.Y);
                if (node == null)
                    return;

                if (treeViewMS1.SelectedNodes.Contains(node))
                    return;

                Project.OnSelChanged(node);
            }
        }

        /// <summary>
        /// True from the start of a label edit until it ends; while set, both delete controls stay
        /// disabled.
        /// </summary>
        protected bool _bDisableDelete;

        private void treeView1_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            _bDisableDelete = true;
        }

        private void treeView1_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            _bDisableDelete = false;
        }

        /// <summary>
        /// Runs before the menu shows. When the cursor is over no node it returns early, the menu
        /// still opens, and the items keep the states from the previous opening.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TreeNode node = treeViewMS1.GetNodeAt(treeViewMS1.PointToClient(Cursor.Position));
            if (node == null)
                return;

            // Right-clicking a node outside the current selection selects it first, so the flags
            // read below describe that node. Right-clicking inside a multi-selection keeps the
            // whole selection.
            if (treeViewMS1.SelectedNodes.Contains(node) == false)
                Project.OnSelChanged(node);

            MainForm.UIFlags uiFlags = Project.UIFlags;
            cutToolStripMenuItem.Enabled = ((uiFlags & MainForm.UIFlags.UI_CUT) > 0);
            copyToolStripMenuItem.Enabled = ((uiFlags & MainForm.UIFlags.UI_COPY) > 0);
            // Delete is enabled when either UI_DELETE or UI_DELETEOBJ is set, unlike the toolbar
            // delete button, which checks only UI_DELETEOBJ.
            deleteToolStripMenuItem.Enabled = ((uiFlags & (MainForm.UIFlags.UI_DELETE | MainForm.UIFlags.UI_DELETEOBJ)) > 0) && (_bDisableDelete == false);
            selectAllToolStripMenuItem.Enabled = ((uiFlags & MainForm.UIFlags.UI_ALL) > 0);
            moveUpToolStripMenuItem.Enabled = ((uiFlags & MainForm.UIFlags.UI_MOVEOBJUP) > 0);
            moveDownToolStripMenuItem.Enabled = ((uiFlags & MainForm.UIFlags.UI_MOVEOBJDOWN) > 0);
            saveTaskAsToolStripMenuItem.Enabled = ((uiFlags & MainForm.UIFlags.UI_SAVETASK) > 0);
            loadTaskToolStripMenuItem.Enabled = ((uiFlags & MainForm.UIFlags.UI_SAVETASK) > 0);

            // These two items are not driven by the flags; Project decides from the current
            // selection.
            exportObjectTemplateToolStripMenuItem.Enabled = Project.IsTitleObjectSelectedWithoutTask();
            updateScriptToolStripMenuItem.Enabled = Project.IsObjectSelAndScriptPresent();
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EventHandler handler = CutHandler;
            if (handler != null)
                handler(sender, e);
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EventHandler handler = CopyHandler;
            if (handler != null)
                handler(sender, e);
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EventHandler handler = DeleteHandler;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// The null-conditional invoke reads the delegate once, giving the same protection as the
        /// local copy used in the handlers above.
        /// </summary>
        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectAllHandler?.Invoke(sender, e);
        }

        private void createScriptToolStripButton_Click(object sender, EventArgs e)
        {
            CreateScriptHandler?.Invoke(sender, e);
        }

        private void importObjectTemplateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ImportObjectTemplateHandler?.Invoke(sender, e);
        }

        private void exportObjectTemplateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExportObjectTemplateHandler?.Invoke(sender, e);
        }

        private void updateScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UpdateScriptHandler?.Invoke(sender, e);
        }    
        private System.Windows.Forms.ToolStripMenuItem importObjectTemplateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportObjectTemplateToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton createScriptToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem updateScriptToolStripMenuItem;
    }
}
