/*
 * Ties a screen control, a property grid and a multi-select tree view to the project's title
 * objects and their regions, and keeps the selection in step across all three. Project-wide
 * settings such as frame rate, screen size and z-order are read and written through the
 * ProjectConfig singleton rather than stored here. Loading, saving, templates, clipboard copy and
 * paste, and undo snapshots all serialize the project to streams, bracketed by BeginSerialize and
 * EndSerialize, which hold back tree repaints and refreshes. Walks over every region go through
 * ForEachRegion with a callback and an argument object that carries the state of the pass. A
 * `selecting` flag kept on the tree view stops the tree's selection events from re-entering the
 * selection methods while those methods update the tree themselves. Undo snapshots are whole
 * serialized byte arrays, compared by file name, length and hash.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using ExtendedInterface.Windows.Forms;
using ExtendedInterface.Windows.Forms.Layout;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using PritaRo;
using System.IO;
using TitleEditorCS.Scripting;
using System.ComponentModel;

namespace TitleEditorCS
{
    /// <summary>
    /// Property converter that offers its list of standard values only while the property being
    /// edited is writable.
    /// </summary>
    internal class CompressionConverter : PropDispNameWrapper.NameLookupConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // For a read-only property this returns false, so the grid shows no drop-down of
            // choices for it.
            return context.PropertyDescriptor.IsReadOnly == false;
        }
    }

    /// <summary>
    /// Design-time project shown in the editor. It implements IUnDoManClient so the undo manager
    /// can take and restore snapshots through State and compare them through IsEqual and IsDraft.
    /// </summary>
    public class TitleProjectDesign : TitleProjectBase, IUnDoManClient
    {
        private ScreenControl _screenControl = null;
        protected PropertyGrid _propertyGrid = null;
        protected TreeViewMS _treeView = null;
        protected TitleEditorCS.Scripting.ScriptIDEsContainer _scriptIDEsContainer = null;
        protected TitleObjectDesign _currTitleObject = null;
        protected UnDoMan _UnDoMan;

        private TreeNode _treeNode;
        /// <summary>
        /// Depth counter for OnPaint. Only the outermost call paints; nested calls return at once.
        /// </summary>
        private int _paintReenter = 0;

        /// <summary>
        /// Object the property grid shows whenever the project itself, not a title object or
        /// region, is selected. It wraps ProjectConfig.Instance, so edits made in the grid land in
        /// the project configuration.
        /// </summary>
        protected object propertyWraper = new PropDispNameWrapper(ProjectConfig.Instance);
        /// <summary>
        /// Number appended to the default name of each new project. New increments it, so
        /// successive new projects get suffixes 1, 2, 3 and so on.
        /// </summary>
        protected int fileCount = 1;



        /// <summary>
        /// This property and the three after it hold no value of their own. Each get and set goes
        /// straight to ProjectConfig.Instance, so they always show the current configuration.
        /// </summary>
        public override bool Interlaced
        {
            get
            {
                return ProjectConfig.Instance.Interlaced;
            }
            set
            {
                ProjectConfig.Instance.Interlaced = value;
            }
        }

        public override double FrameRate
        {
            get
            {
                return ProjectConfig.Instance.FrameRate;
            }
            set
            {
                ProjectConfig.Instance.FrameRate = value;
            }
        }

        public override ExtendedInterface.TV.EStandard Standard
        {
            get
            {
                return ProjectConfig.Instance.Standard;
            }
            set
            {
                ProjectConfig.Instance.Standard = value;
            }
        }

        public override System.Drawing.Size ScreenSize
        {
            get
            {
                return ProjectConfig.Instance.ScreenSize;
            }
            set
            {
                ProjectConfig.Instance.ScreenSize = value;
            }
        }

        /// <summary>
        /// Preview lives on the screen control. Many methods below save it, switch it off while
        /// they restructure the project, and restore the saved value in a finally block.
        /// </summary>
        public override bool Preview
        {
            get
            {
                return ScreenControl.Preview;
            }
            set
            {
                ScreenControl.Preview = value;
            }
        }

        /// <summary>
        /// Always true for this class.
        /// </summary>
        public override bool IsDesignMode
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The undo manager is created first, with its capacity taken from Config, and the screen
        /// control is told about the project before the tree is built. The root node's Tag is this
        /// project, and the tree handlers tell the project, object and region nodes apart by the
        /// type of their Tag.
        /// </summary>
        public TitleProjectDesign(ScreenControl screenControl, PropertyGrid propertyGrid, TreeViewMS treeView, TitleEditorCS.Scripting.ScriptIDEsContainer scriptIDEs)
        {
            _UnDoMan = new UnDoMan(this, Config.Instance.UnDoCapacity);

            _screenControl = screenControl;
            ScreenControl.SetProject(this);
            _propertyGrid = propertyGrid;
            _treeView = treeView;
            _scriptIDEsContainer = scriptIDEs;

            _treeNode = new TreeNode();
            _treeNode.Tag = this;
            _treeNode.ImageIndex = 0;
            _treeNode.SelectedImageIndex = 0;
            // The root node starts checked, and _treeView_BeforeCheck cancels any change to it, so
            // it stays checked.
            _treeNode.Checked = true;
            _treeView.Nodes.Add(_treeNode);

            // Checkboxes are turned on for the whole tree. _treeView_AfterCheck turns the check
            // state of object and region nodes into their Visible flag.
            _treeView.CheckBoxes = true;

            _treeView.BeforeLabelEdit += new NodeLabelEditEventHandler(_treeView_BeforeLabelEdit);
            _treeView.AfterLabelEdit += new NodeLabelEditEventHandler(_treeView_AfterLabelEdit);
            _treeView.AfterSelect += new TreeViewEventHandler(_treeView_AfterSelect);
            _treeView.DropEvent += new TreeViewMS.DropEventHandler(_treeView_DropEvent);
            _treeView.TryDropEvent += new TreeViewMS.DropEventHandler(_treeView_TryDropEvent);
            _treeView.AfterCheck += new TreeViewEventHandler(_treeView_AfterCheck);
            _treeView.BeforeCheck += new TreeViewCancelEventHandler(_treeView_BeforeCheck);

            // The check handler throws when a region would not fit the proposed size, which
            // refuses the change. The changed handler tells each title object that the size has
            // changed.
            ProjectConfig.ScreenSizeChangedEvent += new ProjectConfig.ScreenSizeChangedHandle(ProjectConfig_ScreenSizeChangedEvent);
            ProjectConfig.CheckScreenSizeEvent += new ProjectConfig.CheckScreenSizeHandle(ProjectConfig_CheckScreenSizeEvent);
            ProjectConfig.DebugScriptChanged += new EventHandler(ProjectConfig_ScriptDebugChanged);
            // Assigning DebugScript goes through the override below, which turns preview off and
            // back on around the change.
            DebugScript = Config.Instance.ProjectConfig.DebugScript;
        }

        /// <summary>
        /// Keeps DebugScript in step with the configuration whenever its setting changes.
        /// </summary>
        private void ProjectConfig_ScriptDebugChanged(object sender, EventArgs e)
        {
            DebugScript = Config.Instance.ProjectConfig.DebugScript;
        }

        /// <summary>
        /// The project's root node cannot be checked or unchecked.
        /// </summary>
        private void _treeView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Tag is TitleProjectDesign)
            {
                // Запрещаем отмечать проекта
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Only changes made by the user are handled. WinForms reports TreeViewAction.Unknown for
        /// changes made in code, so the assignments of Checked = true below fire this handler again
        /// and are skipped.
        /// </summary>
        private void _treeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Action != TreeViewAction.Unknown)
            {
                if (e.Node.Tag is TitleObjectDesign)
                {
                    TitleObjectDesign to = (TitleObjectDesign)e.Node.Tag;
                    to.Visible = e.Node.Checked;
                }
                else if (e.Node.Tag is TitleRegion)
                {
                    TitleRegion tr = (TitleRegion)e.Node.Tag;
                    // A region whose title object has a script is snapped back to checked, and its
                    // Visible flag is not changed from the tree.
                    if (tr.Parent.ScriptPresent)
                    {
                        e.Node.Checked = true;
                    }
                    else
                    {
                        tr.Visible = e.Node.Checked;
                    }
                }
                else if (e.Node.Tag is TitleProjectDesign)
                {
                    e.Node.Checked = true;
                }
            }
        }

        public ScreenControl ScreenControl
        {
            get
            {
                return _screenControl;
            }
        }

        public TreeNode TreeNode
        {
            get
            {
                return _treeNode;
            }
        }

        /// <summary>
        /// Single shared collection of the selected regions. The selection methods clear and refill
        /// this instance instead of replacing it, so any holder of the reference sees the current
        /// selection.
        /// </summary>
        private TitleRegionsCollection _selectedRegions = new TitleRegionsCollection();
        public TitleRegionsCollection SelectedRegions
        {
            get
            {
                return _selectedRegions;
            }
        }

        /// <summary>
        /// GUID of the region type chosen for drawing. Guid.Empty means none is chosen, and
        /// CreateRegion then does nothing.
        /// </summary>
        Guid regionGuid = Guid.Empty;
        public Guid RegionGuid
        {
            get
            {
                return regionGuid;
            }

            set
            {
                regionGuid = value;
                // Choosing a type switches the screen control into new-region mode.
                ScreenControl.NewRegionAction = true;
            }
        }

        /// <summary>
        /// Image index given to new regions. It starts at 2, the same fallback
        /// FindRegionImageIndexFromClsid returns for an unknown type.
        /// </summary>
        private int _currentRegionImageIndex = 2;
        public int CurrentRegionImageIndex
        {
            get
            {
                return _currentRegionImageIndex;
            }

            set
            {
                _currentRegionImageIndex = value;
            }
        }

        /// <summary>
        /// Private clipboard formats registered by name: one for a set of regions, one for a whole
        /// title object, and one for the restart snapshot. The code always passes the format's Name
        /// as the data key.
        /// </summary>
        private System.Windows.Forms.DataFormats.Format clipboardRegionsFormat = DataFormats.GetFormat("PrivaDor-Nsk.FDTitleDesigner.Regions.{3B262223-5D46-4c70-923E-A696F4AB90C7}");
        private System.Windows.Forms.DataFormats.Format clipboardObjectFormat = DataFormats.GetFormat("PrivaDor-Nsk.FDTitleDesigner.Object.{80B918DF-D64A-42a8-A3E0-C054E934ADC1}");
        private System.Windows.Forms.DataFormats.Format clipboardRestartFormat = DataFormats.GetFormat("PrivaDor-Nsk.FDTitleDesigner.Restart.{878DA993-A21D-4b22-AE83-4744FD8B30C1}");

        /// <summary>
        /// Looks up the image for a region class in the screen control. When the control returns -1
        /// (not found), the default index 2 is used instead.
        /// </summary>
        public int FindRegionImageIndexFromClsid(Guid titleClsid)
        {
            int index = ScreenControl.FindRegionImageIndexFromClsid(titleClsid);
            if (index == -1)
            {
                return 2;
            }
            return index;
        }

        public override Size GridSize
        {
            get
            {
                return ProjectConfig.Instance.GridSize;
            }
        }

        /// <summary>
        /// The grid's selection is cleared first so it no longer holds project objects, and then
        /// Items is emptied. Any exception from either step is swallowed, so base.Dispose always
        /// runs. The disposed flag makes repeated calls skip the clean-up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (_propertyGrid != null)
                        {
                            _propertyGrid.SelectedObject = null;
                        }
                        Items.Clear();
                    }
                }
                catch
                {
                }
            }
            base.Dispose(disposing);
        }

        public void ClearAll()
        {
            Clear();
        }

        /// <summary>
        /// The setter turns preview off while the base value changes and restores the earlier
        /// preview state in finally, even if the base setter throws.
        /// </summary>
        public override bool DebugScript
        {
            get
            {
                return base.DebugScript;
            }
            set
            {
                bool preview = Preview;
                Preview = false;
                try
                {
                    base.DebugScript = value;
                }
                finally
                {
                    Preview = preview;
                }
            }
        }

        /// <summary>
        /// The setter assigns through the base first and then stores whatever the base reports back
        /// into ProjectConfig, so the configuration holds the value the base kept, not necessarily
        /// the raw input. The getter reads the configuration.
        /// </summary>
        public override int ZOrderIncrement
        {
            get
            {
                return ProjectConfig.Instance.ZOrderIncrement;
            }
            set
            {
                base.ZOrderIncrement = value;
                ProjectConfig.Instance.ZOrderIncrement = base.ZOrderIncrement;
            }
        }

        /// <summary>
        /// Same pattern as ZOrderIncrement: the value is passed through the base and the resulting
        /// value is saved to the configuration.
        /// </summary>
        public override int ZOrderBase
        {
            get
            {
                return ProjectConfig.Instance.ZOrderBase;
            }
            set
            {
                base.ZOrderBase = value;
                ProjectConfig.Instance.ZOrderBase = base.ZOrderBase;
            }
        }

        #region Deserialize & Serialize

        /// <summary>
        /// Preview is turned off, a wait cursor is shown and serialization mode is entered before
        /// the project is reinitialized and the undo history reset. On success the method returns
        /// true from inside the try. The finally still ends serialization, restores the cursor and
        /// resets the undo history again, so history starts from the loaded state. On any failure
        /// the project is replaced by a new empty one and false is returned.
        /// </summary>
        public bool LoadFromFile(string fileName)
        {
            Preview = false;
            System.Windows.Forms.Cursor hrCursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            BeginSerialize();
            try
            {
                try
                {
                    ReInit();
                    _UnDoMan.Reset();
                    // The destination file name is set to the file being read before
                    // deserializing, as every serialization path here does with its own target.
                    TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;
                    using (FileStream fstream = File.OpenRead(fileName))
                    {
                        LoadFromStream(fstream, 0);
                    }
                    FileName = fileName;
                    StartStopEngine(true);
                    _treeNode.Text = Path.GetFileNameWithoutExtension(FileName);
                    _treeNode.ExpandAll();
                    // The last title object becomes the current one, which is where CreateRegion
                    // puts new regions.
                    if (Count > 0)
                    {
                        _currTitleObject = (TitleObjectDesign)Items[Count - 1];
                    }
                    // Draft = false marks the loaded content as matching the file, and the Draft
                    // setter raises DraftChangedEvent.
                    Draft = false;
                    ShowLicenseList();
                    return true;
                }
                catch (ProcessedException)
                {
                    New();
                }
                catch (Exception e)
                {
                    Error.Show(e);
                    New();
                }
            }
            finally
            {
                EndSerialize();
                System.Windows.Forms.Cursor.Current = hrCursor;
                _UnDoMan.Reset();
            }
            Draft = false;
            return false;
        }

        /// <summary>
        /// Lists the title objects that carry a license plugin name. Nothing is shown when
        /// GetLicenseList returns an empty string.
        /// </summary>
        private void ShowLicenseList()
        {
            string list = GetLicenseList();
            if (String.IsNullOrEmpty(list))
            {
                return;
            }
            System.Text.StringBuilder strB = new System.Text.StringBuilder();
            strB.AppendLine(TitleEditorCS.Properties.Resources.LicenseFormat);
            strB.AppendLine(list);
            MessageBox.Show(strB.ToString(), TitleEditorCS.Properties.Resources.LicenseCaption);
        }

        /// <summary>
        /// The project is serialized completely into memory before File.Create runs. A
        /// serialization failure therefore throws before the target file is opened or truncated.
        /// FileName is switched to the new name first and restored to the old one on any failure.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            System.Windows.Forms.Cursor hrCursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            string OldFileName = FileName;
            try
            {
                TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;
                FileName = fileName;

                byte[] buf = null;
                using (MemoryStream memStream = new MemoryStream())
                {
                    SaveToStream(memStream, true, fileName);
                    buf = memStream.ToArray();
                }
                using (FileStream fstream = File.Create(fileName))
                {
                    fstream.Write(buf, 0, buf.Length);
                }

                _treeNode.Text = Path.GetFileNameWithoutExtension(FileName);
                _treeNode.ExpandAll();
                // Only after a successful write are the undo manager's state fixed and the draft
                // flag cleared.
                _UnDoMan.FixState();
                Draft = false;
            }
            catch (ProcessedException)
            {
                FileName = OldFileName;
            }
            catch (Exception e)
            {
                Error.Show(e, TitleEditorCS.Properties.Resources.ErrorWritingFile);
                FileName = OldFileName;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = hrCursor;
            }
        }

        /// <summary>
        /// Writes one title object as a template straight into a newly created file. The wait
        /// cursor is restored in the inner finally and again in the outer one, so it comes back
        /// even when File.Create itself throws. A ProcessedException is dropped silently; any other
        /// error is shown with the write-error message.
        /// </summary>
        internal void ExportTemplate(TitleObjectDesign titleObject, string fileName, DrasaNor.SLTitleFullCert fullCert, bool saveScriptProperty)
        {
            System.Windows.Forms.Cursor hrCursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                using (FileStream fstream = File.Create(fileName))
                {
                    try
                    {
                        TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;
                        TitleObjectDesign.SerializeTemplate(fstream, titleObject, fullCert, saveScriptProperty);
                    }
                    finally
                    {
                        System.Windows.Forms.Cursor.Current = hrCursor;
                    }
                }
            }
            catch (ProcessedException)
            {
            }
            catch (Exception e)
            {
                Error.Show(e, TitleEditorCS.Properties.Resources.ErrorWritingFile);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = hrCursor;
            }
        }


        /// <summary>
        /// Импорт шаблона (только одного объекта) в уже существующий проект.
        /// </summary>
        /// <param name="fileName">Имя файла с сериализованным шаблоном</param>
        /// <returns>Успешно импортирован или нет</returns>
        internal bool ImportTemplateFromFile(string fileName)
        {
            // Runs inside serialization mode like LoadFromFile, but adds to the open project
            // instead of replacing it, and does not touch the undo history.
            Preview = false;
            System.Windows.Forms.Cursor hrCursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            BeginSerialize();
            try
            {
                try
                {
                    TitleObjectDesign titleObj = null;
                    using (FileStream fstream = File.OpenRead(fileName))
                    {
                        // DeserializeList returns a region collection. The cast relies on it being
                        // a TitleObjectDesign; any other type throws InvalidCastException, which
                        // the general catch below reports.
                        titleObj = (TitleObjectDesign)DeserializeList(fstream, fileName);
                    }
                    if (titleObj == null)
                    {
                        return false;
                    }

                    // When the project holds a single object with no regions, as a fresh New
                    // leaves it, that placeholder is removed and disposed so the imported object
                    // takes its place rather than sitting beside it.
                    if (Items.Count == 1 && Items[0].Items.Count == 0)
                    {
                        TitleObjectBase obj = Items[0];
                        Items.RemoveAt(0);
                        obj.Dispose();
                        _currTitleObject = null;
                    }
                    _currTitleObject = titleObj;
                    this.Add(_currTitleObject);
                    // OnSelChanged(null) clears the region selection. Its UpdateSelection puts the
                    // project wrapper in the grid, so the object's wrapper has to be assigned
                    // after it.
                    OnSelChanged((TitleRegion)null);
                    _propertyGrid.SelectedObject = _currTitleObject.propertyWrapper;
                    _propertyGrid.ExpandAllGridItems();
                    StartStopEngine(true);
                    _treeView.SelectedNodes = new System.Collections.ArrayList(new TreeNode[] { _currTitleObject.TreeNode });
                    _currTitleObject.TreeNode.EnsureVisible();
                    _currTitleObject.TreeNode.ExpandAll();
                    ShowLicenseList();
                    return true;
                }
                catch (ProcessedException)
                {
                }
                catch (Exception exc)
                {
                    Error.Show(exc, "Deserialization Error");
                }
            }
            finally
            {
                EndSerialize();
                System.Windows.Forms.Cursor.Current = hrCursor;
            }
            return false;
        }

        /// <summary>
        /// Same as the overload below, with an empty destination file name.
        /// </summary>
        public TitleRegionsCollection DeserializeList(Stream stream)
        {
            return DeserializeList(stream, String.Empty);
        }

        /// <summary>
        /// A null destination is turned into an empty string before it is stored. The collection
        /// returned is whatever TitleObjectDesign.DeserializeList builds for this project.
        /// Serialization mode and the wait cursor cover only the deserialization itself.
        /// </summary>
        public TitleRegionsCollection DeserializeList(Stream stream, string destinationFileName)
        {
            System.Windows.Forms.Cursor hrCursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            if (destinationFileName == null)
            {
                destinationFileName = String.Empty;
            }
            BeginSerialize();
            try
            {
                TitleProperties.TitlePropertySpecFileName.DestinationFileName = destinationFileName;
                return TitleObjectDesign.DeserializeList(this, stream);
            }
            finally
            {
                EndSerialize();
                System.Windows.Forms.Cursor.Current = hrCursor;
            }
        }

        /// <summary>
        /// Serializes the given regions with an empty destination file name, as used for the
        /// clipboard. It does not enter serialization mode, since writing leaves the project
        /// unchanged.
        /// </summary>
        public void SerializeList(Stream stream, TitleRegionsCollection regions)
        {
            System.Windows.Forms.Cursor hrCursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                TitleProperties.TitlePropertySpecFileName.DestinationFileName = String.Empty;
                TitleObjectDesign.SerializeList(stream, regions, null, true);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = hrCursor;
            }
        }

        #endregion

        #region Refresh regions

        /// <summary>
        /// Does nothing while serializing; EndSerialize calls it once at the end instead. The
        /// screen is always invalidated. While regions are being dragged, the grid refresh and the
        /// synchronous repaint are left out, and in preview only the refresh runs.
        /// </summary>
        public void OnRefreshInfo()
        {
            if (_serializing) return;

            ScreenControl.InvalidateRedraw();
            if (ScreenControl.DruggingRegions == false)
            {
                RefreshInfo();
                if (ScreenControl.Preview == false)
                    ScreenControl.Update();
            }
        }

        /// <summary>
        /// Same as OnRefreshInfo() but invalidates only the given rectangle.
        /// </summary>
        public void OnRefreshInfo(System.Drawing.Rectangle rc)
        {
            if (_serializing) return;

            ScreenControl.InvalidateRedraw(rc);
            if (ScreenControl.DruggingRegions == false)
            {
                RefreshInfo();
                if (ScreenControl.Preview == false)
                    ScreenControl.Update();
            }
        }

        #endregion

        /// <summary>
        /// Base argument for ForEachRegion callbacks. secondLoop becomes true once the first full
        /// pass over all regions has finished, so later passes can behave differently.
        /// </summary>
        protected class PassOfRegionsEventArgs : EventArgs
        {
            public bool secondLoop = false;
        }

        /// <summary>
        /// Callback for ForEachRegion: return true to go on to the next region, false to stop the
        /// whole walk.
        /// </summary>
        protected delegate bool PassOfRegionHandle(PassOfRegionsEventArgs arg, TitleRegion region);

        /// <summary>
        /// Visits every region of every title object in collection order, passing the shared
        /// argument object. With loop false it makes one pass. With loop true it repeats passes
        /// until a callback returns false. The count check ends the loop when there are no regions
        /// at all, because the callback would then never be called to stop it. count adds up over
        /// all passes.
        /// </summary>
        protected void ForEachRegion(PassOfRegionHandle callback, PassOfRegionsEventArgs arg, bool loop)
        {
            bool break_loop = false;
            int count = 0;
            do
            {
                foreach (TitleObjectDesign title in Items)
                {
                    foreach (TitleRegionBase reg in title)
                    {
                        TitleRegion region = (TitleRegion)reg;
                        count++;
                        break_loop = !(callback(arg, region));
                        if (break_loop)
                        {
                            loop = false;
                            break;
                        }
                    }
                    if (break_loop) break;
                }
                // Set after every pass, including the one a callback stopped, which only matters
                // to callbacks that run again.
                arg.secondLoop = true;
            }
            while (loop && count != 0);
        }

        #region New target size management 

        /// <summary>
        /// Checks that every region still fits a proposed screen size. The test rectangle is one
        /// pixel larger in each direction because Rectangle.Contains excludes the right and bottom
        /// edges, while a region's Right and Bottom must be allowed to reach the new size exactly.
        /// </summary>
        protected class CheckNewSizeArgs : PassOfRegionsEventArgs
        {
            private Rectangle _newScreenRect;
            public CheckNewSizeArgs(Size newSize)
            {
                _newScreenRect = new Rectangle(new Point(0, 0), newSize + new Size(1, 1));
            }

            /// <summary>
            /// Example for a new size of 720x576 (test rectangle 721x577). A region at (700, 500)
            /// of size 20x76 has Right 720 and Bottom 576 and is accepted; at width 21, Right is
            /// 721 and it is rejected. A negative location also fails. The first region that does
            /// not fit throws, which ends the walk.
            /// </summary>
            public static bool OnCheckNewSize(PassOfRegionsEventArgs e, TitleRegion region)
            {
                CheckNewSizeArgs arg = (e as CheckNewSizeArgs);
                Rectangle bound = region.Rect;
                if (arg._newScreenRect.Contains(bound.Location) == false
                    || arg._newScreenRect.Contains(bound.Right, bound.Bottom) == false)
                {
                    throw new ApplicationException(ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(TitleProjectDesign), "ErrorSetTVStardard"));
                }
                return true;
            }
        }

        /// <summary>
        /// Returns normally only when every region fits. Otherwise the localized
        /// ApplicationException propagates to whoever raised CheckScreenSizeEvent.
        /// </summary>
        protected void CheckNewScreenSize(Size newSize)
        {
            CheckNewSizeArgs arg = new CheckNewSizeArgs(newSize);
            ForEachRegion(new PassOfRegionHandle(CheckNewSizeArgs.OnCheckNewSize), arg, false);
        }
        #endregion

        #region Name management

        /// <summary>
        /// Searches for another region with a given name. The region being renamed is excluded, so
        /// keeping its own name still counts as unique.
        /// </summary>
        protected class FindNameArgs : PassOfRegionsEventArgs
        {
            private string _name;
            private TitleRegion _currRegion;
            private bool _nameFound = false;

            public bool NameFound
            {
                get
                {
                    return _nameFound;
                }
            }

            public FindNameArgs(string name, TitleRegion reg)
            {
                _name = name;
                _currRegion = reg;
            }

            public static bool OnFindName(PassOfRegionsEventArgs e, TitleRegion region)
            {
                FindNameArgs arg = (e as FindNameArgs);
                // Names are compared with string ==, which is an exact, case-sensitive comparison.
                // The first clash sets NameFound and stops the walk.
                if (region.Name == arg._name)
                {
                    if ((arg._currRegion == null) || (region != arg._currRegion))
                    {
                        arg._nameFound = true;
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Names have to be unique across the whole project, not only within one title object. The
        /// region argument is cast to TitleRegion and may be null, in which case every region is
        /// compared.
        /// </summary>
        public override bool IsUniqueName(string name, TitleRegionBase region)
        {
            FindNameArgs arg = new FindNameArgs(name, (TitleRegion)region);
            ForEachRegion(new PassOfRegionHandle(FindNameArgs.OnFindName), arg, false);
            return (!arg.NameFound);
        }
        #endregion

        #region Selection management

        /// <summary>
        /// Makes the grid, the tree and the current object follow a region collection. With
        /// regions, the grid shows all their property bags at once, their nodes are selected, and
        /// the current object becomes the parent with the highest index: regions in objects 0 and 2
        /// make object 2 current. With none, the grid shows the project and the root node is
        /// selected.
        /// </summary>
        private void UpdateSelection(TitleRegionsCollection regions)
        {
            System.Collections.ArrayList newSelNodes = new System.Collections.ArrayList();
            if (regions.Count != 0)
            {
                System.Collections.ArrayList props = new System.Collections.ArrayList(regions.Count);
                int maxIndex = -1;
                foreach (TitleRegionBase reg in regions)
                {
                    TitleRegion region = (TitleRegion)reg;
                    props.Add(region.PropertyBag);
                    newSelNodes.Add(region.TreeNode);
                    int index = IndexOf(region.Parent);
                    maxIndex = Math.Max(index, maxIndex);
                }
                if (maxIndex != -1)
                {
                    _currTitleObject = (TitleObjectDesign)Items[maxIndex];
                }
                _propertyGrid.SelectedObjects = (object[])props.ToArray();
            }
            else
            {
                _propertyGrid.SelectedObject = propertyWraper;
                newSelNodes.Add(_treeView.Nodes[0]);
            }
            _treeView.SelectedNodes = newSelNodes;
            ScreenControl.InvalidateRedraw();
        }

        /// <summary>
        /// Argument for rubber-band selection: it collects each visible region whose rectangle
        /// overlaps the dragged rectangle.
        /// </summary>
        protected class SelectRegionsArg : PassOfRegionsEventArgs
        {
            private Rectangle _rect;
            private TitleProjectDesign _project;
            private TitleRegionsCollection _selectedRegs = new TitleRegionsCollection();

            private Rectangle Rect
            {
                get
                {
                    return _rect;
                }
            }

            private TitleProjectDesign Project
            {
                get
                {
                    return _project;
                }
            }

            public TitleRegionsCollection SelectedRegs
            {
                get
                {
                    return _selectedRegs;
                }
            }

            public SelectRegionsArg(TitleProjectDesign project, Rectangle rc)
            {
                _project = project;
                _rect = rc;
            }

            public static bool OnSelectRegions(PassOfRegionsEventArgs e, TitleRegion region)
            {
                SelectRegionsArg arg = (SelectRegionsArg)e;
                // IntersectsWith is true for any overlap, so a region only partly inside the
                // rectangle is still selected. Hidden regions are skipped.
                if (region.IsVisible() && arg.Rect.IntersectsWith(region.Rect))
                {
                    arg.SelectedRegs.Add(region);
                }
                return true;
            }
        }

        /// <summary>
        /// Collects the matches into a new collection and then replaces the current selection with
        /// it, so an empty rectangle clears the selection.
        /// </summary>
        public void SelectRegionsFromRectangle(Rectangle rc)
        {
            SelectRegionsArg arg = new SelectRegionsArg(this, rc);
            ForEachRegion(new PassOfRegionHandle(SelectRegionsArg.OnSelectRegions), arg, false);
            OnSelChanged(arg.SelectedRegs);
        }

        /// <summary>
        /// Argument for hit-testing a point. When a current region is given, it finds the next
        /// region after it that contains the point, wrapping round to the start, so repeated clicks
        /// step through stacked regions.
        /// </summary>
        protected class FindRegionArgs : PassOfRegionsEventArgs
        {
            private Point _point;
            private TitleRegion _currRegion;
            private TitleRegion _foundRegion;

            public TitleRegion foundRegion
            {
                get
                {
                    return _foundRegion;
                }
            }

            private bool _currFound = false;
            private bool _regFound = false;

            public FindRegionArgs(Point pt, TitleRegion reg)
            {
                _point = pt;
                _currRegion = reg;
            }

            /// <summary>
            /// Trace with A, B and C all containing the point and B current. Pass one: A is
            /// skipped, B sets _currFound, C is returned. With C current: pass one ends after C,
            /// and pass two returns A. If only B contains the point, pass two returns B itself. If
            /// nothing contains the point, the first call of pass two stops the walk with no
            /// result.
            /// </summary>
            public static bool OnFindRegion(PassOfRegionsEventArgs e, TitleRegion region)
            {
                FindRegionArgs arg = (e as FindRegionArgs);
                if (arg.secondLoop && arg._currFound == false && arg._regFound == false)
                {
                    return false;
                }
                if (region.Contains(arg._point))
                {
                    arg._regFound = true;
                    if (arg._currRegion != null)
                    {
                        if (arg._currFound)
                        {
                            arg._foundRegion = region;
                            return false;
                        }
                        else if (region == arg._currRegion)
                        {
                            arg._currFound = true;
                        }
                        else if (arg.secondLoop)
                        {
                            arg._foundRegion = region;
                            return false;
                        }
                    }
                    else
                    {
                        arg._foundRegion = region;
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Paints each region whose rectangle overlaps the clip rectangle of the paint event, in
        /// object order and then region order, so later regions are painted after earlier ones.
        /// </summary>
        protected class OnPaintRegionsArgs : PassOfRegionsEventArgs
        {
            private PaintEventArgs _paintEventArgs;

            public OnPaintRegionsArgs(PaintEventArgs e)
            {
                _paintEventArgs = e;
            }

            public static bool OnPaintRegion(PassOfRegionsEventArgs e, TitleRegion region)
            {
                PaintEventArgs paintArgs = ((OnPaintRegionsArgs)e)._paintEventArgs;
                if (paintArgs.ClipRectangle.IntersectsWith(region.Rect))
                {
                    region.OnPaint(paintArgs);
                }
                return true;
            }
        }

        /// <summary>
        /// With exactly one region selected, the search cycles from that region; with none or
        /// several, it returns the first region containing the point. The result is null when no
        /// region contains the point.
        /// </summary>
        public TitleRegion FindNextRegionFromPoint(Point pt)
        {
            FindRegionArgs arg = null;
            if (SelectedRegions.Count == 1)
            {
                arg = new FindRegionArgs(pt, (TitleRegion)SelectedRegions[0]);
            }
            else
            {
                arg = new FindRegionArgs(pt, null);
            }
            ForEachRegion(new PassOfRegionHandle(FindRegionArgs.OnFindRegion), arg, true);
            return arg.foundRegion;
        }

        /// <summary>
        /// A single selected region that contains the point wins even if an earlier region overlaps
        /// it, so clicking an already selected region keeps it selected. Otherwise the first region
        /// in walk order that contains the point is returned.
        /// </summary>
        public TitleRegion FindFirstRegionFromPoint(Point pt)
        {
            {
                TitleRegion region = SelectedRegions.Count == 1 ? (SelectedRegions[0] as TitleRegion) : null;
                if (region != null && region.Contains(pt))
                {
                    return region;
                }
            }
            FindRegionArgs arg = new FindRegionArgs(pt, null);
            ForEachRegion(new PassOfRegionHandle(FindRegionArgs.OnFindRegion), arg, false);
            return arg.foundRegion;
        }

        /// <summary>
        /// The flag is stored on the TreeViewMS, where the tree's event handling can see it. If the
        /// node is not yet in a tree view, or the view is of another type, reading gives false and
        /// writing is ignored.
        /// </summary>
        private bool selecting
        {
            get
            {
                try
                {
                    TreeViewMS treeView = (TreeViewMS)TreeNode.TreeView;
                    return treeView.Selecting;
                }
                catch
                { }
                return false;
            }
            set
            {
                try
                {
                    TreeViewMS treeView = (TreeViewMS)TreeNode.TreeView;
                    treeView.Selecting = value;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Selects whatever a tree node stands for; null means the project root. The old regions
        /// are unhighlighted before the collection is cleared. UpdateSelection runs after the
        /// branch and sets the grid and tree again from SelectedRegions; the tree selection that
        /// follows it then selects the node that was passed in.
        /// </summary>
        public void OnSelChanged(TreeNode node)
        {
            selecting = true;
            TitleRegion.Select(SelectedRegions, false);
            SelectedRegions.Clear();
            if (node == null)
            {
                node = TreeNode;
            }
            if (node.Tag is TitleRegion)
            {
                TitleRegion region = (TitleRegion)node.Tag;
                SelectedRegions.Add(region);
                TitleRegion.Select(SelectedRegions, true);
                _currTitleObject = region.Parent;
                _propertyGrid.SelectedObject = region.PropertyBag;
            }
            else if (node.Tag is TitleObjectDesign)
            {
                TitleObjectDesign title = (TitleObjectDesign)node.Tag;
                _currTitleObject = title;
                _propertyGrid.SelectedObject = title.propertyWrapper;
                _propertyGrid.ExpandAllGridItems();
            }
            else
            {
                if (Items.Count != 0)
                {
                    _currTitleObject = (TitleObjectDesign)Items[0];
                }
                _propertyGrid.SelectedObject = propertyWraper;
                node = TreeNode;
            }
            UpdateSelection(SelectedRegions);
            _treeView.SelectedNodes = new System.Collections.ArrayList(new TreeNode[] { node });
            node.EnsureVisible();
            ScreenControl.InvalidateRedraw();
            selecting = false;
        }

        /// <summary>
        /// Replaces the selection with one region, or clears it when region is null. The region's
        /// title object becomes current and its node is scrolled into view.
        /// </summary>
        public void OnSelChanged(TitleRegion region)
        {
            selecting = true;
            TitleRegion.Select(SelectedRegions, false);
            SelectedRegions.Clear();
            if (region != null)
            {
                SelectedRegions.Add(region);
                TitleRegion.Select(SelectedRegions, true);
                _currTitleObject = region.Parent;
                region.TreeNode.EnsureVisible();
            }
            UpdateSelection(SelectedRegions);
            selecting = false;
        }

        /// <summary>
        /// If the argument is the SelectedRegions instance itself, as SelectAll passes it, the
        /// collection is not cleared, since that would empty the argument as well. Its regions are
        /// only highlighted and pushed to the grid and tree.
        /// </summary>
        public void OnSelChanged(TitleRegionsCollection regions)
        {
            selecting = true;
            if (regions != SelectedRegions)
            {
                TitleRegion.Select(SelectedRegions, false);
                SelectedRegions.Clear();
                if (regions != null)
                {
                    SelectedRegions.AddRange(regions);
                }
            }
            TitleRegion.Select(SelectedRegions, true);
            UpdateSelection(SelectedRegions);
            selecting = false;
        }

        /// <summary>
        /// Adds a region to the selection. Null or an already selected region changes nothing, not
        /// even the grid or tree.
        /// </summary>
        public void OnAddSelection(TitleRegion region)
        {
            selecting = true;
            if ((region != null) && (!SelectedRegions.Contains(region)))
            {
                SelectedRegions.Add(region);
                TitleRegion.Select(SelectedRegions, true);
                region.TreeNode.EnsureVisible();
                UpdateSelection(SelectedRegions);
            }
            selecting = false;
        }

        /// <summary>
        /// All selected regions are unhighlighted, the one region is removed, and the rest are
        /// highlighted again, so the highlight matches the new set.
        /// </summary>
        public void OnRemoveSelection(TitleRegion region)
        {
            selecting = true;
            if ((region != null) && (SelectedRegions.Contains(region)))
            {
                TitleRegion.Select(SelectedRegions, false);
                SelectedRegions.Remove(region);
                TitleRegion.Select(SelectedRegions, true);
                UpdateSelection(SelectedRegions);
            }
            selecting = false;
        }

        /// <summary>
        /// Adds the region if it is missing and removes it if it is present; null is ignored.
        /// </summary>
        public void OnToggleSelection(TitleRegion region)
        {
            selecting = true;
            if (region != null)
            {
                TitleRegion.Select(SelectedRegions, false);
                if (SelectedRegions.Contains(region))
                {
                    SelectedRegions.Remove(region);
                }
                else
                {
                    SelectedRegions.Add(region);
                    region.TreeNode.EnsureVisible();
                }
                TitleRegion.Select(SelectedRegions, true);
                UpdateSelection(SelectedRegions);
            }
            selecting = false;
        }

        /// <summary>
        /// Called from the tree's AfterSelect handler, so the tree already shows these nodes and
        /// UpdateSelection is not needed. It returns at once while selecting is set, which stops
        /// the tree updates made by the methods above from feeding back here. An empty or null
        /// collection selects the project instead.
        /// </summary>
        public void SelectRegions(TitleRegionsCollection regions)
        {
            if (selecting) return;

            if (regions == null || regions.Count == 0)
            {
                SelectProject();
                return;
            }
            TitleRegion.Select(SelectedRegions, false);
            SelectedRegions.Clear();
            SelectedRegions.AddRange(regions);
            TitleRegion.Select(SelectedRegions, true);
            System.Collections.ArrayList props = new System.Collections.ArrayList(regions.Count);
            foreach (TitleRegionBase reg in regions)
            {
                TitleRegion region = (TitleRegion)reg;
                props.Add(region.PropertyBag);
            }
            _propertyGrid.SelectedObjects = (object[])props.ToArray();
            ScreenControl.InvalidateRedraw();
        }

        /// <summary>
        /// Shows the title objects' property wrappers in the grid together and makes the last one
        /// in the collection the current object. Any region selection is dropped.
        /// </summary>
        public void SelectObjects(TitleObjectsCollection objs)
        {
            if (selecting) return;

            if (objs == null || objs.Count == 0)
            {
                SelectProject();
                return;
            }
            TitleRegion.Select(SelectedRegions, false);
            SelectedRegions.Clear();
            System.Collections.ArrayList props = new System.Collections.ArrayList(objs.Count);
            foreach (TitleObjectBase to in objs)
            {
                TitleObjectDesign title = (TitleObjectDesign)to;
                props.Add(title.propertyWrapper);
            }
            _currTitleObject = (TitleObjectDesign)objs[objs.Count - 1];
            _propertyGrid.SelectedObjects = (object[])props.ToArray();
            _propertyGrid.ExpandAllGridItems();
            ScreenControl.InvalidateRedraw();
        }

        /// <summary>
        /// Shows the project in the grid and makes the first title object current, if there is one.
        /// </summary>
        public void SelectProject()
        {
            if (selecting) return;

            TitleRegion.Select(SelectedRegions, false);
            SelectedRegions.Clear();
            _propertyGrid.SelectedObject = propertyWraper;
            if (Items.Count != 0)
            {
                _currTitleObject = (TitleObjectDesign)Items[0];
            }
            ScreenControl.InvalidateRedraw();
        }
        #endregion

        /// <summary>
        /// selecting is set so that the tree events fired by removing nodes do not re-enter the
        /// selection methods. The region counter is reset along with the items, and the root node
        /// stays while its children are removed.
        /// </summary>
        public override void Clear()
        {
            selecting = true;
            try
            {
                SelectedRegions.Clear();
                base.Clear();
                TitleRegionBase.ResetCount();
                _currTitleObject = null;
                TreeNode.Nodes.Clear();
                _treeView.SelectedNode = _treeView.Nodes[0];
                _propertyGrid.SelectedObject = propertyWraper;
                UpdateSelection(SelectedRegions);
            }
            finally
            {
                selecting = false;
            }
        }

        /// <summary>
        /// Delete region
        /// </summary>
        /// <param name="reg">Region</param>
        protected void Remove(TitleRegion reg)
        {
            try
            {
                TitleObjectDesign title = reg.Parent;

                title.Remove(reg);
                title.TreeNode.Nodes.Remove(reg.TreeNode);

                reg.Dispose();
                _currTitleObject = (TitleObjectDesign)Items[Items.Count - 1];
            }
            catch (Exception e)
            {
                Error.Show(e);
            }
        }

        /// <summary>
        /// Moves a region to a position in a title object with preview off. The target becomes the
        /// current object, errors are shown, and the grid is refreshed in finally.
        /// </summary>
        public void MoveTo(TitleRegion reg, TitleObjectDesign target, int index)
        {
            selecting = true;
            bool preview = ScreenControl.Preview;
            ScreenControl.Preview = false;
            try
            {
                reg.SetParent(target, index);
                _currTitleObject = target;
            }
            catch (Exception e)
            {
                Error.Show(e, "MoveTo");
            }
            finally
            {
                selecting = false;
                ScreenControl.Preview = preview;
                RefreshInfo();
            }
        }

        /// <summary>
        /// Nothing happens while a modification is open, or while the property grid or a script
        /// editor has focus, so the Delete key reaches those controls instead.
        /// </summary>
        public void DeleteSelected(bool forceDelObject)
        {
            if (ModificationState)
            {
                return;
            }
            // Если фокус находится на родакторе свойств, то пропускаем команду
            if (_propertyGrid.ContainsFocus || _scriptIDEsContainer.ContainsFocus)
            {
                return;
            }
            bool preview = ScreenControl.Preview;
            if (preview)
            {
                ScreenControl.Preview = false;
            }
            selecting = true;
            try
            {
                // Regions are deleted only when none of them belongs to an object with a read-only
                // script; otherwise the whole command is refused.
                if (SelectedRegions != null && SelectedRegions.Count > 0)
                {
                    if (IsReadOnlyScriptPresent())
                    {
                        return;
                    }
                    foreach (TitleRegionBase reg in SelectedRegions)
                    {
                        TitleRegion region = (TitleRegion)reg;
                        Remove(region);
                    }
                    _treeView.SelectedNode = TreeNode;
                    _propertyGrid.SelectedObject = propertyWraper;
                    SelectedRegions.Clear();
                    UpdateSelection(SelectedRegions);
                }
                else if (_currTitleObject != null)
                {
                    // The last remaining title object is never deleted. forceDelObject skips the
                    // confirmation, as OnCut does.
                    if (Items.Count <= 1)
                    {
                        return;
                    }
                    bool del = true;
                    if (!forceDelObject)
                    {
                        string str = String.Format(TitleEditorCS.Properties.Resources.DeleteObjQwestion, _currTitleObject.Name);
                        del = (DialogResult.Yes == MessageBox.Show(str, "FDTitleDesigner", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
                    }
                    if (del)
                    {
                        Items.Remove(_currTitleObject);
                        _currTitleObject.Dispose();
                        _currTitleObject = (TitleObjectDesign)Items[Items.Count - 1];
                        _treeView.SelectedNode = TreeNode;
                        _propertyGrid.SelectedObject = propertyWraper;
                        SelectedRegions.Clear();
                        UpdateSelection(SelectedRegions);
                    }
                }
            }
            finally
            {
                selecting = false;
                // Preview is always set back to the value saved at the start, whether or not it
                // was switched off.
                ScreenControl.Preview = preview;
            }
        }

        /// <summary>
        /// Instance callback for SelectAll that adds each visible region not already selected
        /// straight into SelectedRegions.
        /// </summary>
        protected bool OnSelectAll(PassOfRegionsEventArgs arg, TitleRegion reg)
        {
            if (reg.IsVisible() && !SelectedRegions.Contains(reg))
            {
                SelectedRegions.Add(reg);
            }
            return true;
        }

        /// <summary>
        /// Passes SelectedRegions itself to OnSelChanged; the same-instance check there keeps the
        /// new list from being cleared.
        /// </summary>
        public void SelectAll()
        {
            TitleRegion.Select(SelectedRegions, false);
            SelectedRegions.Clear();
            ForEachRegion(new PassOfRegionHandle(OnSelectAll), new PassOfRegionsEventArgs(), false);
            OnSelChanged(SelectedRegions);
        }

        /// <summary>
        /// True when no title object has any region, which includes a project with no objects at
        /// all.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (TitleObjectDesign titleObject in this)
            {
                if (titleObject.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the set of commands the main form should enable, from the clipboard, the
        /// selection, focus, the draft flag and the undo history.
        /// </summary>
        [Browsable(false)]
        public MainForm.UIFlags UIFlags
        {
            get
            {
                MainForm.UIFlags flags = 0;
                // Reading the clipboard can throw, for example while another program holds it
                // open; paste then simply stays off.
                try
                {
                    System.Windows.Forms.IDataObject dataObj = Clipboard.GetDataObject();
                    flags = ((dataObj.GetDataPresent(clipboardRegionsFormat.Name) || dataObj.GetDataPresent(clipboardObjectFormat.Name)) ? MainForm.UIFlags.paste : 0);
                }
                catch
                { }
                bool isRoSP = IsReadOnlyScriptPresent();
                if (SelectedRegions.Count != 0)
                {
                    // Copy needs any selected region. Cut is withheld when a selected region's
                    // object has a read-only script.
                    flags |= MainForm.UIFlags.copy | (isRoSP ? 0 : MainForm.UIFlags.cut);
                }
                else if (IsTitleObjectSelectedWithoutTask())
                {
                    // Отключаем копирование и удаление консоли при наличии в ней скрипта, для которого не удалось
                    // компиляция
                    flags |= MainForm.UIFlags.copy;
                    // A title object can be cut only when at least one other object would remain.
                    if (Items.Count > 1)
                    {
                        flags |= MainForm.UIFlags.cut;
                    }
                }
                flags |= ((SelectedRegions.Count != 0 && _propertyGrid.ContainsFocus == false && !isRoSP) ? MainForm.UIFlags.delete : 0);
                flags |= (Draft ? MainForm.UIFlags.save : 0);
                // Up and down for a single region. In an object with an encrypted script the
                // region may only move within its object. Otherwise it may also cross into the
                // neighbouring object when that neighbour has no encrypted script: a region at
                // index 0 of object 2 gets up when object 1 is not encrypted.
                if (SelectedRegions.Count == 1 && Count > 0)
                {
                    TitleRegion region = (TitleRegion)SelectedRegions[0];
                    int indx = region.Parent.IndexOf(region);
                    // если скрипт только для чтения, то запрещаем двигать задачи после этого скрипта
                    if (region.Parent.IsEncryptedScript)
                    {
                        if (indx > 0)
                        {
                            flags |= MainForm.UIFlags.up;
                        }
                        if (indx < region.Parent.Count - 1)
                        {
                            flags |= MainForm.UIFlags.down;
                        }
                    }
                    else
                    {
                        int prevRegOfParent = Items.IndexOf(region.Parent);
                        if (indx > 0 || ((prevRegOfParent > 0) && (Items[prevRegOfParent - 1].IsEncryptedScript == false)))
                        {
                            flags |= MainForm.UIFlags.up;
                        }
                        if (indx < region.Parent.Count - 1 || ((prevRegOfParent < Items.Count - 1) && (Items[prevRegOfParent + 1].IsEncryptedScript == false)))
                        {
                            flags |= MainForm.UIFlags.down;
                        }
                    }
                }
                else
                {
                    // With no single region selected, a single selected object node enables
                    // deleting the object (if others remain) and moving it by its position.
                    System.Collections.ArrayList selectedNodes = _treeView.SelectedNodes;
                    if (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign)
                    {
                        flags |= ((Count > 1 && _propertyGrid.ContainsFocus == false) ? MainForm.UIFlags.deleteObject : 0);
                        TitleObjectDesign title = (TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag;
                        int indx = IndexOf(title);
                        if (indx > 0)
                        {
                            flags |= MainForm.UIFlags.up;
                        }
                        if (indx < Count - 1)
                        {
                            flags |= MainForm.UIFlags.down;
                        }
                    }
                }
                flags |= (IsEmpty() ? 0 : MainForm.UIFlags.selectAll);
                // Undo and redo follow the history kept by the undo manager. Tab order needs one
                // selected object node that has regions.
                flags |= (_UnDoMan.CanBackward() ? MainForm.UIFlags.unDo : 0);
                flags |= (_UnDoMan.CanForward() ? MainForm.UIFlags.reDo : 0);
                flags |= (IsTitleObjectSelected() ? MainForm.UIFlags.tabOrder : 0);
                return flags;
            }
        }

        /// <summary>
        /// True when any selected region's object has a script that is present and read-only; an
        /// empty selection gives false.
        /// </summary>
        private bool IsReadOnlyScriptPresent()
        {
            bool isRoSP = false;
            if (SelectedRegions != null && SelectedRegions.Count > 0)
            {
                foreach (TitleRegionBase reg in SelectedRegions)
                {
                    TitleRegion region = (TitleRegion)reg;
                    if (region.Parent.ScriptPresent && region.Parent.ScriptCode.ReadOnly)
                    {
                        isRoSP = true;
                        break;
                    }
                }
            }
            return isRoSP;
        }

        /// <summary>
        /// Serializes the selected regions or, with none selected, the current title object, which
        /// is itself a region collection. The same bytes go on the clipboard twice: under the
        /// private format and as text read back by a StreamReader. SetDataObject with true keeps
        /// the data after the application exits.
        /// </summary>
        public void OnCopy()
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                bool isTitleObject = false;

                TitleProperties.TitlePropertySpecFileName.DestinationFileName = String.Empty;

                if (SelectedRegions != null && SelectedRegions.Count > 0)
                {
                    SerializeList(stream, SelectedRegions);
                }
                else if (_currTitleObject != null)
                {
                    SerializeList(stream, _currTitleObject);
                    isTitleObject = true;
                }

                // MemoryStream.ToArray still works after Close, so the stream can be closed before
                // its bytes are taken.
                stream.Flush();
                stream.Close();
                byte[] buff = stream.ToArray();
                stream = new MemoryStream(buff, 0, buff.Length, false);
                string str;
                using (StreamReader reader = new StreamReader(stream))
                {
                    str = reader.ReadToEnd();
                }

                DataObject clipboardObj = new DataObject();
                clipboardObj.SetData(isTitleObject ? clipboardObjectFormat.Name : clipboardRegionsFormat.Name, buff);
                clipboardObj.SetData(str);
                Clipboard.SetDataObject(clipboardObj, true);
            }
            catch (Exception e)
            {
                Error.Show(e, "Serialization Error");
            }
        }

        /// <summary>
        /// Copies, then deletes without asking. If DeleteSelected refuses, for a read-only script,
        /// the last object or focus in an editor, the content is only copied.
        /// </summary>
        public void OnCut()
        {
            OnCopy();
            DeleteSelected(true);
        }

        /// <summary>
        /// The region format is tried before the object format; a clipboard with neither does
        /// nothing.
        /// </summary>
        public void OnPaste()
        {
            System.Windows.Forms.IDataObject dataObj = Clipboard.GetDataObject();
            byte[] buff = null;
            bool isTitleObject = false;
            if (dataObj.GetDataPresent(clipboardRegionsFormat.Name))
            {
                buff = (byte[])dataObj.GetData(clipboardRegionsFormat.Name);
            }
            else if (dataObj.GetDataPresent(clipboardObjectFormat.Name))
            {
                buff = (byte[])dataObj.GetData(clipboardObjectFormat.Name);
                isTitleObject = true;
            }
            if (buff != null)
            {
                bool impl = ScreenControl.Preview;
                ScreenControl.Preview = false;
                try
                {
                    MemoryStream stream = new MemoryStream(buff);
                    TitleRegion.Select(SelectedRegions, false);
                    SelectedRegions.Clear();
                    // Both kinds of data deserialize into a temporary title object.
                    TitleObjectDesign tmp = (TitleObjectDesign)DeserializeList(stream);
                    if (!isTitleObject)
                    {
                        // Pasted regions are put into the selection first and then moved one at a
                        // time to the end of the current object. SetParent takes each region out
                        // of the temporary object, so taking index 0 until it is empty moves them
                        // all in their original order. The temporary object's tree node is removed
                        // from the root.
                        SelectedRegions.AddRange(tmp);
                        TreeNode.Nodes.Remove(tmp.TreeNode);
                        while (tmp.Count != 0)
                        {
                            ((TitleRegion)tmp[0]).SetParent(_currTitleObject, _currTitleObject.Count);
                        }
                        TitleRegion.Select(SelectedRegions, true);
                        UpdateSelection(SelectedRegions);
                    }
                    else
                    {
                        // A pasted whole object is appended as a new title object and selected.
                        // The grid is assigned after OnSelChanged for the same reason as in
                        // ImportTemplateFromFile.
                        _currTitleObject = tmp;
                        this.Add(_currTitleObject);
                        OnSelChanged((TitleRegion)null);
                        _propertyGrid.SelectedObject = _currTitleObject.propertyWrapper;
                        _propertyGrid.ExpandAllGridItems();
                        _treeView.SelectedNodes = new System.Collections.ArrayList(new TreeNode[] { _currTitleObject.TreeNode });
                        _currTitleObject.TreeNode.EnsureVisible();
                    }
                    _currTitleObject.TreeNode.ExpandAll();
                }
                catch (Exception e)
                {
                    Error.Show(e, "Deserialization Error");
                }
                finally
                {
                    // If preview was on, the engine is not started. Otherwise it is started only
                    // after pasting a whole object, and only when some object has a script.
                    StartStopEngine(impl ? false : isTitleObject);
                    ScreenControl.Preview = impl;
                }
            }
        }

        /// <summary>
        /// Builds a design-time title object from XML. FormatException and OverflowException are
        /// rethrown as XmlException carrying the reader's line and position, so the error points to
        /// the bad spot in the file. On any failure the half-built object is disposed before the
        /// exception leaves.
        /// </summary>
        protected override TitleObjectBase DeserializeTitleObject(System.Xml.XmlTextReader reader)
        {
            TitleObjectDesign title = new TitleObjectDesign(this);
            try
            {
                title.Deserialize(reader);
            }
            catch (FormatException fe)
            {
                title.Dispose();
                throw new System.Xml.XmlException(fe.Message, fe, reader.LineNumber, reader.LinePosition);
            }
            catch (OverflowException oe)
            {
                title.Dispose();
                throw new System.Xml.XmlException(oe.Message, oe, reader.LineNumber, reader.LinePosition);
            }
            catch
            {
                title.Dispose();
                throw;
            }
            return title;
        }

        /// <summary>
        /// Resets to a project with exactly one empty title object. Named from the default name
        /// plus the running counter, it is not marked as a draft and starts with an empty undo
        /// history.
        /// </summary>
        public void New()
        {
            Preview = false;
            Clear();
            _UnDoMan.Reset();
            _currTitleObject = new TitleObjectDesign(this);
            this.Add(_currTitleObject);
            FileName = base.GetDefaultName() + (fileCount++).ToString();
            _treeNode.Text = Path.GetFileNameWithoutExtension(FileName);
            Draft = false;
            _propertyGrid.SelectedObject = propertyWraper;
            _treeView.SelectedNodes = new System.Collections.ArrayList(new TreeNode[] { TreeNode });
            _treeView.ExpandAll();
        }

        /// <summary>
        /// Adds a region of the chosen type to the current object and adds it to the selection
        /// without clearing it. With no type chosen nothing happens; otherwise a current object
        /// must exist.
        /// </summary>
        public void CreateRegion(Rectangle rc)
        {
            if (RegionGuid != Guid.Empty)
            {
                TitleRegion region = _currTitleObject.CreateRegion(RegionGuid, rc, CurrentRegionImageIndex);
                OnAddSelection(region);
            }
        }

        /// <summary>
        /// One selected region chooses its own cursor from the point, for example over its edges.
        /// Several selected regions give the move cursor when any of them contains the point.
        /// Everything else gives the hand cursor.
        /// </summary>
        public System.Windows.Forms.Cursor GetDragCursor(Point pt)
        {
            if (SelectedRegions.Count == 1)
            {
                return ((TitleRegion)SelectedRegions[0]).GetDragCursor(pt);
            }
            if (SelectedRegions.Count > 1 && TitleRegionBase.Contains(SelectedRegions, pt))
            {
                return System.Windows.Forms.Cursors.SizeAll;
            }
            return System.Windows.Forms.Cursors.Hand;
        }

        public void OnPaint(PaintEventArgs e)
        {
            try
            {
                // The counter is raised before the test, so the decrement in finally balances
                // every call, including the early return. A nested call sees 1 and returns,
                // bringing the counter back to 1; the outer call then ends at 0.
                if (_paintReenter++ > 0)
                {
                    return;
                }
                ForEachRegion(new PassOfRegionHandle(OnPaintRegionsArgs.OnPaintRegion), new OnPaintRegionsArgs(e), false);
            }
            finally
            {
                _paintReenter--;
            }
        }

        /// <summary>
        /// Refreshes only the property grid; screen invalidation is done by OnRefreshInfo.
        /// </summary>
        public void RefreshInfo()
        {
            _propertyGrid.Refresh();
        }

        /// <summary>
        /// The project's root node cannot be renamed from the tree.
        /// </summary>
        private void _treeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node.Tag is TitleProjectDesign)
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// WinForms passes a null label when the user cancels the edit; that and an empty label are
        /// both refused.
        /// </summary>
        private void _treeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Label == null || e.Label == String.Empty)
            {
                e.CancelEdit = true;
                return;
            }
            if (e.Node.Tag is TitleProjectDesign)
            {
                ((TitleProjectDesign)e.Node.Tag).Name = e.Label;
            }
            else if (e.Node.Tag is TitleObjectDesign)
            {
                // The name is set through the object's property, the node text is set to the name
                // as stored, and the edit is cancelled so the tree does not overwrite that text
                // with the raw label.
                TitleObjectDesign title = (TitleObjectDesign)e.Node.Tag;
                title.Name = e.Label;
                e.Node.Text = title.Name;
                e.CancelEdit = true;
            }
            else if (e.Node.Tag is TitleRegion)
            {
                TitleRegion region = (TitleRegion)e.Node.Tag;
                region.Name = e.Label;
                e.Node.Text = region.Name;
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// Ignored while one of this class's own methods is changing the selection. In a mixed
        /// multi-selection, regions win over title objects; a selection of neither kind selects the
        /// project.
        /// </summary>
        private void _treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (selecting) return;

            System.Collections.ArrayList selectedNodes = _treeView.SelectedNodes;
            TitleRegionsCollection regions = new TitleRegionsCollection();
            TitleObjectsCollection objs = new TitleObjectsCollection();
            foreach (TreeNode node in selectedNodes)
            {
                if (node.Tag is TitleRegion)
                {
                    regions.Add((TitleRegion)node.Tag);
                }
                else if (node.Tag is TitleObjectDesign)
                {
                    objs.Add((TitleObjectDesign)node.Tag);
                }
            }
            if (regions.Count != 0)
            {
                SelectRegions(regions);
            }
            else if (objs.Count != 0)
            {
                SelectObjects(objs);
            }
            else
            {
                SelectProject();
            }
        }

        /// <summary>
        /// Initializes the project and every title object against the target, then polls up to 11
        /// rounds. Each round waits about 1 ms on an event that is never set and takes the lowest
        /// RunTimeStatus across objects, skipping -1. It returns once that lowest value is above 1.
        /// Statuses 3 and -1 return at once; statuses 1 and 3 wait another round.
        /// </summary>
        public void SetTarget(SLTitleServerLib.ISLTitleServerTarget iTitleServerTarget, SLTitleHelperLib.ISLTitleTarget iTitleTarget, SLTOOLKITLib.ISLResourceHolder iResourceHolder)
        {
            Init(iTitleTarget, iResourceHolder);
            foreach (TitleObjectBase tObj in Items)
            {
                TitleObjectDesign title = (TitleObjectDesign)tObj;
                title.SetTarget(iTitleServerTarget, iTitleTarget, iResourceHolder);
            }
            System.Threading.ManualResetEvent waitEvent = new System.Threading.ManualResetEvent(false);
            for (int attempt = 0; attempt <= 10; attempt++)
            {
                int minStatus = 4;
                waitEvent.WaitOne(1);
                foreach (TitleObjectBase tObj in Items)
                {
                    TitleObjectDesign title = (TitleObjectDesign)tObj;
                    int status = (int)title.RunTimeStatus;
                    if (status < minStatus && status != -1)
                    {
                        minStatus = status;
                    }
                }
                if (minStatus > 1)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Starts preview on each title object in turn.
        /// </summary>
        public void StartPreview()
        {
            foreach (TitleObjectBase tObj in Items)
            {
                TitleObjectDesign title = (TitleObjectDesign)tObj;
                title.StartPreview();
            }
        }

        /// <summary>
        /// Releases every title object from the target, passing true to each.
        /// </summary>
        public void ReleaseTarget()
        {
            foreach (TitleObjectBase tObj in Items)
            {
                TitleObjectDesign title = (TitleObjectDesign)tObj;
                title.ReleaseTarget(true);
            }
        }


        #region Draft management
        /// <summary>
        /// Signature of DraftChangedEvent handlers; the arguments carry the new draft value.
        /// </summary>
        public delegate void DraftChangedHandle(object sender, DraftChangedArgs e);

        private bool draft = false;
        /// <summary>
        /// The setter raises DraftChangedEvent on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool Draft
        {
            get
            {
                return draft;
            }
            set
            {
                draft = value;
                if (draftChangedHandler != null)
                {
                    draftChangedHandler(this, new DraftChangedArgs(draft));
                }
            }
        }

        private DraftChangedHandle draftChangedHandler = null;
        /// <summary>
        /// Handlers are added and removed without a lock: the new combined delegate is swapped in
        /// with Interlocked.CompareExchange, and the step is retried if another thread replaced the
        /// delegate between the read and the swap.
        /// </summary>
        public event DraftChangedHandle DraftChangedEvent
        {
            add
            {
                DraftChangedHandle oldHandler, newHandler;
                do
                {
                    oldHandler = draftChangedHandler;
                    newHandler = (DraftChangedHandle)System.Delegate.Combine(oldHandler, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref draftChangedHandler, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                DraftChangedHandle oldHandler, newHandler;
                do
                {
                    oldHandler = draftChangedHandler;
                    newHandler = (DraftChangedHandle)System.Delegate.Remove(oldHandler, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref draftChangedHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        public class DraftChangedArgs : EventArgs
        {
            private bool _draft;
            public DraftChangedArgs(bool draft)
            {
                _draft = draft;
            }

            public bool Draft
            {
                get
                {
                    return _draft;
                }
            }
        }
        #endregion

        /// <summary>
        /// Appends a new empty title object and selects it. The grid is assigned after
        /// OnSelChanged, whose UpdateSelection would otherwise leave the project wrapper showing.
        /// </summary>
        public void OnNewObject()
        {
            _currTitleObject = new TitleObjectDesign(this);
            this.Add(_currTitleObject);
            OnSelChanged((TitleRegion)null);
            _propertyGrid.SelectedObject = _currTitleObject.propertyWrapper;
            _propertyGrid.ExpandAllGridItems();
            _treeView.SelectedNodes = new System.Collections.ArrayList(new TreeNode[] { _currTitleObject.TreeNode });
            _currTitleObject.TreeNode.EnsureVisible();
        }

        /// <summary>
        /// A single selected region moves one place up inside its object. From the top of its
        /// object it goes to the end of the nearest earlier object without an encrypted script.
        /// Example: from index 0 of object 3, with object 2 encrypted and object 1 not, it lands at
        /// the end of object 1. With no such object it stays put but is still reselected.
        /// </summary>
        public void OnMoveUp()
        {
            if (SelectedRegions.Count == 1)
            {
                TitleRegion region = (TitleRegion)SelectedRegions[0];
                TitleObjectDesign parent = region.Parent;
                int indx = region.Parent.IndexOf(region);
                if (indx > 0)
                {
                    indx--;
                }
                else
                {
                    int i = IndexOf(parent) - 1;
                    parent = null;
                    for (; i >= 0; i--)
                    {
                        if (this[i].IsEncryptedScript == false)
                        {
                            parent = (TitleObjectDesign)this[i];
                            indx = parent.Count;
                            break;
                        }
                    }
                }
                if (parent != null)
                {
                    MoveTo(region, parent, indx);
                }
                OnSelChanged(region);
            }
            else
            {
                // Otherwise a single selected object node swaps with the one before it, in both
                // Items and the root's tree nodes, so the two orders stay the same.
                System.Collections.ArrayList selectedNodes = _treeView.SelectedNodes;
                if (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign)
                {
                    TitleObjectDesign title = (TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag;

                    int indx = IndexOf(title);
                    if (indx > 0)
                    {
                        bool preview = Preview;
                        Preview = false;
                        try
                        {
                            Remove(title);
                            TreeNode.Nodes.Remove(title.TreeNode);
                            Insert(indx - 1, title);
                            TreeNode.Nodes.Insert(indx - 1, title.TreeNode);
                            _treeView.SelectedNodes = new System.Collections.ArrayList(new TreeNode[] { title.TreeNode });
                            title.TreeNode.EnsureVisible();
                            _currTitleObject = title;
                            _propertyGrid.SelectedObject = title.propertyWrapper;
                            _propertyGrid.ExpandAllGridItems();
                        }
                        finally
                        {
                            Preview = preview;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of OnMoveUp. From the bottom of its object a region goes to index 0 of the
        /// nearest later object without an encrypted script, and a selected object swaps with the
        /// one after it.
        /// </summary>
        public void OnMoveDown()
        {
            if (SelectedRegions.Count == 1)
            {
                TitleRegion region = (TitleRegion)SelectedRegions[0];
                TitleObjectDesign parent = region.Parent;
                int indx = region.Parent.IndexOf(region);
                if (indx < parent.Count - 1)
                {
                    indx++;
                }
                else
                {
                    int i = IndexOf(parent) + 1;
                    parent = null;
                    for (; i < this.Count; i++)
                    {
                        if (this[i].IsEncryptedScript == false)
                        {
                            parent = (TitleObjectDesign)this[i];
                            indx = 0;
                            break;
                        }
                    }
                }
                if (parent != null)
                {
                    MoveTo(region, parent, indx);
                }
                OnSelChanged(region);
            }
            else
            {
                System.Collections.ArrayList selectedNodes = _treeView.SelectedNodes;
                if (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign)
                {
                    TitleObjectDesign title = (TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag;
                    int indx = IndexOf(title);
                    if (indx < Count - 1)
                    {
                        bool preview = Preview;
                        Preview = false;
                        try
                        {
                            Remove(title);
                            TreeNode.Nodes.Remove(title.TreeNode);
                            Insert(indx + 1, title);
                            TreeNode.Nodes.Insert(indx + 1, title.TreeNode);
                            _treeView.SelectedNodes = new System.Collections.ArrayList(new TreeNode[] { title.TreeNode });
                            title.TreeNode.EnsureVisible();
                            _currTitleObject = title;
                            _propertyGrid.SelectedObject = title.propertyWrapper;
                            _propertyGrid.ExpandAllGridItems();
                        }
                        finally
                        {
                            Preview = preview;
                            RefreshInfo();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when exactly one object node is selected and that object has no script yet.
        /// </summary>
        public bool IsObjectSelAndCanAddScript()
        {
            System.Collections.ArrayList selectedNodes = _treeView.SelectedNodes;
            return (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign
                && !((TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag).ScriptPresent);
        }

        /// <summary>
        /// True when exactly one object node is selected and that object has at least one region.
        /// </summary>
        public bool IsTitleObjectSelected()
        {
            System.Collections.ArrayList selectedNodes = _treeView.SelectedNodes;
            return (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign
                && ((TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag).Items.Count > 0);
        }

        /// <summary>
        /// True for a single selected object node that has regions and either no script or a script
        /// with no compile errors. UIFlags enables copy for an object only in that case.
        /// </summary>
        public bool IsTitleObjectSelectedWithoutTask()
        {
            System.Collections.ArrayList selectedNodes = _treeView.SelectedNodes;
            if (selectedNodes.Count == 1)
            {
                TitleObjectDesign titleObj = (((TreeNode)selectedNodes[0]).Tag as TitleObjectDesign);

                if (titleObj != null
                    // В консоли не пусто
                    && (titleObj.Items.Count > 0 &&
                        // В консоли нет скрипта
                        (titleObj.ScriptPresent == false ||
                        // Если есть, то в скрипте нет ошибок компиляции
                         (titleObj.ScriptPresent && titleObj.ScriptCompileErrorCount == 0))))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The title object of the only selected node, or null when several nodes or a non-object
        /// node are selected.
        /// </summary>
        public TitleObjectDesign GetSelectedTitleObject()
        {
            System.Collections.ArrayList selectedNodes = _treeView.SelectedNodes;
            if (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign)
            {
                return (TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag;
            }
            return null;
        }

        /// <summary>
        /// Performs a drag-and-drop inside the tree that _treeView_TryDropEvent allowed. Dropping a
        /// node on itself does nothing. Afterwards the dragged node is reselected and scrolled into
        /// view.
        /// </summary>
        private void _treeView_DropEvent(object sender, TreeViewMS.DropEventArgs e)
        {
            if (e.TargetNode.Equals(e.SourceNode))
                return;
            if (e.SourceNode.Tag is TitleRegion)
            {
                TitleRegion region = (TitleRegion)e.SourceNode.Tag;
                TitleObjectDesign parent = null;
                int indx = -1;
                // A region dropped on an object node goes to index 0 of that object.
                if (e.TargetNode.Tag is TitleObjectDesign)
                {
                    parent = (TitleObjectDesign)e.TargetNode.Tag;
                    indx = 0;
                }
                else if (e.TargetNode.Tag is TitleRegion)
                {
                    TitleRegion trg = (TitleRegion)e.TargetNode.Tag;
                    parent = trg.Parent;
                    indx = parent.IndexOf(trg);
                    // A region dropped on another region gets the target's index, plus one when it
                    // comes from another object or from later in the same object. Example: target
                    // at index 2 gives 3 for a region from elsewhere or from index 4, and stays 2
                    // for a region from index 1 of the same object.
                    if (region.Parent != parent || (region.Parent == parent && parent.Items.IndexOf(region) > indx))
                    {
                        indx++;
                    }
                }
                if (parent != null && indx != -1)
                {
                    bool preview = ScreenControl.Preview;
                    ScreenControl.Preview = false;
                    try
                    {
                        region.SetParent(parent, indx);
                        OnSelChanged(region);
                    }
                    finally
                    {
                        ScreenControl.Preview = preview;
                    }
                }
            }
            else if (e.SourceNode.Tag is TitleObjectDesign)
            {
                // A title object dropped on another object takes that object's index, plus one
                // when it comes from after it; dropped on the project root it goes first. Drops on
                // region nodes are ignored.
                if (!(e.TargetNode.Tag is TitleRegion))
                {
                    int indx = -1;
                    TitleObjectDesign title = (TitleObjectDesign)e.SourceNode.Tag;
                    if (e.TargetNode.Tag is TitleObjectDesign)
                    {
                        TitleObjectDesign trg = (TitleObjectDesign)e.TargetNode.Tag;
                        indx = IndexOf(trg);
                        if (IndexOf(title) > indx)
                        {
                            indx++;
                        }
                    }
                    else if (e.TargetNode.Tag is TitleProjectDesign)
                    {
                        indx = 0;
                    }
                    bool preview = ScreenControl.Preview;
                    ScreenControl.Preview = false;
                    try
                    {
                        Remove(title);
                        TreeNode.Nodes.Remove(title.TreeNode);
                        Insert(indx, title);
                        TreeNode.Nodes.Insert(indx, title.TreeNode);
                        SelectObjects(new TitleObjectsCollection(new TitleObjectBase[] { title }));
                    }
                    finally
                    {
                        ScreenControl.Preview = preview;
                    }
                }
            }
            _treeView.SelectedNodes = new System.Collections.ArrayList(new TreeNode[] { e.SourceNode });
            e.SourceNode.EnsureVisible();
        }

        /// <summary>
        /// Decides whether the drag may drop here; the answer is no unless a rule below allows it.
        /// A region in an object with an encrypted script may only move inside its own object.
        /// Other regions may go onto any object or region outside encrypted-script objects, but not
        /// onto their own node. Object nodes may go onto the root or another object node.
        /// </summary>
        private void _treeView_TryDropEvent(object sender, TreeViewMS.DropEventArgs e)
        {
            e.AllowDrop = false;
            if (e.SourceNode.Tag is TitleRegion)
            {
                TitleRegion region = (TitleRegion)e.SourceNode.Tag;
                if (region.Parent.IsEncryptedScript)
                {
                    if (e.TargetNode.Tag is TitleObjectDesign && e.TargetNode.Tag == region.Parent)
                    {
                        e.AllowDrop = true;
                        e.TargetNode.Expand();
                        e.TargetNode.EnsureVisible();
                    }
                    else if (e.TargetNode.Tag is TitleRegion && e.TargetNode.Parent == e.SourceNode.Parent
                        && e.SourceNode.Index != e.TargetNode.Index)
                    {
                        e.AllowDrop = true;
                    }
                }
                else
                {
                    if (e.TargetNode.Tag is TitleObjectDesign && (!((TitleObjectDesign)e.TargetNode.Tag).IsEncryptedScript))
                    {
                        e.AllowDrop = true;
                        e.TargetNode.Expand();
                        e.TargetNode.EnsureVisible();
                    }
                    else if (e.TargetNode.Tag is TitleRegion && (!((TitleRegion)e.TargetNode.Tag).Parent.IsEncryptedScript)
                        && (e.SourceNode.Parent != e.TargetNode.Parent || e.SourceNode.Index != e.TargetNode.Index))
                    {
                        e.AllowDrop = true;
                    }
                }
            }
            else if (e.SourceNode.Tag is TitleObjectDesign)
            {
                if (e.TargetNode.Tag is TitleProjectDesign)
                {
                    e.AllowDrop = true;
                }
                else if (e.TargetNode.Tag is TitleObjectDesign && e.SourceNode.Index != e.TargetNode.Index)
                {
                    e.AllowDrop = true;
                }
            }
        }

        #region UnDo Section

        /// <summary>
        /// The snapshot last produced by the State getter or applied by its setter. The setter
        /// compares the incoming snapshot with it to decide whether the project has to be reloaded.
        /// </summary>
        private UnDoState currState = null;

        public object State
        {
            get
            {
                try
                {
                    // No snapshot is taken while disposed or in the middle of serialization; any
                    // exception also gives null.
                    if (disposed || _serializing)
                    {
                        return null;
                    }
                    TitleProperties.TitlePropertySpecFileName.DestinationFileName = "";
                    byte[] state = null;

                    MemoryStream stream = new MemoryStream();
                    try
                    {
                        // The snapshot is the whole project serialized with an empty destination
                        // file name, together with the file name, the draft flag, the script
                        // editors' state and whether the script editor container is the active
                        // document.
                        SaveToStream(stream, false, null);
                        state = stream.GetBuffer();
                    }
                    finally
                    {
                        if (stream != null) stream.Dispose();
                    }
                    object ideState;
                    bool ideIsActive = (_scriptIDEsContainer.DockHandler.DockPanel.ActiveDocument is TitleEditorCS.Scripting.ScriptIDEsContainer);
                    ideState = _scriptIDEsContainer.GetState();
                    currState = new UnDoState(state, FileName, Draft, ideState, ideIsActive);
                    return currState;
                }
                catch (Exception)
                {
                }
                return null;
            }

            // Applies a snapshot from the undo manager, or one read back for a restart, with
            // preview off and serialization mode on. The project is reloaded only when the content
            // differs from currState; otherwise only the editor state is restored. Any failure
            // resets the project with New.
            set
            {
                bool wasPreview = ScreenControl.Preview;
                ScreenControl.Preview = false;
                BeginSerialize();
                try
                {
                    UnDoState obj = (UnDoState)value;
                    if (UnDoState.IsDraft(currState, obj))
                    {
                        TitleRegion.Select(SelectedRegions, false);
                        SelectedRegions.Clear();

                        ReInit();
                        TitleProperties.TitlePropertySpecFileName.DestinationFileName = "";
                        using (MemoryStream stream = new MemoryStream(obj.state))
                        {
                            LoadFromStream(stream, 0);
                        }
                        FileName = obj.FileName;
                        // After a reload the engine starts only when preview was off and some
                        // object has a script.
                        StartStopEngine(!wasPreview);
                        _treeNode.Text = Path.GetFileNameWithoutExtension(FileName);
                        _treeNode.ExpandAll();
                        if (Count > 0)
                        {
                            _currTitleObject = (TitleObjectDesign)Items[Count - 1];
                        }
                    }
                    {
                        object ideState = obj.ideState;
                        bool ideIsActive = obj.ideIsActive;
                        // When moving backward, the editor state is taken from the snapshot being
                        // left rather than the one being restored. _moveForward applies to this
                        // one call only and is then cleared.
                        if (currState != null && !_moveForward)
                        {
                            ideState = currState.ideState;
                            ideIsActive = currState.ideIsActive;
                        }
                        _moveForward = false;
                        _scriptIDEsContainer.RestoreState(ideState);
                        // Focus goes to the script editors only when they were active, at least
                        // one exists, and preview was off; otherwise it goes to the screen
                        // control.
                        if (!ideIsActive
                            || _scriptIDEsContainer.IdeCount == 0
                            || wasPreview)
                        {
                            _screenControl.Focus();
                        }
                        else
                        {
                            _scriptIDEsContainer.DockHandler.Activate();
                        }
                        currState = obj;
                    }
                }
                catch (ProcessedException)
                {
                    New();
                }
                catch (Exception e)
                {
                    Error.Show(e, "Deserialization Error");
                    New();
                }
                finally
                {
                    EndSerialize();
                    ScreenControl.Preview = wasPreview;
                }
            }
        }

        /// <summary>
        /// Starts the engine through the screen control when asked to and when any object has a
        /// script. false does nothing.
        /// </summary>
        private void StartStopEngine(bool bStartStop)
        {
            if (bStartStop && ScriptPresent)
            {
                ScreenControl.StartStopEngine();
            }
        }

        /// <summary>
        /// Marked Serializable so a snapshot can be put on the clipboard for a restart and read
        /// back by ParseCommandLine.
        /// </summary>
        [Serializable]
        private class UnDoState
        {
            private byte[] _state;
            private string _fileName;
            public bool Draft = true;
            public bool ideIsActive = false;
            public object ideState = null;

            public byte[] state
            {
                get
                {
                    return _state;
                }
                set
                {
                    _state = value;
                }
            }
            public string FileName
            {
                get
                {
                    return _fileName;
                }
                set
                {
                    _fileName = value;
                }
            }

            private int _stateHash = 0;

            /// <summary>
            /// Hash of the serialized bytes read as a UTF-16 string. It is computed on first use
            /// and cached; 0 stands for not yet computed, so a real hash of 0 is computed again on
            /// each call.
            /// </summary>
            public int stateHash
            {
                get
                {
                    if (_stateHash == 0 && _state != null)
                    {
                        string str = System.Text.Encoding.Unicode.GetString(_state);
                        _stateHash = str.GetHashCode();
                    }
                    return _stateHash;
                }
            }

            public UnDoState()
            {
            }

            public UnDoState(byte[] state, string fileName, bool draft, object ideState, bool ideIsActive)
            {
                _state = state;
                _fileName = fileName;
                Draft = draft;
                this.ideState = ideState;
                this.ideIsActive = ideIsActive;
            }

            /// <summary>
            /// Equal only when both are non-null, the editor-active flags match, the editor states
            /// are Equal, and IsDraft finds the content the same.
            /// </summary>
            public static bool IsEqual(UnDoState state1, UnDoState state2)
            {
                if (state1 == null || state2 == null)
                {
                    return false;
                }
                if (state1.ideIsActive != state2.ideIsActive)
                {
                    return false;
                }
                if (!state1.ideState.Equals(state2.ideState))
                {
                    return false;
                }
                return (!IsDraft(state1, state2));
            }

            /// <summary>
            /// Reports the content as different when either snapshot is null, the file names
            /// differ, the byte lengths differ, or the hashes differ. Equal length and equal hash
            /// count as the same content without comparing the bytes.
            /// </summary>
            public static bool IsDraft(UnDoState state1, UnDoState state2)
            {
                if (state1 == null || state2 == null)
                {
                    return true;
                }
                if (state1.FileName != state2.FileName)
                {
                    return true;
                }
                if (state1.state.Length != state2.state.Length)
                {
                    return true;
                }
                return (state1.stateHash != state2.stateHash);
            }
        }

        #region IUnDoManClient Members

        /// <summary>
        /// Both interface comparisons cast the objects to UnDoState and use the static comparisons
        /// above.
        /// </summary>
        bool IUnDoManClient.IsEqual(object state1, object state2)
        {
            return UnDoState.IsEqual((UnDoState)state1, (UnDoState)state2);
        }

        bool IUnDoManClient.IsDraft(object state1, object state2)
        {
            return UnDoState.IsDraft((UnDoState)state1, (UnDoState)state2);
        }

        /// <summary>
        /// Set by the undo manager before it applies a state when moving forward; the State setter
        /// reads it and then clears it.
        /// </summary>
        private bool _moveForward = false;

        bool IUnDoManClient.MoveForward
        {
            set
            {
                _moveForward = value;
            }
        }

        #endregion

        /// <summary>
        /// After stepping back, refreshes the view and forces the scripts to recompile so the
        /// editors match the restored code.
        /// </summary>
        public void OnUnDo()
        {
            _UnDoMan.Backward();
            OnRefreshInfo();
            _scriptIDEsContainer.ForseCompile();
        }

        /// <summary>
        /// Same as OnUnDo but steps forward in the history.
        /// </summary>
        public void OnReDo()
        {
            _UnDoMan.Forward();
            OnRefreshInfo();
            _scriptIDEsContainer.ForseCompile();
        }

        /// <summary>
        /// A plain flag, not a count: any EndSerialize clears it, even inside an outer Begin/End
        /// pair. The tree's BeginUpdate and EndUpdate calls are still paired one to one.
        /// </summary>
        bool _serializing = false;

        /// <summary>
        /// Must be paired with EndSerialize. While the flag is set, refreshes and snapshots are
        /// skipped and the tree does not repaint.
        /// </summary>
        public void BeginSerialize()
        {
            _serializing = true;
            TreeNode.TreeView.BeginUpdate();
        }

        /// <summary>
        /// Clears the flag, lets the tree repaint, and then does the single refresh that was held
        /// back.
        /// </summary>
        public void EndSerialize()
        {
            _serializing = false;
            TreeNode.TreeView.EndUpdate();
            OnRefreshInfo();
        }

        #region Modification section

        private bool _modificationState = false;

        public bool ModificationState
        {
            get
            {
                return _modificationState;
            }
        }

        /// <summary>
        /// Opens an edit that the undo manager groups; DeleteSelected refuses to run until
        /// EndModification.
        /// </summary>
        public void BeginModification()
        {
            _modificationState = true;
            _UnDoMan.BeginModification();
        }

        public void EndModification()
        {
            _UnDoMan.EndModification();
            _modificationState = false;
        }
        #endregion

        public bool Serializing
        {
            get
            {
                return _serializing;
            }
        }
        #endregion

        /// <summary>
        /// True when any title object has a script.
        /// </summary>
        internal bool ScriptPresent
        {
            get
            {
                foreach (TitleObjectBase titleObject in Items)
                {
                    if (titleObject.ScriptPresent)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Stores the project for a restart. A project with no objects, or with one empty object,
        /// stores null under the restart format; otherwise the current undo snapshot is stored.
        /// Errors are shown, not thrown.
        /// </summary>
        public void SaveStateToClipboard()
        {
            try
            {
                DataObject clipboardObj = new DataObject();

                if (Items.Count == 0 || (Items.Count == 1 && Items[0].IsEmpty()))
                {
                    clipboardObj.SetData(clipboardRestartFormat.Name, null);
                }
                else
                {
                    UnDoState state = (UnDoState)State;
                    clipboardObj.SetData(clipboardRestartFormat.Name, state);
                }
                Clipboard.SetDataObject(clipboardObj, true);
            }
            catch (Exception e)
            {
                Error.Show(e, "Clipboard operation Error");
            }


        }

        /// <summary>
        /// Element 0 of the command-line arguments is the program path, and the first real argument
        /// is compared in lower case. "-restart" restores the snapshot from the clipboard together
        /// with its draft flag. "-file name" loads the full path and adds it to the recent files on
        /// success. A "-h" or "/h" prefix or "/?" shows help and is the only case that returns
        /// false. Any other input, or a failed restart or file load, leaves a new project.
        /// </summary>
        public bool ParseCommandLine()
        {
            string[] cmdParams = Environment.GetCommandLineArgs();
            if (cmdParams.Length <= 1)
            {
                New();
                return true;
            }
            string strParam = cmdParams[1].ToLower();
            if (strParam == "-restart" || strParam == "/restart")
            {
                if (Clipboard.GetDataObject().GetDataPresent(clipboardRestartFormat.Name))
                {
                    try
                    {
                        UnDoState obj = (UnDoState)
                        Clipboard.GetDataObject().GetData(clipboardRestartFormat.Name);
                        State = obj;
                        Draft = obj.Draft;
                        return true;
                    }
                    catch { }
                }
            }
            else if (strParam == "-file" || strParam == "/file")
            {
                if (cmdParams.Length > 2)
                {
                    try
                    {
                        // Surrounding double quotes are trimmed from the file argument. A path
                        // GetFullPath rejects is reported and a new project is created.
                        string fileName = cmdParams[2].Trim(new char[] { '\"' });
                        try
                        {
                            fileName = Path.GetFullPath(fileName);
                        }
                        catch (Exception exc)
                        {
                            MessageBox.Show(exc.Message, ScreenControl.FindForm().Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            New();
                            return true;
                        }
                        // LoadFromFile already falls back to a new project on failure, so true is
                        // returned either way.
                        if (LoadFromFile(fileName))
                        {
                            Config.Instance.AddRecentFile(fileName);
                        }
                        return true;
                    }
                    catch { }
                }
            }
            else if (strParam.StartsWith("-h") || strParam.StartsWith("/h") || strParam == "/?")
            {
                CommandLineHelp helpWnd = new CommandLineHelp();
                helpWnd.ShowDialog();
                return false;
            }
            New();
            return true;
        }

        /// <summary>
        /// Tells every title object that the screen size has changed.
        /// </summary>
        private void ProjectConfig_ScreenSizeChangedEvent(object sender, ProjectConfig.ScreenSizeChangedEventArgs e)
        {
            foreach (TitleObjectBase tObj in Items)
            {
                TitleObjectDesign obj = (TitleObjectDesign)tObj;
                obj.OnScreenSizeChanged();
            }
        }

        /// <summary>
        /// Throws from CheckNewScreenSize when any region would not fit the proposed size.
        /// </summary>
        private void ProjectConfig_CheckScreenSizeEvent(object sender, ProjectConfig.ScreenSizeChangedEventArgs e)
        {
            CheckNewScreenSize(e.ScreenSize);
        }

        /// <summary>
        /// Creates a script editor for the given scripting host in the editor container.
        /// </summary>
        internal void CreateScriptIde(PritaRo.Scripting.IJSVsaScriptingHost scriptHost)
        {
            _scriptIDEsContainer.CreateIde(scriptHost);
        }

        /// <summary>
        /// One formatted line per title object that names a license plugin. The result is an empty
        /// string when none does, which ShowLicenseList takes to mean there is nothing to show.
        /// </summary>
        public string GetLicenseList()
        {
            System.Text.StringBuilder strB = new System.Text.StringBuilder();
            foreach (TitleObjectBase obj in Items)
            {
                if (String.IsNullOrEmpty(obj.LicensePluginName) == false)
                {
                    strB.AppendFormat(TitleEditorCS.Properties.Resources.LicenseObjectFormat, obj.Name, obj.LicensePluginName);
                    strB.AppendLine();
                }
            }
            return strB.ToString();
        }

        /// <summary>
        /// Forces all scripts in the editor container to recompile.
        /// </summary>
        internal void ForseCompileScripts()
        {
            _scriptIDEsContainer.ForseCompile();
        }
    }
}
