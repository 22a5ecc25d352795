/*
 * Drives MainForm through its menu and button handlers: opening and saving files, the recent-files
 * menu, the prompt for unsaved changes, grid range checks, dragging in the drawing, preview, the
 * parameters and colours dialogs, the language switch and About. Layout, colours and window size
 * carry from one form to the next, as one test checks by closing a form and creating another.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LiveSettingsControl;
using Xunit;

namespace LiveSettingsEditor.Tests
{
  public class MainFormTests
  {
    /// <summary>
    /// Offsets 100, 50, 200, 100 on the default 720 by 576 region give the destination (100, 50,
    /// 420, 426): 720-100-200=420 wide and 576-50-100=426 high.
    /// </summary>
    const string Sample = "BoardNumber = 2\nIsOutput = 0\nInputLine = 1\nAudioLine = 2\nTransitionTime = 50\n"
      + "LeftOffset = 100\nTopOffset = 50\nRightOffset = 200\nBottomOffset = 100\nLeftCrop = 1\nTopCrop = 2\nRightCrop = 3\nBottomCrop = 4\n";

    /// <summary>
    /// Turns CRLF into \n so comparisons with the \n samples hold whichever line ends are written.
    /// </summary>
    static string Normal(string text) { return text.Replace("\r\n", "\n"); }

    public MainFormTests() { Ui.ResetSettings(); }

    [Fact]
    public void StartsUntitledThenOpensAFileWithItsCaption()
    {
      string file = Ui.TempFile("sample.ses", Sample);
      using (MainForm form = Ui.NewForm())
      {
        Assert.Equal("Untitled - LiveSettingsEditor", form.Text);
        Ui.Call(form, "Open", file);
        Assert.Equal("sample.ses - LiveSettingsEditor", form.Text);
        LiveSettingsCtrl control = Ui.Control(form);
        Assert.Equal(Sample, Normal(Ui.Text(control)));
        // The grid shows BoardNumber 2 as Board 2 and InputLine 1 as First Input.
        Assert.Equal("Board 2", Ui.PropertyText(control, "BoardNumber"));
        Assert.Equal("First Input", Ui.PropertyText(control, "VideoSource"));
        Assert.Equal(new Rectangle(100, 50, 420, 426), ((DrawingCtrl)Ui.Get(control, "drawingCtrl1")).DestinationRectangle);
      }
    }

    [Fact]
    public void StoredLayoutAndColoursComeBackAtTheNextStart()
    {
      using (MainForm form = Ui.NewForm())
      {
        LiveSettingsCtrl control = Ui.Control(form);
        // Everything set here, down to the window size, must reappear in a second form created
        // after this one closes.
        control.SetLayout(new Size(640, 480), new Rectangle(10, 20, 300, 200));
        control.FrameRate = 30;
        control.ScreenColor = Color.Navy;
        control.DestUpdateMode = DestinationUpdateMode.KeepPosition;
        form.Size = new Size(800, 600);
        form.Close();
      }
      using (MainForm form = Ui.NewForm())
      {
        LiveSettingsCtrl control = Ui.Control(form);
        Assert.Equal(new Size(640, 480), control.ScreenSize);
        Assert.Equal(new Rectangle(10, 20, 300, 200), control.RegionRectangle);
        Assert.Equal(30.0, control.FrameRate);
        Assert.Equal(Color.Navy.ToArgb(), control.ScreenColor.ToArgb());
        Assert.Equal(DestinationUpdateMode.KeepPosition, control.DestUpdateMode);
        Assert.Equal(new Size(800, 600), form.Size);
      }
    }

    [Fact]
    public void SaveRecentFilesAndNewWithUnsavedChanges()
    {
      string file = Ui.TempFile("a.ses", Sample);
      using (MainForm form = Ui.NewForm())
      {
        LiveSettingsCtrl control = Ui.Control(form);
        Ui.Call(form, "Open", file);
        Ui.SetProperty(control, "TransitionTime", 75);
        Ui.Click(form, "saveToolStripMenuItem_Click");
        // Saving writes the new value into the opened file itself.
        Assert.Contains("TransitionTime = 75", File.ReadAllText(file));

        Ui.Call(form, "UpdateRecentFilesMenu");
        var recent = (ToolStripMenuItem)Ui.Get(form, "recentFilesToolStripMenuItem");
        // After the menu is refreshed, the first recent entry carries the saved file's full path
        // as its Tag.
        Assert.Equal(file, recent.DropDownItems[0].Tag);

        // An unsaved change makes New ask first; No drops the change.
        Ui.SetProperty(control, "TransitionTime", 10);
        using (var answer = new ModalAnswer(DialogResult.No))
        {
          Ui.Click(form, "newToolStripMenuItem_Click");
          // The prompt names the file; No drops the change, starts an untitled document with
          // Duration 0 and leaves the file as saved.
          Assert.Contains("a.ses", answer.All);
        }
        Assert.Equal("Untitled - LiveSettingsEditor", form.Text);
        Assert.Equal(0, control.Duration);
        Assert.Contains("TransitionTime = 75", File.ReadAllText(file));

        // Cancel keeps the document open.
        Ui.SetProperty(control, "TransitionTime", 20);
        using (new ModalAnswer(DialogResult.Cancel))
        {
          Ui.Click(form, "newToolStripMenuItem_Click");
        }
        // Cancel keeps the document together with its unsaved TransitionTime of 20.
        Assert.Equal(20, control.Duration);

        // A recent file that has since gone is reported, and the open document stays.
        File.Delete(file);
        using (var answer = new ModalAnswer(DialogResult.No))
        {
          recent.DropDownItems[0].PerformClick();
          // The last box shown names the vanished file, and the open document keeps its
          // TransitionTime.
          Assert.Contains("a.ses", answer.Shown.Last());
        }
        Assert.Equal(20, control.Duration);
        Ui.Call(form, "NewFile", true);
      }
    }

    [Fact]
    public void GridEditsAreRangeCheckedAndDraggingSetsTheDestination()
    {
      using (MainForm form = Ui.NewForm())
      {
        LiveSettingsCtrl control = Ui.Control(form);
        control.SetLayout(new Size(720, 576), new Rectangle(0, 0, 720, 576));
        Ui.SetProperty(control, "BoardNumber", "Board 3");
        Ui.SetProperty(control, "VideoSource", "Program");
        Ui.SetProperty(control, "AudioLineNumber", "Third Input");
        // 45000 is above the limit and is stored as 30000, as the written text shows.
        Ui.SetProperty(control, "TransitionTime", 45000);
        Ui.SetProperty(control, "OffsetsNamed", "10, 20, 30, 40");
        Ui.SetProperty(control, "Crops", "1, 2, 3, 4");
        // Horizontal offsets of 400 + 400 exceed the 720 width and a negative crop is out of
        // range; three crop values instead of four raise an ArgumentException.
        Assert.Throws<ArgumentOutOfRangeException>(() => Ui.SetProperty(control, "OffsetsNamed", "400, 0, 400, 0"));
        Assert.Throws<ArgumentOutOfRangeException>(() => Ui.SetProperty(control, "Crops", "-1, 0, 0, 0"));
        Assert.Throws<ArgumentException>(() => Ui.SetProperty(control, "Crops", "1, 2, 3"));
        // Program writes IsOutput = 1 and no InputLine line, and Third Input writes AudioLine = 3.
        Assert.Equal("BoardNumber = 3\nIsOutput = 1\nAudioLine = 3\nTransitionTime = 30000\nLeftOffset = 10\nTopOffset = 20\n"
          + "RightOffset = 30\nBottomOffset = 40\nLeftCrop = 1\nTopCrop = 2\nRightCrop = 3\nBottomCrop = 4\n", Normal(Ui.Text(control)));

        // Drag the bottom-right handle of the destination (10,20)-(690,536) to (600,500).
        var drawing = (DrawingCtrl)Ui.Get(control, "drawingCtrl1");
        // (688, 534) falls on the handle at the corner (690, 536); dropping it at (600, 500) sets
        // right 720-600=120 and bottom 576-500=76.
        Ui.Call(drawing, "DrawingCtrl_MouseDown", drawing, new MouseEventArgs(MouseButtons.Left, 1, 688, 534, 0));
        Ui.Call(drawing, "DrawingCtrl_MouseMove", drawing, new MouseEventArgs(MouseButtons.Left, 0, 600, 500, 0));
        Ui.Call(drawing, "DrawingCtrl_MouseUp", drawing, new MouseEventArgs(MouseButtons.Left, 1, 600, 500, 0));
        Assert.Equal("10, 20, 120, 76", Ui.PropertyText(control, "OffsetsNamed"));

        // A rubber band drawn right to left becomes the new destination.
        Ui.Call(drawing, "DrawingCtrl_MouseDown", drawing, new MouseEventArgs(MouseButtons.Right, 1, 700, 560, 0));
        Ui.Call(drawing, "DrawingCtrl_MouseMove", drawing, new MouseEventArgs(MouseButtons.Right, 0, 620, 500, 0));
        Ui.Call(drawing, "DrawingCtrl_MouseUp", drawing, new MouseEventArgs(MouseButtons.Right, 1, 620, 500, 0));
        // The right-button band from (700, 560) to (620, 500) is normalised to its top-left corner
        // (620, 500) with size 80 by 60.
        Assert.Equal(new Rectangle(620, 500, 80, 60), drawing.DestinationRectangle);
        Ui.Call(form, "NewFile", true);
      }
    }

    [Fact]
    public void AFileWithBadValuesReportsItsErrorsOnOpen()
    {
      string file = Ui.TempFile("bad.ses", "BoardNumber = 7\nIsOutput = 3\nLeftOffset = 600\nRightOffset = 600\nTopCrop = x\n");
      using (MainForm form = Ui.NewForm())
      {
        using (var answer = new ModalAnswer(DialogResult.No))
        {
          // All the bad values are reported while opening, and No leaves the form untitled.
          Ui.Call(form, "Open", file);
          Assert.Contains("Board Number property can't be loaded.", answer.All);
          Assert.Contains("In/Out cant't be loaded.", answer.All);
          Assert.Contains("Destination property can't be loaded.", answer.All);
          Assert.Contains("Input string was not in a correct format", answer.All);
        }
        Assert.Equal("Untitled - LiveSettingsEditor", form.Text);

        // Yes keeps what could be read, with the bad values replaced, and counts as a change.
        using (new ModalAnswer(DialogResult.Yes))
        {
          Ui.Call(form, "Open", file);
        }
        Assert.Equal("bad.ses - LiveSettingsEditor", form.Text);
        Assert.True((bool)Ui.Get(form, "_modifiedInOpen"));
        // Yes loads the file with out-of-range values replaced, BoardNumber 7 by 1 and IsOutput 3
        // by 0, and the replacement counts as a change.
        Assert.StartsWith("BoardNumber = 1\nIsOutput = 0\n", Normal(Ui.Text(Ui.Control(form))));

        // Refusing the next faulty file keeps those settings, and so their change.
        using (new ModalAnswer(DialogResult.No))
        {
          Ui.Call(form, "Open", file);
        }
        // _modifiedInOpen stays true because the refused file does not replace the settings loaded
        // before.
        Assert.True((bool)Ui.Get(form, "_modifiedInOpen"));
        Ui.Call(form, "NewFile", true);
      }
    }

    [Fact]
    public void PreviewRunsFromSourceToDestinationAndStops()
    {
      using (MainForm form = Ui.NewForm())
      {
        LiveSettingsCtrl control = Ui.Control(form);
        Ui.SetProperty(control, "TransitionTime", 10);
        Ui.SetProperty(control, "OffsetsNamed", "100, 50, 200, 100");
        var slider = (TrackBar)Ui.Get(control, "slider");
        Assert.Equal(10, slider.Maximum);

        Ui.Click(control, "btRunPreview_Click");
        // Run sets RUNNING at once; the form is then pumped until the run pauses at its last
        // frame, 10, which is the TransitionTime.
        Assert.Equal("RUNNING", Ui.Get(control, "CurrentState").ToString());
        Ui.Pump(() => Ui.Get(control, "CurrentState").ToString() == "PAUSED");
        Assert.Equal(10, (int)Ui.Get(control, "CurrentFrame"));
        Assert.Equal("10", ((TextBox)Ui.Get(control, "tbCurrentFrameView")).Text);

        Ui.Click(control, "btStopPreview_Click");
        // Stop returns to frame 0 and the EDITING state.
        Assert.Equal(0, (int)Ui.Get(control, "CurrentFrame"));
        Assert.Equal("EDITING", Ui.Get(control, "CurrentState").ToString());

        slider.Value = 4;
        // Moving the slider shows that frame and leaves the control PAUSED.
        Assert.Equal(4, (int)Ui.Get(control, "CurrentFrame"));
        Assert.Equal("PAUSED", Ui.Get(control, "CurrentState").ToString());

        // A run from a moved slider still begins before frame 0, so that frame is painted too.
        Ui.Click(control, "btRunPreview_Click");
        Assert.Equal(-1, (int)Ui.Get(control, "CurrentFrame"));
        Ui.Click(control, "btStopPreview_Click");
        Ui.Call(form, "NewFile", true);
      }
    }

    [Fact]
    public void ParametersAndColorsChangeTheDrawingAndBadInputGetsItsMessage()
    {
      using (MainForm form = Ui.NewForm())
      {
        LiveSettingsCtrl control = Ui.Control(form);
        using (new ModalAnswer(dialog =>
        {
          // The handler fills text boxes by name and clicks OK; while the values are refused, each
          // OK raises a message box and the same dialog stays in use.
          Action<string, string> set = (box, text) => ((TextBox)Ui.Get(dialog, box)).Text = text;
          set("tbRegionWidth", "900");
          using (var answer = new ModalAnswer(DialogResult.OK))
          {
            Ui.Click(dialog, "btOk_Click");
            set("tbRegionWidth", "400");
            set("tbRegionX", "400");
            Ui.Click(dialog, "btOk_Click");
            set("tbRegionX", "-5");
            Ui.Click(dialog, "btOk_Click");
            set("tbRegionX", "100");
            set("tbFrameRate", "0");
            Ui.Click(dialog, "btOk_Click");
            // One message per click: width 900 exceeds the 720 screen, x 400 with width 400 ends
            // at 800, -5 is negative, and a frame rate of 0 is refused.
            Assert.Equal(4, answer.Shown.Count);
            Assert.Contains("The screen resolution is set incorrectly", answer.Shown[0]);
            Assert.Contains("The size and position of the work region are set incorrectly", answer.Shown[1]);
            Assert.Contains("-5: the number must be a non-negative integer.", answer.Shown[2]);
            Assert.Contains("The frame rate is set incorrectly", answer.Shown[3]);
          }
          // None of the refused attempts changed the region, which still has its default (0, 0,
          // 720, 576).
          Assert.Equal(new Rectangle(0, 0, 720, 576), control.RegionRectangle);
          set("tbFrameRate", "50");
          Ui.Click(dialog, "btOk_Click");
          // The accepted values give the region (100, 0, 400, 576), and the destination takes the
          // same rectangle.
          Assert.Equal(new Rectangle(100, 0, 400, 576), control.RegionRectangle);
          Assert.Equal(50.0, control.FrameRate);
          Assert.Equal(control.RegionRectangle, ((DrawingCtrl)Ui.Get(control, "drawingCtrl1")).DestinationRectangle);
        }))
          Ui.Click(form, "parametersToolStripMenuItem_Click_1");
        using (new ModalAnswer(dialog =>
        {
          // Picks yellow for the region's button; after OK, the control's RegionColor is yellow.
          Ui.Call(dialog, "SetColor", Ui.Get(dialog, "btRegion"), Color.Yellow);
          Ui.Click(dialog, "btOk_Click");
        }))
          Ui.Click(form, "colorsToolStripMenuItem_Click");
        Assert.Equal(Color.Yellow, control.RegionColor);
      }
    }

    [Fact]
    public void LanguageSwitchIsStoredAndRestartsTheProgram()
    {
      string file = Ui.TempFile("lang.ses", Sample);
      MainForm form = Ui.NewForm();
      Ui.Call(form, "Open", file);
      Ui.Click(form, "btRu_Click");
      // The switch closes and disposes the form, and the stored Language value read back after
      // Reload is 1049.
      Assert.True(form.IsDisposed);
      var settings = Ui.Settings();
      settings.Reload();
      Assert.Equal(1049, (int)settings["Language"]);
    }

    [Fact]
    public void AboutShowsNameAndVersion()
    {
      using (MainForm form = Ui.NewForm())
      using (var answer = new ModalAnswer(DialogResult.OK))
      {
        Ui.Click(form, "aboutToolStripMenuItem_Click");
        // The box must show the program's name and its version.
        Assert.Contains("About TalreRio", answer.All);
        // The version is the running program's (here the test runner's).
        Assert.Contains("Version " + Application.ProductVersion, answer.All);
      }
    }
  }
}
