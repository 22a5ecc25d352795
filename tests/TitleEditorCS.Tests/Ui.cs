using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TitleEditorCS;

namespace TitleEditorCS.Tests
{
  /// <summary>The editor's helpers: its settings in a folder of the test's own, a shown main window.</summary>
  abstract class Ui : UiMembers
  {
    /// <summary>The user's settings folder is a new temporary one; Config and ProjectConfig start afresh.</summary>
    public static string ResetSettings()
    {
      string dir = TempDir();
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
      Config.Reload();
      ProjectConfig.NewProjectConfig(new ProjectConfig());
      foreach (string name in new[] { "ProjectChange", "ScreenSizeChangedEvent", "CheckScreenSizeEvent", "GridChangedEvent", "DebugScriptChanged" })
      {
        // Forms of earlier tests are gone; their handlers of the static events go with them.
        typeof(ProjectConfig).GetField(name, All).SetValue(null, null);
      }
      return dir;
    }

    /// <summary>The spec of a region's property of that name, as the property grid shows it.</summary>
    public static PritaRo.TitleProperties.TitlePropertySpec Spec(PritaRo.TitleRegionBase region, string name)
    {
      return (PritaRo.TitleProperties.TitlePropertySpec)region.PropertyBag.Properties[region.PropertyBag.Properties.IndexOf(name)];
    }

    public static MainForm NewForm()
    {
      var form = new MainForm();
      form.Show();
      Application.DoEvents();
      return form;
    }

    /// <summary>What the editor does when it is idle: the undo manager compares the project with its last state.</summary>
    public static void Idle(MainForm form)
    {
      object undo = Get(form.Project, "_UnDoMan");
      for (int i = 0; i < 6; i++) Call(undo, "OnIdle", form, EventArgs.Empty);
    }
  }
}
