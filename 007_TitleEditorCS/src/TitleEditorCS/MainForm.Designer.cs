namespace TitleEditorCS
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileMenu;
        private System.Windows.Forms.ToolStripMenuItem newMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem recentFilesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editMenu;
        private System.Windows.Forms.ToolStripMenuItem undoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem redoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectAllMenuItem;
        private System.Windows.Forms.ToolStripMenuItem previewMenuItem;
        private System.Windows.Forms.ToolStripButton previewButton;
        private System.Windows.Forms.ToolStripMenuItem languageMenu;
        private System.Windows.Forms.ToolStripMenuItem englishMenuItem;
        private System.Windows.Forms.ToolStripMenuItem russianMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpMenu;
        private System.Windows.Forms.ToolStripMenuItem aboutMenuItem;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ToolStripStatusLabel xyLabel;
        private System.Windows.Forms.ToolStripStatusLabel leftTopLabel;
        private System.Windows.Forms.ToolStripStatusLabel rightBottomLabel;
        private System.Windows.Forms.ToolStripStatusLabel sizeLabel;
        private System.Windows.Forms.ToolStripStatusLabel draftLabel;
        private WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel;
        private System.Windows.Forms.ImageList imageList;

        protected override void Dispose(bool disposing)
        {
            System.Windows.Forms.Application.Idle -= new System.EventHandler(Application_Idle);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static System.Windows.Forms.ToolStripMenuItem MenuItem(string text, System.Drawing.Image image, System.Windows.Forms.Keys keys, System.EventHandler click)
        {
            System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem(text, image, click);
            item.ShortcutKeys = keys;
            return item;
        }

        private static System.Windows.Forms.ToolStripButton Button(System.Windows.Forms.ToolStripMenuItem item)
        {
            System.Windows.Forms.ToolStripButton button = new System.Windows.Forms.ToolStripButton(item.Text.Replace("&", ""), item.Image);
            button.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            button.Click += delegate { item.PerformClick(); };
            return button;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            TitleEditorCS.Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            this.newMenuItem = MenuItem("&New", Properties.Resources.NewDocumentHS, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N, this.newMenuItem_Click);
            this.openMenuItem = MenuItem("&Open...", Properties.Resources.openHS, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O, this.openMenuItem_Click);
            this.saveMenuItem = MenuItem("&Save", Properties.Resources.saveHS, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S, this.saveMenuItem_Click);
            this.saveAsMenuItem = MenuItem("Save &As...", null, System.Windows.Forms.Keys.None, this.saveAsMenuItem_Click);
            this.recentFilesMenuItem = MenuItem(Properties.Resources.RecentFiles, null, System.Windows.Forms.Keys.None, null);
            this.recentFilesMenuItem.DropDownItems.Add(Properties.Resources.RecentFilesNone);
            this.recentFilesMenuItem.DropDownOpening += new System.EventHandler(this.recentFilesMenuItem_DropDownOpening);
            this.exitMenuItem = MenuItem("E&xit", null, System.Windows.Forms.Keys.None, this.exitMenuItem_Click);
            this.fileMenu = new System.Windows.Forms.ToolStripMenuItem("&File");
            this.fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.newMenuItem, this.openMenuItem, this.saveMenuItem, this.saveAsMenuItem,
                new System.Windows.Forms.ToolStripSeparator(), this.recentFilesMenuItem,
                new System.Windows.Forms.ToolStripSeparator(), this.exitMenuItem });

            this.undoMenuItem = MenuItem("&Undo", Properties.Resources.Edit_UndoHS, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z, this.undoMenuItem_Click);
            this.redoMenuItem = MenuItem("&Redo", Properties.Resources.Edit_RedoHS, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Y, this.redoMenuItem_Click);
            this.cutMenuItem = MenuItem("Cu&t", Properties.Resources.CutHS, System.Windows.Forms.Keys.None, this.cutMenuItem_Click);
            this.copyMenuItem = MenuItem("&Copy", Properties.Resources.CopyHS, System.Windows.Forms.Keys.None, this.copyMenuItem_Click);
            this.pasteMenuItem = MenuItem("&Paste", Properties.Resources.PasteHS, System.Windows.Forms.Keys.None, this.pasteMenuItem_Click);
            this.deleteMenuItem = MenuItem("&Delete", Properties.Resources.DeleteHS, System.Windows.Forms.Keys.None, this.deleteMenuItem_Click);
            this.selectAllMenuItem = MenuItem("Select &All", null, System.Windows.Forms.Keys.None, this.selectAllMenuItem_Click);
            this.previewMenuItem = MenuItem("Pre&view", Properties.Resources.StartPreview, System.Windows.Forms.Keys.F5, this.previewMenuItem_Click);
            this.editMenu = new System.Windows.Forms.ToolStripMenuItem("&Edit");
            this.editMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.undoMenuItem, this.redoMenuItem, new System.Windows.Forms.ToolStripSeparator(),
                this.cutMenuItem, this.copyMenuItem, this.pasteMenuItem, this.deleteMenuItem,
                new System.Windows.Forms.ToolStripSeparator(), this.selectAllMenuItem,
                new System.Windows.Forms.ToolStripSeparator(), this.previewMenuItem });
            this.editMenu.DropDownOpening += new System.EventHandler(this.editMenu_DropDownOpening);

            this.englishMenuItem = MenuItem(Properties.Resources.SwitchToEnglish, Properties.Resources.USA, System.Windows.Forms.Keys.None, this.languageMenuItem_Click);
            this.englishMenuItem.Tag = UILanguage.English;
            this.russianMenuItem = MenuItem(Properties.Resources.SwitchToRussian, Properties.Resources.Rus, System.Windows.Forms.Keys.None, this.languageMenuItem_Click);
            this.russianMenuItem.Tag = UILanguage.Russian;
            this.languageMenu = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.UILanguage);
            this.languageMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.englishMenuItem, this.russianMenuItem });
            this.languageMenu.DropDownOpening += new System.EventHandler(this.languageMenu_DropDownOpening);

            this.aboutMenuItem = MenuItem("&About...", Properties.Resources.About, System.Windows.Forms.Keys.None, this.aboutMenuItem_Click);
            this.helpMenu = new System.Windows.Forms.ToolStripMenuItem("&Help");
            this.helpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.aboutMenuItem });

            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.fileMenu, this.editMenu, this.languageMenu, this.helpMenu });

            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                Button(this.newMenuItem), Button(this.openMenuItem), Button(this.saveMenuItem), new System.Windows.Forms.ToolStripSeparator(),
                Button(this.cutMenuItem), Button(this.copyMenuItem), Button(this.pasteMenuItem), Button(this.deleteMenuItem), new System.Windows.Forms.ToolStripSeparator(),
                Button(this.undoMenuItem), Button(this.redoMenuItem), new System.Windows.Forms.ToolStripSeparator(),
                this.previewButton = Button(this.previewMenuItem) });

            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel(Properties.Resources.Ready);
            this.statusLabel.Spring = true;
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.xyLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.leftTopLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.rightBottomLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.sizeLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.draftLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.statusLabel, this.xyLabel, this.leftTopLabel, this.rightBottomLabel, this.sizeLabel, this.draftLabel });

            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.Images.Add("TProj", Properties.Resources.TProj);
            this.imageList.Images.Add("TObj", Properties.Resources.TObj);
            this.imageList.Images.Add("TReg", Properties.Resources.TReg);

            this.dockPanel = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            this.dockPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockPanel.DocumentStyle = WeifenLuo.WinFormsUI.Docking.DocumentStyle.DockingWindow;
            this.dockPanel.Theme = new DockPanelTheme.PlainTheme();

            this.SuspendLayout();
            this.Controls.Add(this.dockPanel);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.statusStrip);
            this.MainMenuStrip = this.menuStrip;
            this.IsMdiContainer = true;
            this.ClientSize = new System.Drawing.Size(1200, 800);
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = Properties.Resources.FDTitleDesigner;
            this.Name = "MainForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
