/*
 * Loads and saves the settings tree as Settings.xml in a subfolder of the user's local application
 * data folder, keeping the last failure in Error instead of throwing.
 */
using System;
using System.IO;
using System.Windows;

namespace Common
{
    public class SetsFile : Elem
    {
        public string Folder;
        public Exception Error;
        // инициализация имен папки и файла для сохранения настроек - на базе имени папки, указанного в параметрах
        public SetsFile(string subfolder)
            : base(null, "Settings")
        {
            Folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + '\\' + subfolder + '\\';
        }

        public void LoadSettings()
        {
            Load(Folder + "Settings.xml", out Error);
        }

        public void SaveSettings()
        {
            // Error is cleared first so an error from an earlier call is not reported again.
            // Afterwards it holds what Save reports, or the exception from creating the folder.
            Error = null;
            try
            {
                if (!Directory.Exists(Folder))
                    Directory.CreateDirectory(Folder);
                Save(Folder + "Settings.xml", out Error);                                                      // сохранение настроек
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }
    }
}
