/*
 * The editor's main window: a dock panel holding the screen (ScreenForm), the object tree (TreeForm), the
 * element palette (TypesForm), the property grid and the script IDE container, all joined to one
 * TitleProjectDesign. It carries the File, Edit, language and Help commands, the status bar the screen and
 * the project feed, and keeps the window and dock layout in Config.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using TitleEditorCS.Properties;
using TitleEditorCS.Scripting;

namespace TitleEditorCS
{
    public partial class MainForm : Form
    {
        /// <summary>What the current selection, clipboard and history allow. The screen's and the tree's names
        /// stand for the same flags as the project's.</summary>
        [Flags]
        public enum UIFlags
        {
            /// <summary>
            /// Each value is a separate bit, so the project can report several permissions at once;
            /// for example 0x206 (canBwd | copy | cut) enables Undo, Cut and Copy but not Redo,
            /// Paste or Delete.
            /// </summary>
            none = 0,
            paste = 0x1,
            copy = 0x2,
            cut = 0x4,
            delete = 0x8,
            draft = 0x10,
            up = 0x20,
            down = 0x40,
            deleteObject = 0x80,
            empty = 0x100,
            canBwd = 0x200,
            canFwd = 0x400,
            titleSel = 0x800,

            /// <summary>
            /// These aliases reuse the bits above, so two names with the same value can be tested
            /// interchangeably; SelectAll and UI_ALL are both the empty bit, 0x100.
            /// </summary>
            Paste = paste,
            Copy = copy,
            Cut = cut,
            Delete = delete,
            SelectAll = empty,

            /// <summary>
            /// The UI_ names map onto the same bits as well; UI_SAVETASK is titleSel (0x800) and
            /// UI_DELETEOBJ is deleteObject (0x80).
            /// </summary>
            UI_CUT = cut,
            UI_COPY = copy,
            UI_DELETE = delete,
            UI_ALL = empty,
            UI_DELETEOBJ = deleteObject,
            UI_MOVEOBJUP = up,
            UI_MOVEOBJDOWN = down,
            UI_SAVETASK = titleSel
        }

        /// <summary>
        /// The dialogs append Resources.AllFilesFilter directly after this text, which ends without
        /// a '|'. For the combined string to stay a valid description|pattern list, that resource
        /// has to begin with '|'.
        /// </summary>
        private const string ProjectFilter = "Title projects (*.tpj)|*.tpj";

        private readonly ScreenForm screenForm;
        private readonly TreeForm treeForm;
        private readonly TypesForm typesForm;
        private readonly ToolWindow propertiesForm;
        private readonly PropertyGrid propertyGrid;
        private readonly ScriptIDEsContainer scriptIDEsContainer;
        private readonly TitleProjectDesign project;
        /// <summary>
        /// Restart sets this just before Close, so OnFormClosing skips the save question. The
        /// project state has already gone to the clipboard by then.
        /// </summary>
        private bool restarting;

        public MainForm()
        {
            // This runs first because it creates imageList, which the tree and the palette take
            // below. It also sets Resources.Culture, which Resources.ProjectConfig is then read
            // in.
            InitializeComponent();

            screenForm = new ScreenForm();
            treeForm = new TreeForm();
            treeForm.ImageList = imageList;
            typesForm = new TypesForm();
            typesForm.ImageList = imageList;
            propertyGrid = new PropertyGrid();
            propertyGrid.Dock = DockStyle.Fill;
            propertyGrid.PropertySort = PropertySort.Categorized;
            propertiesForm = new ToolWindow();
            propertiesForm.Text = Resources.ProjectConfig;
            propertiesForm.Controls.Add(propertyGrid);
            scriptIDEsContainer = new ScriptIDEsContainer();

            // The project is built only after the screen, tree, grid and IDE container exist,
            // because it takes them as its views. It is then handed back to each form that drives
            // it.
            project = new TitleProjectDesign(screenForm.ScreenControl, propertyGrid, treeForm.TreeView, scriptIDEsContainer);
            treeForm.Project = project;
            typesForm.Project = project;
            propertiesForm.Project = project;

            // The tree's commands go to the same project calls as the Edit menu; delete passes
            // false in both places.
            treeForm.CutHandler += delegate { project.OnCut(); };
            treeForm.CopyHandler += delegate { project.OnCopy(); };
            treeForm.DeleteHandler += delegate { project.DeleteSelected(false); };
            treeForm.SelectAllHandler += delegate { project.SelectAll(); };
            treeForm.CreateScriptHandler += delegate { CreateScript(); };
            treeForm.LoadTaskHandler += new EventHandler(treeForm_LoadTaskHandler);
            treeForm.SaveTaskHandler += new EventHandler(treeForm_SaveTaskHandler);
            treeForm.ImportObjectTemplateHandler += new EventHandler(treeForm_ImportObjectTemplateHandler);
            treeForm.ExportObjectTemplateHandler += new EventHandler(treeForm_ExportObjectTemplateHandler);
            treeForm.UpdateScriptHandler += new EventHandler(treeForm_UpdateScriptHandler);
            typesForm.TitleElementSelectionEvent += new TypesForm.TitleElementSelectionHandle(typesForm_TitleElementSelectionEvent);
            screenForm.ScreenControl.CoordChangedEvent += new ScreenControl.CoordChangedHandle(ScreenControl_CoordChangedEvent);
            screenForm.ScreenControl.FramesChangedEvent += new ScreenControl.FramesChangedHandle(ScreenControl_FramesChangedEvent);
            project.DraftChangedEvent += new TitleProjectDesign.DraftChangedHandle(project_DraftChangedEvent);
            // Application.Idle is a static event, so it holds this form alive until Dispose
            // removes the handler.
            Application.Idle += new EventHandler(Application_Idle);

            Config config = Config.Instance;
            // A size is applied only when both sides are positive, so an empty config keeps the
            // designer's 1200x800. Location always applies, which the Manual start position
            // allows. The window state is set last, after the normal bounds are in place.
            if (config.MainFormSize.Width > 0 && config.MainFormSize.Height > 0)
            {
                Size = config.MainFormSize;
            }
            Location = config.DesktopLocation;
            WindowState = config.MainFormState;
        }

        public TitleProjectDesign Project
        {
            get { return project; }
        }

        /// <summary>The image of an element type in the list the tree and the palette share; -1 when unknown.</summary>
        public int FindRegionImageIndexFromClsid(Guid titleClsid)
        {
            return typesForm.FindRegionImageIndexFromClsid(titleClsid);
        }

        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises Load before the docking is set up here.
            base.OnLoad(e);
            // Without a usable saved layout, the default is built: the screen as the document, the
            // tree on the left, the palette in the lower 0.4 of the tree's pane, and properties on
            // the right.
            if (!LoadDockLayout())
            {
                screenForm.Show(dockPanel, DockState.Document);
                treeForm.Show(dockPanel, DockState.DockLeft);
                typesForm.Show(treeForm.Pane, DockAlignment.Bottom, 0.4);
                propertiesForm.Show(dockPanel, DockState.DockRight);
            }
            // A saved layout may already hold the container, and then it is left as docked.
            if (scriptIDEsContainer.DockPanel == null)
            {
                // The project asks the container for its state with each step; it stays hidden until an IDE opens.
                scriptIDEsContainer.Show(dockPanel, DockState.Document);
                scriptIDEsContainer.Hide();
                screenForm.Activate();
            }
            // When the command line says not to go on, the close is posted through BeginInvoke so
            // it runs after loading finishes. That close still passes through OnFormClosing.
            if (!project.ParseCommandLine())
            {
                if (IsHandleCreated)   // else the help's OK has closed every window (Application.Exit)
                {
                    BeginInvoke(new MethodInvoker(Close));
                }
                return;
            }
            UpdateTitle();
        }

        /// <summary>
        /// This returns true only when the stored layout docked the screen; a layout without it
        /// falls back to the default arrangement.
        /// </summary>
        private bool LoadDockLayout()
        {
            byte[] layout = Config.Instance.DockLayoutBin;
            if (layout == null || layout.Length == 0)
            {
                return false;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream(layout))
                {
                    dockPanel.LoadFromXml(stream, new DeserializeDockContent(GetContentFromPersistString));
                }
                // Checking the screen catches layouts that load without error but leave the main
                // document out.
                return screenForm.DockPanel != null;
            }
            catch (Exception)
            {
                // The contents are copied first, because clearing DockPanel removes each one from
                // dockPanel.Contents while the loop runs. Detaching whatever was half restored
                // lets the default Show calls start from an empty panel.
                foreach (IDockContent content in new System.Collections.ArrayList(dockPanel.Contents))
                {
                    content.DockHandler.DockPanel = null;
                }
                return false;
            }
        }

        /// <summary>
        /// The layout names each pane by its type name, and this maps that name back to the single
        /// instance created in the constructor; any other name gets null.
        /// </summary>
        private IDockContent GetContentFromPersistString(string persistString)
        {
            if (persistString == typeof(ScreenForm).ToString()) return screenForm;
            if (persistString == typeof(TreeForm).ToString()) return treeForm;
            if (persistString == typeof(TypesForm).ToString()) return typesForm;
            if (persistString == typeof(ToolWindow).ToString()) return propertiesForm;
            if (persistString == typeof(ScriptIDEsContainer).ToString()) return scriptIDEsContainer;
            return null;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base call runs first so that FormClosing handlers can cancel. Only a close that
            // is still going ahead, and is not a restart, asks to save.
            base.OnFormClosing(e);
            if (!e.Cancel && !restarting && !TrySave())
            {
                e.Cancel = true;
                return;
            }
            // The config is written only when the window really closes, including on restart, so a
            // language just chosen is kept.
            if (!e.Cancel)
            {
                SaveConfig();
            }
        }

        /// <summary>Keeps the window, the dock layout and the rest of the settings in config.xml.</summary>
        private void SaveConfig()
        {
            Config config = Config.Instance;
            config.MainFormState = WindowState;
            // When the window is minimized or maximized, RestoreBounds holds the normal size and
            // place. Together with the saved state, this lets the next start reopen at the right
            // size.
            Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            config.DesktopLocation = bounds.Location;
            config.MainFormSize = bounds.Size;
            using (MemoryStream stream = new MemoryStream())
            {
                // The dock layout is stored as UTF-8 XML bytes, which LoadDockLayout reads back
                // through a MemoryStream.
                dockPanel.SaveAsXml(stream, Encoding.UTF8);
                config.DockLayoutBin = stream.ToArray();
            }
            config.Save();
        }

        #region File
        private bool IsUntitled
        {
            // A null file name becomes "", which is not rooted, so the project counts as untitled.
            // A bare name such as "news.tpj" counts too, so Save then asks for a path.
            get { return !Path.IsPathRooted(project.FileName ?? ""); }
        }

        /// <summary>Asks whether to save unsaved changes; false when the user cancels or the save fails.</summary>
        private bool TrySave()
        {
            if (!project.Draft)
            {
                return true;
            }
            string question = string.Format(Resources.TrySaveStr, Path.GetFileName(project.FileName));
            switch (MessageBox.Show(this, question, Resources.FDTitleDesigner, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                case DialogResult.Yes:
                    return Save(IsUntitled);
                case DialogResult.No:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Save asks for a name when askName is true; Save As always passes true. Cancelling the
        /// dialog returns false without saving.
        /// </summary>
        private bool Save(bool askName)
        {
            string fileName = project.FileName;
            if (askName)
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Filter = ProjectFilter + Resources.AllFilesFilter;
                    dialog.DefaultExt = "tpj";
                    dialog.InitialDirectory = Config.Instance.InitialDirectory;
                    dialog.FileName = Path.GetFileName(fileName);
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return false;
                    }
                    fileName = dialog.FileName;
                }
            }
            project.SaveToFile(fileName);
            // Success is judged by the draft flag. If SaveToFile leaves the project still a draft,
            // the save counts as failed, and neither the folder nor the recent list changes.
            if (project.Draft)
            {
                return false;
            }
            Config.Instance.InitialDirectory = Path.GetDirectoryName(fileName);
            Config.Instance.AddRecentFile(fileName);
            UpdateTitle();
            return true;
        }

        /// <summary>Opens a project file; the current project is closed after asking to save it.</summary>
        public bool OpenFile(string fileName)
        {
            if (!TrySave())
            {
                return false;
            }
            // The title is refreshed even after a failed load, since the project may already have
            // changed. Only a successful load joins the recent list.
            bool loaded = project.LoadFromFile(fileName);
            if (loaded)
            {
                Config.Instance.AddRecentFile(fileName);
            }
            UpdateTitle();
            return loaded;
        }

        private void newMenuItem_Click(object sender, EventArgs e)
        {
            if (TrySave())
            {
                project.New();
                UpdateTitle();
            }
        }

        private void openMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = ProjectFilter + Resources.AllFilesFilter;
                dialog.InitialDirectory = Config.Instance.InitialDirectory;
                // The starting folder moves only after a successful open. Opening from the recent
                // list goes through OpenFile and leaves it as it was.
                if (dialog.ShowDialog(this) == DialogResult.OK && OpenFile(dialog.FileName))
                {
                    Config.Instance.InitialDirectory = Path.GetDirectoryName(dialog.FileName);
                }
            }
        }

        private void saveMenuItem_Click(object sender, EventArgs e)
        {
            Save(IsUntitled);
        }

        private void saveAsMenuItem_Click(object sender, EventArgs e)
        {
            Save(true);
        }

        private void recentFilesMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // The list is rebuilt on each opening from Config.RecentFiles. When there are none, a
            // single disabled placeholder is shown.
            recentFilesMenuItem.DropDownItems.Clear();
            string[] files = Config.Instance.RecentFiles;
            if (files == null || files.Length == 0)
            {
                recentFilesMenuItem.DropDownItems.Add(Resources.RecentFilesNone).Enabled = false;
                return;
            }
            for (int i = 0; i < files.Length; i++)
            {
                // The path is copied into a variable inside the loop, so each delegate captures
                // its own file and not the last one.
                string file = files[i];
                // The "&n" prefix makes the position a mnemonic; for example, the first entry
                // shows "&1 C:\t\a.tpj", so Alt+1 opens it.
                recentFilesMenuItem.DropDownItems.Add(string.Format("&{0} {1}", i + 1, file), null, delegate { OpenFile(file); });
            }
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Edit
        /// <summary>The Edit items, and the tool bar buttons and shortcuts that go through them, follow what the project allows now.</summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            // Running on every idle moment keeps the Edit items current even while the menu is
            // closed. The tool bar's PerformClick and the shortcuts depend on that.
            editMenu_DropDownOpening(sender, e);
        }

        private void editMenu_DropDownOpening(object sender, EventArgs e)
        {
            UIFlags flags = project.UIFlags;
            undoMenuItem.Enabled = (flags & UIFlags.canBwd) != 0;
            redoMenuItem.Enabled = (flags & UIFlags.canFwd) != 0;
            cutMenuItem.Enabled = (flags & UIFlags.cut) != 0;
            copyMenuItem.Enabled = (flags & UIFlags.copy) != 0;
            pasteMenuItem.Enabled = (flags & UIFlags.paste) != 0;
            // Delete is enabled when either deleting the selection or deleting an object is
            // allowed.
            deleteMenuItem.Enabled = (flags & (UIFlags.delete | UIFlags.deleteObject)) != 0;
            // Select All follows the empty bit, 0x100.
            selectAllMenuItem.Enabled = (flags & UIFlags.empty) != 0;
        }

        private void undoMenuItem_Click(object sender, EventArgs e) { project.OnUnDo(); }
        private void redoMenuItem_Click(object sender, EventArgs e) { project.OnReDo(); }
        private void cutMenuItem_Click(object sender, EventArgs e) { project.OnCut(); }
        private void copyMenuItem_Click(object sender, EventArgs e) { project.OnCopy(); }
        private void pasteMenuItem_Click(object sender, EventArgs e) { project.OnPaste(); }
        private void deleteMenuItem_Click(object sender, EventArgs e) { project.DeleteSelected(false); }
        private void selectAllMenuItem_Click(object sender, EventArgs e) { project.SelectAll(); }

        /// <summary>Starts the preview, or stops it when it runs.</summary>
        private void previewMenuItem_Click(object sender, EventArgs e) { project.Preview = !project.Preview; }
        #endregion

        #region Language
        private void languageMenu_DropDownOpening(object sender, EventArgs e)
        {
            // The current language is read from Config each time the menu opens. A choice made but
            // not yet restarted already shows as checked.
            englishMenuItem.Checked = Config.Instance.UILanguage == UILanguage.English;
            russianMenuItem.Checked = Config.Instance.UILanguage == UILanguage.Russian;
        }

        /// <summary>The language takes effect at the next start (ChangeAction.Restart): the editor offers to
        /// restart now with the project state handed over through the clipboard.</summary>
        private void languageMenuItem_Click(object sender, EventArgs e)
        {
            // The Tag holds the UILanguage value set in InitializeComponent, and choosing the
            // current language does nothing.
            UILanguage language = (UILanguage)((ToolStripItem)sender).Tag;
            if (language == Config.Instance.UILanguage)
            {
                return;
            }
            // The choice is saved in Config before the question is asked, so answering No still
            // switches at the next start.
            Config.Instance.UILanguage = language;
            // The question is read in Resources.Culture, which is still the running culture, not
            // the language just picked.
            string question = Resources.ResourceManager.GetString("RestartQuestion", Resources.Culture);
            if (MessageBox.Show(this, question, Resources.FDTitleDesigner, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Restart();
            }
        }

        private void Restart()
        {
            // The order matters. The state goes to the clipboard first, then the flag stops the
            // save question, then Close runs OnFormClosing and writes the config, and only then
            // does the new process start.
            project.SaveStateToClipboard();
            restarting = true;
            Close();
            string exe = Application.ExecutablePath;
            // A Mono.Runtime type means the program runs on Mono, so the quoted executable is
            // started through the mono command with the -restart argument.
            if (Type.GetType("Mono.Runtime") != null)
            {
                Process.Start("mono", "\"" + exe + "\" -restart");
            }
            else
            {
                Process.Start(exe, "-restart");
            }
        }
        #endregion

        #region Help
        private void aboutMenuItem_Click(object sender, EventArgs e)
        {
            using (About about = new About())
            {
                about.ShowDialog(this);
            }
        }
        #endregion

        #region Project, screen and palette events
        private void treeForm_LoadTaskHandler(object sender, EventArgs e)
        {
            // Loading and saving a task need a selected title object; without one the command does
            // nothing.
            TitleObjectDesign title = project.GetSelectedTitleObject();
            if (title == null)
            {
                return;
            }
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Resources.LoadTaskTitle;
                dialog.Filter = title.GetTaskFilter() + Resources.AllFilesFilter;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    title.LoadTaskFromFile(dialog.FileName);
                }
            }
        }

        private void treeForm_SaveTaskHandler(object sender, EventArgs e)
        {
            TitleObjectDesign title = project.GetSelectedTitleObject();
            if (title == null)
            {
                return;
            }
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = Resources.SaveTaskTitle;
                // The save dialog opens with the text GetTaskExtension returns as its file name
                // and sets no filter.
                dialog.FileName = title.GetTaskExtension();
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    title.SaveTask(dialog.FileName);
                }
            }
        }

        /// <summary>The template file for an import or a script update, from the template folder.</summary>
        private string AskTemplateFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Resources.ImportTemplateTitle;
                dialog.Filter = Resources.ObjectTemplateFiles + Resources.AllFilesFilter;
                dialog.InitialDirectory = Config.Instance.InitialTemplateDirectory;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return null;
                }
                Config.Instance.InitialTemplateDirectory = Path.GetDirectoryName(dialog.FileName);
                return dialog.FileName;
            }
        }

        private void treeForm_ImportObjectTemplateHandler(object sender, EventArgs e)
        {
            string fileName = AskTemplateFile();
            if (fileName != null)
            {
                project.ImportTemplateFromFile(fileName);
            }
        }

        /// <summary>The selected object as a template file, as the export wizard sets it up.</summary>
        private void treeForm_ExportObjectTemplateHandler(object sender, EventArgs e)
        {
            // The export needs a selected title object, and nothing is exported unless the wizard
            // closes with OK.
            TitleObjectDesign title = project.GetSelectedTitleObject();
            if (title == null)
            {
                return;
            }
            using (ExportTemplateWizard.ExportTemplateWizard wizard = new ExportTemplateWizard.ExportTemplateWizard(title))
            {
                if (wizard.ShowDialog(this) == DialogResult.OK)
                {
                    project.ExportTemplate(title, wizard.FileName, wizard.FullCertificate, wizard.SaveScriptProperty);
                }
            }
        }

        private void treeForm_UpdateScriptHandler(object sender, EventArgs e)
        {
            string fileName = AskTemplateFile();
            if (fileName != null)
            {
                project.UpdateScriptFromFile(fileName);
            }
        }

        /// <summary>The script wizard for the selected object, embedded or file-based as the user answers first.</summary>
        private void CreateScript()
        {
            TitleObjectDesign titleObject = project.GetSelectedTitleObject();
            // fileBased stays null when nothing is selected or when AskFileBased returns null, and
            // either way no wizard opens.
            bool? fileBased = titleObject == null ? null : BririNix.ScriptWizard.ScriptWizardForm.AskFileBased(this);
            if (fileBased == null)
            {
                return;
            }
            // Scripts start in the project's own folder once it is saved, and otherwise in the
            // last folder used for projects.
            string folder = IsUntitled ? Config.Instance.InitialDirectory : Path.GetDirectoryName(project.FileName);
            using (var wizard = new BririNix.ScriptWizard.ScriptWizardForm(titleObject, fileBased.Value, folder))
            {
                wizard.ShowDialog(this);
            }
        }

        private void typesForm_TitleElementSelectionEvent(object sender, TypesForm.TitleElementSelectionEventArg e)
        {
            // The palette's choice is handed to the project as the element's image index and class
            // id.
            project.CurrentRegionImageIndex = e.Index;
            project.RegionGuid = e.Guid;
        }

        private void ScreenControl_CoordChangedEvent(object sender, ScreenControl.CoordChangedEventArgs e)
        {
            // The screen sends these texts already formatted, and they fill the four coordinate
            // fields of the status bar.
            xyLabel.Text = e.XY;
            leftTopLabel.Text = e.LeftTop;
            rightBottomLabel.Text = e.RightBottom;
            sizeLabel.Text = e.WidthHeight;
        }

        private void ScreenControl_FramesChangedEvent(object sender, ScreenControl.FramesChangedArgs e)
        {
            // The preview reports its frames from its render thread.
            if (InvokeRequired)
            {
                // The call is re-posted onto the UI thread with the same sender and arguments,
                // because the labels and buttons may only be changed there.
                BeginInvoke(new ScreenControl.FramesChangedHandle(ScreenControl_FramesChangedEvent), sender, e);
                return;
            }
            statusLabel.Text = e.ToString();
            // The check state and the Start/Stop image are refreshed from project.Preview with
            // each frame report, so they follow the preview wherever it was started or stopped.
            previewMenuItem.Checked = previewButton.Checked = project.Preview;
            previewButton.Image = previewMenuItem.Image = project.Preview ? Resources.StopPreview : Resources.StartPreview;
        }

        private void project_DraftChangedEvent(object sender, TitleProjectDesign.DraftChangedArgs e)
        {
            UpdateTitle();
        }

        /// <summary>
        /// For example, a draft of C:\t\news.tpj shows "news.tpj" as the screen tab and
        /// "&lt;designer title&gt; - news.tpj*" as the window caption, with "*" in the status bar.
        /// A null file name leaves the name empty.
        /// </summary>
        private void UpdateTitle()
        {
            string name = Path.GetFileName(project.FileName ?? "");
            draftLabel.Text = project.Draft ? "*" : "";
            screenForm.Text = name;
            Text = Resources.FDTitleDesigner + " - " + name + (project.Draft ? "*" : "");
        }
        #endregion
    }
}
