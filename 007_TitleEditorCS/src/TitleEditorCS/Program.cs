using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace TitleEditorCS
{
    static class Program
    {
        /// <summary>
        /// The editor's start: loads the settings, takes the UI language from them and runs the main window,
        /// which reads the command line.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Config config = Config.Instance;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo((int)config.UILanguage);
            Application.Run(new MainForm());
        }
    }
}
