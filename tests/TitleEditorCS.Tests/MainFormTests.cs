/*
 * Exercises the editor's main window end to end. Each test builds a fresh MainForm through
 * Ui.NewForm after the constructor has reset the settings folder, then drives it through menu
 * handlers, the property grid and private fields reached by name. Modal questions are answered in
 * advance with ModalAnswer, and its All text is checked for what the dialog said. Tests that need
 * another command line rewrite the runtime's stored arguments with mono_runtime_set_main_args and
 * put the real ones back afterwards, so later tests see the normal command line.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EStandard = ExtendedInterface.TV.EStandard;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using PritaRo;
using TitleEditorCS;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace TitleEditorCS.Tests
{
  /// <summary>The editor's jobs through MainForm and TitleProjectDesign as Program.Main joins them.</summary>
  public class MainFormTests
  {
    /// <summary>
    /// AddRegion sets RegionGuid to this value before each CreateRegion, so every region it makes
    /// is of this one type.
    /// </summary>
    static readonly Guid TextElement = new Guid("7B1C4A8E-2F36-4D59-9E0A-C3B5D1F28A64");

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with empty settings and no
    /// static event handlers left over from earlier forms.
    /// </summary>
    public MainFormTests() { Ui.ResetSettings(); }

    static TitleRegion AddRegion(TitleProjectDesign project, Rectangle rect)
    {
      project.RegionGuid = TextElement;
      project.CreateRegion(rect);
      // The region just created is the last entry of the selection, so that entry is returned.
      return (TitleRegion)project.SelectedRegions[project.SelectedRegions.Count - 1];
    }

    static PropertyDescriptor GridProperty(MainForm form, string name, out object component)
    {
      // Reads whatever the grid shows right now. The component is handed back so the caller can
      // call SetValue on the same object the descriptor came from; an unknown name gives a null
      // descriptor.
      component = ((PropertyGrid)Ui.Get(form, "propertyGrid")).SelectedObject;
      return TypeDescriptor.GetProperties(component)[name];
    }

    [Fact]
    public void StartShowsTheDockedWindowsAndAnUntitledProject()
    {
      using (MainForm form = Ui.NewForm())
      {
        var dock = (DockPanel)Ui.Get(form, "dockPanel");
        foreach (string name in new[] { "screenForm", "treeForm", "typesForm", "propertiesForm" })
        {
          var content = (DockContent)Ui.Get(form, name);
          Assert.Same(dock, content.DockPanel);
          Assert.True(content.Visible, name);
        }
        Assert.Equal(DockState.Document, ((DockContent)Ui.Get(form, "screenForm")).DockState);

        TitleProjectDesign project = form.Project;
        // A new project holds exactly one object.
        Assert.Single(project.Items);
        Assert.StartsWith(project.GetDefaultName(), project.TreeNode.Text);
        Assert.Contains(project.TreeNode.Text, form.Text);
        Assert.Same(project.TreeNode, ((TreeForm)Ui.Get(form, "treeForm")).TreeView.Nodes[0]);
        // The grid shows the project settings inside a display-name wrapper; Unwrap returns the
        // ProjectConfig singleton itself.
        Assert.Same(ProjectConfig.Instance, ((PropDispNameWrapper)((PropertyGrid)Ui.Get(form, "propertyGrid")).SelectedObject).Unwrap);
      }
    }

    [Fact]
    public void SaveOpenRecentFilesAndTheUnsavedChangesQuestion()
    {
      string file = Path.Combine(Ui.TempDir(), "two.tpj");
      using (MainForm form = Ui.NewForm())
      {
        TitleProjectDesign project = form.Project;
        project.OnNewObject();
        string name = AddRegion(project, new Rectangle(64, 48, 200, 80)).Name;
        project.FileName = file;
        Ui.Click(form, "saveMenuItem_Click");

        byte[] bytes = File.ReadAllBytes(file);
        // 0xFF 0xFE is the UTF-16 little-endian byte order mark, which matches the
        // Encoding.Unicode decode on the next line.
        Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2).ToArray());
        // The root element records two objects: the starting one plus the one added by
        // OnNewObject.
        Assert.Contains("<TitleProject count=\"2\"", System.Text.Encoding.Unicode.GetString(bytes));
        Assert.False(project.Draft);
        Assert.Equal(file, Config.Instance.RecentFiles[0]);

        // Unsaved changes: closing asks first, and Cancel keeps the window; New with No drops them.
        project.Draft = true;
        using (var answer = new ModalAnswer(DialogResult.Cancel))
        {
          // Cancel on the unsaved-changes question stops the close, and the question names the
          // file.
          form.Close();
          Assert.Contains("two.tpj", answer.All);
        }
        Assert.False(form.IsDisposed);
        using (new ModalAnswer(DialogResult.No))
        {
          Ui.Click(form, "newMenuItem_Click");
        }
        // Answering No discards the changes, and New leaves a single object again.
        Assert.Single(project.Items);

        var recent = (ToolStripMenuItem)Ui.Get(form, "recentFilesMenuItem");
        // The recent-files entries are raised from DropDownOpening by hand before the first entry
        // is clicked, since a menu opened in code would not raise it.
        Ui.Call(form, "recentFilesMenuItem_DropDownOpening", recent, EventArgs.Empty);
        recent.DropDownItems[0].PerformClick();

        Assert.Equal(2, project.Items.Count);
        Assert.Equal(file, project.FileName);
        // The region lies in the second object, the one OnNewObject added, and comes back with its
        // name and rectangle.
        TitleRegion loaded = (TitleRegion)project.Items[1].Items.Cast<TitleRegionBase>().Single();
        Assert.Equal(name, loaded.Name);
        Assert.Equal(new Rectangle(64, 48, 200, 80), loaded.Rect);
        Assert.Contains("two.tpj", form.Text);
      }
    }

    [Fact]
    public void DisplaySettingsChangeTheScreenAndASizeTheRegionsDontFitIsRefused()
    {
      using (MainForm form = Ui.NewForm())
      {
        ScreenControl screen = form.Project.ScreenControl;
        object settings;
        GridProperty(form, "Standard", out settings).SetValue(settings, EStandard.NTSC720x480);
        Assert.Equal(new Size(720, 480), screen.Size);
        // 30000 / 1001 is about 29.970, the NTSC frame rate; the comparison is to 3 decimal
        // places.
        Assert.Equal(30000.0 / 1001, form.Project.FrameRate, 3);

        GridProperty(form, "ScreenZoom", out settings).SetValue(settings, ProjectConfig.EScreenZoom.Zoom1x2);
        // Zoom1x2 halves the 720×480 screen to 360×240.
        Assert.Equal(new Size(360, 240), screen.Size);

        GridProperty(form, "Standard", out settings).SetValue(settings, EStandard.PAL720x576);
        // A region at y 496 with height 64 ends at 560. That fits the 576 lines of PAL but not the
        // 480 lines of NTSC.
        AddRegion(form.Project, new Rectangle(64, 496, 200, 64));
        // Clearing the selection puts the project settings back in the grid, so Standard is looked
        // up there rather than on the region.
        form.Project.OnSelChanged((TitleRegion)null);
        GridProperty(form, "Standard", out settings);
        Assert.ThrowsAny<Exception>(() => GridProperty(form, "Standard", out settings).SetValue(settings, EStandard.NTSC720x480));
        // The refused switch leaves the screen at PAL's 720×576.
        Assert.Equal(new Size(720, 576), ProjectConfig.Instance.ScreenSize);
      }
    }

    [Fact]
    public void SettingsAreKeptBetweenRunsAndANewLanguageAsksToRestart()
    {
      using (MainForm form = Ui.NewForm())
      {
        form.Bounds = new Rectangle(30, 40, 900, 700);
        Config.Instance.AddRecentFile("/tmp/kept.tpj");
        using (var answer = new ModalAnswer(DialogResult.No))
        {
          // Answering No to the restart question keeps the editor running, yet the choice of
          // language is still saved, as the reloaded config shows.
          Ui.Call(form, "languageMenuItem_Click", Ui.Get(form, "russianMenuItem"), EventArgs.Empty);
          Assert.Contains("Restart", answer.All);
        }
        // Closing stores the window bounds and the dock layout, which the reloaded config and the
        // next form read back.
        form.Close();
      }
      Assert.True(File.Exists(Config.GetConfigName(false)));

      Config.Reload();
      Config config = Config.Instance;
      Assert.Equal(UILanguage.Russian, config.UILanguage);
      Assert.Equal("/tmp/kept.tpj", config.RecentFiles[0]);
      Assert.NotEmpty(config.DockLayoutBin);
      using (MainForm form = Ui.NewForm())
      {
        // The 900×700 bounds set before closing come back as the new window's size.
        Assert.Equal(new Size(900, 700), form.Size);
        Assert.Equal(DockState.Document, ((DockContent)Ui.Get(form, "screenForm")).DockState);
      }
    }

    [Fact]
    public void AboutShowsTheNameVersionAndCopyright()
    {
      using (MainForm form = Ui.NewForm())
      using (var answer = new ModalAnswer(DialogResult.OK))
      {
        Ui.Click(form, "aboutMenuItem_Click");
        Assert.Contains("FDTitleDesigner", answer.All);
        Assert.Contains(Application.ProductVersion, answer.All);
        Assert.Contains("BelnoTia", answer.All);
      }
    }

    [Fact]
    public void TheStateSavedForARestartComesBackFromTheClipboardOrAnEmptyProjectStarts()
    {
      using (MainForm form = Ui.NewForm())
      {
        TitleProjectDesign project = form.Project;
        project.OnNewObject();
        project.Items[1].Name = "Second";
        // The project with its renamed second object goes to the clipboard, where a start with
        // -restart reads it back.
        project.SaveStateToClipboard();
      }
      ProjectConfig.NewProjectConfig(new ProjectConfig());   // the restarted editor is a new process
      string[] args = Environment.GetCommandLineArgs();
      mono_runtime_set_main_args(2, new[] { args[0], "-restart" });   // its command line, as MainForm.Restart gives it
      try
      {
        using (MainForm form = Ui.NewForm())   // its start reads the command line (ParseCommandLine)
        {
          Assert.Equal(2, form.Project.Items.Count);
          Assert.Equal("Second", form.Project.Items[1].Name);
        }
        Clipboard.Clear();   // nothing kept: an empty project
        using (MainForm form = Ui.NewForm())
        {
          Assert.Single(form.Project.Items);
        }
      }
      finally { mono_runtime_set_main_args(args.Length, args); }
    }

    [Fact]
    public void TheHelpsOkEndsTheProgram()
    {
      string[] args = Environment.GetCommandLineArgs();
      // With /? the entry point shows its help dialog, and that dialog's OK is expected to end the
      // program.
      mono_runtime_set_main_args(2, new[] { args[0], "/?" });
      bool ended = true;
      Exception error = null;
      // Main runs on a thread of its own, so the guard below can cut off a message loop that never
      // ends while the test waits in Join.
      var main = new System.Threading.Thread(() =>
      {
        // A Windows Forms Timer ticks only while this thread pumps messages, that is, while the
        // entry point's loop runs. After 20 seconds it marks the run as not ended and aborts the
        // thread.
        var guard = new Timer { Interval = 20000 };
        guard.Tick += delegate { ended = false; System.Threading.Thread.CurrentThread.Abort(); };   // a main loop that runs on
        guard.Start();
        try
        {
          // The handler looks up bnOk recursively in the dialog and clicks it.
          using (new ModalAnswer(help => ((Button)help.Controls.Find("bnOk", true)[0]).PerformClick()))
          {
            typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
          }
        }
        catch (Exception e)
        {
          // An exception from a normal run counts as a failure. The guard's own abort is cancelled
          // with ResetAbort so the thread can finish and dispose the timer.
          if (ended) error = e;
          else System.Threading.Thread.ResetAbort();
        }
        guard.Dispose();
      });
      main.Start();
      main.Join();
      // The real arguments are restored before the asserts, so a failure cannot leave later tests
      // with /?.
      mono_runtime_set_main_args(args.Length, args);
      Assert.True(ended, "the editor runs on after the help's OK");
      Assert.Null(error);
    }

    [Fact]
    public void TheToolBarsUndoFollowsTheProjectWhenTheEditMenuIsClosed()
    {
      using (MainForm form = Ui.NewForm())
      {
        // Idle first, so the undo manager holds the unchanged project as its last state.
        Ui.Idle(form);
        var editMenu = (ToolStripMenuItem)Ui.Get(form, "editMenu");
        // Opening and closing the Edit menu lets it refresh its items; with nothing changed, Undo
        // stays disabled.
        editMenu.ShowDropDown();
        Application.DoEvents();
        editMenu.HideDropDown();
        Assert.False(((ToolStripItem)Ui.Get(form, "undoMenuItem")).Enabled);

        AddRegion(form.Project, new Rectangle(64, 48, 200, 80));
        Ui.Idle(form);
        // RaiseIdle runs the application's idle handlers, so the toolbar reflects the new change
        // while the Edit menu stays closed.
        Application.RaiseIdle(EventArgs.Empty);
        ((ToolStrip)Ui.Get(form, "toolStrip")).Items.Cast<ToolStripItem>().Single(b => b.Text == "Undo").PerformClick();
        // The toolbar's Undo removes the region just added, which leaves the first object empty.
        Assert.Empty(form.Project.Items[0].Items);
      }
    }

    [Fact]
    public void TheScreenStartsAtTheKeptZoomAndSize()
    {
      ProjectConfig.Instance.Standard = EStandard.NTSC720x480;
      ProjectConfig.Instance.ScreenZoom = ProjectConfig.EScreenZoom.Zoom1x2;
      // Saving and then reloading makes the new form take its standard and zoom from the saved
      // file.
      Config.Instance.Save();
      Config.Reload();
      using (MainForm form = Ui.NewForm())
      {
        // 720×480 at half zoom gives 360×240.
        Assert.Equal(new Size(360, 240), form.Project.ScreenControl.Size);
      }
    }

    /// <summary>Mono keeps the process's command line in the runtime, where Environment.GetCommandLineArgs reads it.</summary>
    [DllImport("__Internal")]
    static extern int mono_runtime_set_main_args(int argc, string[] argv);
  }
}
