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
  /// <summary>Helpers: the editor's settings in a folder of the test's own, private members, the message loop.</summary>
  static class Ui
  {
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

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

    public static MainForm NewForm()
    {
      var form = new MainForm();
      form.Show();
      Application.DoEvents();
      return form;
    }

    public static object Get(object o, string name)
    {
      for (Type t = o.GetType(); t != null; t = t.BaseType)
      {
        FieldInfo f = t.GetField(name, All);
        if (f != null) return f.GetValue(o);
        PropertyInfo p = t.GetProperty(name, All);
        if (p != null) return p.GetValue(o, null);
      }
      throw new MissingMemberException(o.GetType().Name, name);
    }

    public static object Call(object o, string name, params object[] args)
    {
      MethodInfo m = o.GetType().GetMethods(All).First(x => x.Name == name && x.GetParameters().Length == args.Length);
      try { return m.Invoke(o, args); }
      catch (TargetInvocationException e) { throw e.InnerException; }
    }

    public static void Click(object o, string handler) { Call(o, handler, o, EventArgs.Empty); }

    public static string TempDir()
    {
      string dir = Path.Combine(Path.GetTempPath(), "TitleEditorTests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }
  }
}
