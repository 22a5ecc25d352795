/*
 * Drives loaded projects through the runtime's jobs: loading, start, stop, abort and loop, chief
 * elements, task files, alpha and its interpolation, and the property window. Playback ends on its
 * own timing, so status is awaited by polling. ModalAnswer answers boxes that would otherwise hold
 * the test thread. Each test starts from Projects.Load or a fresh manager and ends with Uninit
 * where it loaded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LogotypeLib;
using LogotypeLib.Extensions;
using PritaRo;
using PritaRo.TitleProperties;
using SLTMTitleRunTime;
using Xunit;
using SLTMRunTimeStatus = LogotypeLib.SLTMRunTimeStatus;

namespace SLTMTitleRunTime.Tests
{
  /// <summary>The runtime's jobs, as the host drives them through TitleProjectMgr and TitleObject.</summary>
  public class RunTimeJobs
  {
    static void WaitFor(TitleObject title, SLTMRunTimeStatus status)
    {
      // Polls every 20 ms up to 100 times, about 2 s, then asserts so a timeout reports the last
      // status seen.
      for (int i = 0; i < 100 && title.Status != status; i++)
        Thread.Sleep(20);
      Assert.Equal(status, title.Status);
    }

    [Fact]
    public void LoadsProjectAndConnectsBoard()
    {
      TitleProjectMgr mgr = Projects.Load(Projects.Project());
      Assert.Equal(2, mgr.NumObjects);
      Assert.Equal("Caption", mgr.GetName(0));
      Assert.Equal("Clock", mgr.GetName(1));
      Assert.Equal("Hello", Projects.Title(mgr, 0).Items[0].ScriptWrapper["Text"]);
      mgr.Uninit();
      Assert.Equal(0, mgr.NumObjects);
    }

    [Theory]
    [InlineData("3", Projects.Text, "24")]                                       // count does not match
    [InlineData("2", "{00000000-1111-2222-3333-444444444444}", "24")]            // unknown CLSID
    [InlineData("2", Projects.Text, "9999")]                                     // value out of range
    [InlineData("2", Projects.Text, "big")]                                      // not a number
    public void BadProjectFailsInit(string count, string clsid, string fontSize)
    {
      TitleProjectMgr mgr = new TitleProjectMgr();
      mgr.SuppressWarningBoxes(true, false);
      using (new ModalAnswer(DialogResult.OK))   // suppressed are the warning boxes, not the error's
        Assert.ThrowsAny<ExternalException>(() => mgr.Init(Projects.Write("Bad.tpj", Projects.Project(count, clsid, fontSize)), 0));
      // A failed Init leaves no objects loaded.
      Assert.Equal(0, mgr.NumObjects);
    }

    [Fact]
    public void UnknownBoardFailsInit()
    {
      TitleProjectMgr mgr = new TitleProjectMgr();
      mgr.SuppressWarningBoxes(true, false);
      // Board 3 is refused, where board 0 loads.
      using (new ModalAnswer(DialogResult.OK))
        Assert.ThrowsAny<ExternalException>(() => mgr.Init(Projects.Write("Test.tpj", Projects.Project()), 3));
    }

    [Fact]
    public void StartStopAbortFollowStatusAndLoop()
    {
      TitleProjectMgr mgr = Projects.Load(Projects.Project());
      TitleObject title = Projects.Title(mgr, 0);
      Assert.Equal(SLTMRunTimeStatus.SLTM_RT_STATUS_STOP, title.Status);
      // Stop is refused while stopped, and Start while running, each with a COMException.
      Assert.Throws<COMException>(() => title.Stop(0, 0));

      title.Start(0, 0);
      Assert.Equal(SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN, title.Status);
      Assert.Throws<COMException>(() => title.Start(0, 0));
      double curr, rest, all;
      bool loopped;
      title.GetPlayInfo(out curr, out rest, out all, out loopped);
      // Both Caption regions last 0.4 s, so the whole play is 0.4 s.
      Assert.Equal(0.4, all, 2);
      Assert.False(loopped);
      WaitFor(title, SLTMRunTimeStatus.SLTM_RT_STATUS_STOP);

      title.Loopped = true;
      Assert.True(title.Loopped);
      title.Start(0, 0);
      // 600 ms is past the 0.4 s length, so a running status here shows that looping restarted the
      // play.
      Thread.Sleep(600);
      Assert.Equal(SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN, title.Status);
      title.Stop(0, 0);
      WaitFor(title, SLTMRunTimeStatus.SLTM_RT_STATUS_STOP);

      title.Start(0, 0);
      // Unlike Stop, which has to be awaited, Abort(0) leaves the object stopped at once.
      title.Abort(0);
      Assert.Equal(SLTMRunTimeStatus.SLTM_RT_STATUS_STOP, title.Status);
      mgr.Uninit();
    }

    [Fact]
    public void ChiefElementRulesTheObject()
    {
      TitleProjectMgr mgr = Projects.Load(Projects.Project());
      TitleObject clock = Projects.Title(mgr, 1);
      Assert.Equal(1, clock.ChiefElementIndex);
      Assert.True(clock.Items[0].IsChief);
      Assert.False(clock.Items[1].IsChief);
      clock.Start(0, 0);
      // The chief (0.4 s) stops; the object's status is the chief's.
      WaitFor(clock, SLTMRunTimeStatus.SLTM_RT_STATUS_STOP);
      // When the chief has stopped, the other regions are aborted.
      for (int i = 0; i < 100 && clock.Items[1].IRunTime.Status != SLTMRunTimeStatus.eStopped; i++)
        Thread.Sleep(20);
      Assert.Equal(SLTMRunTimeStatus.eStopped, clock.Items[1].IRunTime.Status);
      // Index 3 is out of range for two regions.
      Assert.Throws<SLArgumentOutOfRangeException>(() => clock.ChiefElementIndex = 3);

      clock.RemoveAt(0);
      // Removing the chief leaves index 0, the one remaining region.
      Assert.Equal(0, clock.ChiefElementIndex);
      mgr.Uninit();
    }

    [Fact]
    public void TaskLoadsIntoItsObjectOnly()
    {
      // The task's Regions name matches the Caption object, and its region names match Caption's.
      // The text region takes its Text from Hello.txt, which is written beside the task.
      string task = Projects.Write("Caption.tsk", "<Regions count=\"2\" name=\"Caption\">"
        + "<region CLSID=\"" + Projects.Text + "\" name=\"CaptionText\"><FileName value=\"Hello.txt\"/><Duration value=\"1\"/></region>"
        + "<region CLSID=\"" + Projects.Picture + "\" name=\"CaptionLogo\"><Duration value=\"2\"/></region></Regions>");
      Projects.Write("Hello.txt", "From the task");
      TitleProjectMgr mgr = Projects.Load(Projects.Project());
      TitleObject caption = Projects.Title(mgr, 0), clock = Projects.Title(mgr, 1);

      caption.LoadTask(task);
      Assert.Equal(task, caption.TaskFileName);
      Assert.Equal("From the task", caption.Items[0].ScriptWrapper["Text"]);
      Assert.Contains("*.Caption.tsk", caption.TaskFileMask);
      bool loop;
      Assert.Equal(1.0, caption.GetTaskInfo(task, out loop), 2); // the longest region that has a FileName in the task
      Assert.False(loop);

      Assert.EndsWith("*.tsk|" + clock.Items[0].IRunTime.GetFileMask(), clock.TaskFileMask);   // and the chief's mask
      // The Caption task does not fit Clock. The box raised is answered, and Clock's TaskFileName
      // stays empty.
      using (new ModalAnswer(DialogResult.OK))
        clock.LoadTask(task);
      Assert.Equal("", clock.TaskFileName);
      mgr.Uninit();
    }

    [Fact]
    public void AlphaAndInterpolate()
    {
      TitleProjectMgr mgr = Projects.Load(Projects.Project());
      TitleObject title = Projects.Title(mgr, 0);
      Assert.Equal(255, title.Alpha);
      title.Alpha = 100;
      Assert.Equal(100, title.Alpha);
      Assert.Throws<ArgumentOutOfRangeException>(() => title.Alpha = 256);
      // Alpha moves to 200 within 0.2 s, so after 400 ms it has arrived. A negative target is
      // refused, like 256.
      title.Interpolate(0, 0.2, 200);
      Thread.Sleep(400);
      Assert.Equal(200, title.Alpha);
      Assert.Throws<ArgumentOutOfRangeException>(() => title.Interpolate(0, 1, -1));
      mgr.Uninit();
    }

    [Fact]
    public void PropertyWindowAppliesChangesOnOk()
    {
      TitleProjectMgr mgr = Projects.Load(Projects.Project());
      TitleObject title = Projects.Title(mgr, 0);
      ((ISLTMTitleObjectProperties)title).Show(0);   // as the host opens it, beside its own window
      PropertiesForm form = Application.OpenForms.OfType<PropertiesForm>().Single();
      PropertyGrid grid = form.Controls.OfType<TabControl>().Single().TabPages[0].Controls.OfType<PropertyGrid>().Single();
      PropertyDescriptor text = TypeDescriptor.GetProperties(grid.SelectedObject)["Text"];
      Assert.Equal("Hello", text.GetValue(grid.SelectedObject));
      // The change made through the grid does not reach the region until the OK button, which
      // applies it and closes and disposes the form.
      text.SetValue(grid.SelectedObject, "Changed");
      Assert.Equal("Hello", title.Items[0].ScriptWrapper["Text"]);
      ((Button)form.AcceptButton).PerformClick();
      Assert.True(form.IsDisposed);
      Assert.Equal("Changed", title.Items[0].ScriptWrapper["Text"]);
      mgr.Uninit();
    }
  }
}
