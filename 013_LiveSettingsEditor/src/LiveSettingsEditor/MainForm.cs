/*
 * Hosts the settings editor window, where a settings control holds the screen, region, frame rate
 * and colour values, loaded from application settings at startup and written back on close.
 * Unsaved changes are found by comparing a text snapshot of the control, taken after each new,
 * open or save, with a fresh snapshot, together with a flag reported by the loader.
 * EnsureCanContinue uses that check to ask before any action that would discard edits. The
 * recent-files list is kept most-recent-first, capped at ten, and rebuilt into the menu each time
 * that menu opens. A language switch closes the form with a restart flag, so OnClosing stores the
 * new language and relaunches the executable with the current file.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelleVio;
using ExtendedInterface;
using ExtendedInterface.TV;
using LiveSettingsControl;
using LiveSettingsEditor.Properties;

namespace LiveSettingsEditor
{
  public partial class MainForm : Form
  {
    #region Constants

    /// <summary>
    /// Values are Windows culture identifiers, passed straight to CultureInfo in the constructor
    /// and stored as an int in the Language setting.
    /// </summary>
    private enum UILanguage
    {
      English = 1033,
      Russian = 1049,
    }

    /// <summary>
    /// Cap applied when the list is read from settings, when a file is added and when the menu is
    /// built.
    /// </summary>
    private const int RECENT_FILES_MAX = 10;

    /// <summary>
    /// Smallest saved size that MainForm_Load will restore; a smaller stored size leaves the
    /// designer size in place.
    /// </summary>
    private static readonly Size FORM_SIZE_MIN = new Size(500, 300);

    /// <summary>
    /// Fallback position used when the saved location lies too far outside the primary working
    /// area.
    /// </summary>
    private static readonly Point DEFAULT_DESKTOP_LOC = new Point(50, 50);

    #endregion

    #region Fields

    private UILanguage currentLanguage;

    /// <summary>
    /// Set only by the language handlers; tells OnClosing to skip the unsaved-changes prompt, store
    /// restartLanguage and start a new process.
    /// </summary>
    private bool appRestart;
    private UILanguage restartLanguage;

    private string _currentFile;
    /// <summary>
    /// Set by the control's loader on open and cleared on new and save; while true, the document
    /// counts as changed even if the snapshot matches.
    /// </summary>
    private bool _modifiedInOpen;
    /// <summary>
    /// Serialized control state at the last new, open or save; EnsureCanContinue compares it with
    /// the current serialization.
    /// </summary>
    private string _initState;
    /// <summary>
    /// Index 0 is the most recently opened file.
    /// </summary>
    private StringCollection _recentFiles;

    private string CurrentFile
    {
      // Setting the path also retitles the window to the file name, then " - ", then the assembly
      // name.
      set
      {
        _currentFile = value;
        Text = Path.GetFileName(CurrentFile) + " - " + Assembly.GetExecutingAssembly().GetName().Name;
      }
      get { return _currentFile; }
    }

    #endregion

    #region Constructors

    static MainForm()
    {
      // The handler is attached in the static constructor, so it is in place before any instance
      // reads Settings.Default.
      Settings.Default.SettingsLoaded += MainForm_SettingsLoaded;
    }

    public MainForm()
    {
      // A stored value other than the two supported identifiers makes the system culture's
      // identifier the language.
      int lang = Settings.Default.Language;
      //fix for default setting
      if (lang != (int)UILanguage.English && lang != (int)UILanguage.Russian)
      {
        try
        {
          currentLanguage = (UILanguage)Application.CurrentCulture.LCID;
        }
        catch (Exception)
        {
          currentLanguage = UILanguage.English;
        }
      }
      else
      {
        currentLanguage = (UILanguage)lang;
      }
      // Written back so that a language taken from the system culture is persisted on close.
      Settings.Default.Language = (int)currentLanguage;

      // The culture must be set before InitializeComponent, because the resource manager there
      // picks localized texts by the current UI culture.
      CultureInfo newCulture = new CultureInfo((int)currentLanguage);
      Thread.CurrentThread.CurrentCulture = newCulture;
      Thread.CurrentThread.CurrentUICulture = newCulture;

      InitializeComponent();

      // Replaces the designer values with the corrected stored settings.
      lsControl.SetLayout(Settings.Default.ScreenSize, Settings.Default.RegionRectangle);
      lsControl.FrameRate = Settings.Default.FrameRate;
      lsControl.ScreenColor = Settings.Default.ScreenColor;
      lsControl.RegionColor = Settings.Default.RegionColor;
      lsControl.DestinationColor = Settings.Default.DestinationColor;
      lsControl.DestUpdateMode = Settings.Default.DestUpdateMode;

      TVStandardHelper.GetFromParam(Settings.Default.FrameRate, Settings.Default.ScreenSize, -1);

      // RecentFiles
      _recentFiles = new StringCollection();
      // Only the first ten stored entries are copied; a missing collection leaves the list empty.
      if (Settings.Default.RecentFiles != null)
      {
        int count = Math.Min(RECENT_FILES_MAX, Settings.Default.RecentFiles.Count);
        for (int i = 0; i < count; i++)
        {
          _recentFiles.Add(Settings.Default.RecentFiles[i]);
        }
      }

      string[] args = Environment.GetCommandLineArgs();
      // Index 0 holds the executable path, so a length of 2 means exactly one argument; a restart
      // passes the current file this way.
      if (args.Length == 2 && File.Exists(args[1]))
      {
        Open(args[1]);
      }
      else
      {
        // true skips the prompt and the reset, so the restored settings become the unchanged
        // baseline.
        NewFile(true);
      }
    }

    #endregion

    /// <summary>
    /// Repairs stored values. A non-positive screen dimension resets the screen size, the region is
    /// clipped to the screen, and a non-positive frame rate becomes 25. Example: a 720x576 screen
    /// with region (700,500,100,100) gives (700,500,20,76); a region entirely outside gives an
    /// empty rectangle.
    /// </summary>
    private static void MainForm_SettingsLoaded(object sender, SettingsLoadedEventArgs e)
    {
      //comp for corrupted settings
      Size sSize = Settings.Default.ScreenSize;
      if (sSize.Width <= 0 || Settings.Default.ScreenSize.Height <= 0)
      {
        Settings.Default.ScreenSize = TVStandardHelper.defScreenSize;
      }
      Rectangle sizeRect = new Rectangle(Point.Empty, Settings.Default.ScreenSize);
      Rectangle regRect = Settings.Default.RegionRectangle;
      Settings.Default.RegionRectangle = Rectangle.Intersect(sizeRect, regRect);
      if (Settings.Default.FrameRate <= 0)
      {
        Settings.Default.FrameRate = 25;
      }
    }

    #region Callbacks

    protected override void OnClosing(CancelEventArgs e)
    {
      // The language handlers have already asked before a restart, so the prompt is not repeated;
      // answering Cancel keeps the form open and saves nothing.
      if (!appRestart && !EnsureCanContinue())
      {
        e.Cancel = true;
      }
      else
      {
        // restartLanguage stays zero unless a language handler set it.
        if (appRestart && restartLanguage != 0)
        {
          Settings.Default.Language = (int)restartLanguage;
        }
        Settings.Default.ScreenSize = lsControl.ScreenSize;
        Settings.Default.RegionRectangle = lsControl.RegionRectangle;
        Settings.Default.FrameRate = lsControl.FrameRate;
        Settings.Default.ScreenColor = lsControl.ScreenColor;
        Settings.Default.RegionColor = lsControl.RegionColor;
        Settings.Default.DestinationColor = lsControl.DestinationColor;
        Settings.Default.DestUpdateMode = lsControl.DestUpdateMode;
        Settings.Default.RecentFiles = _recentFiles;
        Settings.Default.FormState = WindowState;
        // Bounds are not stored for a maximized window, so a later restore returns to the last
        // normal size and position.
        if (WindowState != FormWindowState.Maximized)
        {
          Settings.Default.DesktopLocation = DesktopLocation;
          Settings.Default.FormSize = Size;
        }
        Settings.Default.Save();
        if (appRestart)
        {
          if (CurrentFile != Resources.Untitled)
          {
            // The path is quoted so that one containing spaces arrives as a single argument, which
            // the constructor's two-argument check requires.
            Process.Start(Application.ExecutablePath, String.Format("\"{0}\"", CurrentFile));
          }
          else
          {
            Process.Start(Application.ExecutablePath);
          }
        }
        base.OnClosing(e);
      }
    }

    private void btRu_Click(object sender, EventArgs e)
    {
      // Picking the active language does nothing; otherwise the prompt runs here, and the restart
      // flag keeps OnClosing from repeating it.
      if (currentLanguage != UILanguage.Russian)
      {
        if (EnsureCanContinue())
        {
          appRestart = true;
          restartLanguage = UILanguage.Russian;
          Close();
        }
      }
    }

    private void btEn_Click(object sender, EventArgs e)
    {
      if (currentLanguage != UILanguage.English)
      {
        if (EnsureCanContinue())
        {
          appRestart = true;
          restartLanguage = UILanguage.English;
          Close();
        }
      }
    }

    private void parametersToolStripMenuItem_Click_1(object sender, EventArgs e)
    {
      ExternalParamsDialog epDialog = new ExternalParamsDialog(lsControl);
      epDialog.ShowDialog(this);
    }

    private void colorsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      ColorsDialog colorsDialog = new ColorsDialog(lsControl);
      colorsDialog.ShowDialog(this);
    }

    private void openToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (!EnsureCanContinue())
      {
        return;
      }
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.AddExtension = true;
      dialog.CheckFileExists = true;
      dialog.CheckPathExists = true;
      dialog.DefaultExt = Resources.DefaultExtension;
      dialog.Filter = Resources.Filter;
      dialog.Multiselect = false;
      dialog.ShowReadOnly = false;
      DialogResult res = dialog.ShowDialog();
      if (res == DialogResult.OK)
      {
        Open(dialog.FileName);
      }
    }

    /// <summary>
    /// Returns true when the caller may discard the current state: nothing changed, the user
    /// answered No, or the user answered Yes and the save went through.
    /// </summary>
    private bool EnsureCanContinue()
    {
      string finalState;
      SettingsTools.WriteLiveSettingsToString(lsControl, out finalState);
      if (_modifiedInOpen || (_initState != null && !_initState.Equals(finalState)))
      {
        DialogResult res = MessageBox.Show(String.Format(Resources.FileModified, CurrentFile),
                                       Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButtons.YesNoCancel);
        switch (res)
        {
          case DialogResult.No:
            break;
          case DialogResult.Yes:
            // Save returns false only when the Save As dialog is cancelled, and that aborts the
            // caller's action.
            if (!Save())
            {
              return false;
            }
            break;
          case DialogResult.Cancel:
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// The snapshot is taken after loading, so an opened file counts as unchanged unless the loader
    /// set _modifiedInOpen; a failed load keeps the previous file name, snapshot and flag.
    /// </summary>
    private void Open(string fileName)
    {
      StreamReader reader;
      try
      {
        reader = new StreamReader(fileName);
      }
      catch (IOException exc)
      {
        // A recent entry whose file has gone or is locked is reported; the open document stays.
        MessageBox.Show(exc.Message, Assembly.GetExecutingAssembly().GetName().Name);
        return;
      }
      using (reader)
      {
        bool modified;
        if (lsControl.LoadText(reader, out modified))
        {
          _modifiedInOpen = modified;
          reader.Close();
          CurrentFile = fileName;
          SettingsTools.WriteLiveSettingsToString(lsControl, out _initState);
          AddToRecentFiles(fileName);
        }
      }
    }

    private bool Save()
    {
      // The untitled placeholder counts as having no path, so a new document always goes through
      // Save As.
      if (CurrentFile != null && !CurrentFile.Equals(Resources.Untitled))
      {
        SaveTo(CurrentFile);
        return true;
      }
      else
      {
        return SaveAs();
      }
    }

    private bool SaveAs()
    {
      SaveFileDialog dialog = new SaveFileDialog();
      dialog.AddExtension = true;
      dialog.DefaultExt = Resources.DefaultExtension;
      dialog.Filter = Resources.Filter;
      dialog.OverwritePrompt = true;
      DialogResult res = dialog.ShowDialog();
      if (res == DialogResult.OK)
      {
        SaveTo(dialog.FileName);
        // Save As does not add the file to the recent list; only Open does.
        CurrentFile = dialog.FileName;
        return true;
      }
      return false;
    }

    private void SaveTo(string fileName)
    {
      string text;
      using (StreamWriter writer = new StreamWriter(fileName))
      {
        SettingsTools.WriteLiveSettingsToString(lsControl, out text);
        writer.Write(text);
        writer.Close();
      }

      // The written text becomes the new baseline, which clears the changed state.
      _initState = text;
      _modifiedInOpen = false;
    }

    private void saveToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Save();
    }

    private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      SaveAs();
    }

    private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
      About aboutForm = new About();
      aboutForm.ShowDialog(this);
    }

    private void newToolStripMenuItem_Click(object sender, EventArgs e)
    {
      NewFile(false);
    }

    /// <summary>
    /// initialNew is true only from the constructor; the menu path prompts first and then resets
    /// the control.
    /// </summary>
    private void NewFile(bool initialNew)
    {
      if (!initialNew)
      {
        if (!EnsureCanContinue())
        {
          return;
        }
        lsControl.ResetSettings();
      }
      // The snapshot is taken after any reset, so a fresh document starts unchanged.
      SettingsTools.WriteLiveSettingsToString(lsControl, out _initState);
      CurrentFile = Resources.Untitled;
      _modifiedInOpen = false;
    }

    private void recentFilesToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
    {
      UpdateRecentFilesMenu();
    }

    private void recentItemToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (!EnsureCanContinue())
      {
        return;
      }
      ToolStripMenuItem currentItem = (ToolStripMenuItem)sender;
      string fileName = (string)currentItem.Tag;
      Open(fileName);
    }

    private void UpdateRecentFilesMenu()
    {
      // Every item is removed and disposed, because the menu is rebuilt on each opening; this also
      // drops the designer's placeholder item.
      while (recentFilesToolStripMenuItem.DropDownItems.Count > 0)
      {
        ToolStripItem item = recentFilesToolStripMenuItem.DropDownItems[0];
        recentFilesToolStripMenuItem.DropDownItems.RemoveAt(0);
        item.Dispose();
      }
      int count = Math.Min(RECENT_FILES_MAX, _recentFiles.Count);
      if (count > 0)
      {
        for (int i = 0; i < count; i++)
        {
          string currentFile = _recentFiles[i];
          // The label comes from Utils.TrimPath with 60, while Tag keeps the full path for the
          // click handler.
          ToolStripMenuItem currentItem = new ToolStripMenuItem(Utils.TrimPath(currentFile, 60), null, recentItemToolStripMenuItem_Click);
          currentItem.Tag = currentFile;
          recentFilesToolStripMenuItem.DropDownItems.Add(currentItem);
        }
      }
      else
      {
        ToolStripMenuItem currentItem = new ToolStripMenuItem(Resources.NoFiles);
        currentItem.Enabled = false;
        recentFilesToolStripMenuItem.DropDownItems.Add(currentItem);
      }
    }

    /// <summary>
    /// An existing entry moves to the front instead of being duplicated. Example: with ten entries
    /// and a new path, the insert makes eleven and the oldest one, at index 10, is removed.
    /// </summary>
    private void AddToRecentFiles(string fileName)
    {
      int currentIndex = _recentFiles.IndexOf(fileName);
      if (currentIndex >= 0)
      {
        _recentFiles.RemoveAt(currentIndex);
      }
      _recentFiles.Insert(0, fileName);
      if (_recentFiles.Count > RECENT_FILES_MAX)
      {
        _recentFiles.RemoveAt(RECENT_FILES_MAX);
      }
    }

    private void exitToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
      if (!DesignMode)
      {
        const int MIN_MARGIN = 50;
        Point curLoc = Settings.Default.DesktopLocation;
        Size curSize = Settings.Default.FormSize;
        Rectangle formRect = new Rectangle(curLoc, curSize);
        Rectangle mainRect = Screen.PrimaryScreen.WorkingArea;
        // The saved rectangle is kept if at least 50 pixels of it reach into the working area on
        // each side. Example: with a 1920-wide area, a left edge at 1900 gives 20, so the form
        // moves to the default location.
        bool checkRes =
           (formRect.Right - mainRect.Left) >= MIN_MARGIN &&
           (mainRect.Right - formRect.Left) >= MIN_MARGIN &&
           (formRect.Bottom - mainRect.Top) >= MIN_MARGIN &&
           (mainRect.Bottom - formRect.Top) >= MIN_MARGIN;
        DesktopLocation = checkRes ? curLoc : DEFAULT_DESKTOP_LOC;
        if (curSize.Width >= FORM_SIZE_MIN.Width && curSize.Height >= FORM_SIZE_MIN.Height)
        {
          Size = curSize;
        }
        // A saved minimized state is not restored, so the window never opens minimized.
        if (Settings.Default.FormState != FormWindowState.Minimized)
        {
          WindowState = Settings.Default.FormState;
        }
      }
    }

    #endregion
  }
}
