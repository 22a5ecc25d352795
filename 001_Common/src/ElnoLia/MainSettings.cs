/*
 * Holds the main window's settings (window position, folder-list column widths, general options
 * and folder settings) under a folder per instance number. The constructor declares every element
 * and attribute before LoadSettings, so the loaded values fill them. It then applies visibility
 * and column widths and loads the folder snapshot. SaveSettings writes both the settings and the
 * snapshot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;

namespace ElnoLia
{
  // Main settings saved in subfolder of folder "ProgramInfo.Company/ProgramInfo.Product/#number"

  public class MainSettings : SetsFile
  {
    public ElemWindowPos MainPos;
    public GridViewColumns SaveColumns;

    public Elem Settings;
    public AttrString CurrTranslation;
    public AttrString FolderPath, TypesIn, TypeOut;
    public AttrBool StartWithSystem, StartWorking, StartInTray;
    public AttrDateTime LastScan;

    public FoldersSettings Folders;
    public string SnapFile;

    /// <summary>
    /// Example: instance number 2 with no company name stores its settings under the product folder
    /// plus "\#2", and the title starts with "#2: ".
    /// </summary>
    public MainSettings(Window wnd, GridView view, string DefaultPath, int number)
      : base(SavePath() + "\\#" + number.ToString())
    {
      wnd.Title = string.Format("#{0:d}: {1} {2}", number, ProgramInfo.Title, ProgramInfo.FileVersion);

      // The stored position is applied later, when the window's handle is created.
      MainPos = new ElemWindowPos(this, "MainWindow", wnd);

      SaveColumns = new GridViewColumns(this, "FoldersColumns", view);

      Settings = new Elem(this, "Settings");
      CurrTranslation = new AttrString(Settings, "Translation", "*");
      FolderPath = new AttrString(Settings, "FolderPath", DefaultPath);
      TypesIn = new AttrString(Settings, "TypesIn", "");
      TypeOut = new AttrString(Settings, "TypeOut", "sldv");
      StartWithSystem = new AttrBool(Settings, "StartWithSystem", false);
      StartWorking = new AttrBool(Settings, "StartWorking", false);
      StartInTray = new AttrBool(Settings, "StartInTray", false);
      LastScan = new AttrDateTime(Settings, "LastScan", DateTime.MinValue);

      Folders = new FoldersSettings(this, "Folders");

      LoadSettings();
      // Starting in the tray leaves the window hidden.
      wnd.Visibility = StartInTray.Val ? Visibility.Hidden : Visibility.Visible;
      SaveColumns.SetColumns();

      SnapFile = Folder + "\\SnapFolders.bin";
      Folders.LoadSnap(SnapFile);
    }
    
    /// <summary>
    /// Hides the base method, so the snapshot is saved only when this is called through a
    /// MainSettings reference.
    /// </summary>
    public new void SaveSettings()
    {
      base.SaveSettings();
      Folders.SaveSnap(SnapFile);
    }

    public static string SavePath()
    {
      // Without a company name, only the product folder is used.
      return ProgramInfo.Company.IsEmpty() ? ProgramInfo.Product : (ProgramInfo.Company + "\\" + ProgramInfo.Product);
    }
  }
}
