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
            MainForm form = new MainForm();
            form.Show();   // its start reads the command line; the help (/?) ends the program there
            if (!form.IsDisposed)
            {
                Application.Run(form);
            }
        }
    }
}
