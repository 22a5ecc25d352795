/*
 * Drives the title editor's preview end to end through MainForm's own menu handler and checks what
 * ScreenControl renders by reading its private frame queues with the Ui reflection helpers. Each
 * test gets a fresh settings folder and a form holding a text region and a red picture region,
 * both built in the constructor. StartPreview toggles the preview and waits until the status bar
 * reports frames. NextFrame copies the newest rendered image out of the screen's unmanaged buffer
 * into a Bitmap so pixels can be sampled. Dispose turns Preview and Draft off before closing the
 * form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LogotypeLib;
using TitleEditorCS;
using Xunit;

namespace TitleEditorCS.Tests
{
  /// <summary>The preview as MainForm's command runs it through ScreenControl, the title server and the sound device.</summary>
  public class PreviewTests : IDisposable
  {
    /// <summary>
    /// Element class ids put into RegionGuid so that CreateRegion makes a text region or a picture
    /// region.
    /// </summary>
    static readonly Guid TextElement = new Guid("7B1C4A8E-2F36-4D59-9E0A-C3B5D1F28A64");
    static readonly Guid PictureElement = new Guid("C4E2A9B7-5D13-4F8A-B6C0-1E7D3A92F585");
    /// <summary>
    /// The pixel checks depend on these rectangles: (480, 360) lies inside PictureRect (x 400..560,
    /// y 304..424), and (300, 250) lies outside both, so it stays black when nothing is drawn on
    /// the preview.
    /// </summary>
    static readonly Rectangle TextRect = new Rectangle(64, 64, 400, 80), PictureRect = new Rectangle(400, 304, 160, 120);

    readonly string _dir;
    readonly MainForm _form;
    readonly ScreenControl _screen;
    readonly TitleRegion _text, _picture;

    /// <summary>A project of a text region and a red picture region, each shown for an hour; the preview draws no grid or invisible area.</summary>
    public PreviewTests()
    {
      // ResetSettings returns this test's folder. DrawOnPreview is cleared after it so the grid
      // neither adds bright pixels nor covers the black sample point.
      _dir = Ui.ResetSettings();
      ProjectConfig.Instance.DrawOnPreview = false;
      _form = Ui.NewForm();
      _screen = _form.Project.ScreenControl;
      _text = AddRegion(TextElement, TextRect);
      _text.InternalLoadTask(Write("hello.txt", "Hello"));
      string red = Path.Combine(_dir, "red.png");
      // An 8 by 8 bitmap cleared to red and saved as PNG gives the picture region a colour that
      // IsRed can recognise.
      using (Bitmap bitmap = new Bitmap(8, 8))
      {
        using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.Red);
        bitmap.Save(red, ImageFormat.Png);
      }
      _picture = AddRegion(PictureElement, PictureRect);
      _picture.InternalLoadTask(red);
    }

    public void Dispose()
    {
      // The project's Preview and Draft flags are reset first, so the form is closed and disposed
      // with no preview running.
      _form.Project.Preview = false;
      _form.Project.Draft = false;
      _form.Close();
      _form.Dispose();
    }

    /// <summary>
    /// CreateRegion uses the project's current RegionGuid and selects the new region, so the last
    /// selected region is the one just made. Its Duration is set to an hour so it stays on screen
    /// for the whole test.
    /// </summary>
    TitleRegion AddRegion(Guid clsid, Rectangle rect)
    {
      _form.Project.RegionGuid = clsid;
      _form.Project.CreateRegion(rect);
      TitleRegion region = (TitleRegion)_form.Project.SelectedRegions[_form.Project.SelectedRegions.Count - 1];
      Ui.Spec(region, "Duration").Value = 3600.0;
      return region;
    }

    /// <summary>
    /// Writes the text into the test folder and returns the full path for InternalLoadTask.
    /// </summary>
    string Write(string name, string text)
    {
      string file = Path.Combine(_dir, name);
      File.WriteAllText(file, text);
      return file;
    }

    /// <summary>
    /// Polls every 20 ms for up to 15 seconds and pumps the message loop with DoEvents each round,
    /// so form updates such as the status text can run on this thread. Once the deadline passes,
    /// the assertion fails the test with the name of what was awaited.
    /// </summary>
    static void Wait(string what, Func<bool> condition)
    {
      for (DateTime end = DateTime.Now.AddSeconds(15); !condition(); Thread.Sleep(20))
      {
        Assert.True(DateTime.Now < end, "timed out waiting for " + what);
        Application.DoEvents();
      }
    }

    /// <summary>
    /// The status label is read by name. While the preview runs it shows "Frames: ...", and it
    /// shows "Ready" once the preview has stopped.
    /// </summary>
    string Status { get { return ((ToolStripStatusLabel)Ui.Get(_form, "statusLabel")).Text; } }

    void TogglePreview() { Ui.Click(_form, "previewMenuItem_Click"); }

    void StartPreview()
    {
      TogglePreview();
      // Both conditions are needed because Preview turns on before the first frame count appears
      // in the status.
      Wait("frames", () => _screen.Preview && Status.StartsWith("Frames: "));
    }

    /// <summary>The newest frame the screen holds for painting (what it blits to the window), and its shot number.</summary>
    Bitmap NewestFrame(out int shot)
    {
      Application.DoEvents();
      Queue fifo = (Queue)Ui.Get(_screen, "ImagesFifo");
      lock (fifo.SyncRoot)
      {
        // Holders waiting to be painted and free holders are pooled, and the one with the highest
        // Shot is taken, since the newest finished image may sit in either queue.
        object holder = fifo.Cast<object>().Concat(((Queue)Ui.Get(_screen, "ImagesFifoFree")).Cast<object>())
          .OrderBy(h => (int)Ui.Get(h, "Shot")).Last();
        shot = (int)Ui.Get(holder, "Shot");
        int dx = (int)Ui.Get(holder, "DX"), dy = (int)Ui.Get(holder, "DY");
        // Each pixel is 4 bytes, so for dx 720 and dy 576 this copies 1,658,880 bytes. The bytes
        // go through a managed array into a 32bpp bitmap whose rows are dx * 4 bytes wide.
        byte[] pixels = new byte[dx * dy * 4];
        Marshal.Copy((IntPtr)Ui.Get(holder, "Image"), pixels, 0, pixels.Length);
        Bitmap frame = new Bitmap(dx, dy, PixelFormat.Format32bppRgb);
        BitmapData data = frame.LockBits(new Rectangle(0, 0, dx, dy), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
        Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
        frame.UnlockBits(data);
        return frame;
      }
    }

    /// <summary>A frame whose rendering began after now: the frame in progress may be older, and a frame of two fields has two shots.</summary>
    Bitmap NextFrame()
    {
      // The current newest shot is noted first, and polling then waits for a shot more than two
      // past it. For example, if now is 10, shot 13 or later is accepted, so the frame began
      // rendering after this call even if a two-field frame was already in progress.
      int now;
      NewestFrame(out now).Dispose();
      Bitmap frame = null;
      Wait("a new frame", () =>
      {
        // Each polled frame except the last is disposed; the last one goes to the caller, who
        // disposes it.
        if (frame != null) frame.Dispose();
        frame = NewestFrame(out int shot);
        return shot > now + 2;
      });
      return frame;
    }

    /// <summary>
    /// A pixel counts as red only with a high red channel and green and blue near zero, so tinted
    /// or blended pixels don't count.
    /// </summary>
    static bool IsRed(Color c) { return c.R > 200 && c.G < 50 && c.B < 50; }

    /// <summary>
    /// Counts pixels whose green channel is above 128. Red picture pixels have green below 50 and
    /// black background has none, so only light drawing such as text or the grid is counted.
    /// </summary>
    static int BrightPixels(Bitmap frame, Rectangle rect)
    {
      int count = 0;
      for (int y = rect.Top; y < rect.Bottom; y++)
        for (int x = rect.Left; x < rect.Right; x++)
          if (frame.GetPixel(x, y).G > 128) count++;
      return count;
    }

    [Fact]
    public void PreviewCommandPlaysFramesCountsSkipsAndStops()
    {
      StartPreview();
      Assert.True(((ToolStripMenuItem)Ui.Get(_form, "previewMenuItem")).Checked);
      using (Bitmap frame = NextFrame())
      {
        Assert.True(IsRed(frame.GetPixel(480, 360)), "the picture region");
        Assert.True(BrightPixels(frame, TextRect) > 50, "the text");
        // Masking off alpha compares only the RGB value, which is zero on the black background.
        Assert.Equal(0, frame.GetPixel(300, 250).ToArgb() & 0xFFFFFF);
      }
      string first = Status;
      // A change in the status text shows that the frame counter keeps updating while the preview
      // runs.
      Wait("the frame counter to move", () => Status != first);

      // A render thread held up for a while falls behind: the frames it could not render are counted as skipped.
      lock (Ui.Get(_screen, "_titleEngineSync")) Thread.Sleep(600);
      // Both the private skip counter and the status text must change; the status must no longer
      // contain "render 0,".
      Wait("skipped frames", () => (int)Ui.Get(_screen, "_renderSkipShots") > 0 && !Status.Contains("render 0,"));

      TogglePreview();
      Wait("the stop", () => !_screen.Preview && Status == "Ready");
      Assert.False(((ToolStripMenuItem)Ui.Get(_form, "previewMenuItem")).Checked);
      // Stopping the preview also stops the regions, as the text region's run-time status shows.
      Assert.Equal(SLTMRunTimeStatus.eStopped, _text.RunTimeStatus);
    }

    [Fact]
    public void RegionsFollowThePreviewAndTheirTasks()
    {
      StartPreview();
      Assert.Equal(SLTMRunTimeStatus.eRunning, _text.RunTimeStatus);
      Assert.Equal(SLTMRunTimeStatus.eRunning, _picture.RunTimeStatus);

      // A hidden region stops and leaves the frame.
      _picture.Visible = false;
      // Hiding the region changes RunTimeStatus at once, without waiting for a frame.
      Assert.Equal(SLTMRunTimeStatus.eStopped, _picture.RunTimeStatus);
      using (Bitmap frame = NextFrame()) Assert.False(IsRed(frame.GetPixel(480, 360)));
      _picture.Visible = true;
      Assert.Equal(SLTMRunTimeStatus.eRunning, _picture.RunTimeStatus);
      using (Bitmap frame = NextFrame()) Assert.True(IsRed(frame.GetPixel(480, 360)));

      // A new task changes what the region shows.
      int before;
      using (Bitmap frame = NextFrame()) before = BrightPixels(frame, TextRect);
      _text.InternalLoadTask(Write("long.txt", "A much longer line of text"));
      // More than double: the longer line lights far more pixels in the same rectangle than
      // "Hello" did.
      using (Bitmap frame = NextFrame()) Assert.True(BrightPixels(frame, TextRect) > before * 2, "the task's text");
    }

    [Fact]
    public void PreviewWithNoSoundAndWithTheSoundDevice()
    {
      // The reset settings start on the no-sound device, and under it the screen creates no sound
      // buffer.
      Assert.Equal(DirectSoundNameTypeConverter._NoSoundGuid, ProjectConfig.Instance.DirectSoundDevice);
      StartPreview();
      Assert.Null(Ui.Get(_screen, "_soundBuffer"));
      TogglePreview();
      Wait("the stop", () => !_screen.Preview);

      // The device the property's list offers after "no sound".
      PropertyDescriptor property = TypeDescriptor.GetProperties(ProjectConfig.Instance)["DirectSoundDevice"];
      // Index 1 is the entry right after "(no sound)" in the converter's standard values, so the
      // test needs a machine with an output device.
      object device = property.Converter.GetStandardValues().Cast<object>().ElementAt(1);
      Assert.NotEqual("(no sound)", property.Converter.ConvertToString(device));
      property.SetValue(ProjectConfig.Instance, device);
      StartPreview();
      var buffer = (SoftLab.DirectSound.SecondaryBuffer)Ui.Get(_screen, "_soundBuffer");
      Assert.NotNull(buffer);
      Assert.True((buffer.Status & SoftLab.DirectSound.BufferStatus.Playing) != 0);
      ulong written = (ulong)Ui.Get(_screen, "_soundWriteProgress");
      // The write progress must advance by more than 48000 from where it was, showing that sound
      // keeps being written as frames go on.
      Wait("the sound of further frames", () => (ulong)Ui.Get(_screen, "_soundWriteProgress") > written + 48000);
    }

    [Fact]
    public void RenderSettingsChangeThePreview()
    {
      // Single frames: one image a frame; by fields: two, each a field (one may be out, being painted).
      ProjectConfig.Instance.RenderType = ProjectConfig.ERenderType.Single;
      StartPreview();
      // A local function, so each call recounts both queues as they are at that moment.
      int Holders() => ((Queue)Ui.Get(_screen, "ImagesFifo")).Count + ((Queue)Ui.Get(_screen, "ImagesFifoFree")).Count;
      Assert.InRange(Holders(), 4, 5);
      TogglePreview();
      // The test waits for each stop so that the next StartPreview sets up with the new
      // RenderType.
      Wait("the stop", () => !_screen.Preview);
      ProjectConfig.Instance.RenderType = ProjectConfig.ERenderType.InterlaceByFields;
      StartPreview();
      Assert.InRange(Holders(), 9, 10);
      TogglePreview();
      Wait("the stop", () => !_screen.Preview);

      // Drawn on the preview: the grid and the regions under the elements.
      ProjectConfig.Instance.DrawOnPreview = true;
      StartPreview();
      using (Bitmap frame = NextFrame())
      {
        // The rectangle x 100..300, y 200..280 lies outside both regions, so bright pixels there
        // can only come from the grid.
        Assert.True(BrightPixels(frame, new Rectangle(100, 200, 200, 80)) > 100, "the grid");
        // The point 20 left of and 10 above TextRect's corner, (444, 134), is not black once the
        // region's area is drawn under the elements.
        Assert.NotEqual(0, frame.GetPixel(TextRect.Right - 20, TextRect.Bottom - 10).ToArgb() & 0xFFFFFF);
        Assert.True(IsRed(frame.GetPixel(480, 360)));
      }
    }
  }
}
