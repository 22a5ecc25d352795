using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LiveSettingsControl;
using LiveSettingsEditor.Properties;

namespace LiveSettingsEditor
{
  partial class MainForm
  {
    private IContainer components = null;

    private LiveSettingsCtrl lsControl;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem fileToolStripMenuItem;
    private ToolStripMenuItem helpToolStripMenuItem;
    private ToolStripMenuItem languageToolStripMenuItem;
    private ToolStripMenuItem englishToolStripMenuItem;
    private ToolStripMenuItem russianToolStripMenuItem;
    private ToolStripMenuItem aboutToolStripMenuItem;
    private ToolStripMenuItem toolsToolStripMenuItem;
    private ToolStripMenuItem parametersToolStripMenuItem;
    private ToolStripMenuItem colorsToolStripMenuItem;
    private ToolStripMenuItem openToolStripMenuItem;
    private ToolStripMenuItem saveToolStripMenuItem;
    private ToolStripMenuItem saveAsToolStripMenuItem;
    private ToolStripMenuItem newToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem recentFilesToolStripMenuItem;
    private ToolStripMenuItem recentItemToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripMenuItem exitToolStripMenuItem;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
      this.menuStrip1 = new MenuStrip();
      this.fileToolStripMenuItem = new ToolStripMenuItem();
      this.newToolStripMenuItem = new ToolStripMenuItem();
      this.openToolStripMenuItem = new ToolStripMenuItem();
      this.saveToolStripMenuItem = new ToolStripMenuItem();
      this.saveAsToolStripMenuItem = new ToolStripMenuItem();
      this.toolStripSeparator1 = new ToolStripSeparator();
      this.recentFilesToolStripMenuItem = new ToolStripMenuItem();
      this.recentItemToolStripMenuItem = new ToolStripMenuItem();
      this.toolStripSeparator2 = new ToolStripSeparator();
      this.exitToolStripMenuItem = new ToolStripMenuItem();
      this.toolsToolStripMenuItem = new ToolStripMenuItem();
      this.parametersToolStripMenuItem = new ToolStripMenuItem();
      this.colorsToolStripMenuItem = new ToolStripMenuItem();
      this.helpToolStripMenuItem = new ToolStripMenuItem();
      this.languageToolStripMenuItem = new ToolStripMenuItem();
      this.englishToolStripMenuItem = new ToolStripMenuItem();
      this.russianToolStripMenuItem = new ToolStripMenuItem();
      this.aboutToolStripMenuItem = new ToolStripMenuItem();
      this.lsControl = new LiveSettingsCtrl();
      this.menuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // menuStrip1
      // 
      resources.ApplyResources(this.menuStrip1, "menuStrip1");
      this.menuStrip1.Items.AddRange(new ToolStripItem[] {
        this.fileToolStripMenuItem,
        this.toolsToolStripMenuItem,
        this.helpToolStripMenuItem});
      this.menuStrip1.Name = "menuStrip1";
      // 
      // fileToolStripMenuItem
      // 
      resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
      this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        this.newToolStripMenuItem,
        this.openToolStripMenuItem,
        this.saveToolStripMenuItem,
        this.saveAsToolStripMenuItem,
        this.toolStripSeparator1,
        this.recentFilesToolStripMenuItem,
        this.toolStripSeparator2,
        this.exitToolStripMenuItem});
      this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
      // 
      // newToolStripMenuItem
      // 
      resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");
      this.newToolStripMenuItem.Image = Resources.NewDocument;
      this.newToolStripMenuItem.Name = "newToolStripMenuItem";
      this.newToolStripMenuItem.Click += new EventHandler(this.newToolStripMenuItem_Click);
      // 
      // openToolStripMenuItem
      // 
      resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
      this.openToolStripMenuItem.Image = Resources.OpenDocument;
      this.openToolStripMenuItem.Name = "openToolStripMenuItem";
      this.openToolStripMenuItem.Click += new EventHandler(this.openToolStripMenuItem_Click);
      // 
      // saveToolStripMenuItem
      // 
      resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
      this.saveToolStripMenuItem.Image = Resources.SaveDocument;
      this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
      this.saveToolStripMenuItem.Click += new EventHandler(this.saveToolStripMenuItem_Click);
      // 
      // saveAsToolStripMenuItem
      // 
      resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
      this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
      this.saveAsToolStripMenuItem.Click += new EventHandler(this.saveAsToolStripMenuItem_Click);
      // 
      // toolStripSeparator1
      // 
      resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      // 
      // recentFilesToolStripMenuItem
      // 
      resources.ApplyResources(this.recentFilesToolStripMenuItem, "recentFilesToolStripMenuItem");
      this.recentFilesToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        this.recentItemToolStripMenuItem});
      this.recentFilesToolStripMenuItem.Name = "recentFilesToolStripMenuItem";
      this.recentFilesToolStripMenuItem.DropDownOpening += new EventHandler(this.recentFilesToolStripMenuItem_DropDownOpening);
      // 
      // recentItemToolStripMenuItem
      // 
      resources.ApplyResources(this.recentItemToolStripMenuItem, "recentItemToolStripMenuItem");
      this.recentItemToolStripMenuItem.Name = "recentItemToolStripMenuItem";
      this.recentItemToolStripMenuItem.Click += new EventHandler(this.recentItemToolStripMenuItem_Click);
      // 
      // toolStripSeparator2
      // 
      resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      // 
      // exitToolStripMenuItem
      // 
      resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
      this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
      this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
      // 
      // toolsToolStripMenuItem
      // 
      resources.ApplyResources(this.toolsToolStripMenuItem, "toolsToolStripMenuItem");
      this.toolsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        this.parametersToolStripMenuItem,
        this.colorsToolStripMenuItem});
      this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
      // 
      // parametersToolStripMenuItem
      // 
      resources.ApplyResources(this.parametersToolStripMenuItem, "parametersToolStripMenuItem");
      this.parametersToolStripMenuItem.Name = "parametersToolStripMenuItem";
      this.parametersToolStripMenuItem.Click += new EventHandler(this.parametersToolStripMenuItem_Click_1);
      // 
      // colorsToolStripMenuItem
      // 
      resources.ApplyResources(this.colorsToolStripMenuItem, "colorsToolStripMenuItem");
      this.colorsToolStripMenuItem.Name = "colorsToolStripMenuItem";
      this.colorsToolStripMenuItem.Click += new EventHandler(this.colorsToolStripMenuItem_Click);
      // 
      // helpToolStripMenuItem
      // 
      resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
      this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        this.languageToolStripMenuItem,
        this.aboutToolStripMenuItem});
      this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
      // 
      // languageToolStripMenuItem
      // 
      resources.ApplyResources(this.languageToolStripMenuItem, "languageToolStripMenuItem");
      this.languageToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        this.englishToolStripMenuItem,
        this.russianToolStripMenuItem});
      this.languageToolStripMenuItem.Name = "languageToolStripMenuItem";
      // 
      // englishToolStripMenuItem
      // 
      resources.ApplyResources(this.englishToolStripMenuItem, "englishToolStripMenuItem");
      this.englishToolStripMenuItem.Name = "englishToolStripMenuItem";
      this.englishToolStripMenuItem.Click += new EventHandler(this.btEn_Click);
      // 
      // russianToolStripMenuItem
      // 
      resources.ApplyResources(this.russianToolStripMenuItem, "russianToolStripMenuItem");
      this.russianToolStripMenuItem.Name = "russianToolStripMenuItem";
      this.russianToolStripMenuItem.Click += new EventHandler(this.btRu_Click);
      // 
      // aboutToolStripMenuItem
      // 
      resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
      this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
      this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
      // 
      // lsControl
      // 
      resources.ApplyResources(this.lsControl, "lsControl");
      this.lsControl.DestinationColor = Color.FromArgb(127, 255, 0, 0);
      this.lsControl.DestUpdateMode = default(DestinationUpdateMode);
      this.lsControl.Duration = 0;
      this.lsControl.FrameRate = 25;
      this.lsControl.Name = "lsControl";
      this.lsControl.PreviewShowRegion = true;
      this.lsControl.PreviewSkipFrames = false;
      this.lsControl.RegionColor = Color.FromArgb(127, 0, 128, 0);
      this.lsControl.RegionRectangle = new Rectangle(30, 80, 300, 100);
      this.lsControl.ScreenColor = Color.DarkSlateGray;
      this.lsControl.ScreenSize = new Size(400, 300);
      // 
      // MainForm
      // 
      this.AutoScaleMode = AutoScaleMode.None;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.lsControl);
      this.Controls.Add(this.menuStrip1);
      this.MainMenuStrip = this.menuStrip1;
      this.Name = "MainForm";
      this.Load += new EventHandler(this.MainForm_Load);
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
