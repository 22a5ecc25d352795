/*
 * The main window of ElnoLia: the watched folders, the types to change, the log, the language menu and
 * the tray icon. While Working is checked a timer scans the folders; each scan hands the lower-cased
 * TypesIn and TypeOut to Folders.Check and saves the settings and the snapshot when anything changed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using Common;

namespace ElnoLia {
  public partial class MainWindow : Window {
    WpfTranslation Texts;
    OnlyMany Only;
    MainSettings Settings;
    TranslationMenu Languages;
    NotifyIcon Tray;
    FolderWindow FolderDialog;
    DispatcherTimer ScanTimer;

    public MainWindow() {
      InitializeComponent();
      // Before MainSettings writes the "#N: ..." title, which would read as a '#' text.
      Texts = new WpfTranslation(this);
      Texts.Update();

      // Only has to exist before Settings, because MainSettings takes Only.Number.
      Only = new OnlyMany("ElnoLia", true);
      Settings = new MainSettings(this, gridViewFolders, Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), Only.Number);
      DefaultLog.List.SetList(listBoxLog);
      // The list shows the same Folders.Elements collection that Add_Click, Edit_Click and
      // Remove_Click change and that Scan checks.
      listViewFolders.ItemsSource = Settings.Folders.Elements;
      textBoxTypesIn.Text = Settings.TypesIn.Val;
      textBoxTypeOut.Text = Settings.TypeOut.Val;
      menuStartWorking.IsChecked = Settings.StartWorking.Val;
      menuStartInTray.IsChecked = Settings.StartInTray.Val;
      menuStartWithSystem.IsChecked = Settings.StartWithSystem.Val;

      // The saved translation name picks the starting language. Window_Closing writes
      // Languages.CurrentTranslation back into CurrTranslation.
      Languages = new TranslationMenu(menuLanguage, 0, "ElnoLia.xml", false, Settings.CurrTranslation.Val);
      // Settings.Folders.Update runs after each Translation.Changed, so the folder rows follow a
      // language switch.
      Translation.Changed += Settings.Folders.Update;

      BeltaDexDialog.SetIcon(typeof(MainWindow), "ElnoLia.ico");
      Tray = new NotifyIcon();
      Tray.SetIcon(typeof(MainWindow), "ElnoLia.ico");
      // The tooltip takes the title as Texts.Update and MainSettings have set it by this point.
      Tray.ToolTip = Title;
      Tray.ContextMenu = (ContextMenu)FindResource("trayMenu");
      Tray.Click += Open_Click;
      Tray.Visible = true;

      ScanTimer = new DispatcherTimer();
      ScanTimer.Interval = TimeSpan.FromSeconds(10);
      ScanTimer.Tick += delegate { Scan(); };
      // The Working item starts from StartWorking, and Working_Click applies it. With StartWorking
      // set, the first scan runs inside the constructor and the next one 10 seconds later.
      menuWorking.IsChecked = Settings.StartWorking.Val;
      Working_Click(null, null);
    }

    void Scan() {
      bool changed = false;
      // Only TypesIn is lower-cased before FccList; TypeOut goes to Fcc as typed. Check sets
      // changed through ref. LastScan is set on every scan, but SaveSettings runs here only after
      // a change.
      Settings.Folders.Check(AviFile.FccList(Settings.TypesIn.Val.ToLowerInvariant()), AviFile.Fcc(Settings.TypeOut.Val), ref changed);
      Settings.LastScan.Val = DateTime.Now;
      if (changed)
        Settings.SaveSettings();
    }

    void Scan_Click(object sender, RoutedEventArgs e) { Scan(); }

    void Working_Click(object sender, RoutedEventArgs e) {
      // An enabled DispatcherTimer first ticks after a full interval, so Scan runs at once rather
      // than 10 seconds later.
      ScanTimer.IsEnabled = menuWorking.IsChecked;
      if (ScanTimer.IsEnabled)
        Scan();
    }

    /// <summary>
    /// One FolderWindow is made on first use and reused. Its LastPath is refreshed from FolderPath
    /// before each Show.
    /// </summary>
    FolderWindow Dialog() {
      if (FolderDialog == null)
        FolderDialog = new FolderWindow();
      FolderDialog.LastPath = Settings.FolderPath.Val;
      return FolderDialog;
    }

    void Add_Click(object sender, RoutedEventArgs e) {
      FolderSettings folder = new FolderSettings("", false);
      bool ok = Dialog().Show(folder, true);
      // LastPath is copied back even when the dialog is cancelled, so the folder browsed to is
      // remembered. A cancelled new folder is dropped without being added.
      Settings.FolderPath.Val = FolderDialog.LastPath;
      if (!ok)
        return;
      folder.SetParent(Settings.Folders, FolderSettings.FName);
      Settings.SaveSettings();
    }

    void Edit_Click(object sender, RoutedEventArgs e) {
      FolderSettings folder = listViewFolders.SelectedItem as FolderSettings;
      if (folder == null || !Dialog().Show(folder, false))
        return;
      // The dialog edits the selected object in place, so only Update and the save follow an OK.
      folder.Update();
      Settings.SaveSettings();
    }

    void Remove_Click(object sender, RoutedEventArgs e) {
      FolderSettings folder = listViewFolders.SelectedItem as FolderSettings;
      if (folder == null)
        return;
      Settings.Folders.Elements.Remove(folder);
      Settings.SaveSettings();
    }

    /// <summary>
    /// Each keystroke stores the text in the settings. The next Scan reads it, and the next
    /// SaveSettings writes it out.
    /// </summary>
    void TypesIn_TextChanged(object sender, TextChangedEventArgs e) { Settings.TypesIn.Val = textBoxTypesIn.Text; }

    void TypeOut_TextChanged(object sender, TextChangedEventArgs e) { Settings.TypeOut.Val = textBoxTypeOut.Text; }

    void Settings_Click(object sender, RoutedEventArgs e) {
      Settings.StartWorking.Val = menuStartWorking.IsChecked;
      Settings.StartInTray.Val = menuStartInTray.IsChecked;
      Settings.StartWithSystem.Val = menuStartWithSystem.IsChecked;
      Settings.SaveSettings();
      // Each instance starts again with its own number, so with its own settings.
      string name = ProgramInfo.Product + " #" + Only.Number;
      // The current user's Run key holds one value per instance number. Its command line hands
      // "#N" back at logon. DeleteValue with false raises no error when the value is missing.
      using (RegistryKey run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
        if (Settings.StartWithSystem.Val)
          run.SetValue(name, "\"" + ProgramInfo.Location + "\" #" + Only.Number);
        else
          run.DeleteValue(name, false);
    }

    void Open_Click(object sender, EventArgs e) {
      Show();
      // Only a minimized window goes through MainPos.Restore before Activate brings it forward.
      if (WindowState == WindowState.Minimized)
        Settings.MainPos.Restore();
      Activate();
    }

    void About_Click(object sender, RoutedEventArgs e) { BeltaDexDialog.Show(); }

    void Exit_Click(object sender, RoutedEventArgs e) { Close(); }

    void Window_Closing(object sender, CancelEventArgs e) {
      // The timer stops first, so no scan runs during the final save. The translation and columns
      // are gathered into Settings before that single SaveSettings.
      ScanTimer.Stop();
      Settings.CurrTranslation.Val = Languages.CurrentTranslation;
      Settings.SaveColumns.GetColumns();
      Settings.SaveSettings();
      Tray.Visible = false;
      Only.Close();
    }
  }
}
