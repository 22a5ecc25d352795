/*
 * Edits a title project at design time by linking its title objects and their regions to a screen
 * control, a property grid, a multi-select tree view and a container of script IDEs. The selected
 * regions and the current title object are held in SelectedRegions and _currTitleObject, and
 * UpdateSelection pushes them to the tree and grid; the selecting flag stops the tree's
 * AfterSelect handler from feeding those changes back in. Painting, hit-testing, name checks,
 * screen-size checks and rubber-band selection all walk the regions through ForEachRegion, each
 * with its own argument class whose static callback returns false to stop. Loading, saving,
 * clipboard copy and paste, and undo snapshots all serialize the project or a region list to
 * streams inside BeginSerialize/EndSerialize pairs. Preview is switched off around structural
 * edits and put back afterwards.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using PritaRo;
using PritaRo.Scripting;
using TitleProperties = PritaRo.TitleProperties;
using ExtendedInterface.Windows.Forms;
using TitleEditorCS.Scripting;
using TitleEditorCS.Properties;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;

namespace TitleEditorCS
{
	public partial class TitleProjectDesign : TitleProjectBase, IUnDoManClient
	{
		#region fields
		/// <summary>
		/// Screen control given to the constructor; it is told about this project through
		/// SetProject and owns preview, redraw and the dragging state checked in OnRefreshInfo.
		/// </summary>
		private ScreenControl _screenControl = null;
		protected PropertyGrid _propertyGrid = null;
		protected TreeViewMS _treeView = null;
		protected TitleEditorCS.Scripting.ScriptIDEsContainer _scriptIDEsContainer = null;
		/// <summary>
		/// Title object that new regions, region pastes and script updates go into; selection paths
		/// set it to the selected region's parent, and deletions reset it to the last item.
		/// </summary>
		protected TitleObjectDesign _currTitleObject = null;
		protected UnDoMan _UnDoMan;
		/// <summary>
		/// Nesting counter for OnPaint; a call made while it is above zero returns without
		/// painting.
		/// </summary>
		private int _paintReenter = 0;
		/// <summary>
		/// Object shown in the property grid when the project itself is selected; it wraps the
		/// shared ProjectConfig instance.
		/// </summary>
		protected object propertyWraper;
		/// <summary>
		/// Suffix for default file names; New appends it and then increments it, so successive new
		/// projects end in 1, 2, 3 and so on.
		/// </summary>
		protected int fileCount = 1;
		/// <summary>
		/// Class id of the region type to create next; while it is Guid.Empty, CreateRegion does
		/// nothing.
		/// </summary>
		Guid regionGuid = Guid.Empty;
		/// <summary>
		/// Tree image index given to regions made by CreateRegion; 2 is also the fallback that
		/// FindRegionImageIndexFromClsid returns.
		/// </summary>
		private int _currentRegionImageIndex = 2;
		/// <summary>
		/// Private clipboard formats registered in the constructor, used for region lists, whole
		/// title objects, restart snapshots and a filler entry.
		/// </summary>
		private System.Windows.Forms.DataFormats.Format clipboardRegionsFormat;
		private System.Windows.Forms.DataFormats.Format clipboardObjectFormat;
		private System.Windows.Forms.DataFormats.Format clipboardRestartFormat;
		private System.Windows.Forms.DataFormats.Format clipboardDummyFormat;
		/// <summary>
		/// Unsaved-changes flag; write it only through the Draft property so that DraftChangedEvent
		/// fires.
		/// </summary>
		private bool draft = false;
		/// <summary>
		/// Last snapshot made by the State getter or applied by the State setter; the setter
		/// compares the incoming state against it to decide whether the project must be reloaded.
		/// </summary>
		private UnDoState currState = null;
		/// <summary>
		/// Set by the undo manager through IUnDoManClient.MoveForward; the State setter reads it
		/// once to choose which IDE state to restore, then clears it.
		/// </summary>
		private bool _moveForward = false;

		/// <summary>
		/// Root tree node of the project; its Tag is this object and the title-object nodes hang
		/// under it.
		/// </summary>
		public TreeNode TreeNode { get; private set; }
		/// <summary>
		/// The same collection instance serves the whole project lifetime; it is cleared and
		/// refilled, never replaced, so references handed out stay valid.
		/// </summary>
		public TitleRegionsCollection SelectedRegions { get; private set; }
		/// <summary>
		/// True between BeginModification and EndModification; DeleteSelected does nothing while it
		/// is set.
		/// </summary>
		public bool ModificationState { get; private set; }

		protected partial class PassOfRegionsEventArgs
		{
			/// <summary>
			/// ForEachRegion sets this after each full pass, so a callback can tell the first pass
			/// from later ones.
			/// </summary>
			public bool secondLoop = false;
		}
		protected partial class CheckNewSizeArgs
		{
			/// <summary>
			/// Screen bounds grown by one pixel in each direction, so a region whose Right or
			/// Bottom equals the screen width or height still passes the check.
			/// </summary>
			private Rectangle _newScreenRect;
		}
		protected partial class FindNameArgs
		{
			/// <summary>
			/// Name being searched for, and the region to skip (the one being renamed); a null
			/// region means every region is checked.
			/// </summary>
			private string _name;
			private TitleRegion _currRegion;
			/// <summary>
			/// Becomes true once a different region with the same name is met.
			/// </summary>
			private bool _nameFound = false;
		}
		protected partial class SelectRegionsArg
		{
			/// <summary>
			/// Selection rectangle; visible regions that intersect it are gathered into
			/// _selectedRegs.
			/// </summary>
			private Rectangle _rect;
			private TitleProjectDesign _project;
			private TitleRegionsCollection _selectedRegs = new TitleRegionsCollection();
		}
		protected partial class FindRegionArgs
		{
			/// <summary>
			/// Hit-test point and the currently selected region to cycle on from; null when the
			/// search should just return the first hit.
			/// </summary>
			private Point _point;
			private TitleRegion _currRegion;
			private TitleRegion _foundRegion;
			/// <summary>
			/// _currFound means the selected region has been passed and contains the point;
			/// _regFound means any region at all contained the point.
			/// </summary>
			private bool _currFound = false;
			private bool _regFound = false;
		}
		protected partial class OnPaintRegionsArgs
		{
			private PaintEventArgs _paintEventArgs;
		}
		public partial class DraftChangedArgs
		{
			private bool _draft;
		}
		private partial class UnDoState
		{
			/// <summary>
			/// Serialized project bytes from SaveToStream; IsDraft compares them by length and by a
			/// hash.
			/// </summary>
			private byte[] _state;
			private string _fileName;
			/// <summary>
			/// Project Draft flag at snapshot time; ParseCommandLine restores it after applying a
			/// restart snapshot.
			/// </summary>
			public bool Draft = true;
			/// <summary>
			/// Whether the script IDE container was the active dock document, and the container's
			/// own saved state, both captured by the State getter.
			/// </summary>
			public bool ideIsActive = false;
			public object ideState = null;
			/// <summary>
			/// Cached hash of _state; zero means it has not been computed yet.
			/// </summary>
			private int _stateHash = 0;
		}
		#endregion fields


		#region project properties overrides
		/// <summary>
		/// These format properties read and write the ProjectConfig singleton instead of base-class
		/// storage.
		/// </summary>
		public override bool Interlaced
		{
			get { return TitleEditorCS.ProjectConfig.Instance.Interlaced; }
			set { TitleEditorCS.ProjectConfig.Instance.Interlaced = value; }
		}
		public override double FrameRate
		{
			get {return TitleEditorCS.ProjectConfig.Instance.FrameRate;}
			set {TitleEditorCS.ProjectConfig.Instance.FrameRate = value;}
		}
		public override ExtendedInterface.TV.EStandard Standard
		{
			get {return TitleEditorCS.ProjectConfig.Instance.Standard;}
			set {TitleEditorCS.ProjectConfig.Instance.Standard = value;}
		}
		public override Size ScreenSize
		{
			get {return TitleEditorCS.ProjectConfig.Instance.ScreenSize;}
			set {TitleEditorCS.ProjectConfig.Instance.ScreenSize = value;}
		}
		/// <summary>
		/// Passes through to the screen control; many editing methods save this value, set it to
		/// false, and restore it in a finally block.
		/// </summary>
		public override bool Preview
		{
			get {return ScreenControl.Preview;}
			set
			{
				ScreenControl.Preview = value;
			}
		}
		public override bool IsDesignMode
		{ get {return true;} }
		#endregion project properties overrides

		#region IUnDoManClient i/f
		/// <summary>
		/// Undo manager callbacks; both cast the opaque states back to UnDoState, so only objects
		/// produced by State may be passed in.
		/// </summary>
		bool IUnDoManClient.IsEqual(object state1, object state2)
		{
			bool b = UnDoState.IsEqual((UnDoState)state1, (UnDoState)state2);
			return b;
		}
		bool IUnDoManClient.IsDraft(object state1, object state2)
		{
			bool b = UnDoState.IsDraft((UnDoState)state1, (UnDoState)state2);
			return b;
		}
		/// <summary>
		/// The undo manager sets this before it applies a state while stepping forward; the State
		/// setter uses it.
		/// </summary>
		bool IUnDoManClient.MoveForward
		{
			set
			{
				_moveForward = value;
			}
		}

		#endregion IUnDoManClient i/f
		/// <summary>
		/// Links the project to its UI: it registers the clipboard formats, creates the undo
		/// manager sized by Config, adds the root node to the tree and subscribes to tree and
		/// ProjectConfig events. The ProjectConfig events are static and Dispose unsubscribes from
		/// them, so a project that is never disposed stays referenced by those events.
		/// </summary>
		public TitleProjectDesign(ScreenControl screenControl,
								   PropertyGrid propertyGrid,
								   TreeViewMS treeView,
								   TitleEditorCS.Scripting.ScriptIDEsContainer scriptIDEs)
		{
			propertyWraper = new PropDispNameWrapper(ProjectConfig.Instance);
			fileCount = 1;
			SelectedRegions = new TitleRegionsCollection();
			regionGuid = Guid.Empty;
			_currentRegionImageIndex = 2;

			// DataFormats.GetFormat registers the name system-wide if it is new, so the same
			// string gives the same format in every process; this lets a restarted instance read a
			// snapshot left by an earlier one.
			clipboardRegionsFormat = DataFormats.GetFormat("BelnoTia.FDTitleDesigner.Regions.{3B262223-5D46-4c70-923E-A696F4AB90C7}");
			clipboardObjectFormat = DataFormats.GetFormat("BelnoTia.FDTitleDesigner.Object.{80B918DF-D64A-42a8-A3E0-C054E934ADC1}");
			clipboardRestartFormat = DataFormats.GetFormat("BelnoTia.FDTitleDesigner.Restart.{878DA993-A21D-4b22-AE83-4744FD8B30C1}");
            clipboardDummyFormat = DataFormats.GetFormat("BelnoTia.FDTitleDesigner.Dummy.{DAA451DB-E557-456C-8BE8-6A7279D82C91}");
			// The undo manager receives this object as its IUnDoManClient and is sized from
			// Config.
			_UnDoMan = new UnDoMan(this, Config.Instance.UnDoCapacity);
			_screenControl = screenControl;
			// ScreenControl is the property over _screenControl, so the field must be assigned
			// before this call.
			ScreenControl.SetProject(this);
			_propertyGrid = propertyGrid;
			_treeView = treeView;
			_scriptIDEsContainer = scriptIDEs;
			TreeNode = new TreeNode();
			TreeNode.Tag = this;
			TreeNode.ImageIndex = 0;
			TreeNode.SelectedImageIndex = 0;
			// The root starts checked; BeforeCheck cancels any user attempt to change it, and
			// AfterCheck forces it back to checked.
			TreeNode.Checked = true;
			_treeView.Nodes.Add(TreeNode);
			_treeView.CheckBoxes = true;
			_treeView.BeforeLabelEdit += new NodeLabelEditEventHandler(_treeView_BeforeLabelEdit);
			_treeView.AfterLabelEdit += new NodeLabelEditEventHandler(_treeView_AfterLabelEdit);
			_treeView.AfterSelect += new TreeViewEventHandler(_treeView_AfterSelect);
			_treeView.DropEvent += _treeView_DropEvent;
			_treeView.TryDropEvent += _treeView_TryDropEvent;
			_treeView.AfterCheck += _treeView_AfterCheck;
			_treeView.BeforeCheck += _treeView_BeforeCheck;

			ProjectConfig.ScreenSizeChangedEvent += ProjectConfig_ScreenSizeChangedEvent;
			ProjectConfig.CheckScreenSizeEvent += ProjectConfig_CheckScreenSizeEvent;
			ProjectConfig.DebugScriptChanged += new EventHandler(ProjectConfig_ScriptDebugChanged);
			// Sets the base property directly, bypassing this class's override, so Preview is not
			// toggled during construction.
			base.DebugScript = Config.Instance.ProjectConfig.DebugScript;

		}

		/// <summary>
		/// Re-reads the flag from Config; assigning through the override pauses preview while the
		/// base applies it.
		/// </summary>
		private void ProjectConfig_ScriptDebugChanged(object sender, EventArgs e)
		{
			DebugScript = Config.Instance.ProjectConfig.DebugScript;
		}

		/// <summary>
		/// The user cannot change the project root's check box.
		/// </summary>
		private void _treeView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
		   if (e.Node.Tag is TitleEditorCS.TitleProjectDesign)
                e.Cancel = true;
		}

		/// <summary>
		/// Only user actions are handled; programmatic Checked changes arrive with
		/// TreeViewAction.Unknown and are ignored, which also keeps the resets below from
		/// recursing.
		/// </summary>
		private void _treeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (e.Action != TreeViewAction.Unknown)
			{
				if (e.Node.Tag is TitleObjectDesign)
				{
					TitleObjectDesign title = (TitleObjectDesign)e.Node.Tag;
					title.Visible = e.Node.Checked;
				}
				else if (e.Node.Tag is TitleRegion)
				{
					TitleRegion region = (TitleRegion)e.Node.Tag;
					// Regions of a scripted title object cannot be hidden from the tree; the box
					// is set back to checked.
					if (region.Parent.ScriptPresent)
						e.Node.Checked = true;
					else
						region.Visible = e.Node.Checked;
				}
				else if (e.Node.Tag is TitleEditorCS.TitleProjectDesign)
				{
					e.Node.Checked = true;
				}
			}
		}
		public ScreenControl ScreenControl
		{
			get {return _screenControl;}
		}

		public Guid RegionGuid
		{
			get {return regionGuid;}
			// Choosing a region type also puts the screen control into new-region mode.
			set
			{
				regionGuid = value;
                ScreenControl.NewRegionAction = true;
			}
		}
		public int CurrentRegionImageIndex
		{
			get { return _currentRegionImageIndex; }
			set { _currentRegionImageIndex = value; }
		}
		/// <summary>
		/// Asks the screen control for the image that matches the class id; an unknown id (-1)
		/// falls back to image 2.
		/// </summary>
		public int FindRegionImageIndexFromClsid(Guid titleClsid)
		{
			int imageIndex = (ScreenControl).FindRegionImageIndexFromClsid(titleClsid);
			if (imageIndex == -1)
				imageIndex = 2;

			return imageIndex;
		}

		public override Size GridSize
		{
			get {return TitleEditorCS.ProjectConfig.Instance.GridSize;}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Unhooks the static ProjectConfig events and releases the undo manager and grid
			// selection only once; exceptions here are swallowed and base cleanup still runs.
			if ( !disposed )
			{
				try
				{
					if (disposing)
					{
						ProjectConfig.ScreenSizeChangedEvent -= ProjectConfig_ScreenSizeChangedEvent;
						ProjectConfig.CheckScreenSizeEvent -= ProjectConfig_CheckScreenSizeEvent;
						ProjectConfig.DebugScriptChanged -= new EventHandler(ProjectConfig_ScriptDebugChanged);
						_UnDoMan.Dispose();
						if (_propertyGrid != null)
							_propertyGrid.SelectedObject = null;
                    }
                }
                catch (System.Exception)
                {
                    // ошибка при очистке из GC
                    // очистку TitleProjectBase будет делать контейнер ScreenControl.TitleDocumentContainer.Project.Dispose()
                }
            }
            base.Dispose(disposing);
        }

        #region project service methods
		public void ClearAll()
		{
			((TitleObjectsCollection)this).Clear();
		}

		/// <summary>
		/// Preview is turned off while the base applies the new value and restored in finally, even
		/// if the setter throws.
		/// </summary>
		public override bool DebugScript
		{
			get	{return base.DebugScript;	}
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
		/// The setter assigns the base first and then copies whatever base.ZOrderIncrement holds
		/// back into ProjectConfig, which the getter reads; ZOrderBase below works the same way.
		/// </summary>
		public override int ZOrderIncrement
		{
			get {return TitleEditorCS.ProjectConfig.Instance.ZOrderIncrement;	}
			set {base.ZOrderIncrement = value;
				TitleEditorCS.ProjectConfig.Instance.ZOrderIncrement = base.ZOrderIncrement;}
		}
		public override int ZOrderBase
		{
			get {return TitleEditorCS.ProjectConfig.Instance.ZOrderBase;	}
			set {base.ZOrderBase = value;
				TitleEditorCS.ProjectConfig.Instance.ZOrderBase = base.ZOrderBase;}
		}
        #endregion project service methods

        /// <summary>
        /// Returns true on success. On any failure the project is replaced by a fresh New() project
        /// and false is returned; a ProcessedException skips the error dialog. Undo history is
        /// reset both before loading and in finally, so the load itself is never an undoable step.
        /// </summary>
        public bool LoadFromFile(string fileName)
		{
			ScreenControl.Preview = false;
			System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			// BeginSerialize also freezes tree redrawing; EndSerialize in finally resumes it and
			// refreshes the grid.
			BeginSerialize();
			try
			{
 				ReInit();
				_UnDoMan.Reset();
				// Every serialization path in this class sets this static before touching a
				// stream, and clipboard and undo data use an empty string.
				TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;
				using (FileStream stream = System.IO.File.OpenRead(fileName))
				{
					LoadFromStream(stream, 0);
				}
				FileName = fileName;
				// Starts the engine only if some title object has a script (see StartStopEngine).
				StartStopEngine(true);
				TreeNode.Text = Path.GetFileNameWithoutExtension(FileName);
				TreeNode.ExpandAll();
				// The last title object becomes current, so new regions go there.
				if (Count > 0)
					_currTitleObject = (TitleObjectDesign)Items[Count-1];
				Draft = false;

				// Shows a dialog listing license plugins when any title object names one.
				ShowLicenseList();
				return true;
			}
			catch (ProcessedException)
			{ New(); }
			catch (Exception e)
			{
				Error.Show(e);
				New();
			}
			finally
			{
				EndSerialize();
				System.Windows.Forms.Cursor.Current = oldCursor;
				_UnDoMan.Reset();
			}
			// Reached only after a failure, once New() has run.
			Draft = false;
			return false;

		}
		/// <summary>
		/// Serializes into memory first and creates the file only afterwards, so a serialization
		/// error leaves an existing file untouched. FileName is switched to the target up front and
		/// put back if anything fails.
		/// </summary>
		public void SaveToFile(string fileName)
		{
			System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			string saveFileName = FileName;
			try
			{
				TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;
				FileName = fileName;
				byte[] resultBuffer = null;
				using (MemoryStream stream = new MemoryStream())
				{
					SaveToStream(stream, true, fileName);
					resultBuffer = stream.ToArray();
				}
				using (FileStream stream = System.IO.File.Create(fileName))
				{
					stream.Write(resultBuffer, 0, resultBuffer.Length);
				}
				TreeNode.Text = Path.GetFileNameWithoutExtension(FileName);
				TreeNode.ExpandAll();
				// Runs only after a successful write, before Draft is cleared.
				_UnDoMan.FixState();
				Draft = false;
			}
			catch (ProcessedException) {FileName = saveFileName;}
			catch (Exception ex)
			{
				Error.Show(ex, Resources.ErrorWritingFile);
				FileName = saveFileName;
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = oldCursor;
			}
		}

		/// <summary>
		/// Writes one title object as a template file; failures show an error and are not rethrown,
		/// and the cursor is restored in both the inner and outer finally blocks.
		/// </summary>
		internal void ExportTemplate(TitleObjectDesign titleObject, string fileName, DrasaNor.RenroNorFullCert fullCert, bool saveScriptProperty)
		{
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				using (FileStream fstream = File.Create(fileName))
				{
					try
					{
						TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;
						TitleObjectDesign.SerializeTemplate(fstream, titleObject,fullCert, saveScriptProperty);
					}
					finally
					{Cursor.Current = oldCursor;}
				}
			}
			catch (ProcessedException) {}
			catch (Exception e)
			{
				Error.Show(e, Resources.ErrorWritingFile);
			}
			finally
			{Cursor.Current = oldCursor;}
		}

		/// <summary>
		/// Reads a title object from a file, appends it as the current object and selects it in the
		/// grid and tree; returns false if nothing was read or on error.
		/// </summary>
		internal bool ImportTemplateFromFile(string fileName)
		{
			ScreenControl.Preview = false;
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			BeginSerialize();
			try
			{
				TitleObjectDesign titleObject = null;
				using (FileStream stream = System.IO.File.OpenRead(fileName))
				{
					titleObject = (TitleObjectDesign)DeserializeList(stream, fileName);
				}
				if (titleObject == null) return false;
				// When the project holds only a single title object with no regions, that
				// placeholder is removed and disposed so the import does not leave an empty object
				// behind.
				if (Items.Count == 1 && Items[0].Items.Count == 0)
				{
					TitleObjectBase item = Items[0];
					Items.RemoveAt(0);
					item.Dispose();
					_currTitleObject = null;
				}

				this._currTitleObject = titleObject;
				Add(_currTitleObject);
				// Clears the region selection before the grid is pointed at the new object's
				// wrapper.
				OnSelChanged((TitleRegion) null);
				_propertyGrid.SelectedObject = _currTitleObject.propertyWrapper;
				_propertyGrid.ExpandAllGridItems();
				StartStopEngine(true);

				this._treeView.SelectedNodes = new ArrayList(new TreeNode[]{_currTitleObject.TreeNode});
				_currTitleObject.TreeNode.EnsureVisible();
				_currTitleObject.TreeNode.ExpandAll();
                ShowLicenseList();
				return true;
			}
			catch (ProcessedException) {}
			catch (Exception ex)
			{
				Error.Show(ex, Resources.ScriptLoadErrorCaption);
			}
			finally
			{
				EndSerialize();
				Cursor.Current = oldCursor;
			}
			return false;
		}
		/// <summary>
		/// Script names match when they are equal ignoring case, or when both have the same length,
		/// both start with "ts", a digit and "_", and agree after those four characters. Example:
		/// "TS1_Clock" and "ts2_clock" match; "ts1_clock" and "ts1_clocks" do not.
		/// </summary>
		bool IsMatchingNames(string n1, string n2)
		{
			// The length check comes first so that n[2] and n[3] lie inside the string.
			bool isStartWithTS(string n) { return n.Length >= "ts1_".Length && n.ToLower().StartsWith("ts") && Char.IsDigit(n[2]) && n[3] == '_'; }
			if (string.Compare(n1,n2,true) == 0) return true;
			n1 = n1.ToLower();
			n2 = n2.ToLower();
			return (n1.Length == n2.Length && isStartWithTS(n1) && isStartWithTS(n2) &&
				string.Compare(n1, "ts1_".Length, n2, "ts1_".Length, n1.Length - "ts1_".Length, true) == 0);
		}


		/// <summary>
		/// Replaces the current scripted object's script with the one from a file. The loaded
		/// object must have the same region count and a matching script name (see IsMatchingNames),
		/// otherwise an ApplicationException is shown. The loaded object only supplies its script
		/// and is disposed either way.
		/// </summary>
		internal bool UpdateScriptFromFile(string fileName)
		{
			if (_currTitleObject == null || !_currTitleObject.ScriptPresent) return false;
			ScreenControl.Preview = false;
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			BeginSerialize();
			TitleObjectDesign titleObject = null;
			try
			{
				using (FileStream stream = System.IO.File.OpenRead(fileName))
				{
					titleObject = (TitleObjectDesign)DeserializeList(stream, fileName);
				}
				if (titleObject == null) return false;
				if (_currTitleObject.Count != titleObject.Count)
					throw new ApplicationException(Resources.ScriptUpdateError + Resources.ScriptUpdateErrorCount);
				if (!IsMatchingNames(_currTitleObject.ScriptCodeInfo.ScriptCert.ScriptName, titleObject.ScriptCodeInfo.ScriptCert.ScriptName))
					throw new ApplicationException(Resources.ScriptUpdateError + string.Format(Resources.ScriptUpdateErrorName, this._currTitleObject.ScriptCodeInfo.ScriptCert.ScriptName, titleObject.ScriptCodeInfo.ScriptCert.ScriptName));

				_currTitleObject.CopyScript(titleObject);
				// Nulled after Dispose so that the finally block does not dispose it a second
				// time.
				titleObject.Dispose();
				titleObject = null;

				OnSelChanged((TitleRegion) null);
				_propertyGrid.SelectedObject = _currTitleObject.propertyWrapper;
				_propertyGrid.ExpandAllGridItems();
				StartStopEngine(true);
				_treeView.SelectedNodes = new ArrayList(new TreeNode[]{_currTitleObject.TreeNode});
				_currTitleObject.TreeNode.EnsureVisible();
				_currTitleObject.TreeNode.ExpandAll();
                ShowLicenseList();
				return true;
			}
			catch (ProcessedException) {}
			catch (Exception ex)
			{
				Error.Show(ex, Resources.ScriptUpdateErrorCaption);
			}
			finally
			{
				if (titleObject != null) titleObject.Dispose();
				EndSerialize();
				Cursor.Current = oldCursor;
			}

			return false;
		}

        private void ShowLicenseList()
        {
            // An empty list means no dialog.
            string llist = GetLicenseList();
            if (string.IsNullOrEmpty(llist))
                return;
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(Resources.LicenseFormat);
            sb.AppendLine(llist);
            MessageBox.Show(sb.ToString(), Resources.LicenseCaption);
        }

		/// <summary>
		/// Overload with no destination file name, used by clipboard paste.
		/// </summary>
		public TitleRegionsCollection DeserializeList(Stream stream)
		{
			return DeserializeList(stream, string.Empty);
		}

		/// <summary>
		/// Returns the deserialized title object typed as a region collection, and callers cast it
		/// to TitleObjectDesign; a null destination name becomes an empty string.
		/// </summary>
		public TitleRegionsCollection DeserializeList(Stream stream, string destinationFileName)
		{
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			if (destinationFileName == null) destinationFileName = string.Empty;
			BeginSerialize();
			try
			{
				TitleProperties.TitlePropertySpecFileName.DestinationFileName = destinationFileName;
				return TitleObjectDesign.DeserializeList(this, stream);
			}
			finally
			{
				EndSerialize();
				Cursor.Current = oldCursor;
			}
		}

		/// <summary>
		/// Writes a region list, or a whole title object passed as its region collection, to the
		/// stream; unlike DeserializeList it does not call BeginSerialize.
		/// </summary>
		public void SerializeList(Stream stream, TitleRegionsCollection regions)
		{
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				TitleProperties.TitlePropertySpecFileName.DestinationFileName = string.Empty;
				TitleObjectDesign.SerializeList(stream, regions, null, true);
			}

			finally
			{
				Cursor.Current = oldCursor;
			}
		}

		/// <summary>
		/// Ignored during serialization; EndSerialize calls it afterwards. It may be called from
		/// any thread, because the work is marshalled to the UI thread with BeginInvoke when
		/// needed. While regions are being dragged, only the canvas is invalidated and the grid
		/// refresh and immediate update are skipped.
		/// </summary>
		public void OnRefreshInfo()
		{
			if( Serializing) return;
			Action action = () =>
			{
				ScreenControl.InvalidateRedraw();
				if( !ScreenControl.DruggingRegions)
				{
					RefreshInfo();
					if (!ScreenControl.Preview)
						ScreenControl.Update();
				}
			};
			if (ScreenControl.InvokeRequired)
				ScreenControl.BeginInvoke(action);
			else
				action();
		}
		/// <summary>
		/// Same as the parameterless version, but it invalidates only rc and always runs on the
		/// calling thread.
		/// </summary>
		public void OnRefreshInfo(Rectangle rc)
		{
			if( Serializing) return;
			ScreenControl.InvalidateRedraw(rc);
			if( !ScreenControl.DruggingRegions)
			{
				RefreshInfo();
				if (!ScreenControl.Preview)
					ScreenControl.Update();
			}
		}

		protected partial class PassOfRegionsEventArgs : EventArgs
		{
			public PassOfRegionsEventArgs() {;}
}
		/// <summary>
		/// The callback returns true to go on to the next region and false to stop the walk.
		/// </summary>
		protected delegate bool PassOfRegionHandle(PassOfRegionsEventArgs e, TitleRegion region);  //иначе ошибка вызова событий

		/// <summary>
		/// Visits every region of every title object in order and calls callback until it returns
		/// false. When loop is true the walk restarts with arg.secondLoop set and repeats until a
		/// callback stops it; a project with no regions ends after one pass because regionsCount
		/// stays zero.
		/// </summary>
		protected void ForEachRegion(PassOfRegionHandle callback, PassOfRegionsEventArgs arg, bool loop)
		{
			bool Canceled = false;
			int regionsCount = 0;
			do
			{
				foreach (TitleObjectBase titleObject in Items)
				{
					TitleObjectDesign tod = (TitleObjectDesign)titleObject;
					foreach(TitleRegionBase titleRegion in tod)
					{
						TitleRegion tr = (TitleRegion)titleRegion;
						regionsCount++;
						Canceled = !callback(arg, tr);
						if (Canceled)
						{
							loop = false;
							break;
						}
					}
					if (Canceled)
						break;
				}
  				arg.secondLoop = true; //инициаллизировать для второго прохода
			} while (loop && regionsCount != 0);
		}

		protected partial class CheckNewSizeArgs : PassOfRegionsEventArgs
		{
			/// <summary>
			/// Example: a new size of 720x576 gives the rectangle (0,0,721,577), so Contains
			/// accepts x from 0 to 720 and y from 0 to 576.
			/// </summary>
			public CheckNewSizeArgs(Size newSize)
			{
				_newScreenRect = new Rectangle(new Point(0,0), newSize + new Size(1,1));
			}
			/// <summary>
			/// Throws instead of returning false, so the first region outside the new screen aborts
			/// the whole check with a localized message.
			/// </summary>
			public static bool OnCheckNewSize(PassOfRegionsEventArgs e, TitleRegion region)
			{
				CheckNewSizeArgs ce = e as CheckNewSizeArgs;
				Rectangle rcRegion = region.Rect;
				if (!ce._newScreenRect.Contains(rcRegion.Location) || !ce._newScreenRect.Contains(rcRegion.Right, rcRegion.Bottom))
					throw new ApplicationException(ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(TitleProjectDesign), "ErrorSetTVStardard"));

				return true;
			}
		}
	
		protected partial class FindNameArgs : PassOfRegionsEventArgs
		{
			public bool NameFound {get {return _nameFound;}}
			public FindNameArgs(string name, TitleRegion reg)
			{
				_name = name;
				_currRegion = reg;
			}
			/// <summary>
			/// Stops at the first other region with the same name, compared case-sensitively; the
			/// region being renamed is skipped, so keeping its own name is allowed.
			/// </summary>
			public static bool OnFindName(PassOfRegionsEventArgs e, TitleRegion region)
			{
				FindNameArgs fe = e as FindNameArgs;
				if (region.Name == fe._name)
				{
					if (fe._currRegion == null || region != fe._currRegion)
					{
						fe._nameFound = true;
						return false;				  //break
					}
				}
				return true;							//next region
			}
		}

		protected partial class SelectRegionsArg : PassOfRegionsEventArgs
		{
			private Rectangle Rect{get {return _rect;}}
			private TitleProjectDesign Project{get {return _project;}}
			public TitleRegionsCollection SelectedRegs{get {return _selectedRegs;}}
			public SelectRegionsArg(TitleProjectDesign project, Rectangle rc)
			{
				_selectedRegs = new TitleRegionsCollection();
				_project = project;
				_rect = rc;
			}
			/// <summary>
			/// Never stops early, so every visible region that touches the rectangle is collected.
			/// </summary>
			public static bool OnSelectRegions(PassOfRegionsEventArgs e, TitleRegion region)
			{
				SelectRegionsArg se = (SelectRegionsArg)e;
				if (region.IsVisible())
				if (se.Rect.IntersectsWith(region.Rect))
				{
					se.SelectedRegs.Add(region);
				}
				return true;
			}
		}

		protected partial class FindRegionArgs : PassOfRegionsEventArgs
		{
			public TitleRegion foundRegion{get {return _foundRegion;}}
			public FindRegionArgs(Point pt, TitleRegion reg)
			{
				_point = pt;
				_currRegion = reg;
			}
			public static bool OnFindRegion(PassOfRegionsEventArgs e, TitleRegion region)
/*        _currRegion == null                       _currRegion = SelectedRegion
 *fisrtLoop: _fRegFound == false;      (!secondLoop) (!_currFound && !_regFound) == false; step OK;     (!_currFound && !_regFound) ==true; step OK
 *           _foundRegion = last that contains point   _foundRegion = next after cur that contains point, break;               clear _foundRegion, break
 *secondLoop: _foundRgion = last that contains pt
 */
			{
				// With no current region, the first region in visiting order that contains the
				// point is returned. Example with regions A, B and C all under the point: if B is
				// selected, the first pass marks B and returns C; if C is selected, the first pass
				// ends without a hit and the second returns A, giving the cycle A, B, C, A.
				FindRegionArgs fe = e as FindRegionArgs;
				// On a later pass, if no region contained the point during the first, the search
				// stops at once, so ForEachRegion's loop ends with no result.
				if (fe.secondLoop && !fe._currFound && !fe._regFound) return false;
				if (region.Contains(fe._point))
				{
					fe._regFound = true;
					if (fe._currRegion != null)
					{
						if (fe._currFound)             //2-ой path _currFound false
						{
							fe._foundRegion = region;  //а _foundRegion = null
							return false;
						}
						if (region == fe._currRegion)
							fe._currFound = true;
						else
							if (fe.secondLoop)			//2-ой path _currFound true
						{
							fe._foundRegion = region;
							return false;
						}
					}
					else
					{
						fe._foundRegion = region;
						return false;
					}
				}
				return true;
			}
		}
		protected partial class OnPaintRegionsArgs : PassOfRegionsEventArgs
		{
			public OnPaintRegionsArgs(PaintEventArgs e)
			{
				_paintEventArgs = e;
			}
			/// <summary>
			/// Only regions whose bounds intersect the invalidated clip area are repainted, in
			/// title-object then region order.
			/// </summary>
			public static bool OnPaintRegion(PassOfRegionsEventArgs e, TitleRegion region)
			{
				PaintEventArgs pe = ((OnPaintRegionsArgs)e)._paintEventArgs;
				if (pe.ClipRectangle.IntersectsWith(region.Rect))
				{
					region.OnPaint(pe);
				}
				return true;
			}
		}

		/// <summary>
		/// Called before a screen-size change is accepted; the exception from OnCheckNewSize
		/// propagates out of ForEachRegion to the caller.
		/// </summary>
		protected void CheckNewScreenSize(Size newSize)
		{
			CheckNewSizeArgs ce = new CheckNewSizeArgs(newSize);
			ForEachRegion(new PassOfRegionHandle(CheckNewSizeArgs.OnCheckNewSize), ce, false);
		}

		/// <summary>
		/// True when no region other than region has this name; region may be null to check them
		/// all.
		/// </summary>
		public override bool IsUniqueName(string name, TitleRegionBase region)
		{
			FindNameArgs fe = new FindNameArgs(name, (TitleRegion)region);
			ForEachRegion(new PassOfRegionHandle(FindNameArgs.OnFindName), fe, false);
			return !fe.NameFound;
		}

		/// <summary>
		/// Mirrors a region selection into the grid and tree. With regions, the grid shows all
		/// their property bags, the tree selects their nodes, and the parent with the highest index
		/// becomes current; for example, regions in objects 0 and 2 make object 2 current. With
		/// none, the grid shows the project settings and the tree selects its first root node.
		/// </summary>
		private void UpdateSelection(TitleRegionsCollection regions)
		{
			ArrayList nodes = new ArrayList();
			if (regions.Count != 0)
			{
				ArrayList proprs = new ArrayList(regions.Count);
				int lastObjectIndex = -1;
				foreach(TitleRegion region in regions)
				{
					proprs.Add(region.PropertyBag);
					nodes.Add(region.TreeNode);
					int objectIndex = IndexOf(region.Parent);
					lastObjectIndex = Math.Max(objectIndex, lastObjectIndex);
				}
				if (lastObjectIndex != -1)
					_currTitleObject = (TitleObjectDesign)Items[lastObjectIndex];
				_propertyGrid.SelectedObjects = proprs.ToArray();
			}
			else
			{
				_propertyGrid.SelectedObject = propertyWraper;
				nodes.Add(_treeView.Nodes[0]);
			}
			_treeView.SelectedNodes = nodes;
			ScreenControl.InvalidateRedraw();
		}

		public void SelectRegionsFromRectangle(Rectangle rc)
		{
			SelectRegionsArg se = new SelectRegionsArg(this, rc);
			ForEachRegion(new PassOfRegionHandle(SelectRegionsArg.OnSelectRegions), se, false);
			OnSelChanged(se.SelectedRegs);
		}

		/// <summary>
		/// Cycles through overlapping regions under the point: with exactly one region selected,
		/// the search starts after it and wraps around; otherwise the first hit is returned.
		/// Returns null if no region contains the point.
		/// </summary>
		public TitleRegion FindNextRegionFromPoint(Point pt)
		{
			FindRegionArgs fe = null;
			if (SelectedRegions.Count == 1 )
			{
				fe = new FindRegionArgs(pt, (TitleRegion)SelectedRegions[0]);
			}
			else
			{
				fe = new FindRegionArgs(pt, null);
			}
			ForEachRegion(new PassOfRegionHandle(FindRegionArgs.OnFindRegion), fe, true);
			return fe.foundRegion;
		}
		/// <summary>
		/// Keeps the single selected region if it is under the point, so clicking it does not
		/// switch to another overlapping region.
		/// </summary>
		public TitleRegion FindFirstRegionFromPoint(Point pt)
		{
			if (SelectedRegions.Count == 1)
				if (SelectedRegions[0] is TitleRegion && ((TitleRegion)SelectedRegions[0]).Contains(pt))
					return ((TitleRegion)SelectedRegions[0]);
			FindRegionArgs fe = new FindRegionArgs(pt, null);
			ForEachRegion(new PassOfRegionHandle(FindRegionArgs.OnFindRegion), fe, false);
			return fe.foundRegion;
		}

		// чтобы не изменилось состояние selecting из обработчика событий от TreeView, когда мы устанавливаем выделение из кода
		bool selecting
		{
			get
			{
				// The flag is stored on the TreeViewMS that owns the root node, so it is shared
				// with the tree control; any failure, such as a node not yet in a tree, reads as
				// false, and writes are dropped.
				try
				{
					TreeViewMS tree = (TreeViewMS)TreeNode.TreeView;
					return tree.Selecting;
				}
				catch {}
				return false;
			}
			set
			{
				try
				{
					TreeViewMS tree = (TreeViewMS)TreeNode.TreeView;
					tree.Selecting = value;
				}
				catch {}
			}
		}

		/// <summary>
		/// Selects what a tree node stands for: a region (also marked on screen), a title object,
		/// or, for null or any other tag, the project; _currTitleObject follows. Old regions are
		/// unmarked before SelectedRegions is cleared, and UpdateSelection runs before the tree is
		/// set to the exact node.
		/// </summary>
		public void OnSelChanged(TreeNode node)
		{
			selecting = true;					// Мы выделяем узлы -> TreeView_Select будет автоматически вызываться

			TitleRegion.Select(SelectedRegions, false);
			SelectedRegions.Clear();

			if (node == null)
				node = TreeNode;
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
				TitleObjectDesign to = (TitleObjectDesign)node.Tag;
				_currTitleObject = to;
				_propertyGrid.SelectedObject = to.propertyWrapper;
				_propertyGrid.ExpandAllGridItems();
			}
			else
			{
				if (Items.Count != 0)
					_currTitleObject = (TitleObjectDesign)Items[0];
				_propertyGrid.SelectedObject = propertyWraper;
				node = TreeNode;
			}
			UpdateSelection(SelectedRegions);
			_treeView.SelectedNodes = new ArrayList(new TreeNode[]{node});
			node.EnsureVisible();
			ScreenControl.InvalidateRedraw();
			selecting = false;
		}
		/// <summary>
		/// Replaces the selection with one region, or clears it for null; the region's parent
		/// becomes current and its node is scrolled into view.
		/// </summary>
		public void OnSelChanged(TitleRegion region)
		{
			selecting = true;							// Мы выделяем узлы -> TreeView_Select будет автоматически вызываться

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
		/// Passing SelectedRegions itself skips the clear-and-copy, which would otherwise empty the
		/// source before AddRange reads it; SelectAll depends on this.
		/// </summary>
		public void OnSelChanged(TitleRegionsCollection regions)
		{
			selecting = true;									// Мы выделяем узлы -> TreeView_Select будет автоматически вызываться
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
		/// Adds a region without dropping the others; null and already-selected regions are
		/// ignored.
		/// </summary>
		public void OnAddSelection(TitleRegion region)
		{
			selecting = true;									// Мы выделяем узлы -> TreeView_Select будет автоматически вызываться
			if (region != null && !SelectedRegions.Contains(region))
			{
				SelectedRegions.Add(region);
				TitleRegion.Select(SelectedRegions, true);
				region.TreeNode.EnsureVisible();
				UpdateSelection(SelectedRegions);
			}
			selecting = false;
		}

		public void OnRemoveSelection(TitleRegion region)
		{
			selecting = true;									// Мы выделяем узлы -> TreeView_Select будет автоматически вызываться
			if (region != null && SelectedRegions.Contains(region))
			{
				// Every region is unmarked first and the remaining ones are marked again, so the
				// removed region ends up unmarked.
				TitleRegion.Select(SelectedRegions, false);
				SelectedRegions.Remove(region);
				TitleRegion.Select(SelectedRegions, true);
				UpdateSelection(SelectedRegions);
			}
			selecting = false;
		}

		/// <summary>
		/// Adds the region if it is not selected and removes it if it is; ignores null.
		/// </summary>
		public void OnToggleSelection(TitleRegion region)
		{
			selecting = true;									// Мы выделяем узлы -> TreeView_Select будет автоматически вызываться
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
		/// Entry point for selection made in the tree, through _treeView_AfterSelect, and ignored
		/// while code sets the selection itself. Unlike OnSelChanged it changes neither the tree
		/// nor _currTitleObject.
		/// </summary>
		public void SelectRegions(TitleRegionsCollection regions)
		{
			if (selecting)
				return;
			if (regions == null || regions.Count == 0)
			{
				SelectProject();
			}
			else
			{
				TitleRegion.Select(SelectedRegions, false);
				SelectedRegions.Clear();
				SelectedRegions.AddRange(regions);
				TitleRegion.Select(SelectedRegions, true);
				ArrayList proprs = new ArrayList(regions.Count);
				foreach(TitleRegion region in regions)
				{
					proprs.Add(region.PropertyBag);
				}
				_propertyGrid.SelectedObjects = (object[]) proprs.ToArray();
				ScreenControl.InvalidateRedraw();
			}
		}
		/// <summary>
		/// Clears the region selection, shows every object's wrapper in the grid and makes the last
		/// object in the list current.
		/// </summary>
		public void SelectObjects(TitleObjectsCollection objs)
		{
			if (selecting)
				return;
			if (objs == null || objs.Count == 0)
			{
				SelectProject();
			}
			else
			{
				TitleRegion.Select(SelectedRegions, false);
				SelectedRegions.Clear();
				ArrayList proprs = new ArrayList(objs.Count);
				foreach(TitleObjectDesign tod in objs)
				{
					proprs.Add(tod.propertyWrapper);
				}
				_currTitleObject = (TitleObjectDesign)objs[objs.Count-1];
				_propertyGrid.SelectedObjects = (object[]) proprs.ToArray();
				_propertyGrid.ExpandAllGridItems();
				ScreenControl.InvalidateRedraw();
			}
		}

		/// <summary>
		/// With the project selected, the first title object, if any, becomes current.
		/// </summary>
		public void SelectProject()
		{
			if (selecting)
				return;
			TitleRegion.Select(SelectedRegions, false);
			SelectedRegions.Clear();
			_propertyGrid.SelectedObject = propertyWraper;
			if (Items.Count != 0)
				_currTitleObject = (TitleObjectDesign)Items[0];
			ScreenControl.InvalidateRedraw();
		}

		//********************************************************************************************************
		public override void Clear()
		{
			// selecting stays true while the tree and collections are emptied, so tree selection
			// events are ignored; UpdateSelection then shows the project settings.
			selecting = true;
			try
			{
				_currTitleObject = null;
				TreeNode.Nodes.Clear();
				_treeView.SelectedNode = _treeView.Nodes[0];
				_propertyGrid.SelectedObject = propertyWraper;
				SelectedRegions.Clear();
				base.Clear();
				UpdateSelection(SelectedRegions);
			}
			finally
			{
				selecting = false;
			}
		}
		/// <summary>
		/// Detaches a region from its parent object and from the parent's tree node, disposes it
		/// and makes the last title object current; errors are shown, not thrown.
		/// </summary>
		protected void Remove(TitleRegion reg)
		{
			try
			{
				TitleObjectDesign titleObject = reg.Parent;
				titleObject.Remove(reg);
				titleObject.TreeNode.Nodes.Remove(reg.TreeNode);
				reg.Dispose();
				_currTitleObject = (TitleObjectDesign)Items[Items.Count-1];

			}
			catch (Exception e)
			{
				Error.Show(e);
			}
		}

		/// <summary>
		/// Moves a region into target at index with preview off, then restores preview and
		/// refreshes the grid even when SetParent fails.
		/// </summary>
		public void MoveTo(TitleRegion reg, TitleObjectDesign target, int index)
		{
			selecting = true;
			bool prev = ScreenControl.Preview;
			ScreenControl.Preview = false;
			try
			{
				reg.SetParent(target, index);
				_currTitleObject = target;
			}
			catch(Exception e)
			{
				Error.Show(e, "MoveTo");
			}
			finally
			{
				selecting = false;
				ScreenControl.Preview = prev;
				RefreshInfo();
			}
		}

		/// <summary>
		/// Deletes the selected regions, or the current title object if none are selected. Does
		/// nothing during a modification or while the property grid or script IDE has focus. A
		/// read-only script in any selected region blocks the region delete; the last remaining
		/// title object is never deleted, and forceDelObject skips the confirmation.
		/// </summary>
		public void DeleteSelected(bool forceDelObject)
		{
			if (ModificationState)
				return;
			if (_propertyGrid.ContainsFocus || _scriptIDEsContainer.ContainsFocus)
				return;

			bool oldpreview = ScreenControl.Preview;
			if (oldpreview == true)
				ScreenControl.Preview = false;

			selecting = true;
			try
			{
				if (SelectedRegions != null && SelectedRegions.Count > 0)
				{
					if (IsReadOnlyScriptPresent()) return;
					foreach(TitleRegion region in SelectedRegions)
					{
						Remove(region);
					}
					_treeView.SelectedNode = TreeNode;
					_propertyGrid.SelectedObject = propertyWraper;
					SelectedRegions.Clear();
					UpdateSelection(SelectedRegions);
				}
				else if (_currTitleObject != null)
				{
					if (Items.Count <= 1)										//если книга одна, то удалять нельзя
						return;
					bool delete = true;
					if (!forceDelObject)
					{
						string question = string.Format(Resources.DeleteObjQwestion, _currTitleObject.Name);
						delete = DialogResult.Yes == System.Windows.Forms.MessageBox.Show(question, "FDTitleDesigner", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					}
					if (delete)
					{
						Items.Remove(_currTitleObject);
						_currTitleObject.Dispose();
						// The last object becomes current; at least one is left because of the
						// count check above.
						_currTitleObject = (TitleObjectDesign)Items[Items.Count-1];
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
				ScreenControl.Preview = oldpreview;
			}
		}

		/// <summary>
		/// Adds each visible region that is not already selected, and never stops the walk.
		/// </summary>
		protected bool OnSelectAll(PassOfRegionsEventArgs arg, TitleRegion reg)
		{
			if (reg.IsVisible() && !SelectedRegions.Contains(reg))
				SelectedRegions.Add(reg);
			return true;
		}
		/// <summary>
		/// Fills SelectedRegions directly and then passes that same collection to OnSelChanged,
		/// which only marks and publishes it.
		/// </summary>
		public void SelectAll()
		{
			TitleRegion.Select(SelectedRegions, false);
			SelectedRegions.Clear();
			ForEachRegion(new PassOfRegionHandle(OnSelectAll), new PassOfRegionsEventArgs(), false);
			OnSelChanged(SelectedRegions);
		}
		/// <summary>
		/// True when no title object has regions; a project made only of empty title objects counts
		/// as empty.
		/// </summary>
		public bool IsEmpty()
		{
			foreach(TitleObjectDesign titleObj in this)
			{
				if (titleObj.Count > 0)
					return false;
			}
			return true;
		}
		[Browsable(false)]
		public MainForm.UIFlags UIFlags
		{
			get
			{
				// Builds the mask of enabled commands for the main form from the clipboard
				// content, selection, read-only scripts and undo history; clipboard errors just
				// leave paste off.
				MainForm.UIFlags flags = MainForm.UIFlags.none;
				try
				{
					IDataObject data = Clipboard.GetDataObject();
					flags = (data.GetDataPresent(clipboardRegionsFormat.Name) || data.GetDataPresent(clipboardObjectFormat.Name) ? MainForm.UIFlags.paste : MainForm.UIFlags.none);
				}
				catch {}
				bool obRO = IsReadOnlyScriptPresent();

				// Cutting regions is blocked by a read-only script; cutting a title object needs
				// at least two objects so that one remains.
				if (SelectedRegions.Count != 0)
				{
					flags |= MainForm.UIFlags.copy;
					flags |= (obRO ? 0 : MainForm.UIFlags.cut);
				}
				else if (IsTitleObjectSelectedWithoutTask())
				{
					flags |= MainForm.UIFlags.copy;
					flags |= (Items.Count <= 1 ? 0 : MainForm.UIFlags.cut);
				}
				flags |= (SelectedRegions.Count == 0 || _propertyGrid.ContainsFocus || obRO ? 0 : MainForm.UIFlags.delete);
				flags |= (Draft ? MainForm.UIFlags.draft : 0);
				// For one selected region, up and down are enabled when it can move within its
				// object or into the neighbouring object. Regions of an encrypted-script object
				// move only inside it, and an encrypted neighbour is not a target. Example: the
				// first region of object 1, with object 0 unencrypted, enables up.
				if (SelectedRegions.Count == 1 && Count > 0)
				{
					TitleRegion region = (TitleRegion)SelectedRegions[0];
					int regionIndex = region.Parent.IndexOf(region);
					if (region.Parent.IsEncryptedScript)
					{
						if (regionIndex > 0)
							flags |= MainForm.UIFlags.up;
						if (regionIndex < region.Parent.Count - 1)
							flags |= MainForm.UIFlags.down;
					}
					else
					{
						int titleIndex = Items.IndexOf(region.Parent);
						if (regionIndex > 0 || titleIndex > 0 && !Items[titleIndex-1].IsEncryptedScript)
							flags |= MainForm.UIFlags.up;
						if (regionIndex < region.Parent.Count - 1 || titleIndex < Items.Count - 1 && !Items[titleIndex+1].IsEncryptedScript)
							flags |= MainForm.UIFlags.down;
					}
				}
				else
				{
					// When no single region is selected, one selected title-object node enables
					// object delete (if another object exists) and moves by its position among the
					// objects.
					ArrayList selectedNodes = _treeView.SelectedNodes;
					if (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign)
					{
						flags |= (Count > 1 && !_propertyGrid.ContainsFocus ? MainForm.UIFlags.deleteObject : 0);
						TitleObjectDesign title = (TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag;
    					int titleIndex = IndexOf(title);
						if (titleIndex > 0)
							flags |= MainForm.UIFlags.up;
						if (titleIndex < Count - 1)
							flags |= MainForm.UIFlags.down;
					}
				}
				// The empty flag is set when the project has at least one region, that is, when
				// IsEmpty returns false.
				flags |= (IsEmpty() ? 0 : MainForm.UIFlags.empty);
				flags |= (_UnDoMan.CanBackward() ? MainForm.UIFlags.canBwd : 0);
				flags |= (_UnDoMan.CanForward() ? MainForm.UIFlags.canFwd : 0);
				flags |= (IsTitleObjectSelected() ? MainForm.UIFlags.titleSel : 0);
				return flags;
			}
		}

		/// <summary>
		/// True if any selected region belongs to a title object whose script is present and
		/// read-only.
		/// </summary>
		bool IsReadOnlyScriptPresent()
		{
			bool obRO = false;
			if (SelectedRegions != null && SelectedRegions.Count > 0)
			{
				foreach(TitleRegion region in SelectedRegions)
				{
					if (region.Parent.ScriptPresent && region.Parent.ScriptCode.ReadOnly)
					{
						obRO = true;
						break;
					}
				}
			}
			return obRO;
		}

		/// <summary>
		/// Copies the selected regions, or the whole current title object if none are selected, to
		/// the clipboard twice: as raw bytes under a private format, whose choice tells OnPaste
		/// which kind it is, and as text read from the same bytes. Returns false after showing the
		/// error if serialization fails.
		/// </summary>
		public bool OnCopy()
		{
			try
			{
				MemoryStream o1 = new MemoryStream();
				bool isObject = false;
				TitleProperties.TitlePropertySpecFileName.DestinationFileName = "";
				if (SelectedRegions != null && SelectedRegions.Count > 0)
				{
					SerializeList(o1, SelectedRegions);
				}
				else if (_currTitleObject != null)
				{
					SerializeList(o1, _currTitleObject);							//сериализовали объект в memoryStream
					isObject = true;
				}
				o1.Flush();
				o1.Close();
				
				byte[] buf = o1.ToArray();
				// ToArray still works after the stream is closed, so a fresh read-only stream is
				// built over the buffer to read the text copy.
				o1 = new MemoryStream(buf, false);
				string data;
				using (StreamReader reader = new StreamReader(o1))
				{
					data = reader.ReadToEnd();
				}
				DataObject dataObj = new DataObject();
				dataObj.SetData(isObject ? clipboardObjectFormat.Name : clipboardRegionsFormat.Name, buf);    //в dataObj BLOB
				dataObj.SetData(data);											// в dataObj стринг
				// Passing true keeps the data on the clipboard after the application exits.
				Clipboard.SetDataObject(dataObj, true);
				return true;
			}
			catch (Exception ex)
			{
				Error.Show(ex, "Serialization Error");
				return false;
			}
		}

		/// <summary>
		/// Deletes only if the copy succeeded; forcing skips the confirmation for a title object.
		/// </summary>
		public void OnCut()
		{
			if (OnCopy())
				DeleteSelected(true);
		}

		/// <summary>
		/// Regions take priority when both formats are present. Pasted regions are moved to the end
		/// of the current title object and become the selection; a pasted object is appended as a
		/// new title object and becomes current. Preview is off during the paste, and afterwards
		/// the engine restarts only for an object paste made while preview was off.
		/// </summary>
		public void OnPaste()
		{
			IDataObject dataObj = Clipboard.GetDataObject();
			byte[] buff = null;
			bool IsObject = false;
			if (dataObj.GetDataPresent(clipboardRegionsFormat.Name))
			{
				buff = (byte[])dataObj.GetData(clipboardRegionsFormat.Name);
			}
			else if (dataObj.GetDataPresent(clipboardObjectFormat.Name))
			{
				buff = (byte[])dataObj.GetData(clipboardObjectFormat.Name);
				IsObject = true;
			}

			if (buff != null)
			{
				bool oldPreview = ScreenControl.Preview;
				ScreenControl.Preview = false;
				try
				{
					MemoryStream o1 = new MemoryStream(buff);					//делаем из клипбоарда memorystream
					TitleRegion.Select(SelectedRegions, false);
					SelectedRegions.Clear();
					// Deserialization builds a temporary title object; for regions, its node is
					// taken out of the tree and its regions are moved out one by one.
					TitleObjectDesign titleObject = (TitleObjectDesign)DeserializeList(o1);	//десериализовали из memorystream
					if (!IsObject)
					{
						SelectedRegions.AddRange(titleObject); //сэлектили в Selected Regions все регионы из десериализованного объекта
						TreeNode.Nodes.Remove(titleObject.TreeNode);			//убрали его ноду

						// The loop relies on SetParent taking each region out of titleObject, so
						// index 0 always holds the next region and the count falls to zero.
						while (titleObject.Count != 0)							//регионы робьекта...
						{
							((TitleRegion)titleObject[0]).SetParent(_currTitleObject, _currTitleObject.Count);
						}
						TitleRegion.Select(SelectedRegions, true);
						UpdateSelection(SelectedRegions);
					}
					else
					{
						_currTitleObject = titleObject;
						Add(_currTitleObject);
						OnSelChanged((TitleRegion) null);
						_propertyGrid.SelectedObject = _currTitleObject.propertyWrapper;
						_propertyGrid.ExpandAllGridItems();

						_treeView.SelectedNodes = new ArrayList(new TreeNode[]{_currTitleObject.TreeNode});
						_currTitleObject.TreeNode.EnsureVisible();
					}

					_currTitleObject.TreeNode.ExpandAll();
				}
				catch (Exception ex)
				{
					Error.Show(ex, "Deserialization Error");
				}
				finally
				{
					StartStopEngine(!oldPreview && IsObject);
					ScreenControl.Preview = oldPreview;
				}
			}
		}

		/// <summary>
		/// Creates design-time title objects while loading; on any error the half-built object is
		/// disposed. Format and overflow errors are rethrown as XmlException carrying the reader's
		/// line and position, so the message points into the file.
		/// </summary>
		protected override TitleObjectBase DeserializeTitleObject(XmlTextReader reader)
		{
			TitleObjectDesign titleObject = new TitleObjectDesign(this);
			try
			{
				titleObject.Deserialize(reader);
			}
			catch (FormatException e)
			{
				titleObject.Dispose();
				throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
			}
			catch (OverflowException e)
			{
				titleObject.Dispose();
				throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
			}
			catch
			{
				titleObject.Dispose();
				throw;
			}
			return titleObject;
		}

		/// <summary>
		/// Resets to an empty project with one empty title object and a numbered default name, the
		/// default name plus 1 and then plus 2 on the next call. Draft is false, so a fresh project
		/// counts as unchanged.
		/// </summary>
		public void New()
		{
			Preview = false;
			((TitleObjectsCollection)this).Clear();						// в сам коллекцию books
			_UnDoMan.Reset();
			_currTitleObject = new TitleObjectDesign(this);				//отдельный объект
			Add(_currTitleObject);										//дополнительно в Books
			FileName = GetDefaultName() + fileCount++.ToString();
			TreeNode.Text = Path.GetFileNameWithoutExtension(FileName);
			Draft = false;
			_propertyGrid.SelectedObject = propertyWraper;
			_treeView.SelectedNodes = new ArrayList(new TreeNode[]{TreeNode});
			_treeView.ExpandAll();
		}

		/// <summary>
		/// Works only after a region type has been chosen through RegionGuid; the new region goes
		/// into the current title object and is added to the selection.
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
		/// One selected region decides its own cursor; with several selected, SizeAll shows when
		/// the point is over any of them; otherwise a hand is shown.
		/// </summary>
		public Cursor GetDragCursor(Point pt)
		{
			if (SelectedRegions.Count == 1)
				return ((TitleRegion)SelectedRegions[0]).GetDragCursor(pt);
			else if (SelectedRegions.Count > 1 && TitleRegionBase.Contains(SelectedRegions, pt)) //если панельки кликнуты
				return Cursors.SizeAll;
			else return Cursors.Hand;
		}

		public void OnPaint(PaintEventArgs e)
		{
			try
			{
				// The counter is incremented before the check and decremented in finally on every
				// path. Example: the outer call goes 0 to 1 and paints; a nested call sees 1, goes
				// to 2, returns, and the count drops back to 1.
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
		/// Refreshes only the grid; screen redraw is handled by OnRefreshInfo.
		/// </summary>
		public void RefreshInfo()
		{
			_propertyGrid.Refresh();
		}

		/// <summary>
		/// The project root's label cannot be edited.
		/// </summary>
		private void _treeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (e.Node.Tag is TitleEditorCS.TitleProjectDesign)
				e.CancelEdit = true;
		}

		/// <summary>
		/// Empty labels are rejected. For objects and regions the name is assigned, the node text
		/// is set from the name the object actually kept, and the edit is cancelled so the tree
		/// does not overwrite that text with the raw label.
		/// </summary>
		private void _treeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (e.Label == null || e.Label.Length == 0)
				e.CancelEdit = true;
			else if (e.Node.Tag is TitleEditorCS.TitleProjectDesign)
			{
				((TitleEditorCS.TitleProjectDesign)e.Node.Tag).Name = e.Label;
			}
			else if (e.Node.Tag is TitleObjectDesign)
			{
				((TitleObjectDesign)e.Node.Tag).Name = e.Label;
				e.Node.Text = ((TitleObjectDesign)e.Node.Tag).Name;		//потому что нужно обрабатывать теряние фокуса sc-w (которое перевычитывает имя в PBag ошибочно)
				e.CancelEdit = true;
			}
			else if (e.Node.Tag is TitleRegion)
			{
				((TitleRegion)e.Node.Tag).Name = e.Label;
				e.Node.Text = ((TitleRegion)e.Node.Tag).Name;
				e.CancelEdit = true;
			}
		}

		/// <summary>
		/// Turns the tree's multi-selection into a canvas selection: regions win over objects, and
		/// anything else selects the project, so a mix of both kinds selects only the regions.
		/// </summary>
		private void _treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (selecting)				// Если мы сами выделяем узлы, TreeView_Select будет автоматически вызываться
				return;
			ArrayList nodes = _treeView.SelectedNodes;
			TitleRegionsCollection regions = new TitleRegionsCollection();
			TitleObjectsCollection objs = new TitleObjectsCollection();
			foreach(TreeNode node in nodes)
			{
				if (node.Tag is TitleRegion)
					regions.Add((TitleRegion)node.Tag);
				else if (node.Tag is TitleObjectDesign)
					objs.Add((TitleObjectDesign)node.Tag);
			}
			if (regions.Count != 0)
				SelectRegions(regions);
			else if (objs.Count != 0)
				SelectObjects(objs);
			else
				SelectProject();
		}


		/// <summary>
		/// After attaching the engine, polls up to 11 times, about 1 ms apart, until the lowest
		/// status among the title objects (ignoring eNone) is above eError. The local event is
		/// never set, so WaitOne(1) only waits 1 ms.
		/// </summary>
		public void SetTarget(SLTitleServerLib.ISLTitleServerTarget iTitleServerTarget,
							  SLTitleHelperLib.ISLTitleTarget iTitleTarget,
							  SLTOOLKITLib.ISLResourceHolder iResourceHolder)
		{
			SetTitlingEngine(iTitleServerTarget, iTitleTarget, iResourceHolder);
			System.Threading.ManualResetEvent evt = new System.Threading.ManualResetEvent(false);
			for (int i = 0; i <= 10; i++) // try up to 11 times, every time wait one ms
			{
				LogotypeLib.SLTMRunTimeStatus status = LogotypeLib.SLTMRunTimeStatus.eRunning;
				evt.WaitOne(1);
				foreach(TitleObjectDesign title in Items)
				{
					LogotypeLib.SLTMRunTimeStatus s = title.RunTimeStatus;
					if (s < status && s != LogotypeLib.SLTMRunTimeStatus.eNone) status = s;
				}
				if (status > LogotypeLib.SLTMRunTimeStatus.eError) break;
			}
		}
		public void StartPreview()
		{
			foreach(TitleObjectDesign title in Items)
				title.StartPreview();
		}
		/// <summary>
		/// Releases the titling engine of every title object.
		/// </summary>
		public void ReleaseTarget()
		{
			foreach(TitleObjectDesign title in Items)
				title.DisposeTitlingEngine(true);
		}
		public delegate void DraftChangedHandle(object sender, DraftChangedArgs e);
		public partial class DraftChangedArgs : EventArgs
		{
			public DraftChangedArgs(bool draft)
			{
				_draft = draft;
			}
            public bool Draft => _draft;
        }
		/// <summary>
		/// Every assignment raises DraftChangedEvent, even when the value does not change.
		/// </summary>
		public bool Draft
		{
			get { return draft; }
			set
			{
				draft = value;
				DraftChangedEvent?.Invoke(this, new DraftChangedArgs(draft));
			}
		}
		public event DraftChangedHandle DraftChangedEvent;

		/// <summary>
		/// Appends an empty title object, makes it current and selects it in the tree and grid.
		/// </summary>
		public void OnNewObject()
		{
			_currTitleObject = new TitleObjectDesign(this);
			Add(_currTitleObject);
			OnSelChanged((TitleRegion) null);
			_propertyGrid.SelectedObject = _currTitleObject.propertyWrapper;
			_propertyGrid.ExpandAllGridItems();

			_treeView.SelectedNodes = new ArrayList(new TreeNode[]{_currTitleObject.TreeNode});
			_currTitleObject.TreeNode.EnsureVisible();
		}

		/// <summary>
		/// Moves a single selected region one place up; from the top of its object it goes to the
		/// end of the nearest earlier title object without an encrypted script, or stays put if
		/// there is none. Example: index 0 of object 2, with object 1 encrypted, goes to index
		/// object0.Count of object 0. Otherwise one selected title object swaps with the one before
		/// it.
		/// </summary>
		public void OnMoveUp()
		{
			if (SelectedRegions.Count == 1)
			{
				TitleRegion currRegion = (TitleRegion)SelectedRegions[0];
				TitleObjectDesign tobj = currRegion.Parent;
				int reginx = currRegion.Parent.IndexOf(currRegion);
				if (reginx > 0)
					reginx--;
				else
				{
					int iTitle = IndexOf(tobj) - 1;
					tobj = null;
					while (iTitle >= 0)
					{
						if (!Items[iTitle].IsEncryptedScript)
						{
							tobj = (TitleObjectDesign)Items[iTitle];
							reginx = tobj.Count;
							break;
						}
						iTitle--;
					}
				}
				if (tobj != null)
					MoveTo(currRegion, tobj, reginx);
				// Reselects the region whether or not it moved, so its current node is shown.
				OnSelChanged(currRegion);
			}
			else
			{
				ArrayList selectedNodes = _treeView.SelectedNodes;
				if (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign)
				{
					TitleObjectDesign title = (TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag;
					int titleIndex = IndexOf(title);
					if (titleIndex > 0)
					{
						bool oldpreview = Preview;
						Preview = false;
						try
						{
							((TitleObjectsCollection)this).Remove(title);
							// The collection and the tree children are edited in the same order
							// with the same indexes, which keeps tree position i equal to item
							// index i.
							TreeNode.Nodes.Remove(title.TreeNode);
							Insert(titleIndex - 1, title);
							TreeNode.Nodes.Insert(titleIndex - 1, title.TreeNode);
							_treeView.SelectedNodes = new ArrayList(new TreeNode[]{title.TreeNode});
							title.TreeNode.EnsureVisible();
							_currTitleObject = title;
							_propertyGrid.SelectedObject = title.propertyWrapper;
							_propertyGrid.ExpandAllGridItems();
						}
						finally
						{
							Preview = oldpreview;
						}
					}
				}
			}
		}

		/// <summary>
		/// Mirror of OnMoveUp: from the bottom, a region goes to index 0 of the nearest later
		/// non-encrypted object, and the object branch also refreshes the grid afterwards.
		/// </summary>
		public void OnMoveDown()
		{
			if (SelectedRegions.Count == 1)
			{
				TitleRegion currRegion = (TitleRegion)SelectedRegions[0];
				TitleObjectDesign tobj = currRegion.Parent;
				int reginx = currRegion.Parent.IndexOf(currRegion);
				if (reginx < tobj.Count - 1)
					reginx++;
				else
				{
					int iTitle = IndexOf(tobj) + 1;
					tobj = null;
					while (iTitle < Count)
					{
						if (!Items[iTitle].IsEncryptedScript)
						{
							tobj = (TitleObjectDesign)Items[iTitle];
							reginx = 0;
							break;
						}
						iTitle++;
					}
				}
				if (tobj != null)
					MoveTo(currRegion, tobj, reginx);
				OnSelChanged(currRegion);
			}
			else
			{
				ArrayList selectedNodes = _treeView.SelectedNodes;
				if (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign)
				{
     				TitleObjectDesign title = (TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag;
					int titleIndex = IndexOf(title);
					if (titleIndex < Count - 1)
					{
						bool oldpreview = Preview;
						Preview = false;
						try
						{
							((TitleObjectsCollection)this).Remove(title);
							TreeNode.Nodes.Remove(title.TreeNode);
							Insert(titleIndex + 1, title);
							TreeNode.Nodes.Insert(titleIndex + 1, title.TreeNode);
							_treeView.SelectedNodes = new ArrayList(new TreeNode[]{title.TreeNode});
							title.TreeNode.EnsureVisible();
							_currTitleObject = title;
							_propertyGrid.SelectedObject = title.propertyWrapper;
							_propertyGrid.ExpandAllGridItems();
						}
						finally
						{
							Preview = oldpreview;
							RefreshInfo();
						}
					}
				}
			}
		}
		/// <summary>
		/// Exactly one tree node is selected, it is a title object, and that object has no script.
		/// </summary>
		public bool IsObjectSelAndCanAddScript()
		{
			ArrayList selectedNodes = _treeView.SelectedNodes;
			return (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign && !((TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag).ScriptPresent);
		}
		public bool IsObjectSelAndScriptPresent()
		{
			ArrayList selectedNodes = _treeView.SelectedNodes;
			return (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign && ((TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag).ScriptPresent);
		}

		/// <summary>
		/// Also requires the single selected title object to have regions.
		/// </summary>
		public bool IsTitleObjectSelected()
		{
			ArrayList selectedNodes = _treeView.SelectedNodes;
			return (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign && ((TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag).Items.Count > 0);
		}
		/// <summary>
		/// A single selected title object with regions and either no script or a script that
		/// compiled without errors.
		/// </summary>
		public bool IsTitleObjectSelectedWithoutTask()
		{
			ArrayList selectedNodes = _treeView.SelectedNodes;
			if (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign)
			{
				TitleObjectDesign obj = (TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag;
				return (obj.Items.Count > 0 && (!obj.ScriptPresent || (obj.ScriptPresent && obj.ScriptCompileErrorCount == 0)));
			}
			return false;
		}

		public TitleObjectDesign GetSelectedTitleObject()
		{
			ArrayList selectedNodes = _treeView.SelectedNodes;
			if (selectedNodes.Count == 1 && ((TreeNode)selectedNodes[0]).Tag is TitleObjectDesign)
				return (TitleObjectDesign)((TreeNode)selectedNodes[0]).Tag;
			return null;
		}
		/// <summary>
		/// Applies a tree drag-and-drop that TryDropEvent allowed. A region dropped on an object
		/// goes to index 0; on a region, the index is bumped by one unless the source sits earlier
		/// in the same object. In [A,B,C], dropping C on A gives index 1 and dropping A on C gives
		/// index 2, both landing right after the target if SetParent removes before inserting.
		/// Objects follow the same rule, and the project root means first place.
		/// </summary>
		private void _treeView_DropEvent(object sender,TreeViewMS.DropEventArgs e)
		{
			if (e.TargetNode.Equals(e.SourceNode) ) return;
			if (e.SourceNode.Tag is TitleRegion)
			{
				TitleRegion titleRegion = (TitleRegion)e.SourceNode.Tag;
				TitleObjectDesign targetObject = null;
				int targetIndex = -1;
				if (e.TargetNode.Tag is TitleObjectDesign)
				{
					targetObject = (TitleObjectDesign)e.TargetNode.Tag;
					targetIndex = 0;
				}
				else if (e.TargetNode.Tag is TitleRegion)
				{
					TitleRegion tgtTitleRegion = (TitleRegion)e.TargetNode.Tag;
					targetObject = tgtTitleRegion.Parent;
					targetIndex = targetObject.IndexOf(tgtTitleRegion);
					if (titleRegion.Parent != targetObject || (titleRegion.Parent == targetObject && targetObject.Items.IndexOf(titleRegion) > targetIndex))
						targetIndex++;
				}
				if (targetObject != null && targetIndex != -1)
				{
					bool oldpreview = ScreenControl.Preview;
					ScreenControl.Preview = false;
					try
					{
						titleRegion.SetParent(targetObject, targetIndex);
						OnSelChanged(titleRegion);
					}
					finally
					{
						ScreenControl.Preview = oldpreview;
					}
				}
			}
			else if (e.SourceNode.Tag is TitleObjectDesign && !(e.TargetNode.Tag is TitleRegion))
			{
				int targetIndex = -1;
				TitleObjectDesign src = (TitleObjectDesign)e.SourceNode.Tag;
				if (e.TargetNode.Tag is TitleObjectDesign)
				{
					TitleObjectDesign tgt = (TitleObjectDesign)e.TargetNode.Tag;
					targetIndex = IndexOf(tgt);
					if (IndexOf(src) > targetIndex)
						targetIndex++;
				}
				else if (e.TargetNode.Tag is TitleProjectDesign)
				{
					targetIndex = 0;
				}
				bool oldpreview = ScreenControl.Preview;
				ScreenControl.Preview = false;
				try
				{
					((TitleObjectsCollection)this).Remove(src);
					TreeNode.Nodes.Remove(src.TreeNode);
					Insert(targetIndex, src);
					TreeNode.Nodes.Insert(targetIndex, src.TreeNode);
					SelectObjects(new TitleObjectsCollection(new TitleObjectDesign[1]{src}));
				}
				finally
				{
					ScreenControl.Preview = oldpreview;
				}
			}
			// The source node is reselected after every drop onto another node, even one that
			// changed nothing.
			_treeView.SelectedNodes = new ArrayList(new TreeNode[]{e.SourceNode});
			e.SourceNode.EnsureVisible();
		}
		/// <summary>
		/// Starts from false and decides whether the dragged node may land here. Regions of an
		/// encrypted-script object may only be reordered within that object; other regions may go
		/// onto any non-encrypted object or beside any region of one. Objects may go onto the
		/// project root or onto another object node.
		/// </summary>
		private void _treeView_TryDropEvent(object sender,TreeViewMS.DropEventArgs e)
		{
			e.AllowDrop = false;
			if (e.SourceNode.Tag is TitleRegion)
			{
				TitleRegion sourceTitleRegion = (TitleRegion)e.SourceNode.Tag;
				if (sourceTitleRegion.Parent.IsEncryptedScript)
				{
					if (e.TargetNode.Tag is TitleObjectDesign && e.TargetNode.Tag == sourceTitleRegion.Parent)
					{
						e.AllowDrop = true;
						e.TargetNode.Expand();
						e.TargetNode.EnsureVisible();
					}
					else if (e.TargetNode.Tag is TitleRegion && e.TargetNode.Parent == e.SourceNode.Parent && e.SourceNode.Index != e.TargetNode.Index)
					{
						e.AllowDrop = true;
					}
				}
				else
				{
					if (e.TargetNode.Tag is TitleObjectDesign && !((TitleObjectDesign)e.TargetNode.Tag).IsEncryptedScript)
					{
						e.AllowDrop = true;
						e.TargetNode.Expand();
						e.TargetNode.EnsureVisible();
					}
					else if (e.TargetNode.Tag is TitleRegion && !((TitleRegion)e.TargetNode.Tag).Parent.IsEncryptedScript && (e.SourceNode.Parent != e.TargetNode.Parent || e.SourceNode.Index != e.TargetNode.Index))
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

		/// <summary>
		/// Snapshot for undo and restart: the whole project serialized to bytes, plus the file
		/// name, Draft and the script IDE container's state. Returns null while disposed, during
		/// serialization or on any error, and otherwise keeps the snapshot in currState.
		/// </summary>
		public object State
		{
			get
			{
				try
				{
					if(disposed || Serializing) return null;
					TitleProperties.TitlePropertySpecFileName.DestinationFileName = "";
					byte[] buf = null;
					using (MemoryStream stream = new MemoryStream())
					{
						SaveToStream(stream, false, null);
						buf = stream.ToArray();
					}
					// Records whether the script IDE container was the active dock document, so
					// focus can be put back there later.
					bool ideActive = (_scriptIDEsContainer.DockHandler.DockPanel.ActiveDocument is ScriptIDEsContainer);
					object ideState = _scriptIDEsContainer.GetState();
					currState = new UnDoState(buf, FileName, Draft, ideState, ideActive);
					return currState;
				}
				catch(Exception)
				{
				}
				return null;
			}
			// Reloads the project from the snapshot only when it differs from currState in file
			// name or content (IsDraft), so IDE-only changes skip the reload. A failure falls back
			// to New().
			set
			{
				bool oldPreview = ScreenControl.Preview;
				ScreenControl.Preview = false;
				BeginSerialize();
				try
				{
					UnDoState state = (UnDoState)value;
					if (UnDoState.IsDraft(currState, state))
					{
						TitleRegion.Select(SelectedRegions, false);
						SelectedRegions.Clear();
						ReInit();
						TitleProperties.TitlePropertySpecFileName.DestinationFileName = "";
						using (MemoryStream stream = new MemoryStream(state.state))
						{
							LoadFromStream(stream, 0);
						}
						FileName = state.FileName;
						// Unlike loading a file, the engine restarts here only if preview was off
						// beforehand.
						StartStopEngine(!oldPreview);
						TreeNode.Text = Path.GetFileNameWithoutExtension(FileName);
						TreeNode.ExpandAll();
						if (Count > 0)
							_currTitleObject = (TitleObjectDesign)Items[Count-1];
					}
					object ideState = state.ideState;
					bool ideActive = state.ideIsActive;
					if (currState != null && !_moveForward) // назад - вернуться в ту же вкладку, что была раньше
					{
						ideState = currState.ideState;
						ideActive = currState.ideIsActive;
					}
					_moveForward = false;
					_scriptIDEsContainer.RestoreState(ideState);
					// Focus goes to an IDE only if one exists and preview was off; otherwise it
					// goes to the screen.
					if (ideActive && _scriptIDEsContainer.IdeCount > 0 && !oldPreview)
						_scriptIDEsContainer.DockHandler.Activate();
					else
						_screenControl.Focus();
					// From here on, the next incoming state is compared against this one.
					currState = state;
				}
				catch (ProcessedException) {New();}
				catch (Exception e)
				{
					Error.Show(e, "Deserialization Error");
					New();
				}
				finally
				{
					EndSerialize();
					ScreenControl.Preview = oldPreview;
				}
			}
		}
		/// <summary>
		/// false does nothing; true calls the screen control only when some title object has a
		/// script.
		/// </summary>
		private void StartStopEngine(bool bStartStop)
		{
			if (bStartStop && ScriptPresent)
			{
				ScreenControl.StartStopEngine();
			}
		}
		[Serializable()]
		private partial class UnDoState
		{
			public byte[] state
			{
				get {return _state;}
				set {_state = value;}
			}
			public string FileName
			{
				get {return _fileName;}
				set {_fileName = value;}
			}
			/// <summary>
			/// Hash of the bytes read as UTF-16 text, computed once and cached; a computed value of
			/// 0 is recomputed on each read.
			/// </summary>
			public int stateHash
			{
				get
				{
					if (_stateHash == 0 && _state != null)
					{
						string dataStr = System.Text.Encoding.Unicode.GetString(_state);
						_stateHash = dataStr.GetHashCode();
					}
					return _stateHash;
				}
			}
			public UnDoState() { Draft = true; }
			public UnDoState(byte[] state, string fileName, bool draft, object ideState, bool ideIsActive)
			{
				Draft = true;
				_state = state;
				_fileName = fileName;
				Draft = draft;
				this.ideState = ideState;
				this.ideIsActive = ideIsActive;
			}
			/// <summary>
			/// Equal means the same IDE activity, Equals-equal IDE state and the same content; a
			/// null on either side is never equal.
			/// </summary>
			public static bool IsEqual(UnDoState state1, UnDoState state2)
			{
				if (state1 == null || state2 == null) return false;
				if (state1.ideIsActive != state2.ideIsActive) return false;
				if (!Equals(state1.ideState, state2.ideState)) return false;
				return !IsDraft(state1, state2);
			}
			/// <summary>
			/// True when the content differs: a null on either side, or a different file name,
			/// length or hash. Equal length and hash count as equal content without comparing the
			/// bytes.
			/// </summary>
			public static bool IsDraft(UnDoState state1, UnDoState state2)
			{
				if (state1 == null || state2 == null) return true;
				return (state1.FileName != state2.FileName ||
					state1.state.Length != state2.state.Length ||
					state1.stateHash != state2.stateHash);
			}
		}

		/// <summary>
		/// Also suspends tree redrawing; every BeginSerialize in this class is paired with
		/// EndSerialize in a finally.
		/// </summary>
		public override void BeginSerialize()
		{
			base.BeginSerialize ();
			TreeNode.TreeView.BeginUpdate();
		}
		/// <summary>
		/// The base is ended before OnRefreshInfo, which returns early while Serializing is true.
		/// </summary>
		public override void EndSerialize()
		{
			base.EndSerialize ();
			TreeNode.TreeView.EndUpdate();
			OnRefreshInfo();
		}

		/// <summary>
		/// Brackets an edit for the undo manager; ModificationState blocks DeleteSelected until
		/// EndModification.
		/// </summary>
		public void BeginModification()
		{
			ModificationState = true;
			_UnDoMan.BeginModification();
		}
		public void EndModification()
		{
			_UnDoMan.EndModification ();
			ModificationState = false;
		}
		/// <summary>
		/// Steps the undo manager back, then refreshes the display and recompiles the scripts;
		/// OnReDo does the same going forward.
		/// </summary>
		public void OnUnDo()
		{
			_UnDoMan.Backward();
			OnRefreshInfo();
			_scriptIDEsContainer.ForseCompile();
		}
		public void OnReDo()
		{
			_UnDoMan.Forward();
			OnRefreshInfo();
			_scriptIDEsContainer.ForseCompile();
		}
		/// <summary>
		/// True if any title object has a script.
		/// </summary>
		internal bool ScriptPresent
		{
			get
			{
				foreach(TitleObjectBase tobj in Items)
				{
					if (tobj.ScriptPresent)
						return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Leaves a snapshot on the clipboard for an instance started with -restart; an empty
		/// project (no objects, or one empty object) stores null under the restart format instead.
		/// </summary>
		public void SaveStateToClipboard()
		{
			try
			{
				DataObject dataObj = new DataObject();
				if (Items.Count == 0 || (Items.Count == 1 && Items[0].IsEmpty()) ) //пустай проэкт не сохранен
				{
					dataObj.SetData(clipboardRestartFormat.Name, null);
				}
				else
				{
					UnDoState state = (UnDoState)State;
					dataObj.SetData(clipboardRestartFormat.Name, state);
				}
				Clipboard.SetDataObject(dataObj, true);
			}
			catch (Exception ex)
			{
				Error.Show(ex, "Clipboard operation Error");
			}
		}

        /// <summary>
        /// Replaces the clipboard content with a single entry under the filler format.
        /// </summary>
        public void DummyToClipboard()
        {
            try
            {
                DataObject dataObj = new DataObject();
                dataObj.SetData(clipboardDummyFormat.Name, "Dummy clipboard hack");
                Clipboard.SetDataObject(dataObj, true);
            }
            catch (Exception ex)
            {
                Error.Show(ex, "Clipboard operation Error");
            }
        }

        /// <summary>
        /// Reads only the first argument. No arguments make a new project; -restart applies the
        /// snapshot left by SaveStateToClipboard and restores its Draft flag; -file with a path
        /// loads it and adds it to recent files on success; -h, /h or /? show help and return
        /// false. Other arguments, a failed restart or a missing path fall back to New().
        /// </summary>
        public bool ParseCommandLine()
		{
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length <=1)
			{
				New();
				return true;
			}
			// Matching ignores case because the switch is lowered first; the slash forms are
			// accepted as well.
			string strBool = args[1].ToLower();
			if (strBool == "-restart" || strBool == "/restart")
			{
				IDataObject data = Clipboard.GetDataObject();
				if (data != null && data.GetDataPresent(clipboardRestartFormat.Name))
				{
					try
					{
						UnDoState undoState = (UnDoState)(data.GetData(clipboardRestartFormat.Name));
						State = undoState;
						Draft = undoState.Draft;
						return true;
					}
					catch {}
				}
			}
			else if (strBool == "-file" || strBool == "/file")
			{
				if (args.Length > 2)
				{
					try
					{
						// Quotes are trimmed and the path is made absolute; an invalid path shows
						// its error and starts a new project.
						string fileName = args[2].Trim('"');
						try
						{
							fileName = Path.GetFullPath(fileName);
						}
						catch (Exception ex)
						{
							System.Windows.Forms.MessageBox.Show(ex.Message, ScreenControl.FindForm().Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
							New();
							return true;
						}
						if (LoadFromFile(fileName))
							Config.Instance.AddRecentFile(fileName);
						return true;
					}
					catch {}
				}
			}
			else if (strBool.StartsWith("-h") || strBool.StartsWith("/h") || strBool == "/?")
			{
				CommandLineHelp dlg = new CommandLineHelp();
				dlg.ShowDialog();
				return false;
			}
			New();
			return true;
		}

		/// <summary>
		/// Lets each title object react after ProjectConfig's screen size has changed.
		/// </summary>
		private void ProjectConfig_ScreenSizeChangedEvent(object sender,ProjectConfig.ScreenSizeChangedEventArgs e)
		{
			foreach(TitleObjectBase tobj in Items)
			{
				TitleObjectDesign titleObject = (TitleObjectDesign)tobj;
				titleObject.OnScreenSizeChanged();
			}
		}
		/// <summary>
		/// Checks the proposed size against every region; a region outside it throws out of this
		/// handler.
		/// </summary>
		private void ProjectConfig_CheckScreenSizeEvent(object sender,ProjectConfig.ScreenSizeChangedEventArgs e)
		{
			CheckNewScreenSize(e.ScreenSize);
		}

		/// <summary>
		/// Opening and closing IDEs for a scripting host is passed straight to the container.
		/// </summary>
		internal void CreateScriptIde(PritaRo.Scripting.IJSVsaScriptingHost scriptHost)
		{
			_scriptIDEsContainer.CreateIde(scriptHost);
		}
		internal void CloseScriptIde(PritaRo.Scripting.IJSVsaScriptingHost scriptHost)
		{
			_scriptIDEsContainer.CloseIde(scriptHost);
		}
		/// <summary>
		/// Produces one formatted line for each title object that names a license plugin; the
		/// result is an empty string when none do, which ShowLicenseList treats as nothing to show.
		/// </summary>
		public string GetLicenseList()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach(TitleObjectBase tobj in Items)
			{
				if (!string.IsNullOrEmpty(tobj.LicensePluginName))
				{
					sb.AppendFormat(Resources.LicenseObjectFormat, tobj.Name, tobj.LicensePluginName);
					sb.AppendLine();
				}
			}
			return sb.ToString();
		}

        /// <summary>
        /// Asks the IDE container to recompile every script.
        /// </summary>
        internal void ForceCompileScripts()
        {
            _scriptIDEsContainer.ForseCompile();
        }
    }
}
