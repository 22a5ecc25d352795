// The host's part, as a playout program does it: load a title project onto board 0, list its title objects,
// start one and follow its status, stop it, unload. Options: a task file for the object, the property window.
using System;
using System.IO;
using System.Threading;
using LogotypeLib;
using LogotypeLib.Extensions;
using SLLogDllLib;
using SLTMTitleRunTime;

namespace TitleRunTimeHost
{
  static class Program
  {
    [STAThread]
    static int Main(string[] args)
    {
      // Options may come anywhere: "proj.tpj --properties 2" leaves "proj.tpj" and "2" as
      // positional arguments.
      string[] options = Array.FindAll(args, a => a.StartsWith("--"));
      args = Array.FindAll(args, a => !a.StartsWith("--"));
      if (args.Length == 0)
      {
        Console.WriteLine("usage: TitleRunTimeHost.exe project.tpj [object-index [task-file]] [--properties] [--log=FILE]");
        // Exit codes: 2 for usage, 1 when Init or the task fails, 0 after a full run.
        return 2;
      }
      TitleProjectMgr mgr = new TitleProjectMgr();
      mgr.SuppressWarningBoxes(true, false);
      string log = Array.Find(options, o => o.StartsWith("--log="));
      // With "--log=run.txt" the log file name is "run.txt"; without the option it is null.
      mgr.SetLogObject(new SLLSLogging { FileName = log == null ? null : log.Substring("--log=".Length) });
      try
      {
        mgr.Init(Path.GetFullPath(args[0]), 0);
      }
      catch (Exception e)
      {
        Console.WriteLine("Init failed: " + e.Message);
        return 1;
      }
      for (int i = 0; i < mgr.NumObjects; i++)
      {
        Console.WriteLine("object {0}: {1}", i, mgr.GetName(i));
      }
      // With no index given, the first object is used.
      int index = args.Length > 1 ? int.Parse(args[1]) : 0;
      ISLTMTitleRunTime title = (ISLTMTitleRunTime)mgr.GetRunTimeInterface(index);
      if (args.Length > 2)
      {
        try
        {
          title.LoadTask(Path.GetFullPath(args[2]));
          bool loop;
          // Task information comes from an extended interface of the same object and is asked for
          // by the file name the title reports after loading.
          double duration = ((LogotypeLib.Extensions.ISLTMTitleRunTime2)title).GetTaskInfo(title.TaskFileName, out loop);
          Console.WriteLine("task {0}: {1} s, loop {2}, mask {3}", title.TaskFileName, duration, loop, title.TaskFileMask);
        }
        catch (Exception e)
        {
          Console.WriteLine("Task failed: " + e.Message);
          return 1;
        }
      }
      // The property window is shown before Start, so edits made there apply to this run.
      if (Array.IndexOf(options, "--properties") >= 0)
      {
        ((ISLTMTitleObjectProperties)title).ShowDialog(0);
      }
      title.Start(0, 0);
      // Polls up to three times at 500 ms intervals, about 1.5 s, and leaves earlier if the title
      // stops by itself.
      for (int i = 0; i < 3 && title.Status == SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN; i++)
      {
        PrintStatus(title);
        Thread.Sleep(500);
      }
      // Stop is sent only if the title is still running.
      if (title.Status == SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN)
      {
        title.Stop(0, 0);
      }
      // Waits, with no time limit, for the stopped status before the final status and Uninit.
      while (title.Status != SLTMRunTimeStatus.SLTM_RT_STATUS_STOP)
      {
        Thread.Sleep(100);
      }
      PrintStatus(title);
      mgr.Uninit();
      return 0;
    }

    static void PrintStatus(ISLTMTitleRunTime title)
    {
      double curr, rest, all;
      bool loopped;
      ((ISLTMTitleRunTime4)title).GetPlayInfo(out curr, out rest, out all, out loopped);
      Console.WriteLine("status {0}: {1:0.00} s played, {2:0.00} s left of {3:0.00} s, loop {4}", title.Status, curr, rest, all, loopped);
    }
  }
}
