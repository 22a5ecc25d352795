/*
 * Test helpers for the settings editor: they reach the editor's Settings.Default through
 * reflection on MainForm's assembly, open and show the main window, pull the settings control and
 * its property grid out through the inherited Get, read and write grid rows through each row's
 * type converter, and pump the Windows Forms message loop. A test typically calls ResetSettings,
 * then NewForm, then Control, and drives the grid with SetProperty and PropertyText.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LiveSettingsControl;
using LiveSettingsEditor;

namespace LiveSettingsEditor.Tests
{
  /// <summary>The editor's helpers: settings, main window, the property grid's rows, the message loop.</summary>
  abstract class Ui : UiMembers
  {
    /// <summary>Back to the default settings (user.config of the test runner), so each test starts alike.</summary>
    public static ApplicationSettingsBase Settings()
    {
      // The settings class is found by its full name and its static Default property is read with
      // a null target, so the test needs no compile-time reference to it.
      return (ApplicationSettingsBase)typeof(MainForm).Assembly.GetType("LiveSettingsEditor.Properties.Settings")
        .GetProperty("Default").GetValue(null, null);
    }

    public static ApplicationSettingsBase ResetSettings()
    {
      var settings = Settings();
      settings.Reset();
      // Set after Reset so this value replaces whatever default Reset restored.
      settings["Language"] = 1033;
      return settings;
    }

    public static MainForm NewForm()
    {
      var form = new MainForm();
      form.Show();
      // DoEvents lets the Load and first layout messages run before the test touches any control.
      Application.DoEvents();
      return form;
    }

    public static LiveSettingsCtrl Control(MainForm form) { return (LiveSettingsCtrl)Get(form, "lsControl"); }

    /// <summary>The property grid's descriptor of a settings property, and the object it edits.</summary>
    public static PropertyDescriptor Property(LiveSettingsCtrl control, string name, out object component)
    {
      component = ((PropertyGrid)Get(control, "propGrid")).SelectedObject;
      // Descriptors come from TypeDescriptor rather than reflection, so they match the rows the
      // grid shows; an unknown name gives a null descriptor.
      return TypeDescriptor.GetProperties(component)[name];
    }

    public static void SetProperty(LiveSettingsCtrl control, string name, object value)
    {
      object component;
      PropertyDescriptor pd = Property(control, name, out component);
      // A string is turned into the property's type through its converter, e.g. "10" for an int
      // row becomes 10; non-string values and string rows pass unchanged.
      pd.SetValue(component, value is string && pd.PropertyType != typeof(string) ? pd.Converter.ConvertFrom(value) : value);
    }

    public static string PropertyText(LiveSettingsCtrl control, string name)
    {
      object component;
      PropertyDescriptor pd = Property(control, name, out component);
      return pd.Converter.ConvertToString(pd.GetValue(component));
    }

    public static string Text(LiveSettingsCtrl control)
    {
      var writer = new StringWriter();
      control.SaveToText(writer);
      return writer.ToString();
    }

    public static void Pump(Func<bool> done, int ms = 5000)
    {
      var watch = Stopwatch.StartNew();
      // Stops when done() is true or ms has passed; a timeout does not throw, so the caller must
      // check the state again.
      while (!done() && watch.ElapsedMilliseconds < ms)
      {
        Application.DoEvents();
        System.Threading.Thread.Sleep(5);
      }
    }

    public static string TempFile(string name, string text)
    {
      string file = Path.Combine(TempDir(), name);
      // A null text only builds the path and creates no file.
      if (text != null) File.WriteAllText(file, text);
      return file;
    }
  }
}
