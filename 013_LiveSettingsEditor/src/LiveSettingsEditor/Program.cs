// Entry point of LiveSettingsEditor: MainForm reads the command line itself.
using System;
using System.Windows.Forms;

namespace LiveSettingsEditor
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new MainForm());
    }
  }
}
