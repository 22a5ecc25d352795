/*
 * A WinForms editing surface for title regions that doubles as a live preview player. In edit mode
 * the mouse and keyboard handlers turn client coordinates into screen-space points by multiplying
 * by Zoom. They then drive selection, creation, moving and resizing through the project, and
 * painting goes through a full-size off-screen bitmap scaled into the control. StartPreview builds
 * a DirectSound buffer and the COM titling engine, then starts a periodic multimedia timer. Each
 * tick, under _titleEngineSync, first shows the image due now and then asks the engine to render
 * frames up to the elapsed shot count. The engine calls back PutBuffer and PutSoundBuffers, which
 * fill the ImagesFifo/ImagesFifoFree pool (guarded by ImagesFifo.SyncRoot) and the looping sound
 * buffer, and StopPreview tears this down in reverse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ExtendedInterface.Multimedia;
using ExtendedInterface.PerfCounters;
using SLTitleHelperLib;
using SLTitleServerLib;
using SLTOOLKITLib;
using PritaRo;
using SoftLab.DirectSound;
using Win32;
using TitleEditorCS.Clocks;

namespace TitleEditorCS
{
	[Guid("a1762964-21e1-4ba4-9f2c-1cceedf86a7a")]
	public partial class ScreenControl : UserControl, ISLTitleRenderHelper_1, ISLTitleRenderSoundHelper
	{
		public partial class RegionEventArgs : EventArgs
		{
			public TitleRegion[] regions;

			public RegionEventArgs(System.Collections.ArrayList _regions)
			{
				// ToArray with an element type throws if any item in the list cannot be stored as
				// a TitleRegion.
				regions = (TitleRegion[])_regions.ToArray(typeof(TitleRegion));
			}
		}

		/// <summary>
		/// Chosen in MouseDown (and switched by the Ctrl key handlers), read by MouseMove and
		/// MouseUp, and reset to None at the end of every MouseUp.
		/// </summary>
		private enum SelectAction
		{
			None,
			NewRegion,
			ResizeRegion,
			SelectRegions,
			MoveRegions
		}

		private delegate void Action();

		public delegate void DeleteRegionHandle(object sender, RegionEventArgs e);

		public delegate void NewRegionHandle(object sender, RegionEventArgs e);

		public delegate void SelChangedHandle(object sender, RegionEventArgs e);

		public delegate void ClearRegionsHandle(object sender, System.EventArgs e);

		/// <summary>
		/// int.MinValue in a coordinate marks "not supplied"; each string property then returns an
		/// empty string, so a point-only instance yields "" for LeftTop, RightBottom and
		/// WidthHeight.
		/// </summary>
		public class CoordChangedEventArgs : EventArgs
		{
			private Rectangle _rect = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
			private Point _pt = new Point(int.MinValue, int.MinValue);

			public CoordChangedEventArgs(Point pt, Rectangle rect)
			{
				_pt = pt;
				_rect = rect;
			}
			public CoordChangedEventArgs(Point pt)
			{
				_pt = pt;
			}
			public CoordChangedEventArgs(Rectangle rect)
			{
				_rect = rect;
			}
			public CoordChangedEventArgs()
			{
			}
			public String XY
			{
				get
				{
					if ((_pt.X != int.MinValue) && (_pt.Y != int.MinValue))
						return(_pt.X.ToString() + ", " + _pt.Y.ToString());
					else
						return("");
				}
			}

			public String LeftTop
			{
				get
				{
					if (_rect.Left != int.MinValue)
						return(_rect.Left.ToString() + ", " + _rect.Top.ToString());
					else
						return("");
				}
			}

			public String RightBottom
			{
				get
				{
					if (_rect.Top != int.MinValue)
						return(_rect.Right.ToString() + ", " + _rect.Bottom.ToString());
					else
						return("");
				}
			}

			public String WidthHeight
			{
				get
				{
					if ((_rect.Left != int.MinValue) && (_rect.Top != int.MinValue))
						return(_rect.Width.ToString() + "x" + _rect.Height.ToString());
					else
						return("");
				}
			}
		}

		public delegate void CoordChangedHandle(object sender, CoordChangedEventArgs e);

		/// <summary>
		/// Frame statistics raised during preview; curr is the last shown shot and the two skip
		/// counts are the rendered and painted frames that were dropped.
		/// </summary>
		public class FramesChangedArgs : EventArgs
		{
			private int _curr;
			private int _renderSkip;
			private int _paintSkip;
			public FramesChangedArgs(int curr, int renderSkip, int paintSkip)
			{
				_renderSkip = renderSkip;
				_curr = curr;
				_paintSkip = paintSkip;
			}
			public int curr { get { return _curr; } }
			public int RenderSkip { get { return _renderSkip; } }
			public int PaintSkip { get { return _paintSkip; } }
			public override System.String ToString()
			{
				// A zero shot count means preview is not running; returning early also keeps the
				// percentage below from dividing by zero.
				if (curr == 0) return Properties.Resources.Ready;
				int all = RenderSkip + PaintSkip;
				// Example: curr 200, RenderSkip 3, PaintSkip 7 gives all 10 and 10/200*100 = 5,
				// printed with the "F" fixed-point format.
				return String.Format(Properties.Resources.CurrSkipped, curr, all, RenderSkip, PaintSkip, ((double)all / (double)(curr)*100.0).ToString("F"));
			}
		}

		public delegate void FramesChangedHandle(object sender, FramesChangedArgs e);

		public const double NANOSECONDS = 1000000000; //  One billion nanoseconds in one second
		public const double UNITS = 10000000;       //  One hundred nonoseconds

		public const double UNITSMS = 10000;       //  One ms
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem cutToolStripMenuItem;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ToolStripMenuItem pastToolStripMenuItem;
		private ToolStripMenuItem deleteToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem selectAllToolStripMenuItem;
		private IContainer components;

		private bool _disposed = false;

		#region Local vars
		/// <summary>
		/// Current mouse gesture; see SelectAction.
		/// </summary>
		private SelectAction selectAction = SelectAction.None;
		/// <summary>
		/// Backing field for anchorPoint; written only through that property so both coordinates
		/// pass through ProjectConfig.round with the grid size.
		/// </summary>
		private Point _anchorPoint = new Point(0, 0);
		/// <summary>
		/// Screen-space point where the left or right button went down; MouseMove and MouseUp build
		/// their rectangles from it.
		/// </summary>
		private Point _startPoint;
		/// <summary>
		/// Rubber-band frame in desktop screen coordinates, as ControlPaint.DrawReversibleFrame
		/// expects; it is XOR-drawn, so each frame drawn must be drawn once more to erase it.
		/// </summary>
		private Rectangle _currRect;
		/// <summary>
		/// Handle index from TitleRegion.GetDragIndex or RESIZE_INDEX.MOVE while resizing; -1 means
		/// no handle is held.
		/// </summary>
		private int _resizeIndex = -1;
		private bool _newRegionAction;
		private Cursor _newCursor;
		private Cursor _addCursor;
		private Cursor _addSubCursor;
		private bool _druggingRegions;
		/// <summary>
		/// Device GUID the current _DXDevice was opened for, so CreateDXDevice can reuse the device
		/// when the configured GUID has not changed.
		/// </summary>
		private Guid _DXDeviceGuid = DirectSoundNameTypeConverter._NoSoundGuid;
		SoftLab.DirectSound.Device _DXDevice = null;
		private SoftLab.DirectSound.SecondaryBuffer _soundBuffer = null;
		private CSoundTargetParams _soundParam;
		/// <summary>
		/// Audio samples per video frame, SampleRate / FrameRate; at 48000 Hz and 25 fps this is
		/// 1920.
		/// </summary>
		private double _samplesPerFrame;
		/// <summary>
		/// Sample rate handed to the engine and used for the DirectSound format; not shown in the
		/// designer.
		/// </summary>
		[Browsable(false)]
		public int SoundSampleRate { get; set; } = 48000;
		/// <summary>
		/// Size in bytes of the looping DirectSound buffer.
		/// </summary>
		private uint _soundBufferSize;
		/// <summary>
		/// Byte offset in the ring buffer where the next sound data goes; wraps modulo
		/// _soundBufferSize.
		/// </summary>
		private uint _soundLastWritePos;
		/// <summary>
		/// Total bytes written since the buffer was created, never wrapped; compared with the
		/// expected byte count for the current render shot to detect missing audio.
		/// </summary>
		private ulong _soundWriteProgress;
		/// <summary>
		/// Play cursor seen on the previous sound callback; bytes between it and the new play
		/// cursor are zeroed after playing.
		/// </summary>
		private uint _soundLastPlayPos;
		/// <summary>
		/// Pool of unused image holders; together with ImagesFifo it owns every ImageHolder, and
		/// both queues are accessed under ImagesFifo.SyncRoot.
		/// </summary>
		private System.Collections.Queue ImagesFifoFree { get; set; } = new System.Collections.Queue(_internalFifoSize);
		/// <summary>
		/// Rendered images waiting to be shown, in shot order; the paint step dequeues from the
		/// head and returns holders to ImagesFifoFree.
		/// </summary>
		private System.Collections.Queue ImagesFifo { get; set; } = new System.Collections.Queue(_internalFifoSize);
		/// <summary>
		/// Dirty flag behind RedrawPicture, kept as an int so Interlocked.Exchange can set it from
		/// the UI thread and the timer thread.
		/// </summary>
		private int _redrawPicture = 1;
		private object _soundBufferSync = new Object();
		/// <summary>
		/// Preview clock; StartPreview gives it an offset of _internalFifoSize frames expressed in
		/// seconds before starting it.
		/// </summary>
		private IPerfCounter _startTime = new StopWatchCounter();
		/// <summary>
		/// Highest shot handed to the engine for rendering; volatile because it is read in the
		/// engine callbacks and the paint step.
		/// </summary>
		private volatile int _renderShotNumber = -1;
		/// <summary>
		/// Shot currently on screen; during the paint step it briefly holds a field number before
		/// being divided back to a frame number.
		/// </summary>
		private volatile int _showShotNumber = -1;
		private Image _memImage = null;
		private Graphics _memG = null;
		private ExtendedInterface.Multimedia.Timer timerWorker;
		private ExtendedInterface.Multimedia.Timer timerPaint;
		/// <summary>
		/// Window handle captured in StartPreview for DrawToScreen; cleared in StopPreview and
		/// Dispose so a late draw returns without touching the window.
		/// </summary>
		private IntPtr hWnd = IntPtr.Zero;
		/// <summary>
		/// Serialises engine creation, disposal and each timer tick, so the engine is never torn
		/// down in the middle of a render.
		/// </summary>
		private object _titleEngineSync = new Object();
		private ISLTitleServerTarget _iTitleServerTarget = null;
		private SLTitleHelperLib.ISLTitleTarget _iTitleTarget = null;
		private SLTOOLKITLib.SLResourceHolder _resourceHolder = null;
		/// <summary>
		/// Bytes reserved for the screen region: DX * DY * 4 * 3, enough for three full BGRA
		/// frames; 720x576 gives 4,976,640.
		/// </summary>
		private int _screenFifoSize;
		/// <summary>
		/// Engine region into which the editor's own drawing (invisible area, regions, grid) is
		/// pushed as BGRA shots during preview.
		/// </summary>
		private ISLTitleRegion _iScreenRegion = null;
		private int _shotNumber;
		/// <summary>
		/// Anchor of show-shot number and wall-clock times, sent to the engine when it supports
		/// ISLTitleServerTargetTimesEx.
		/// </summary>
		private TimeStamp TimeStamp { get; set; }
		private AnchorClock AnchorClock { get; } = new AnchorClock();
		private bool _preview = false;
		/// <summary>
		/// Frames the renderer runs ahead of display; also the number of silent frames placed ahead
		/// of the first sound write.
		/// </summary>
		private const int _internalFifoSize = 4;
		private int _renderSkipShots = 0;
		private int _paintSkipShots = 0;
		/// <summary>
		/// Grid brush cache, kept per thread because DrawGrid runs both on the UI thread and, via
		/// DrawRegionImage, on the timer thread.
		/// </summary>
		[ThreadStatic]
		private static Brush gridBrush;
		[ThreadStatic]
		private static Size gridSize;
		[ThreadStatic]
		private static bool gridInvert;
		/// <summary>
		/// Added to the frame rate in the sound calculations; at 0 the samples-per-second and
		/// samples-per-frame values are unchanged.
		/// </summary>
		const double _frameRateError = 0;
		#endregion

		/// <summary>
		/// Both multimedia timers are periodic with 1 ms resolution and a 40 ms period;
		/// StartPreview later drops the worker period to 1 ms. The ProjectConfig events are static,
		/// so the handlers must be removed in Dispose or the control stays referenced.
		/// </summary>
		public ScreenControl()
		{
			InitializeComponent();

			timerWorker = new ExtendedInterface.Multimedia.Timer();
			timerWorker.Mode = TimerMode.Periodic | TimerMode.CallbackFunction;
			timerWorker.Resolution = 1;
			timerWorker.Period = 40;
			// No synchronizing object is set; the tick handlers take their own locks around shared
			// state instead of marshalling to the UI thread.
			timerWorker.SynchronizingObject = null;
			this.timerWorker.Tick += new System.EventHandler(this.timerWorker_Tick);

			timerPaint = new ExtendedInterface.Multimedia.Timer();
			timerPaint.Mode = TimerMode.Periodic | TimerMode.CallbackFunction;
			timerPaint.Resolution = 1;
			timerPaint.Period = 40;
			timerPaint.SynchronizingObject = null;
			this.timerPaint.Tick += new System.EventHandler(this.timerPaint_Tick);

			ProjectConfig.ProjectChange += new EventHandler(ProjectConfig_ProjectChange);
			ProjectConfig.ScreenSizeChangedEvent += new ProjectConfig.ScreenSizeChangedHandle(this.ProjectConfig_ScreenSizeChangedEvent);
			CreateMemoryGraphics();
		}

		/// <summary>
		/// Guarded by _disposed so repeated calls do nothing beyond base.Dispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
				if (disposing)
				{
					ProjectConfig.ProjectChange -= new EventHandler(ProjectConfig_ProjectChange);
					ProjectConfig.ScreenSizeChangedEvent -= new ProjectConfig.ScreenSizeChangedHandle(this.ProjectConfig_ScreenSizeChangedEvent);
					// clean = true stops the engine and sound without invalidating the control or
					// raising FramesChangedEvent while it is being disposed.
					StopPreview(true);
					_project = null;
					timerWorker.Dispose();
					timerPaint.Dispose();
					if (_memG != null) _memG.Dispose();
					_memG = null;
					if (_memImage != null) _memImage.Dispose();
					_memImage = null;
					hWnd = IntPtr.Zero;
					if (_DXDevice != null)
					{
						try
						{
							_DXDevice.Dispose();
						}
						catch { }
						_DXDevice = null;
						_DXDeviceGuid = Guid.Empty;
					}
					ProjectConfig.Instance.InvisibleBrush.Dispose();
					if (components != null)
					{
						components.Dispose();
					}
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TitleEditorCS.ScreenControl));
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pastToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip1
			// 
			resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pastToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripSeparator1,
            this.selectAllToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
			// 
			// cutToolStripMenuItem
			// 
			resources.ApplyResources(this.cutToolStripMenuItem, "cutToolStripMenuItem");
			this.cutToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.CutHS;
			this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
			this.cutToolStripMenuItem.Click += new System.EventHandler(this.miCut_Click);
			// 
			// copyToolStripMenuItem
			// 
			resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
			this.copyToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.CopyHS;
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// pastToolStripMenuItem
			// 
			resources.ApplyResources(this.pastToolStripMenuItem, "pastToolStripMenuItem");
			this.pastToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.PasteHS;
			this.pastToolStripMenuItem.Name = "pastToolStripMenuItem";
			this.pastToolStripMenuItem.Click += new System.EventHandler(this.miPaste_Click);
			// 
			// deleteToolStripMenuItem
			// 
			resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
			this.deleteToolStripMenuItem.Image = global::TitleEditorCS.Properties.Resources.DeleteHS;
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// toolStripSeparator1
			// 
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			// 
			// selectAllToolStripMenuItem
			// 
			resources.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
			this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
			this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.miSelectAll_Click);
			// 
			// ScreenControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
			this.BackColor = System.Drawing.Color.DarkSlateGray;
			this.CausesValidation = false;
			this.ContextMenuStrip = this.contextMenuStrip1;
			this.Name = "ScreenControl";
			this.Load += new System.EventHandler(this.ScreenControl_Load);
			this.Click += new System.EventHandler(this.ScreenControl_Click);
			this.DoubleClick += new System.EventHandler(this.ScreenControl_DoubleClick);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScreenControl_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ScreenControl_KeyUp);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ScreenControl_MouseDown);
			this.MouseLeave += new System.EventHandler(this.ScreenControl_MouseLeave);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ScreenControl_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ScreenControl_MouseUp);
			this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ScreenControl_PreviewKeyDown);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// In the designer a fixed 720x576 is used instead of ProjectConfig.
		/// </summary>
		[Browsable(false)]
		public Size ScreenSize { get { return DesignMode ? new Size(720, 576) : ProjectConfig.Instance.ScreenSize; } }
		/// <summary>
		/// Screen size divided by Zoom with +0.49 before truncation: 1920 at zoom 2 gives 960,
		/// while 1919 gives 959.5 + 0.49 = 959.99, truncated to 959, so exact halves round down.
		/// </summary>
		public Size ZoomedSize { get { return DesignMode ? new Size(720, 576) : new Size((int)(ProjectConfig.Instance.ScreenSize.Width / Zoom + 0.49), (int)(ProjectConfig.Instance.ScreenSize.Height / Zoom + 0.49)); } }
		public double Zoom { get { return DesignMode ? 1.0 : ProjectConfig.Instance.Zoom; } }
		[Browsable(false)]
		public int DX { get { return ScreenSize.Width; } }
		[Browsable(false)]
		public int DY { get { return ScreenSize.Height; } }
		/// <summary>
		/// Both accessors ignore the value given and tie the minimum to ZoomedSize.
		/// </summary>
		public override Size MinimumSize
		{
			get
			{
				return ZoomedSize;
			}

			set
			{
				base.MinimumSize = ZoomedSize;
			}
		}
		private Point anchorPoint
		{
			get { return _anchorPoint; }
			set
			{ 
				_anchorPoint.X = ProjectConfig.round(value.X, ProjectConfig.Instance.GridSize.Width);
				_anchorPoint.Y = ProjectConfig.round(value.Y, ProjectConfig.Instance.GridSize.Height);
			}
		}
		[Browsable(false)]
		[DefaultValue(5)]
		public int InvisibleAreaPersent { get { return ProjectConfig.Instance.InvisibleAreaPersent; } }
		[Browsable(false)]
		public TitleProjectDesign Project { get { return DesignMode ? null : _project; } }
		/// <summary>
		/// Write-only; the crosshair cursor appears only when new-region mode is on and a region
		/// type (RegionGuid) is chosen, otherwise the hand cursor is set. Requires a project.
		/// </summary>
		public bool NewRegionAction
		{
			set
			{
				_newRegionAction = value;
				if (_newRegionAction && Project.RegionGuid != Guid.Empty)
					Cursor = NewCursor;
				else
					Cursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// Each custom cursor is loaded from an embedded resource on first use and cached.
		/// </summary>
		protected Cursor NewCursor
		{
			get
			{
				if (_newCursor == null)
					_newCursor = new Cursor(new MemoryStream(global::TitleEditorCS.Properties.Resources.cross_r));
				return _newCursor;
			}
		}
		protected Cursor AddCursor
		{
			get
			{
				if (_addCursor == null)
					_addCursor = new Cursor(new MemoryStream(global::TitleEditorCS.Properties.Resources.Add));
				return _addCursor;
			}
		}
		protected Cursor AddSubCursor
		{
			get
			{
				if (_addSubCursor == null)
					_addSubCursor = new Cursor(new MemoryStream(global::TitleEditorCS.Properties.Resources.AddSub));
				return _addSubCursor;
			}
		}

		private TitleProjectDesign _project;

		public void SetProject(TitleProjectDesign project)
		{
			_project = project;
		}

		/// <summary>
		/// Opens a project modification that MouseUp closes. Left button: Alt selects the next
		/// region under the point; in new-region mode, or with Ctrl on empty space when a type is
		/// chosen, a new region is started; empty space otherwise begins a rubber-band selection.
		/// On a region, no modifier grabs a resize handle of a single selection, moves a
		/// multi-selection containing the point, or selects and moves this region; Shift toggles
		/// it. Exceptions are swallowed.
		/// </summary>
		private void ScreenControl_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				Project.BeginModification();
				// Client pixels times Zoom give screen pixels; at zoom 2 a click at (100, 50)
				// becomes (200, 100).
				Point pt = new Point((int)(e.X * Zoom), (int)(e.Y * Zoom));
				if (e.Button == MouseButtons.Left)
				{
					if (ModifierKeys == Keys.Alt)
					{
						TitleRegion reg = Project.FindNextRegionFromPoint(pt);
						if (reg != null)
							Project.OnSelChanged(reg);
					}
					else
					{
						TitleRegion reg = Project.FindFirstRegionFromPoint(pt);
						if (_newRegionAction && Project.RegionGuid != Guid.Empty)
						{
							selectAction = SelectAction.NewRegion;
							Project.OnSelChanged((TitleRegion)null);
						}
						else if (reg == null)
						{
							switch (ModifierKeys)
							{
								case Keys.None:
									selectAction = SelectAction.SelectRegions;
									break;
								case Keys.Control:
									if (Project.RegionGuid != Guid.Empty)
										selectAction = SelectAction.NewRegion;
									else
										selectAction = SelectAction.SelectRegions;
									break;
							}
							Project.OnSelChanged((TitleRegion)null);
						}
						else
							switch (ModifierKeys)
							{
								case Keys.None:
									if (Project.SelectedRegions.Count == 1)
									{
										// GetDragIndex returns -1 when the point is not on a
										// handle, so a single selection falls through to the move
										// test below.
										if ((_resizeIndex = ((TitleRegion)Project.SelectedRegions[0]).GetDragIndex(pt)) != -1)
										{
											selectAction = SelectAction.ResizeRegion;
											break;
										}
									}
									if ((Project.SelectedRegions.Count > 1) && TitleRegionBase.Contains(Project.SelectedRegions, pt))
									{
										selectAction = SelectAction.MoveRegions;
										TitleRegion.SetAnchorPoint(Project.SelectedRegions, pt);
										FireCoord(pt);
									}
									else
									{
										Project.OnSelChanged(reg);
										selectAction = SelectAction.ResizeRegion;
										reg.AnchorPoint = pt;
										// Moving one region reuses the resize path with the MOVE
										// index, so MouseMove handles it in its ResizeRegion case.
										_resizeIndex = TitleRegion.RESIZE_INDEX.MOVE;
									}
									// Set for both move branches; MouseMove moves the regions by
									// their offset from this grid-rounded point.
									anchorPoint = pt;
									break;
								case Keys.Control:
									selectAction = SelectAction.NewRegion;
									break;
								case Keys.Shift:
									Project.OnToggleSelection(reg);
									break;
							}
						_startPoint = pt;
						if ((selectAction == SelectAction.NewRegion) || (selectAction == SelectAction.SelectRegions))
						{
							// The first frame is zero-sized at the press point and converted to
							// desktop coordinates so MouseMove can erase it with the same XOR
							// call.
							_currRect = RectFromPointsAndZoomToSystem(_startPoint, pt);
							_currRect = this.RectangleToScreen(_currRect);
						}
					}
				}
				else
					NewRegionAction = false;
			}
			catch (Exception) { }
		}

		private void ScreenControl_Click(object sender, EventArgs e)
		{
 
		}

		/// <summary>
		/// Closes the modification opened in MouseDown and finishes the gesture. A new-region drag
		/// smaller than TitleRegion.minX or minY counts as a click and adds the next region under
		/// the pointer to the selection; a larger one creates a region. A selection drag selects
		/// the regions in the rectangle; moves and resizes were already applied while dragging.
		/// </summary>
		private void ScreenControl_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				Project.EndModification();
				Point pt = new Point((int)(e.X * Zoom), (int)(e.Y * Zoom));
				Rectangle rc = RectFromPoints(_startPoint, pt);
				switch (e.Button)
				{
					case MouseButtons.Left:
						switch (selectAction)
						{
							case SelectAction.NewRegion:
								{
									// Erases the last frame drawn by MouseMove or MouseDown;
									// skipping it would leave an XOR frame on the desktop.
									DrawReversibleFrame(_currRect);
									FireCoord(pt, rc);
									if ((rc.Width < TitleRegion.minX) || (rc.Height < TitleRegion.minY))
									{
										TitleRegion reg = Project.FindNextRegionFromPoint(pt);
										if (reg != null)
											Project.OnAddSelection(reg);
									}
									else
									{
										// Preview is switched off around CreateRegion and then
										// restored; restoring true only queues StartPreview via
										// BeginInvoke.
										bool preview = Preview;
										Preview = false;
										try
										{
											Project.CreateRegion(rc);
										}
										catch (ProcessedException) {}
										catch (Exception exc)
										{
											Error.Show(exc, "TitleRegion Constructor");
										}
										finally
										{
											Preview = preview;
										}
										InvalidateRedraw();
									}
								}
								break;
							case SelectAction.SelectRegions:
								DrawReversibleFrame(_currRect);
								Project.SelectRegionsFromRectangle(rc);
								break;
							case SelectAction.ResizeRegion:
							case SelectAction.MoveRegions:
								_resizeIndex = -1;
								break;
						}
						break;
					case MouseButtons.Right:
						// The right button only records its position; the context menu handles the
						// rest.
						_startPoint = pt;
						break;
				}
				// Reset for every button, so a stale gesture never carries into the next press.
				selectAction = SelectAction.None;
				NewRegionAction = false;
			}
			catch (Exception) {}
		}

		private void DrawReversibleFrame(Rectangle rc)
		{
			ControlPaint.DrawReversibleFrame(rc, ProjectConfig.Instance.BackColor, FrameStyle.Dashed);
		}

		/// <summary>
		/// Clamps a point into [0, Width] x [0, Height] of the screen; (2000, -5) on a 1920x1080
		/// screen becomes (1920, 0).
		/// </summary>
		private Point ValidatePoint(Point pt)
		{
			pt.X = Math.Min(pt.X, ScreenSize.Width);
			pt.X = Math.Max(pt.X, 0);
			pt.Y = Math.Min(pt.Y, ScreenSize.Height);
			pt.Y = Math.Max(pt.Y, 0);
			return pt;
		}

		/// <summary>
		/// During a rubber band the old frame is erased and the new one drawn in desktop
		/// coordinates. A resize applies the pointer to the held handle: moves go through the
		/// region's correctPoint and update the anchor, edge drags are clamped to the screen. A
		/// multi-move applies one corrected point to every selected region. With no gesture it
		/// reports coordinates and picks a cursor from the modifier keys.
		/// </summary>
		private void ScreenControl_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				Point pt = new Point((int)(e.X * Zoom), (int)(e.Y * Zoom));
				Rectangle rc = RectFromPoints(_startPoint, pt);
				switch (selectAction)
				{
					case SelectAction.NewRegion:
					case SelectAction.SelectRegions:
						{
							DrawReversibleFrame(_currRect);
							FireCoord(pt, rc);
							_currRect = this.RectangleToScreen(RectangleTVToControl(rc));
							DrawReversibleFrame(_currRect);
							if ((Project.RegionGuid != Guid.Empty) && (selectAction == SelectAction.NewRegion))
								Cursor = NewCursor;
							else
								this.Cursor = AddCursor;
						}
						break;
					case SelectAction.ResizeRegion:
						{
							TitleRegion reg = (TitleRegion)Project.SelectedRegions[0];
							if (_resizeIndex == TitleRegion.RESIZE_INDEX.MOVE)
							{
								Point pt2 = reg.correctPoint(pt);
								reg.Resize(_resizeIndex, pt2);
								anchorPoint = pt2;
							}
							else
							{
								Point pt2 = ValidatePoint(pt);
								reg.Resize(_resizeIndex, pt2);
							}
							FireCoord(pt, reg.Rect);
						}
						break;
					case SelectAction.MoveRegions:
						{
							// CorrectPoint receives all selected regions, the screen size and the
							// anchor and returns the single point passed to every region's move.
							pt = TitleRegion.CorrectPoint(Project.SelectedRegions, pt, ScreenSize, anchorPoint);
							// Setting DruggingRegions back to false after the loop refreshes
							// project info and repaints once instead of per region.
							DruggingRegions = true;
							foreach (TitleRegionBase item in Project.SelectedRegions)
							{
								TitleRegion reg = (TitleRegion)item;
								reg.Resize(TitleRegion.RESIZE_INDEX.MOVE, pt);
							}
							DruggingRegions = false;
							anchorPoint = pt;
							FireCoord(pt);
						}
						break;
					default:
						{
							if (Project.SelectedRegions.Count == 1)
							{
								Rectangle reg = Project.SelectedRegions[0].Rect;
								FireCoord(pt, reg);
							}
							else
								FireCoord(pt);
							if (!_newRegionAction)
							{
								// ModifierKeys is compared with both the key code and the modifier
								// flag forms.
								if (ModifierKeys == Keys.ControlKey || ModifierKeys == Keys.Control)
								{
									if ((Project.RegionGuid != Guid.Empty) && (selectAction == SelectAction.NewRegion))
										Cursor = NewCursor;
									else
										this.Cursor = AddCursor;
								}
								else if (ModifierKeys == Keys.ShiftKey || ModifierKeys == Keys.Shift)
									this.Cursor = AddSubCursor;
								else
									this.Cursor = Project.GetDragCursor(pt);
							}
						}
						break;
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Without a cursor position, only the single selection's rectangle is reported, or
		/// everything is cleared.
		/// </summary>
		private void ScreenControl_MouseLeave(object sender, EventArgs e)
		{
			if (DesignMode) return;
			try
			{
				if (Project.SelectedRegions.Count == 1)
				{
					Rectangle reg = Project.SelectedRegions[0].Rect;
					FireCoord(reg);
				}
				else
					FireCoord();
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Normalises two corners and clips to the screen: (100, 50) and (40, 80) give left 40, top
		/// 50, width 60, height 30. Rectangle.Intersect returns Rectangle.Empty when nothing
		/// overlaps.
		/// </summary>
		private static Rectangle RectFromPoints (Point pt1, Point pt2)
		{
			return Rectangle.Intersect(new Rectangle(new Point(0, 0), ProjectConfig.Instance.ScreenSize), Rectangle.FromLTRB(Math.Min(pt1.X, pt2.X), Math.Min(pt1.Y, pt2.Y), Math.Max(pt1.X, pt2.X), Math.Max(pt1.Y, pt2.Y)));
		}

		/// <summary>
		/// Same normalisation, but each edge is divided by Zoom (rounded as in ZoomedSize) and
		/// clipped to the zoomed client area.
		/// </summary>
		private Rectangle RectFromPointsAndZoomToSystem(Point pt1, Point pt2)
		{
			return Rectangle.Intersect(new Rectangle(new Point(0, 0), ZoomedSize), Rectangle.FromLTRB((int)(Math.Min(pt1.X, pt2.X) / Zoom + 0.49), (int)(Math.Min(pt1.Y, pt2.Y) / Zoom + 0.49), (int)(Math.Max(pt1.X, pt2.X) / Zoom + 0.49), (int)(Math.Max(pt1.Y, pt2.Y) / Zoom + 0.49)));
		}

		/// <summary>
		/// Screen to client conversion by dividing by Zoom; unlike the method above, the result is
		/// not clipped.
		/// </summary>
		private Rectangle RectangleTVToControl(Rectangle rect)
		{
			return Rectangle.FromLTRB((int)(rect.Left / Zoom + 0.49), (int)(rect.Top / Zoom + 0.49), (int)(rect.Right / Zoom + 0.49), (int)(rect.Bottom / Zoom + 0.49));
		}
		/// <summary>
		/// Multiplies by Zoom and truncates, matching the conversion the mouse handlers do inline.
		/// </summary>
		private Point PointControlToTv(Point point)
		{
			return new Point((int)(point.X * Zoom), (int)(point.Y * Zoom));
		}

		public event CoordChangedHandle CoordChangedEvent;
		public event FramesChangedHandle FramesChangedEvent;
		/// <summary>
		/// Each overload leaves the parts it does not take at int.MinValue, so the receiver shows
		/// them as empty.
		/// </summary>
		protected void FireCoord()
		{
			CoordChangedEvent?.Invoke(this, new CoordChangedEventArgs());
		}

		protected void FireCoord(Point cursorPt, Rectangle rc)
		{
			CoordChangedEvent?.Invoke(this, new CoordChangedEventArgs(cursorPt, rc));
		}

		protected void FireCoord(Point cursorPt)
		{
			CoordChangedEvent?.Invoke(this, new CoordChangedEventArgs(cursorPt));
		}

		protected void FireCoord(Rectangle rc)
		{
			CoordChangedEvent?.Invoke(this, new CoordChangedEventArgs(rc));
		}

		private void miCut_Click(object sender, EventArgs e)
		{
			Project.OnCut();
		}

		private void miCopy_Click(object sender, EventArgs e)
		{
			Project.OnCopy();
		}

		private void miPaste_Click(object sender, EventArgs e)
		{
			Project.OnPaste();
		}

		private void miDelete_Click(object sender, EventArgs e)
		{
			Project.DeleteSelected(false);
		}

		private void miSelectAll_Click(object sender, EventArgs e)
		{
			Project.SelectAll();
		}

		private void contextMenu1_Popup(object sender, EventArgs e)
		{
			MainForm.UIFlags flags = Project.UIFlags;
		}

		#region DruggingRegions
		/// <summary>
		/// Set true around per-region moves; clearing it refreshes project info and, outside
		/// preview, forces a synchronous repaint with Update.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(false)]
		public bool DruggingRegions
		{
			get { return _druggingRegions; }
			set
			{
				_druggingRegions = value;
				if (!_druggingRegions)
				{
					Project.RefreshInfo();
					if (!Preview)
						Update();
				}
			}
		}

		#endregion

		#region Invalidate
		/// <summary>
		/// Marks the cached picture dirty; the control is invalidated only outside preview, because
		/// OnPaint returns early during preview. rect is in screen pixels and is converted to
		/// client pixels.
		/// </summary>
		public void InvalidateRedraw(Rectangle rect, bool invalidateChildren)
		{
			RedrawPicture = true;
			if (!Preview)
				Invalidate(RectangleTVToControl(rect), invalidateChildren);
		}

		public void InvalidateRedraw(bool invalidateChildren)
		{
			RedrawPicture = true;
			if (!Preview)
				Invalidate(invalidateChildren);
		}

		public void InvalidateRedraw(Rectangle rect)
		{
			InvalidateRedraw(rect, false);
		}

		public void InvalidateRedraw()
		{
			InvalidateRedraw(false);
		}

		#endregion

		/// <summary>
		/// Reuses the open device when its GUID matches the configured one; otherwise disposes it
		/// and opens the configured device at Priority cooperative level on the parent form. The
		/// no-sound GUID leaves no device. A failure also resets the configured device to no sound,
		/// so later starts do not try it again.
		/// </summary>
		private void CreateDXDevice()
		{
			try
			{
				if (!DesignMode)
				{
					if (_DXDevice != null)
					{
						if (_DXDeviceGuid == ProjectConfig.Instance.DirectSoundDevice)
							return;
						_DXDevice.Dispose();
						_DXDeviceGuid = DirectSoundNameTypeConverter._NoSoundGuid;
					}
					_DXDevice = null;

					if (ProjectConfig.Instance.DirectSoundDevice == DirectSoundNameTypeConverter._NoSoundGuid)
						return;
					_DXDevice = new Device(ProjectConfig.Instance.DirectSoundDevice);
					_DXDeviceGuid = ProjectConfig.Instance.DirectSoundDevice;
					_DXDevice.SetCooperativeLevel(FindForm().Handle, CooperativeLevel.Priority);
				}
			}
			catch (Exception)
			{
				if (_DXDevice != null) _DXDevice.Dispose();
				_DXDevice = null;
				_DXDeviceGuid = DirectSoundNameTypeConverter._NoSoundGuid;
				ProjectConfig.Instance.DirectSoundDevice = DirectSoundNameTypeConverter._NoSoundGuid;
			}
		}
		/// <summary>
		/// The bitmap is full screen size, not zoomed; OnPaint scales it into the client area.
		/// Called again after a screen size change.
		/// </summary>
		private void CreateMemoryGraphics()
		{
			if (_memG != null) _memG.Dispose();
			if (_memImage != null) _memImage.Dispose();
			_memImage = new Bitmap(DX, DY, PixelFormat.Format32bppPArgb);
			_memG = Graphics.FromImage(_memImage);
			_memG.CompositingQuality = CompositingQuality.HighSpeed;
			_memG.InterpolationMode = InterpolationMode.Low;
			_memG.SmoothingMode = SmoothingMode.None;
		}

		/// <summary>
		/// Does nothing unless RedrawPicture is set, so repaints reuse the cached bitmap. Preview
		/// clears to black and draws the overlays only when DrawOnPreview is set; edit mode uses
		/// the configured back colour. Layers are drawn in order: invisible area, project regions,
		/// grid.
		/// </summary>
		protected void OnDrawPicture(Graphics memG, Rectangle clipRectangle)
		{
			if (!RedrawPicture) return;
			if (DesignMode)
				memG.Clear(BackColor);
			else
			{
				Color backColor = Color.Black;
				if (!Preview) backColor = ProjectConfig.Instance.BackColor;
				memG.Clear(backColor);
				if (!Preview || ProjectConfig.Instance.DrawOnPreview)
				{
					try
					{
						if (ProjectConfig.Instance.DrawInvisibleArea)
							memG.FillRectangles(ProjectConfig.Instance.InvisibleBrush, ProjectConfig.Instance.InvisibleRectangles);
						if (Project != null)
						{
							try
							{
								Project.OnPaint(new PaintEventArgs(memG, clipRectangle));
							}
							catch { }
						}
						if (ProjectConfig.Instance.DrawGrid)
						{
							// The grid gets doubled dot rows only in preview of an interlaced
							// project rendered field by field.
							bool twain = (Preview && Project.Interlaced && (ProjectConfig.Instance.RenderType == ProjectConfig.ERenderType.InterlaceByFields));
							DrawGrid(memG, new Rectangle(new Point(0, 0), ScreenSize),
								ProjectConfig.Instance.GridSize, backColor, twain);
						}
					}
					finally
					{
						// Restores SourceOver on the target graphics even if drawing threw.
						memG.CompositingMode = CompositingMode.SourceOver;
					}
				}
			}
			// Reached only when no exception escapes, so a failed draw leaves the picture marked
			// dirty for the next attempt.
			RedrawPicture = false;
		}
		/// <summary>
		/// Skipped during preview, when frames are blitted straight to the window by DrawToScreen,
		/// and while the project serializes. SourceCopy writes the bitmap pixels without blending
		/// against the window.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (Preview || _disposed || Disposing || IsDisposed || (!DesignMode && Project.Serializing)) return;
			e.Graphics.CompositingMode = CompositingMode.SourceCopy;
			Rectangle rc = new Rectangle(0, 0, DX, DY);
			OnDrawPicture(_memG, rc);
			// Scaling the full-size bitmap into ClientRectangle is where the zoom is applied to
			// the display.
			e.Graphics.DrawImage(_memImage, ClientRectangle, rc, GraphicsUnit.Pixel);
		}
		/// <summary>
		/// Background erasing is suppressed; OnPaint covers the whole client rectangle with the
		/// bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		/// <summary>
		/// Creates the engine region that carries the editor overlay during preview, covering the
		/// full screen with full alpha at the given z-order. It then resets the shot counter and
		/// pushes a first shot at once.
		/// </summary>
		private void CreateScreenFifo(ISLTitleTarget iTarget, ISLResourceHolder iHolder, int zOrder)
		{
			ISLTitleSurface iSurface = (ISLTitleSurface)iTarget;
			SLTitleHelperLib.CTargetParams pTargetPar = iTarget.GetTargetParams();
			_screenFifoSize = pTargetPar.m_DX * pTargetPar.m_DY * sizeof(Int32) * 3;
			_iScreenRegion = (ISLTitleRegion)iSurface.CreateTitleRectRegion(iHolder, _screenFifoSize, _screenFifoSize);
			CRegionInfo pRegion;
			pRegion = new CRegionInfo();
			pRegion.x0 = 0;
			pRegion.y0 = 0;
			pRegion.x1 = DX;
			pRegion.y1 = DY;
			pRegion.z = zOrder;
			pRegion.alfa = 255;
			pRegion.ShowLastHalfShot = 1;
			CSLTitleRegionPlacementFlds pFlags = 0;
			CSLTitleRegionPlacementFlds paramsToReceive = (0
				| CSLTitleRegionPlacementFlds.TitleRegionFld_SrctY1
				| CSLTitleRegionPlacementFlds.TitleRegionFld_SrctY0
				| CSLTitleRegionPlacementFlds.TitleRegionFld_SrctX1
				| CSLTitleRegionPlacementFlds.TitleRegionFld_SrctX0);
			_iScreenRegion.SetParameters(paramsToReceive, out pFlags, ref pRegion);
			_shotNumber = 0;
			RedrawPicture = true;
			DrawRegionImage();
		}

		/// <summary>
		/// When a redraw is pending, borrows a dx*dy*4-byte shot buffer from the engine region and,
		/// only if the engine returns exactly that size and a non-null pointer, draws the editor
		/// picture directly into it through a Bitmap wrapping that memory (stride dx*4). The shot
		/// is then confirmed with the next sequential number. OnDrawPicture clears RedrawPicture,
		/// so later ticks skip this until something invalidates.
		/// </summary>
		private unsafe void DrawRegionImage()
		{
			if (!RedrawPicture || _iScreenRegion == null) return;
			try
			{
				CRegionInfo pRegion;
				pRegion = new CRegionInfo();
				CTitleShotInfo pShot;
				pShot = new CTitleShotInfo();
				_iScreenRegion.GetParameters(out pRegion);
				int dx = pRegion.x1 - pRegion.x0;
				int dy = pRegion.y1 - pRegion.y0;
				uint context = (uint)(dx * dy);
				uint precedingCount = (uint)(context * sizeof(Int32));
				IntPtr dataBuffer = new IntPtr();
				uint bufferSize;
				// The address of the local dataBuffer is passed so the engine can write the buffer
				// pointer into it.
				_iScreenRegion.GetShotBuff(precedingCount, precedingCount, (IntPtr)(&dataBuffer), out bufferSize, 0);
				if ((precedingCount == bufferSize) && (dataBuffer != IntPtr.Zero))
				{
					using (Bitmap im = new Bitmap(dx, dy, dx * 4, PixelFormat.Format32bppPArgb, dataBuffer))
					{
						using (Graphics memG = Graphics.FromImage(im))
						{
							OnDrawPicture(memG, new Rectangle(0, 0, DX, DY));
						}
					}
					pShot.DataType = CTitleShotDataType.TitleShotDataType_BGRA;
					pShot.dx = dx;
					pShot.dy = dy;
					pShot.ShotNumber = _shotNumber;
					_shotNumber++;
					_iScreenRegion.ConfirmShotSize(0, precedingCount, ref pShot);
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Under _titleEngineSync: creates the helper and server targets, sends sound parameters
		/// (valid only when a DirectSound buffer exists), sets frame size, rate and field timing,
		/// and connects the helper to the server. When starting it also allocates the image pool
		/// and seeds the engine clock. Any failure disposes everything and surfaces as
		/// ProcessedException, with the error shown once.
		/// </summary>
		private void CreateTitlingEngine(bool bStart)
		{
			ISLTitleServerSoundTarget iSoundTarget;
			SLTitleServerLib.CTargetParams pTargetPar;
			ISLTitleServerTargetTimesEx iserverTimes;
			lock (_titleEngineSync)
			{
				try
				{
					_iTitleTarget = new SLTitleHelperLib.SLTitleTarget();
					_iTitleServerTarget = new SLTitleServerLib.SLTitleServerTarget();
					try
					{
						// Enabling ROT registration is best-effort; engines without the interface,
						// or errors, are ignored.
						ISLTitleServerMiscProperties iserverMisc = _iTitleServerTarget as ISLTitleServerMiscProperties;
						if (iserverMisc != null)
						{
							iserverMisc.TitleServerSetProperty(CTitleServerSetProperty.TitleServerProperty_EnableROTRegistration, 1);
							iserverMisc = null;
						}
					}
					catch (Exception) {}

					iSoundTarget = (ISLTitleServerSoundTarget)_iTitleServerTarget;
					lock (_soundBufferSync)
					{
						_soundParam.m_Valid = (_soundBuffer != null) ? 1 : 0;
						iSoundTarget.SetSoundTargetParams(ref _soundParam, (int)CSoundTargetParamsFlags.SoundTargetParam_All);
					}
					if (bStart)
						CreateImagesFifo();

					pTargetPar = new SLTitleServerLib.CTargetParams();
					pTargetPar.m_DX = DX;
					pTargetPar.m_DY = DY;
					pTargetPar.m_FrameRate = Project.FrameRate;
					pTargetPar.m_UpperFieldTimerShift = 0;
					// For interlaced projects not rendered as a single frame, the lower field is
					// shifted by 1 / FrameRate / 2; otherwise both field shifts are zero.
					pTargetPar.m_LowerFieldTimerShift = Project.Interlaced && ProjectConfig.Instance.RenderType != ProjectConfig.ERenderType.Single ? (1 / Project.FrameRate / 2) : 0;
					pTargetPar.m_UpperFirst = 1;
					_iTitleServerTarget.SetTargetParams(ref pTargetPar);
					_iTitleTarget.ConnectPearTarget(_iTitleServerTarget);
					if (bStart)
					{
						iserverTimes = _iTitleServerTarget as ISLTitleServerTargetTimesEx;
						if (iserverTimes != null)
						{
							TimeStamp ts = TimeStamp;
							// Seeds the engine with the show-shot anchor times and the current
							// render and show shot numbers so its timing starts aligned with the
							// paint clock.
							iserverTimes.SetTargetAnchorTimes((ulong)ts.ShowGlobalShot, (uint)ts.SystemTimeInMs,
								(ulong)ts.SystemTimeAsFileTime, (ulong)ts.PerformanceCounterIn100ns);
							iserverTimes.SetTargetTimes((ulong)_renderShotNumber, (ulong)ts.ShowGlobalShot);
							System.Diagnostics.Trace.WriteLine(String.Format("({0}) {1} anchorTime:{2:hh:mm:ss.fff} showShot:{3} renderShot:{4} fifoLength:{5}",
								Thread.CurrentThread.ManagedThreadId, "CreateTitlingEngine",
								DateTime.FromFileTimeUtc(ts.SystemTimeAsFileTime), ts.ShowGlobalShot, _renderShotNumber, ImagesFifo.Count));
						}
					}
					// The editor overlay region is created last, at z-order int.MinValue + 1.
					CreateScreenFifo(_iTitleTarget, _resourceHolder, int.MinValue + 1);
					Project.SetTarget(_iTitleServerTarget, _iTitleTarget, _resourceHolder);
				}
				catch (ProcessedException)
				{
					DisposeTitlingEngine();
					throw;
				}
				catch (Exception exc)
				{
					DisposeTitlingEngine();
					Error.Show(exc, "CreateTitlingEngine");
					throw new ProcessedException(exc);
				}
			}
		}

		/// <summary>
		/// Allocates (_internalFifoSize + 1) holders per field: 5 for progressive output, 10 when
		/// interlaced fields are rendered separately. Each holder is sized to the zoomed screen.
		/// </summary>
		private void CreateImagesFifo()
		{
			ClearImagesFifo();
			bool twain = (Project.Interlaced && (ProjectConfig.Instance.RenderType == ProjectConfig.ERenderType.InterlaceByFields));
			int k = twain ? 2 : 1;
			for (int i = 0; i < (_internalFifoSize + 1) * k; i++)
				ImagesFifoFree.Enqueue(new ImageHolder(DX, DY, Zoom));
		}

		/// <summary>
		/// Disposing frees each holder's unmanaged pixel memory; both queues are emptied under the
		/// shared lock.
		/// </summary>
		private void ClearImagesFifo()
		{
			lock (ImagesFifo.SyncRoot)
			{
				foreach (ImageHolder item in ImagesFifo)
				{
					item.Dispose();
				}
				ImagesFifo.Clear();
				foreach (ImageHolder item in ImagesFifoFree)
				{
					item.Dispose();
				}
				ImagesFifoFree.Clear();
			}
		}

		/// <summary>
		/// Deactivates and releases the screen region first, then frees the image pool, detaches
		/// the project, turns ROT registration off and releases the helper, server and resource
		/// holder COM objects, clearing each reference. Errors are swallowed, and a collection is
		/// forced after the lock is released.
		/// </summary>
		private void DisposeTitlingEngine()
		{
			lock (_titleEngineSync)
			{
				try
				{
					int rf;
					if (_iScreenRegion != null)
					{
						_iScreenRegion.SetActive(0, 0, 0);
						if (Marshal.IsComObject(_iScreenRegion)) rf = Marshal.ReleaseComObject(_iScreenRegion);
						_iScreenRegion = null;
					}
					ClearImagesFifo();
					Project.ReleaseTarget();
					try
					{
						ISLTitleServerMiscProperties iserverMisc = _iTitleServerTarget as ISLTitleServerMiscProperties;
						if (iserverMisc != null)
						{
							iserverMisc.TitleServerSetProperty(CTitleServerSetProperty.TitleServerProperty_EnableROTRegistration, 0);
							iserverMisc = null;
						}
					}
					catch (Exception) {}
					if (_iTitleTarget != null)
					{
						if (Marshal.IsComObject(_iTitleTarget)) rf = Marshal.ReleaseComObject(_iTitleTarget);
						_iTitleTarget = null;
					}
					if (_iTitleServerTarget != null)
					{
						if (Marshal.IsComObject(_iTitleServerTarget)) rf = Marshal.ReleaseComObject(_iTitleServerTarget);
						_iTitleServerTarget = null;
					}
					if (_resourceHolder != null)
					{
						if (Marshal.IsComObject(_resourceHolder)) rf = Marshal.ReleaseComObject(_resourceHolder);
						_resourceHolder = null;
					}
				}
				catch { }
			}
			System.GC.Collect();
		}

		#region TitlingEngine property

		/// <summary>
		/// Setting true queues StartPreview with BeginInvoke, so the getter still reads false until
		/// it runs; setting false stops synchronously.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(false)]
		public bool Preview
		{
			get { return _preview; }
			set
			{
				if (value != _preview)
				{
					if (value)
						BeginInvoke(new MethodInvoker(StartPreview));
					else
						StopPreview(false);
				}
			}
		}

		/// <summary>
		/// Written with Interlocked because the UI thread sets it and the timer thread clears it
		/// through DrawRegionImage.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(true)]
		public bool RedrawPicture
		{
			get { return _redrawPicture != 0; }
			set { Interlocked.Exchange(ref _redrawPicture, value ? 1 : 0); }
		}

		#endregion

		/// <summary>
		/// Builds the sound parameters (without opening a device) and a non-started engine once,
		/// then always tears both down in the finally block.
		/// </summary>
		public void StartStopEngine()
		{
			try
			{
				CreateSoundBuffer(false);
				CreateTitlingEngine(false);
			}
			catch (ProcessedException) {}
			catch (Exception exc)
			{
				Error.Show(exc, "FirstCreateEngine Start");
			}
			finally
			{
				lock (this)
				{
					try
					{
						DisposeSoundBuffer();
						DisposeTitlingEngine();
					}
					catch (ProcessedException) { }
					catch (Exception) { }
				}

			}
		}
		
		/// <summary>
		/// Runs under lock(this), like StopPreview. Order: reset counters, start-time offset and
		/// TimeStamp, create sound then engine, set the worker period to 1 ms, start looping sound,
		/// the clock and the timer, activate the overlay region, wait four frame periods, then let
		/// the project start. Any failure rolls back through StopPreview(false).
		/// </summary>
		private void StartPreview()
		{
			lock (this)
			{
				if (!_preview)
				{
					Cursor prevCursor = Cursor.Current;
					try
					{
						Cursor.Current = Cursors.WaitCursor;
						hWnd = Handle;
						_preview = true;
						RedrawPicture = true;
						// Render numbering starts at _internalFifoSize - 1 = 3 and show numbering
						// at 0, matching the four-frame lead the paint step subtracts.
						_renderShotNumber = _internalFifoSize - 1;
						_showShotNumber = 0;
						TimeStamp = AnchorClock.GetTimeStamp(_showShotNumber);
						_startTime.Offset = _internalFifoSize / Project.FrameRate;
						_renderSkipShots = 0;
						_paintSkipShots = 0;

						CreateSoundBuffer(true);
						CreateTitlingEngine(true);

						Application.DoEvents();
						Cursor.Current = Cursors.WaitCursor;
						timerWorker.Period = 1;
						if (_soundBuffer != null)
							_soundBuffer.Play(0, BufferPlayFlags.Looping);
						_startTime.Start();
						timerWorker.Start();
						_iScreenRegion.SetActive(1, 1, 0);
						// Waits four frames of at least 40 ms each; at 25 or 50 fps this is 160
						// ms.
						Thread.Sleep(Math.Max((int)(1 / Project.FrameRate * 1000.0), 40) * 4);
						Project.StartPreview();
						Application.DoEvents();
					}
					catch (ProcessedException)
					{
						try
						{
							StopPreview(false);
						}
						catch { }
					}
					catch (Exception exc)
					{
						try
						{
							StopPreview(false);
						}
						catch { }
						Error.Show(exc, "StartPreview");
					}
					finally
					{
						Cursor.Current = prevCursor;
						Project.OnRefreshInfo();
					}
				}
			}
		}

		/// <summary>
		/// Always fills _soundParam (stereo 32-bit float, 8 bytes per sample frame) and
		/// _samplesPerFrame. With bCreateDevice it also opens the device and a one-second looping
		/// buffer: 48000 Hz gives 384,000 bytes. The buffer is zero-filled and the write position
		/// placed four frames ahead: 1920 samples * 4 * 8 = 61,440 bytes at 25 fps.
		/// </summary>
		private void CreateSoundBuffer(bool bCreateDevice)
		{
			lock (_soundBufferSync)
			{
				_soundParam.m_Channels = 2;
				_soundParam.m_Type = CSoundSampleType.SoundSampeType_Float;
				_soundParam.m_SampleSize = _soundParam.m_Channels * sizeof(float);
				_soundParam.m_FrameRate = Project.FrameRate;
				_soundParam.m_SampleRate = SoundSampleRate;
				_soundParam.m_Valid = 0;

				_samplesPerFrame = _soundParam.m_SampleRate / (_soundParam.m_FrameRate + _frameRateError);

				if (bCreateDevice) {
					CreateDXDevice();
					if (_DXDevice != null)
					{
						try 
						{
							// With _frameRateError at 0 the ratio is 1, so this equals the
							// configured sample rate.
							int samplesPerSec = (int)(_soundParam.m_SampleRate * ((_soundParam.m_FrameRate + _frameRateError) / _soundParam.m_FrameRate));
							WaveFormat waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(samplesPerSec, _soundParam.m_Channels);
							using (BufferDescription bufferDescription = new BufferDescription(waveFormat))
							{
								bufferDescription.BufferBytes = (int)(1 * waveFormat.AverageBytesPerSecond);
								bufferDescription.GlobalFocus = true;
								bufferDescription.DeferLocation = true;
								bufferDescription.CanGetCurrentPosition = true;
								_soundBuffer = new SecondaryBuffer(bufferDescription, _DXDevice);
								_soundBufferSize = (uint)bufferDescription.BufferBytes;
								_soundLastWritePos = (uint)((uint)(_samplesPerFrame * _internalFifoSize) * _soundParam.m_SampleSize);
								_soundWriteProgress = (ulong)(_internalFifoSize * _samplesPerFrame) * (ulong)_soundParam.m_SampleSize;
								_soundLastPlayPos = 0;
								byte[] buffer = new byte[bufferDescription.BufferBytes];
								Array.Clear(buffer, 0, buffer.Length);
								_soundBuffer.RestoreBuffer();
								_soundBuffer.Write(0, buffer, LockFlag.EntireBuffer);
								_soundBuffer.SetCurrentPosition(0);
							}
							_soundParam.m_Valid = 1;
						}
						catch (Exception exc)
						{
							// On failure the buffer and device are released and m_Valid stays 0,
							// so preview runs without sound.
							DisposeSoundBuffer();
							Error.Show(exc, "StartPreview Create Sound Buffer");
						}
					}
				}
			}
		}

		/// <summary>
		/// The timer is stopped first; a tick already running holds _titleEngineSync, which
		/// DisposeTitlingEngine waits for. clean = false repaints the editor view and reports a
		/// zero frame count, which FramesChangedArgs shows as Ready.
		/// </summary>
		private void StopPreview(bool clean)
		{
			lock (this)
			{
				if (_preview)
				{
					try
					{
						_preview = false;
						timerWorker.Stop();
						DisposeSoundBuffer();
						DisposeTitlingEngine();
						hWnd = IntPtr.Zero;
						if (!clean)
						{
							InvalidateRedraw();
							FramesChangedEvent?.Invoke(this, new FramesChangedArgs(0, 0, 0));
						}
					}
					catch (ProcessedException) {}
					catch (Exception) {}
				}
			}
		}

		/// <summary>
		/// Also closes the DirectSound device, so the next CreateDXDevice opens it anew.
		/// </summary>
		private void DisposeSoundBuffer()
		{
			lock (_soundBufferSync)
			{
				if (_soundBuffer != null)
				{
					try
					{
						_soundBuffer.Stop();
					}
					catch { }
					_soundBuffer.Dispose();
				}
				_soundBuffer = null;
				if (_DXDevice != null)
					_DXDevice.Dispose();
				_DXDevice = null;
				_DXDeviceGuid = DirectSoundNameTypeConverter._NoSoundGuid;
				_soundParam.m_Valid = 0;
			}
		}
		#region ISLTitleRenderHelper_1 Members

		/// <summary>
		/// Engine callback with one rendered frame. With field-by-field interlacing the frame is
		/// copied twice, as shots n*2 and n*2+1 (render shot 10 gives 20 and 21); otherwise once as
		/// shot n. When no free holder is left, the oldest queued image is overwritten and counted
		/// as a paint skip. Any exception counts as a render skip.
		/// </summary>
		public void PutBuffer(int dx, int dy, int stride, int cb, ref byte Data)
		{
			if (!Preview) return;
			try
			{
				ImageHolder imHolder = null;
				lock (ImagesFifo.SyncRoot)
				{
					bool twain = (Project.Interlaced && (ProjectConfig.Instance.RenderType == ProjectConfig.ERenderType.InterlaceByFields));
					int k = twain ? 2 : 1;
					for (int i = 0; i < k; i++)
					{
						if (ImagesFifoFree.Count == 0)
						{
							imHolder = (ImageHolder)ImagesFifo.Dequeue();
							_paintSkipShots++;
						}
						else
							imHolder = (ImageHolder)ImagesFifoFree.Dequeue();
						imHolder.CopyBitmap(ref Data, dx, dy, stride, cb, _renderShotNumber * k + i,  Zoom, twain);
						ImagesFifo.Enqueue(imHolder);
					}
				}
			}
			catch
			{
				_renderSkipShots++;
			}
		}

		/// <summary>
		/// Unmanaged BGRA frame scaled to the zoomed screen, tagged with its shot number, filled by
		/// a COM stretch routine and blitted by DrawToScreen.
		/// </summary>
		private class ImageHolder : IDisposable
		{
			#region StretchImage
            [global::System.Runtime.InteropServices.GuidAttribute("076F9D3D-D665-41EC-8DAE-71D679F9E118")]
            [global::System.Runtime.InteropServices.InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
			public interface IStretchImage
			{
				void StretchImage(IntPtr lpvDst, IntPtr lpvSrc,
					 uint nWidthDst, uint nHeightDst, uint nWidthSrc, uint nHeightSrc,
					 int iStrideDst, int iStrideSrc, int nFormat);
			}

			static readonly Guid CLSID_StreachImage = new Guid("31E38A3B-4457-4227-95B0-AC737DAC583E");
			/// <summary>
			/// Created once for the type; the as cast yields null if the class is not available.
			/// </summary>
			static ICONVERTIMAGELib.IStretchImage streatchImage = ComRegistry.ClassRegistry.CreateInstance(CLSID_StreachImage) as ICONVERTIMAGELib.IStretchImage;
			#endregion

			private static long _blocks = 0;
			private bool _disposed = false;

			public IntPtr Image { get; private set; } = IntPtr.Zero;
			public int DX { get; private set; }
			public int DY { get; private set; }
			public int Stride { get; private set; }
			public int Shot { get; private set; }
			/// <summary>
			/// Destination rows per source row, DY / dySrc rounded: 1 at zoom 1, 0 at zoom 2 (0.5 +
			/// 0.49 truncates to 0), 2 at zoom 0.5.
			/// </summary>
			private int ExtraLines{ get; set; } = 1;

			private enum ImageFormats
			{
				FORMAT_FORWARD			= 0,
				FORMAT_WIDE				= 1,
				FORMAT_WIDE_ALPHA		= 2,
				FORMAT_DOUBLE			= 3,
				FORMAT_DOUBLE_ALPHA		= 4,

				FORMAT_UYVY				= 0,
				FORMAT_YUY2				= 5,
				FORMAT_YVYU				= 6,
				FORMAT_Y16				= 1,
				FORMAT_Y16A				= 2,
				FORMAT_Y32				= 3,
				FORMAT_Y32A				= 4,

				FORMAT_BGR				= 7,
				FORMAT_BGRA				= 8,

				FORMAT_WIDE_ALPHA_RLE	= 9,
				FORMAT_Y16A_RLE			= 9,

				FORMAT_YV12				= 10,
				FORMAT_IYUV				= 11,

				FORMAT_Y32_2			= 12,
				FORMAT_Y32A_2			= 13,
			}

			private void Alloc()
			{
				// Reserves ExtraLines rows beyond DY so the odd field can be written ExtraLines
				// rows lower without overrunning.
				Image = Marshal.AllocHGlobal((DX * (DY + ExtraLines) * Marshal.SizeOf(typeof(RGBQUAD))));
			}

			/// <summary>
			/// Zeroing the dimensions after freeing makes a later CopyBitmap fail its size check
			/// instead of writing to freed memory.
			/// </summary>
			private void Free()
			{
				if (Image != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(Image);
					Image = IntPtr.Zero;
					DX = 0;
					DY = 0;
					Stride = 0;
				}
			}

			public ImageHolder(int dxSrc, int dySrc, double zoom)
			{
				DX = (int)(dxSrc/zoom + 0.49);
				DY = (int)(dySrc/zoom + 0.49);
				Stride = DX * Marshal.SizeOf(typeof(RGBQUAD));
				ExtraLines = (int)((double)DY / (double)dySrc + 0.49);
				Alloc();
			}

			/// <summary>
			/// Releases the unmanaged pixels if Dispose was never called.
			/// </summary>
			~ImageHolder()
			{
				Dispose(false);
			}

			/// <summary>
			/// Throws ArgumentException if the source size or zoom no longer matches this holder.
			/// Progressive frames are stretched whole. A field takes every second source row
			/// (doubled stride, half height) stretched to full DY. The odd field starts one source
			/// row in and is written ExtraLines rows lower, after which its first row is copied up
			/// to fill the rows above.
			/// </summary>
			unsafe public void CopyBitmap(ref byte imageSrc, int dxSrc, int dySrc, int srcStride, int cb, int shot, double zoom, bool interlaced)
			{
				if (DX != (int)(dxSrc / zoom + 0.49) || DY != (int)(dySrc / zoom + 0.49))
					throw new ArgumentException();
				fixed (byte* pSrcData = &imageSrc)
				{
					if (interlaced)
					{
						int parity = (shot % 2);
						int srcOffset = 0;
						int dstOffset = 0;
						int dstStride = Stride;
						if (parity > 0)
						{
							srcOffset = srcStride;
							dstOffset = dstStride * ExtraLines;
						}
						streatchImage.StretchImage((IntPtr)((byte*)Image + dstOffset), (IntPtr)(pSrcData + srcOffset), (uint)DX, (uint)DY, (uint)dxSrc, (uint)dySrc / 2, (int)dstStride, (int)(srcStride * 2), (int)ImageFormats.FORMAT_BGRA);
						if (parity > 0)
						{
							byte* pSource = (byte*)Image + dstOffset;
							int len = (int)(DX * Marshal.SizeOf(typeof(RGBQUAD)));
							byte* pDestination = (byte*)Image;
							for (int i = 0; i < ExtraLines; i++)
							{
								System.Buffer.MemoryCopy(pSource, pDestination, len, len);
								pDestination += dstStride;
							}
						}
					}
					else
					{
						streatchImage.StretchImage((IntPtr)Image, (IntPtr)pSrcData, (uint)DX, (uint)DY, (uint)dxSrc, (uint)dySrc, (int)Stride, (int)srcStride, (int)ImageFormats.FORMAT_BGRA);
					}
				}
				Shot = shot;
			}

			#region IDisposable Members
			public void Dispose()
			{
				Dispose(true);
			}

			/// <summary>
			/// Frees on both paths because the holder owns only unmanaged memory.
			/// </summary>
			private void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					Free();
					_disposed = true;
				}
			}
			#endregion
		}
		#endregion

		#region ISLTitleRenderSoundHelper Members

		/// <summary>
		/// Engine callback with shotsCount sound chunks for the current render shot. It restores a
		/// lost buffer (silence plus a four-frame lead, restarting playback), or else zeroes the
		/// bytes played since the last call once they reach 1024. It pads with silence when the
		/// stream lags the video, then writes each chunk at the ring position. Errors are only
		/// traced.
		/// </summary>
		unsafe void ISLTitleRenderSoundHelper.PutSoundBuffers(int shotsCount, ref CSoundShotDescriptor pSoundShots)
		{
			lock (_soundBufferSync)
			{
				if (_soundBuffer == null) return;
				try
				{
					fixed (CSoundShotDescriptor* _pSoundShots = &pSoundShots)
					{
						int playPos;
						int writePos;
						uint diff;
						bool bufferWasLost = _soundBuffer.RestoreBuffer();
						if (bufferWasLost)
						{
							byte[] _buffer;
							_soundBuffer.SetCurrentPosition(0);
							_soundLastPlayPos = 0;
							_soundLastWritePos = (uint)((uint)(_samplesPerFrame * _internalFifoSize) * _soundParam.m_SampleSize);
							_buffer = new byte[_soundLastWritePos];
							_soundBuffer.Write(0, _buffer, LockFlag.None);
							var st = _soundBuffer.Status;
							Trace.TraceError("PutSoundBuffers bufferWasLost status:{0}", st);
							if ((st & BufferStatus.Playing) == 0)
								_soundBuffer.Play(0, BufferPlayFlags.Looping);
						}
						else
						{
							_soundBuffer.GetCurrentPosition(out playPos, out writePos);
							// Wrap example: size 384,000, last 380,000, play 2,000 gives 384,000 -
							// 380,000 + 2,000 = 6,000 played bytes.
							if (playPos < _soundLastPlayPos)
								diff = _soundBufferSize - _soundLastPlayPos + (uint)playPos;
							else
								diff = (uint)playPos - _soundLastPlayPos;

							// Do write
							if (diff >= 1024)
							{
								byte[] buffer = new byte[diff];
								_soundBuffer.Write((int)_soundLastPlayPos, buffer, LockFlag.None);
								_soundLastPlayPos = (uint)playPos;
							}
						}

						uint neadBytes = 0;
						for(int i = 0; i < shotsCount; i++)
							neadBytes += (uint)_pSoundShots[i].m_Size;
						// Bytes that should exist by the end of render shot n, (n + 1) *
						// samplesPerFrame * 8, minus what has been written. Example: shot 99 at
						// 1920 samples gives 1,536,000; with 1,500,000 written and 15,360
						// arriving, the gap is 36,000 and 20,640 bytes of silence are inserted.
						uint bytesToWrite = (uint)((long)((_renderShotNumber + 1) * _samplesPerFrame) * _soundParam.m_SampleSize - (long)_soundWriteProgress);
						if (bytesToWrite > neadBytes + _soundParam.m_SampleSize * shotsCount)
						{
							uint delta = (uint)(bytesToWrite - neadBytes);
							Trace.TraceError("PutSoundBuffers LOST(shotsCount:{0}) needBytes:{1} > inBytes:{2} delta:{3} _soundBufferSize:{4}", shotsCount, bytesToWrite, neadBytes, delta, _soundBufferSize);
							if (!bufferWasLost)
							{
								// A gap larger than the whole buffer resets it to silence at
								// position 0 instead of writing more than it holds.
								if (delta > _soundBufferSize)
								{
									byte[] _buffer = new byte[(int)_soundBufferSize];
									_soundBuffer.SetCurrentPosition(0);
									_soundLastWritePos = (uint)((uint)(_samplesPerFrame * _internalFifoSize) * _soundParam.m_SampleSize);
									_soundLastPlayPos = 0;
									_soundBuffer.Write(0, _buffer, LockFlag.EntireBuffer);
								}
								else
								{
									byte[] _buffer = new byte[delta];
									_soundBuffer.RestoreBuffer();
									_soundBuffer.Write((int)_soundLastWritePos, _buffer, LockFlag.None);
									_soundLastWritePos = (_soundLastWritePos + delta) % _soundBufferSize;
								}
							}
							_soundWriteProgress += delta;
						}
						// Chunks are consumed from the last descriptor to the first, each
						// advancing the ring position modulo the buffer size and the total
						// progress.
						for (int v = shotsCount - 1; v >= 0; v--)
						{
							int cbSoundShot = _pSoundShots[v].m_Size;
							using (Stream soundBitsPtr = new UnmanagedMemoryStream((byte*)_pSoundShots[v].m_Buffer.ToPointer(), cbSoundShot, cbSoundShot, FileAccess.Read))
							{
								_soundBuffer.Write((int)_soundLastWritePos, soundBitsPtr, cbSoundShot, LockFlag.None);
								soundBitsPtr.Close();
							}
							_soundLastWritePos = (_soundLastWritePos + (uint)cbSoundShot) % _soundBufferSize;
							_soundWriteProgress += (uint)cbSoundShot;
						}
					}
				}
				catch (Exception excep) {
					Trace.TraceError("PutSoundBuffers Exception:{0}", excep);
				}
			}
		}

		#endregion

		#region RenderThread
		private void timerPaint_Tick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Holds _titleEngineSync for the whole tick so StopPreview cannot dispose the engine
		/// mid-render. The elapsed time is read once and used for both steps: show the due image,
		/// then render.
		/// </summary>
		private void timerWorker_Tick(object sender, EventArgs e)
		{
			lock (_titleEngineSync)
			{
				if (!Preview || _iTitleServerTarget == null)
					return;
				double fromStartTime = _startTime.FromStart;
				double cShots = fromStartTime * Project.FrameRate;
				timerPaint_work(fromStartTime);
				timerWorker_work(fromStartTime);
			}
		}

		/// <summary>
		/// Renders up to the shot the clock has reached. If the renderer is more than three shots
		/// behind, the excess is skipped with NextFrame and counted: render 10 with current 20
		/// skips 7 and then renders 18, 19 and 20. Engines with the times interface get the anchor
		/// and shot numbers before each RenderFrame_1; others are advanced one frame at a time.
		/// </summary>
		private void timerWorker_work(double fromStartTime)
		{
			int _iCurrShot = (int)(fromStartTime * Project.FrameRate);
			if (_iCurrShot > _renderShotNumber)
			{
				int rep = _iCurrShot - _renderShotNumber;
				long skip = rep - (_renderShotNumber == -1 ? 0 : 3);
				if (skip > 0)
				{
					_renderSkipShots += (int)skip;
					_renderShotNumber += (int)skip;
					rep -= (int)skip;
					_iTitleServerTarget.NextFrame((int)skip);

				}
				// Refreshes the editor overlay shot before the new frames are rendered.
				DrawRegionImage();
				ISLTitleServerTargetTimesEx iTitleTimes2 = _iTitleServerTarget as ISLTitleServerTargetTimesEx;
				if (iTitleTimes2 != null)
				{
					TimeStamp ts = TimeStamp;
					for (; rep > 0 ; rep--)
					{
						_renderShotNumber++;
						iTitleTimes2.SetTargetAnchorTimes((ulong)ts.ShowGlobalShot, (uint)ts.SystemTimeInMs,
							(ulong)ts.SystemTimeAsFileTime, (ulong)ts.PerformanceCounterIn100ns);
						iTitleTimes2.SetTargetTimes((ulong)_renderShotNumber, (ulong)ts.ShowGlobalShot);
						_iTitleServerTarget.RenderFrame_1(this);
					}
				}
				else
				{
					while (rep > 0)
					{
						_renderShotNumber++;
						_iTitleServerTarget.NextFrame(1);
						_iTitleServerTarget.RenderFrame_1(this);
						rep--;
					}
				}
			}
		}

		/// <summary>
		/// Builds a trace text such as "_imagesFifo.Count:2 Shots:20,21," listing the queued shot
		/// numbers.
		/// </summary>
		private String ImagesFifoToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendFormat("_imagesFifo.Count:{0} Shots:", ImagesFifo.Count);
			foreach (ImageHolder item in ImagesFifo)
			{
				sb.AppendFormat("{0},", item.Shot);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The target shot is elapsed * FrameRate * k minus _internalFifoSize * k, so an image
		/// tagged s is shown when the clock reaches s + 4k, keeping rendering four frames ahead.
		/// Example: progressive, 25 fps, 2.0 s gives 46; queued shots below 46 are recycled as
		/// paint skips and shot 46, if at the head, is drawn.
		/// </summary>
		private void timerPaint_work(double fromStartTime)
		{
			if (!Preview) 
				return;
			try
			{
				bool twain = (Project.Interlaced && (ProjectConfig.Instance.RenderType == ProjectConfig.ERenderType.InterlaceByFields));
				int k = twain ? 2 : 1;
				int _showShotParit = (int)(fromStartTime * Project.FrameRate * k) - (_internalFifoSize * k);
				_showShotNumber = _showShotParit;
				ImageHolder imHolder = null;
				lock (ImagesFifo.SyncRoot)
				{
					while ((ImagesFifo.Count != 0) && (((ImageHolder)ImagesFifo.Peek()).Shot - _showShotParit < 0))
					{
						imHolder = (ImageHolder)ImagesFifo.Dequeue();
						_paintSkipShots++;
						ImagesFifoFree.Enqueue(imHolder);
						imHolder = null;
					}
					// After the loop the head is never older than the target, so this takes it
					// only when its shot equals the target; later shots wait for their tick.
					if ((ImagesFifo.Count != 0) && (((ImageHolder)ImagesFifo.Peek()).Shot - _showShotParit <= 0))
						imHolder = (ImageHolder)ImagesFifo.Dequeue();
				}
				if (imHolder != null)
				{
					int _showShot = imHolder.Shot;
					DrawToScreen(imHolder);
					lock (ImagesFifo.SyncRoot)
					{
						ImagesFifoFree.Enqueue(imHolder);
					}
					_showShotNumber = _showShot;
					// Raised asynchronously through the delegate's BeginInvoke; paint skips are
					// divided by k to count frames rather than fields.
					FramesChangedEvent?.BeginInvoke(this, new FramesChangedArgs(_showShot, _renderSkipShots, _paintSkipShots / k), null, null);
				}
				// Back to frame numbers; TimeStamp is refreshed only when the shown frame changes.
				_showShotNumber /= k;
				if (_showShotNumber != TimeStamp.ShowGlobalShot)
					TimeStamp = AnchorClock.GetTimeStamp(_showShotNumber);
			}
			catch
			{
				_paintSkipShots ++;
			}
		}

		#endregion

		/// <summary>
		/// Blits the holder's pixels straight into the window through its device context, outside
		/// the WinForms paint cycle. The negative height marks a top-down bitmap. A missing DC or
		/// any error counts as a paint skip.
		/// </summary>
		private void DrawToScreen(ImageHolder imHolder)
		{
			try
			{
				if (hWnd == IntPtr.Zero)
					return;
				IntPtr hdc = new IntPtr(User.GetDC(hWnd));
				if (hdc != IntPtr.Zero)
				{
					try
					{
						BITMAPINFO bmi;
						bmi = new BITMAPINFO();
						bmi.bmiColors = new RGBQUAD();
						bmi.bmiHeader.biSize = Marshal.SizeOf(bmi.bmiHeader);
						bmi.bmiHeader.biWidth = imHolder.DX;
						bmi.bmiHeader.biHeight = -imHolder.DY;
						bmi.bmiHeader.biPlanes = 1;
						bmi.bmiHeader.biBitCount = 32;
						bmi.bmiHeader.biCompression = 0;//RGB(rawimage)
						bmi.bmiHeader.biSizeImage = imHolder.DX * imHolder.DY * Marshal.SizeOf(typeof(RGBQUAD));
						bmi.bmiHeader.biXPelsPerMeter = 0;
						bmi.bmiHeader.biYPelsPerMeter = 0;
						bmi.bmiHeader.biClrUsed = 0;
						bmi.bmiHeader.biClrImportant = 0;
						GDI.SetDIBitsToDevice(hdc, 0, 0, imHolder.DX, imHolder.DY, 0, 0, 0, imHolder.DY, imHolder.Image, ref bmi, (int)BitmapHelper.DIB.RGB_COLORS);
					}
					finally
					{
						User.ReleaseDC(hWnd, hdc);
					}
				}
				else
					_paintSkipShots++;
			}
			catch (Exception)
			{
				_paintSkipShots++;
			}
		}
		/// <summary>
		/// Scales the context-menu icon size by DPI: at 144 dpi the factor is 1.5 and icons become
		/// 24x24.
		/// </summary>
		private void ScreenControl_Load(object sender, EventArgs e)
		{
			RedrawPicture = true;
			if (!DesignMode)
			{
				float dpiX;
				using (Graphics g = CreateGraphics())
					dpiX = g.DpiX;
				if (dpiX != 96)
				{
					float wScale = 1;
					float hScale = 1;
					wScale = hScale = ((float)dpiX) / 96;
					contextMenuStrip1.AutoSize = false;
					contextMenuStrip1.ImageScalingSize = new Size((int)(16 * wScale), (int)(16 * hScale));
					contextMenuStrip1.AutoSize = true;
				}
			}
		}

		/// <summary>
		/// Arrow keys are marked as input keys so KeyDown receives them instead of focus
		/// navigation, except with Ctrl or Alt held.
		/// </summary>
		private void ScreenControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					e.IsInputKey = ((e.Modifiers != Keys.Control) && (e.Modifiers != Keys.ControlKey) && (e.Modifiers != Keys.Alt));
					break;
			}
		}

		/// <summary>
		/// Enables each context-menu item from the project's current UI flags.
		/// </summary>
		private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
		{
			MainForm.UIFlags flags = Project.UIFlags;
			cutToolStripMenuItem.Enabled = (flags & MainForm.UIFlags.Cut) > 0;
			copyToolStripMenuItem.Enabled = (flags & MainForm.UIFlags.Copy) > 0;
			pastToolStripMenuItem.Enabled = (flags & MainForm.UIFlags.Paste) > 0;
			deleteToolStripMenuItem.Enabled = (flags & MainForm.UIFlags.Delete) > 0;
			selectAllToolStripMenuItem.Enabled = (flags & MainForm.UIFlags.SelectAll) > 0;
		}

		#region Key Actions
		/// <summary>
		/// Arrows move the selection by one grid step, or with Shift resize it. Pressing Ctrl
		/// during a rubber-band selection turns it into new-region drawing, and the modifier keys
		/// alone only change the cursor.
		/// </summary>
		private void ScreenControl_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					Cursor = Cursors.Hand;
					if ((e.Modifiers == Keys.Shift) || (e.Modifiers == Keys.ShiftKey))
						ResizeSelectedRegions(e);
					else
						MoveSelectedRegions(e);
					break;
				case Keys.ControlKey:
					if (selectAction == SelectAction.SelectRegions)
					{
						selectAction = SelectAction.NewRegion;
						NewRegionAction = true;
					}
					else if ((selectAction == SelectAction.None) && (Project.RegionGuid != Guid.Empty))
						Cursor = AddCursor;
					break;
				case Keys.ShiftKey:
					if (selectAction == SelectAction.None)
						Cursor = AddSubCursor;
					break;
			}
		}

		/// <summary>
		/// Releasing Ctrl mid-drag turns new-region drawing back into a selection; releasing Shift
		/// leaves new-region mode.
		/// </summary>
		private void ScreenControl_KeyUp(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.ShiftKey:
					NewRegionAction = false;
					break;
				case Keys.ControlKey:
					if (selectAction == SelectAction.NewRegion)
					{
						selectAction = SelectAction.SelectRegions;
						NewRegionAction = false;
					}
					else if (selectAction == SelectAction.None)
						NewRegionAction = false;
					break;
			}
		}

		/// <summary>
		/// Uses the origin as anchor and one grid step as the target point, so every selected
		/// region moves by that step after CorrectPoint limits it. Example: a grid of 8x8 and Left
		/// give (-8, 0).
		/// </summary>
		private void MoveSelectedRegions(KeyEventArgs e)
		{
			Point pt = new Point(0, 0);
			{
				anchorPoint = pt;
				TitleRegion.SetAnchorPoint(Project.SelectedRegions, anchorPoint);
				switch (e.KeyCode)
				{
					case Keys.Up:
						pt.Offset(0, -ProjectConfig.Instance.GridSize.Height);
						break;
					case Keys.Down:
						pt.Offset(0, ProjectConfig.Instance.GridSize.Height);
						break;
					case Keys.Left:
						pt.Offset(-ProjectConfig.Instance.GridSize.Width, 0);
						break;
					case Keys.Right:
						pt.Offset(ProjectConfig.Instance.GridSize.Width, 0);
						break;
				}
			}
			pt = TitleRegion.CorrectPoint(Project.SelectedRegions, pt, ScreenSize, anchorPoint);
			DruggingRegions = true;
			foreach (TitleRegionBase item in Project.SelectedRegions)
			{
				TitleRegion reg = (TitleRegion)item;
				reg.Resize(TitleRegion.RESIZE_INDEX.MOVE, pt);
			}
			DruggingRegions = false;
			anchorPoint = pt;
			FireCoord(pt);
		}

		/// <summary>
		/// Single selection only: anchors at the bottom-right corner and moves the bottom edge
		/// (Up/Down) or right edge (Left/Right) by one grid step, clamped to the screen. Example:
		/// right edge 200, grid width 10, Left gives a target of 190 with the RIGHT index.
		/// </summary>
		private void ResizeSelectedRegions(KeyEventArgs e)
		{
			if (Project.SelectedRegions.Count == 1)
			{
				TitleRegion reg = (TitleRegion)Project.SelectedRegions[0];
				Point pt = new Point(reg.Rect.Right, reg.Rect.Bottom);
				anchorPoint = pt;
				TitleRegion.SetAnchorPoint(Project.SelectedRegions, anchorPoint);
				int index = -1;
				switch (e.KeyCode)
				{
					case Keys.Up:
						pt.Offset(0, -ProjectConfig.Instance.GridSize.Height);
						index = TitleRegion.RESIZE_INDEX.BOTTOM;
						break;
					case Keys.Down:
						pt.Offset(0, ProjectConfig.Instance.GridSize.Height);
						index = TitleRegion.RESIZE_INDEX.BOTTOM;
						break;
					case Keys.Left:
						pt.Offset(-ProjectConfig.Instance.GridSize.Width, 0);
						index = TitleRegion.RESIZE_INDEX.RIGHT;
						break;
					case Keys.Right:
						pt.Offset(ProjectConfig.Instance.GridSize.Width, 0);
						index = TitleRegion.RESIZE_INDEX.RIGHT;
						break;
				}
				Point pt2 = ValidatePoint(pt);
				reg.Resize(index, pt2);
				FireCoord(pt, reg.Rect);
			}
		}
		#endregion

		#region Project Policy
		/// <summary>
		/// Preview is stopped while the project refreshes its frame rate, and restored afterwards;
		/// a restored true restarts only after this handler returns, through BeginInvoke.
		/// </summary>
		private void ProjectConfig_ProjectChange(object s, System.EventArgs e)
		{
			bool preview = Preview;
			Preview = false;
			if (_project != null)
			{
				Project.RefreshFrameRate();
				Project.OnRefreshInfo();
			}
			else
				InvalidateRedraw();
			Preview = preview;
		}

		/// <summary>
		/// The size change is applied with preview off: client size and the off-screen bitmap
		/// follow the new screen size before a full redraw.
		/// </summary>
		private void ProjectConfig_ScreenSizeChangedEvent(object sender, ProjectConfig.ScreenSizeChangedEventArgs e)
		{
			bool preview = Preview;
			Preview = false;
			MinimumSize = ZoomedSize;	// the stored minimum follows the screen, so that the size can shrink
			Size = ZoomedSize;
			CreateMemoryGraphics();
			InvalidateRedraw();
			Preview = preview;
		}
		#endregion

		/// <summary>
		/// Returns -1 when the control is not hosted in a MainForm.
		/// </summary>
		public int FindRegionImageIndexFromClsid(Guid titleClsid)
		{
			MainForm mainForm = this.TopLevelControl as MainForm;
			if (mainForm == null) return -1;
			return mainForm.FindRegionImageIndexFromClsid(titleClsid);
		}


		#region Mouse double click
		private void ScreenControl_DoubleClick(object sender, EventArgs e)
		{
			//Stop Drag region if it is started
			Point pt = PointToClient(Cursor.Position);
			// A MouseUp with no button still closes the modification and resets the gesture, but
			// completes no drag action.
			ScreenControl_MouseUp(sender, new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
			Point ptTV = PointControlToTv(pt);
			// Only an unmodified double-click inside the single selected region opens its task.
			if ((Project.SelectedRegions.Count == 1) && Project.SelectedRegions[0].Contains(ptTV) &&
				(Control.ModifierKeys == Keys.None))
			{
				TitleRegion reg = Project.SelectedRegions[0] as TitleRegion;
				if (reg != null)
					reg.LoadTask();
			}
		}
		#endregion


		#region Draw grid
		/// <summary>
		/// The dot pattern is cached as a per-thread texture brush keyed by spacing and dot colour;
		/// dots are white on dark backgrounds (brightness below 0.5) and black otherwise. The tile
		/// is a whole number of cells at least 16 pixels wide: spacing 5 gives (16/5 + 1) * 5 = 20,
		/// spacing 20 gives 20. With twain each dot gets a second one on the row below.
		/// </summary>
		public static void DrawGrid(Graphics graphics, Rectangle area, Size pixelsBetweenDots, Color backColor, bool twain)
		{
			if (graphics == null)
				throw new ArgumentNullException("graphics");
			if (pixelsBetweenDots.Width <= 0 || pixelsBetweenDots.Height <= 0)
				throw new ArgumentOutOfRangeException("pixelsBetweenDots");
			//only if format has changed
			float brightness = backColor.GetBrightness();
			bool invert = brightness < 0.5;
			if (gridBrush == null || gridSize.Width != pixelsBetweenDots.Width || gridSize.Height != pixelsBetweenDots.Height || invert != gridInvert)
			{
				//(re)create bitmap
				if (gridBrush != null)
				{
					gridBrush.Dispose();
					gridBrush = null;
				}
				gridSize = pixelsBetweenDots;
				int BmDotsWidth = 16;
				gridInvert = invert;
				Color dotColor = gridInvert ? Color.White : Color.Black;
				int width = (BmDotsWidth / pixelsBetweenDots.Width + 1) * pixelsBetweenDots.Width;
				int height = (BmDotsWidth / pixelsBetweenDots.Height + 1) * pixelsBetweenDots.Height;
				Bitmap bitmap = new Bitmap(width, height);
				for (int x = 0; x < width; x += pixelsBetweenDots.Width)
				{
					for (int y = 0; y < height; y += pixelsBetweenDots.Height)
					{
						bitmap.SetPixel(x, y, dotColor);
						if (twain)
							bitmap.SetPixel(x, y + 1, dotColor);
					}
				}
				gridBrush = new TextureBrush(bitmap);
				bitmap.Dispose();
			}
			//draw on the graphics
			graphics.FillRectangle(gridBrush, area);
		}
		#endregion
	}
}
