/*
 * Edits one set of live transition settings: the region and destination rectangles held by
 * drawingCtrl1, and four edge offsets in a LiveSettings object shown in the property grid. Drawing
 * a rectangle or moving the region rewrites the offsets, and UpdateDestination rebuilds the
 * destination from them. A three-state machine (editing, paused, running) sets the buttons,
 * enables or locks the slider and grid, and picks how OnPaint draws. A multimedia timer advances
 * CurrentFrame while running, and the slider sets it while paused. Open, Save and NewFile store a
 * serialized snapshot, and each idle pass serializes the settings again and compares them with it
 * to mark the parent form's caption with " *".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using PritaRo;
using TitleProperties = PritaRo.TitleProperties;
using LiveSettingsControl;
using ExtendedInterface;
using ExtendedInterface.PerfCounters;
using ExtendedInterface.Multimedia;
using System.Runtime.InteropServices;
using System.Windows.Forms.Design;
using System.Reflection;

namespace LiveCustomEditor
{
	/// <summary>
	/// Gives the class a fixed GUID instead of one generated from the type.
	/// </summary>
	[Guid("2f35d4b1-f12a-48d0-b42c-5d67879ebcc3")]

	public class LiveSettingsCtrl : UserControl
	{
		#region Designer and Client members
		PritaRo.TitleRegionBase _titleRegion = null;
		string currentFile;
		/// <summary>
		/// Caption the parent form had when this control was parented; CheckDraft and Open rebuild
		/// the caption from it, so it stays empty until LiveSettingsCtrl_ParentChanged has run.
		/// </summary>
		string ParentFormText = "";
		/// <summary>
		/// Serialized settings at the last new, open or save; null means no baseline yet, which
		/// IsDraft counts as modified.
		/// </summary>
		string _initState = null;
		/// <summary>
		/// True when the user accepted a load that reported errors, which keeps the file marked as
		/// a draft even though the snapshot matches; SaveTo and NewFile clear it.
		/// </summary>
		bool _modifiedInOpen = false;

		public void SetLayout( Size szScreenSize, Rectangle rectRegionRectangle )
		{
			drawingCtrl1.SetLayout( szScreenSize, rectRegionRectangle );
		}

		public TitleRegionBase TitleRegion
		{
			get { return _titleRegion; }
			set
			{
				_titleRegion = value;
				// Boards are reset on every assignment, even when the same region is assigned
				// again.
				if ( CurrentSettings != null ) CurrentSettings.ResetBoards();
			}
		}

		public int PropertyIndex { get; set; }

		public object Value
		{
			get { return CurrentFile; }
			// Only a non-empty string accepted by IsFileSpec is opened; any other value skips the
			// open but still resets the boards. Exceptions from Open pass to the caller.
			set
			{
				String sValue = value as String;
				if ( !String.IsNullOrEmpty( sValue ) && TitleProperties.TitlePropertySpecFileName.IsFileSpec( sValue ) )
				{
					Open( sValue );
				}
				if ( CurrentSettings != null ) CurrentSettings.ResetBoards();
			}
		}

		public Size TargetScreenSize
		{
			get { return drawingCtrl1.ScreenSize; }
			set
			{
				try
				{
					// Keeps the current region and replaces only the screen size; an
					// ArgumentException from the drawing control is rethrown with the resource
					// message in place of the original.
					SetLayout( value, drawingCtrl1.RegionRectangle );
				}
				catch ( ArgumentException )
				{
					throw new ArgumentException( LiveCustomEditor.Properties.Resources.ErrorBadScreenSize );
				}
				Invalidate();
			}
		}

		public Rectangle RegionRectangle
		{
			get { return drawingCtrl1.RegionRectangle; }
			set
			{
				try
				{
					SetLayout( drawingCtrl1.ScreenSize, value );
				}
				catch ( ArgumentException )
				{
					throw new ArgumentException( LiveCustomEditor.Properties.Resources.ErrorBadRegionRect );
				}
			}
		}

		protected double _FrameRate;
		public double TargetFrameRate
		{
			get { return _FrameRate; }
			set
			{
				// Ignore these settings while in the designer.
				if ( DesignMode ) return;
				// Zero and negative rates are ignored, which keeps the divisions by
				// TargetFrameRate in timerTick and btRunPreview_Click away from zero.
				if ( value > 0.0 ) _FrameRate = value;
			}
		}

		public Rectangle SourceRectangle
		{
			get { return drawingCtrl1.SourceRectangle; }
		}

		public int Duration
		{
			get { return CurrentSettings.TransitionTime; }
			set
			{
				// Negative frame counts are ignored. UpdateDuration runs even when the value is
				// unchanged, so any assignment rewinds to frame 0 and returns to editing.
				if ( value >= 0 )
				{
					if ( CurrentSettings.TransitionTime != value )
						CurrentSettings.TransitionTime = value;
					UpdateDuration();
				}
			}
		}

		public Color ScreenColor
		{
			get
			{
				return drawingCtrl1.ScreenColor;
			}

			set
			{
				drawingCtrl1.ScreenColor = value;
			}
		}

		public Color RegionColor
		{
			get
			{
				return drawingCtrl1.RegionColor;
			}

			set
			{
				drawingCtrl1.RegionColor = value;
			}
		}

		public Color DestinationColor
		{
			get
			{
				return drawingCtrl1.DestinationColor;
			}

			set
			{
				drawingCtrl1.DestinationColor = value;
			}
		}

		public bool PreviewShowRegion
		{
			get { return drawingCtrl1.PreviewShowRegion; }
			set
			{
				drawingCtrl1.PreviewShowRegion = value;
				// Only the paused view is repainted here; editing redraws through the drawing
				// control and the running preview is painted by the timer.
				if ( CurrentState == LSState.PAUSED ) Invalidate();
			}
		}

		private bool _PreviewSkipFrames = false;
		public bool PreviewSkipFrames
		{
			get
			{
				return _PreviewSkipFrames;
			}
			set
			{
				_PreviewSkipFrames = value;
			}
		}

		public string CurrentFile
		{
			get
			{
				return currentFile;
			}
			set
			{
				currentFile = value;
			}
		}

		#endregion

		#region Internal state machine and values

		LSState _CurrentState;
		LSState CurrentState
		{
			get
			{
				return _CurrentState;
			}
			set
			{
				// Assigning the current state again does nothing, not even a repaint.
				if ( _CurrentState != value )
				{
					_CurrentState = value;

					// Editing unlocks both slider and grid. Paused allows scrubbing but locks the
					// grid so offsets can't change under the preview. Running locks both, because
					// the timer drives the frame.
					switch ( value )
					{
						case LSState.EDITING:
							btDraw.Checked = true;
							btPreview.Checked = false;
							drawingCtrl1.DisablePreview();
							slider.Enabled = true;
							propGrid.Enabled = true;
							break;

						case LSState.PAUSED:
							btDraw.Checked = false;
							btPreview.Checked = true;
							drawingCtrl1.SetPreviewPaused();
							slider.Enabled = true;
							propGrid.Enabled = false;
							break;

						case LSState.RUNNING:
							btDraw.Checked = false;
							btPreview.Checked = true;
							drawingCtrl1.SetPreviewActive();
							slider.Enabled = false;
							propGrid.Enabled = false;
							break;
					}

					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Selects what OnRegionChanged does to the offsets when the region moves.
		/// </summary>
		DestinationUpdateMode _DestUpdateMode = DestinationUpdateMode.Reset;
		public DestinationUpdateMode DestUpdateMode
		{
			get { return _DestUpdateMode; }
			set { _DestUpdateMode = value; }
		}

		int _CurrentFrame = 0;
		int CurrentFrame
		{
			get
			{
				return _CurrentFrame;
			}
			// Can hold -1 at the start of a run; ShowCurrentFrame clamps what is displayed to 0.
			// While running, the repaint is skipped because timerTick paints each frame itself.
			set
			{
				_CurrentFrame = value;
				ShowCurrentFrame();
				if ( CurrentState != LSState.RUNNING )
					this.Invalidate();
			}
		}
		#endregion

		#region Event to communicate new rectangle
		/// <summary>
		/// Turns a drawn rectangle into inward distances from each region edge, swapping edges when
		/// the drag went backwards. Example: region Left 100, Right 500, drag with Left 300, Right
		/// 200, Width -100 gives iLeft 300-100-100 = 100 and iRight 500-(200+100) = 200, i.e. the
		/// rectangle 200..300.
		/// </summary>
		private void OnNewRectangle( object sender, NewRectangleEventArgs e )
		{
			int iLeft = 0, iTop = 0, iRight = 0, iBottom = 0;
			if ( e.Width > 0 )
			{
				iLeft = e.Left - RegionRectangle.Left;
				iRight = RegionRectangle.Right - e.Right;
			}
			else
			{
				iLeft = e.Left + e.Width - RegionRectangle.Left;
				iRight = RegionRectangle.Right - (e.Right - e.Width);
			}
			if ( e.Height > 0 )
			{
				iTop = e.Top - RegionRectangle.Top;
				iBottom = RegionRectangle.Bottom - e.Bottom;
			}
			else
			{
				iTop = e.Top + e.Height - RegionRectangle.Top;
				iBottom = RegionRectangle.Bottom - (e.Bottom - e.Height);
			}
			CurrentSettings.Offsets = new FourInts( iLeft, iTop, iRight, iBottom );
			// Refreshes the grid so it shows the offsets just written.
			propGrid.Refresh();
		}
		#endregion

		/// <summary>
		/// Builds the destination by moving each region edge inward by its offset; region
		/// (100,50)-(500,250) with offsets 10,20,30,40 gives (110,70)-(470,210). An
		/// ArgumentException from the drawing control's setter either zeroes the offsets or is
		/// rethrown, depending on resetOnFail.
		/// </summary>
		public void UpdateDestination( bool resetOnFail )
		{
			try
			{
				drawingCtrl1.DestinationRectangle = Rectangle.FromLTRB(
					RegionRectangle.Left + CurrentSettings.LeftOffset,
					RegionRectangle.Top + CurrentSettings.TopOffset,
					RegionRectangle.Right - CurrentSettings.RightOffset,
					RegionRectangle.Bottom - CurrentSettings.BottomOffset );
			}
			catch ( ArgumentException )
			{
				if ( resetOnFail ) CurrentSettings.Offsets = new FourInts( 0, 0, 0, 0 );
				else throw;
			}
		}

		public void UpdateDuration()
		{
			// We're going to be changing the ranges - setting TickStyle to
			// 'none' will avoid flashing while the redraw is "in progress"
			int DurationFrameCount = CurrentSettings.TransitionTime;
			slider.TickStyle = TickStyle.None;
			slider.Maximum = CurrentSettings.TransitionTime;
			// Integer division: 250 frames gives a tick every 2 frames, and anything under 100
			// frames yields 0.
			slider.TickFrequency = DurationFrameCount / 100;
			slider.TickStyle = TickStyle.BottomRight;
			tbDurationView.Text = CurrentSettings.TransitionTime.ToString();
			CurrentFrame = 0;
			// Leaving RUNNING here does not stop the timer directly; the next timerTick sees the
			// state change and stops it.
			CurrentState = LSState.EDITING;
		}

		private void ShowCurrentFrame()
		{
			int visible_frame = CurrentFrame;
			// Negative frames are clamped because TrackBar.Value throws outside Minimum..Maximum.
			// Update repaints the text box at once instead of waiting for the next paint message.
			int slider_pos = ( visible_frame > 0 ) ? visible_frame : 0;
			slider.Value = slider_pos;
			tbCurrentFrameView.Text = slider_pos.ToString();
			tbCurrentFrameView.Update();
		}

		private LiveSettings _settings;
		private LiveSettings CurrentSettings
		{
			get
			{
				return _settings;
			}
			set
			{
				// Only a different object is taken; it is enabled and bound to the grid, and
				// reassigning the same object has no effect.
				if ( object.ReferenceEquals( _settings, value ) == false )
				{
					_settings = value;
					_settings.Enabled = true;
					_settings.SetView( propGrid );
				}
			}
		}

		public void ResetSettings()
		{
			CurrentSettings = new LiveSettings( this );
		}

		/// <summary>
		/// Loads into a fresh object so a refused load leaves the current settings untouched. On
		/// errors the user chooses: No returns false, Yes keeps the partly loaded settings and
		/// reports modified as true. The reader is left open for the caller to close.
		/// </summary>
		public bool LoadText( TextReader reader, out bool modified )
		{
			modified = false;
			string loadError;
			LiveSettings loaded = new LiveSettings( this );
			loaded.LoadFromText( reader, out loadError );
			if ( loadError != null )
			{
				DialogResult answer = MessageBox.Show(
					loadError + "\n\n" + Properties.Resources.LoadingErrorQuestion,
					Properties.Resources.LoadingErrorCaption,
					MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation );
				if ( answer == DialogResult.No )
					return false;
				modified = true;
			}
			CurrentSettings = loaded;
			return true;
		}

		public void SaveToText( TextWriter writer )
		{
			CurrentSettings.SaveToText( writer );
		}

		#region Constructor, etc.
		public LiveSettingsCtrl()
		{
			// DO NOT REMOVE THIS. Needed for the Custom Titler.
			LiveCustomEditor.Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

			// Call the Windows Forms Designer required method to initialize our object.
			InitializeComponent();

			// Wired after InitializeComponent, which creates drawingCtrl1.
			drawingCtrl1.RegionChangedEvent += new LiveSettingsControl.RegionChangedHandler( OnRegionChanged );
			drawingCtrl1.NewRectangleEvent += new LiveSettingsControl.NewRectangleHandler( this.OnNewRectangle );
			timer = new ExtendedInterface.Multimedia.Timer();
			timer.Mode = TimerMode.Periodic;
			// The initial 0.04 s frame time and 40 ms period match the default 25 fps set below.
			_frameTime = 0.04;
			timer.Resolution = 1;
			timer.Period = 40;
			timer.SynchronizingObject = this;
			timer.Tick += new EventHandler( timerTick );

			CurrentState = LSState.EDITING;
			DestUpdateMode = DestinationUpdateMode.Reset;
			PreviewSkipFrames = false;
			_FrameRate = 25.0;
			// Subscribed on the LiveSettings type itself, so rectangles raised there also go
			// through OnNewRectangle.
			LiveSettings.NewRectangleEvent += new NewRectangleHandler( OnNewRectangle );
			// Settings must exist before Duration is read a few lines below.
			CurrentSettings = new LiveSettings( this );
			_startTime = new MMediaCounter( 1 );
			ShowCurrentFrame();
			tbDurationView.Text = Duration.ToString();
			if (! DesignMode )
			{
				// Keeps the caption's draft marker current whenever the message loop goes idle.
				Application.Idle += new EventHandler( Application_Idle );
			}
		}

		void Application_Idle(object sender, EventArgs e)
		{
			CheckDraft();
		}

		private void CheckDraft()
		{
			if ( this.ParentForm != null && !this.DesignMode )
			{
				// Produces captions such as "Editor - intro.xml *".
				this.ParentForm.Text = ParentFormText + " - " +
										Path.GetFileName(CurrentFile) + (IsDraft() ? " *" : "");
			}
		}

		/// <summary>
		/// Serializes the whole settings on every call, and this runs on every idle pass. A draft
		/// is an accepted load with errors, a snapshot mismatch, or no snapshot yet.
		/// </summary>
		private bool IsDraft()
		{
			String currentSettings = "";
			SettingsTools.WriteLiveSettingsToString( this, out currentSettings );

			// Do not condition the "modifiedInOpen" on the file being new, the user
			// can load a file and immediately modify it.
			bool isModified = _modifiedInOpen ||
							  ( _initState != null && currentSettings != _initState ) ||
							  ( _initState == null );

			return isModified;
		}

		/// <summary>
		/// Reset zeroes the offsets. KeepOffsets moves the destination along with the region,
		/// zeroing the offsets if that fails. KeepPosition leaves the destination in place and
		/// recomputes the offsets; moving the region's left edge from 100 to 80 with the
		/// destination's left at 110 makes the left offset 30.
		/// </summary>
		private void OnRegionChanged( object sender, EventArgs e )
		{
			switch ( DestUpdateMode )
			{
				case DestinationUpdateMode.Reset:
					CurrentSettings.Offsets = new FourInts( 0, 0, 0, 0 );
					break;
				case DestinationUpdateMode.KeepOffsets:
					UpdateDestination( true );
					this.Invalidate();
					break;
				case DestinationUpdateMode.KeepPosition:
					try
					{
						Rectangle Src = drawingCtrl1.RegionRectangle;
						Rectangle Dest = drawingCtrl1.DestinationRectangle;
						CurrentSettings.Offsets = new FourInts(
														 Dest.Left - Src.Left,
														 Dest.Top - Src.Top,
														 Src.Right - Dest.Right,
														 Src.Bottom - Dest.Bottom );
					}
					catch ( ArgumentException )
					{
						CurrentSettings.Offsets = new FourInts( 0, 0, 0, 0 );
					}
					break;
			}
			propGrid.Refresh();
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			switch ( CurrentState )
			{
				case LSState.EDITING:
					drawingCtrl1.Draw();
					drawingCtrl1.Invalidate();
					break;

				case LSState.PAUSED:
					// Each edge moves offset/Duration pixels per frame; with Duration 50 and
					// LeftOffset 100 the left edge moves 2 px per frame, so frame 25 sits 50 px
					// in. Right and bottom offsets are negated because those edges move inward
					// toward smaller coordinates.
					if ( Duration != 0 )
					{
						float MultFactor = (float)Duration;
						float Xleft = CurrentSettings.LeftOffset / MultFactor;
						float Xright = -CurrentSettings.RightOffset / MultFactor;
						float Ytop = CurrentSettings.TopOffset / MultFactor;
						float Ybottom = -CurrentSettings.BottomOffset / MultFactor;

						Rectangle draw = Rectangle.FromLTRB(
							(int)Math.Round( SourceRectangle.Left + CurrentFrame * Xleft ),
							(int)Math.Round( SourceRectangle.Top + CurrentFrame * Ytop ),
							(int)Math.Round( SourceRectangle.Right + CurrentFrame * Xright ),
							(int)Math.Round( SourceRectangle.Bottom + CurrentFrame * Ybottom ) );
						PaintRect( draw, Color.Black );
					}
					else
					{
						// Zero duration skips the division and paints the final destination
						// directly.
						PaintRect(
							Rectangle.FromLTRB(
								RegionRectangle.Left + CurrentSettings.LeftOffset,
								RegionRectangle.Top + CurrentSettings.TopOffset,
								RegionRectangle.Right - CurrentSettings.RightOffset,
								RegionRectangle.Bottom - CurrentSettings.BottomOffset ),
							Color.Black );
					}
					drawingCtrl1.Invalidate();
					break;
				case LSState.RUNNING:
					break;
			}
		}

		protected override void OnPaintBackground( PaintEventArgs e )
		{
			// Passing false invalidates the panel alone and leaves its child controls out of that
			// call.
			DrawingControlPanel.Invalidate( false );
			base.OnPaintBackground( e );
		}
		#endregion

		#region Timer and preview related

		/// <summary>Is the number of times the timer has been entered.</summary>
		int _timerReenter = 0;

		/// <summary>
		/// Timer event handler. Calculates the new rectangle and calls PaintRect.
		/// </summary>
		/// 
		/// <param name="sender">Sender object.</param>
		/// <param name="args">Arguments.</param>
		private void timerTick( object sender, EventArgs args )
		{
			// A tick that arrives while another is still running pushes the count above 1, undoes
			// its own increment and leaves; the finally block always decrements, so at most one
			// tick body runs at a time.
			if ( System.Threading.Interlocked.Increment( ref _timerReenter ) > 1 )
			{
				System.Threading.Interlocked.Decrement( ref _timerReenter );
				return;
			}
			try
			{
				// Stops once the state has left RUNNING (stop button, duration change) or the last
				// frame is reached. Only a running preview drops to paused, so the final frame
				// stays on the slider.
				if ( CurrentState != LSState.RUNNING || CurrentFrame >= Duration )
				{
					if ( CurrentState == LSState.RUNNING )
						CurrentState = LSState.PAUSED;
					timer.Stop();

					// Note that this will paint an "overdrawn" rectangle on top of whatever
					// frame we are currently running (since we can overshoot the target while 
					// running).
					Invalidate();
					return;
				}

				// Skip the rectangle corresponding to this frame if neccesary.
				double TargetTime = CurrentFrame / TargetFrameRate;
				double CurrentTime = _startTime.FromStart;
				if ( ( CurrentTime - TargetTime ) >= ( _frameTime - 0.001 ) )
				{
					if ( PreviewSkipFrames )
					{
						// Jumps to the frame matching elapsed time, capped at Duration; at t = 0.5
						// s and 25 fps, Math.Round(12.5) rounds to even and gives 12. Without
						// skipping, one frame is taken per due tick, so playback falls behind real
						// time when ticks run late.
						CurrentFrame = (int)Math.Min( Math.Round( CurrentTime * TargetFrameRate ), Duration );
					}
					else
					{
						CurrentFrame = CurrentFrame + 1;
					}
				}
				else
					return;

				// Frame 0 paints the source rectangle; later frames use the same per-frame
				// interpolation as OnPaint, for both the previous and the new frame.
				if ( CurrentFrame != 0 )
				{
					float MultFactor = (float)Duration;
					float Xleft = CurrentSettings.LeftOffset / MultFactor;
					float Xright = -CurrentSettings.RightOffset / MultFactor;
					float Ytop = CurrentSettings.TopOffset / MultFactor;
					float Ybottom = -CurrentSettings.BottomOffset / MultFactor;

					Rectangle draw = Rectangle.FromLTRB(
						(int)Math.Round( SourceRectangle.Left + CurrentFrame * Xleft ),
						(int)Math.Round( SourceRectangle.Top + CurrentFrame * Ytop ),
						(int)Math.Round( SourceRectangle.Right + CurrentFrame * Xright ),
						(int)Math.Round( SourceRectangle.Bottom + CurrentFrame * Ybottom ) );
					ChangeRect(
						Rectangle.FromLTRB( 	// RectOld
									   (int)Math.Round( SourceRectangle.Left + ( CurrentFrame - 1 ) * Xleft ),
									   (int)Math.Round( SourceRectangle.Top + ( CurrentFrame - 1 ) * Ytop ),
									   (int)Math.Round( SourceRectangle.Right + ( CurrentFrame - 1 ) * Xright ),
									   (int)Math.Round( SourceRectangle.Bottom + ( CurrentFrame - 1 ) * Ybottom ) ),
						draw, // RectNew
						Color.Black );
				}
				else
				{
					PaintRect( SourceRectangle, Color.Black );
				}
			}
			finally
			{
				System.Threading.Interlocked.Decrement( ref _timerReenter );
			}
		}

		/// <summary>
		/// Paints the destination rectangle with the specified color.
		/// </summary>
		/// 
		/// <param name="rect">Rectangle to be drawn.</param>
		/// <param name="clr">Color to draw.</param>
		private void PaintRect( Rectangle rect, Color clr )
		{
			drawingCtrl1.StartPainting();
			drawingCtrl1.PaintRectangle( rect, clr );
			drawingCtrl1.StopPainting();
		}

		/// <summary>
		/// Does the specified action on a drawing surface.
		/// </summary>
		/// 
		/// <param name="oldRect">Rectangle to erase.</param>
		/// <param name="newRect">Rectangle to draw.</param>
		/// <param name="clr">Color to draw.</param>
		private void ChangeRect( Rectangle oldRect, Rectangle newRect, Color clr )
		{
			PaintRect( newRect, clr );
		}
		#endregion

		#region Designer created code

		private enum LSState
		{
			/// <summary>
			/// UNKNOWN is the field's default value, so the constructor's first assignment of
			/// EDITING counts as a change and sets up the controls.
			/// </summary>
			UNKNOWN = 0,
			EDITING,
			PAUSED,
			RUNNING
		}

		#region Private fields and constructor
		/// <summary>
		/// Private fields and constructor.
		/// </summary>
		private IContainer components;
		private ExtendedInterface.Multimedia.Timer timer;

		/// <summary>
		/// Seconds per preview frame: 0.04 at construction, 1/rate once a run starts, and the
		/// threshold timerTick uses to decide a frame is due.
		/// </summary>
		private double _frameTime;
		/// <summary>
		/// Its FromStart is compared with frame times in seconds; it is restarted at each run.
		/// </summary>
		private ExtendedInterface.PerfCounters.IPerfCounter _startTime;



		#endregion

		#region Designer Properties
		private System.Windows.Forms.Panel DrawingControlPanel;

		#endregion

		#region Designer constructor
		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				Application.Idle -= new EventHandler( Application_Idle );
				LiveSettings.NewRectangleEvent -= new NewRectangleHandler( OnNewRectangle );
				timer.Stop();
				timer.Dispose();
				if ( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Designer InitializeComponent
		private System.Windows.Forms.TrackBar slider;
		private System.Windows.Forms.TextBox tbCurrentFrameView;
		private System.Windows.Forms.TextBox tbDurationView;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btRunPreview;
		private System.Windows.Forms.Button btStopPreview;
		private System.Windows.Forms.RadioButton btDraw;
		private System.Windows.Forms.RadioButton btPreview;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.PropertyGrid propGrid;
		private DrawingCtrl drawingCtrl1;
		private SplitContainer splitContainer1;

		/// <summary>
		/// Designer supported InitializeComponent
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveSettingsCtrl));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btDraw = new System.Windows.Forms.RadioButton();
			this.btPreview = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.propGrid = new System.Windows.Forms.PropertyGrid();
			this.DrawingControlPanel = new System.Windows.Forms.Panel();
			this.drawingCtrl1 = new LiveSettingsControl.DrawingCtrl();
			this.slider = new System.Windows.Forms.TrackBar();
			this.tbCurrentFrameView = new System.Windows.Forms.TextBox();
			this.tbDurationView = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.btRunPreview = new System.Windows.Forms.Button();
			this.btStopPreview = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.DrawingControlPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.slider)).BeginInit();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.groupBox2);
			this.splitContainer1.Panel1.Controls.Add(this.groupBox3);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.DrawingControlPanel);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.btDraw);
			this.groupBox2.Controls.Add(this.btPreview);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// btDraw
			// 
			resources.ApplyResources(this.btDraw, "btDraw");
			this.btDraw.Name = "btDraw";
			this.btDraw.TabStop = true;
			this.btDraw.UseVisualStyleBackColor = true;
			this.btDraw.Click += new System.EventHandler(this.btDraw_Click);
			// 
			// btPreview
			// 
			resources.ApplyResources(this.btPreview, "btPreview");
			this.btPreview.Name = "btPreview";
			this.btPreview.TabStop = true;
			this.btPreview.UseVisualStyleBackColor = true;
			this.btPreview.Click += new System.EventHandler(this.btPreview_Click);
			// 
			// groupBox3
			// 
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Controls.Add(this.propGrid);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// propGrid
			// 
			resources.ApplyResources(this.propGrid, "propGrid");
			this.propGrid.Name = "propGrid";
			this.propGrid.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.propGrid.ToolbarVisible = false;
			// 
			// DrawingControlPanel
			// 
			resources.ApplyResources(this.DrawingControlPanel, "DrawingControlPanel");
			this.DrawingControlPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.DrawingControlPanel.Controls.Add(this.drawingCtrl1);
			this.DrawingControlPanel.Name = "DrawingControlPanel";
			this.DrawingControlPanel.Layout += new System.Windows.Forms.LayoutEventHandler(this.DrawingControlPanel_Layout);
			this.DrawingControlPanel.Resize += new System.EventHandler(this.DrawingControlPanel_Resize);
			// 
			// drawingCtrl1
			// 
			this.drawingCtrl1.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
			this.drawingCtrl1.BackColor = System.Drawing.Color.DarkSlateGray;
			this.drawingCtrl1.CausesValidation = false;
			this.drawingCtrl1.DestinationColor = System.Drawing.Color.DarkRed;
			this.drawingCtrl1.DestinationRectangle = new System.Drawing.Rectangle(4, 4, 512, 128);
			resources.ApplyResources(this.drawingCtrl1, "drawingCtrl1");
			this.drawingCtrl1.MinimumSize = new System.Drawing.Size(50, 50);
			this.drawingCtrl1.Name = "drawingCtrl1";
			this.drawingCtrl1.PreviewShowRegion = true;
			this.drawingCtrl1.RegionColor = System.Drawing.Color.MediumSeaGreen;
			this.drawingCtrl1.ScreenColor = System.Drawing.Color.DarkSlateGray;
			// 
			// slider
			// 
			resources.ApplyResources(this.slider, "slider");
			this.slider.Maximum = 50;
			this.slider.Name = "slider";
			this.slider.ValueChanged += new System.EventHandler(this.slider_ValueChanged);
			// 
			// tbCurrentFrameView
			// 
			resources.ApplyResources(this.tbCurrentFrameView, "tbCurrentFrameView");
			this.tbCurrentFrameView.Name = "tbCurrentFrameView";
			this.tbCurrentFrameView.ReadOnly = true;
			this.tbCurrentFrameView.TabStop = false;
			// 
			// tbDurationView
			// 
			resources.ApplyResources(this.tbDurationView, "tbDurationView");
			this.tbDurationView.Name = "tbDurationView";
			this.tbDurationView.ReadOnly = true;
			this.tbDurationView.TabStop = false;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// btRunPreview
			// 
			resources.ApplyResources(this.btRunPreview, "btRunPreview");
			this.btRunPreview.Name = "btRunPreview";
			this.btRunPreview.UseVisualStyleBackColor = true;
			this.btRunPreview.Click += new System.EventHandler(this.btRunPreview_Click);
			// 
			// btStopPreview
			// 
			resources.ApplyResources(this.btStopPreview, "btStopPreview");
			this.btStopPreview.Name = "btStopPreview";
			this.btStopPreview.UseVisualStyleBackColor = true;
			this.btStopPreview.Click += new System.EventHandler(this.btStopPreview_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "UI_open.gif");
			this.imageList1.Images.SetKeyName(1, "UI_save.gif");
			// 
			// groupBox4
			// 
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Controls.Add(this.btStopPreview);
			this.groupBox4.Controls.Add(this.btRunPreview);
			this.groupBox4.Controls.Add(this.slider);
			this.groupBox4.Controls.Add(this.label2);
			this.groupBox4.Controls.Add(this.tbCurrentFrameView);
			this.groupBox4.Controls.Add(this.tbDurationView);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// LiveSettingsCtrl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
			this.CausesValidation = false;
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.groupBox4);
			this.MinimumSize = new System.Drawing.Size(500, 500);
			this.Name = "LiveSettingsCtrl";
			resources.ApplyResources(this, "$this");
			this.ParentChanged += new System.EventHandler(this.LiveSettingsCtrl_ParentChanged);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.DrawingControlPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.slider)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.ResumeLayout(false);

			}
		#endregion

		private void DrawingControlPanel_Layout( object sender, LayoutEventArgs e )
		{
			DrawingControlPanel_Resize( this, EventArgs.Empty );
		}

		/// <summary>
		/// Centres the drawing control when it fits, for example an 800-wide panel and a 640-wide
		/// control give Left 80; otherwise it pins the control to the edge and shows a scrollbar at
		/// 0 with the control's size as maximum.
		/// </summary>
		private void DrawingControlPanel_Resize( object sender, EventArgs e )
		{
			Panel pnl = DrawingControlPanel;
			pnl.SuspendLayout();

			if ( pnl.ClientSize.Width - drawingCtrl1.Size.Width > 0 )
			{
				pnl.HorizontalScroll.Visible = false;
				drawingCtrl1.Left = ( pnl.ClientSize.Width - drawingCtrl1.Size.Width ) / 2;
			}
			else
			{
				pnl.HorizontalScroll.Visible = true;
				pnl.HorizontalScroll.Value = 0;
				pnl.HorizontalScroll.Maximum = drawingCtrl1.Size.Width;
				drawingCtrl1.Left = 0;
			}

			if ( pnl.ClientSize.Height - drawingCtrl1.Size.Height > 0 )
			{
				pnl.VerticalScroll.Visible = false;
				drawingCtrl1.Top = ( pnl.ClientSize.Height - drawingCtrl1.Size.Height ) / 2;
			}
			else
			{
				pnl.VerticalScroll.Visible = true;
				pnl.VerticalScroll.Value = 0;
				pnl.VerticalScroll.Maximum = drawingCtrl1.Size.Height;
				drawingCtrl1.Top = 0;
			}
			pnl.ResumeLayout();
		}

		/// <summary>
		/// Uses ": " as separator while CheckDraft uses " - ", so the caption's format changes on
		/// the next idle pass.
		/// </summary>
		public void LiveSettingsCtrl_ParentChanged( object sender, EventArgs e )
		{
			if ( this.ParentForm != null )
			{
				ParentFormText = this.ParentForm.Text;
				if ( !this.DesignMode )
					this.ParentForm.Text = ParentFormText + ": " + Path.GetFileName( CurrentFile );
			}
		}

		#endregion

		#region Control handlers

		/// <summary>Changes the current state.</summary>
		/// 
		/// <param name="bToPreviewMode">True if toggling to preview mode, otherwise
		///   false.</param>
		private void ChangeMode( bool bToPreviewMode )
		{
			// Preview is entered only from editing, so clicking it while paused or running changes
			// nothing; leaving preview always returns to editing.
			if ( bToPreviewMode )
			{
				if ( CurrentState == LSState.EDITING )
				{
					CurrentState = LSState.PAUSED;
				}
			}
			else
			{
				CurrentState = LSState.EDITING;
			}
		}

		/// <summary>Changes the current mode when Draw radio button is clicked.</summary>
		/// 
		private void btDraw_Click( object sender, EventArgs e )
		{
			// The radio button is already checked after its click, so this passes false and
			// selects editing.
			ChangeMode( !btDraw.Checked );
		}

		/// <summary>Changes the current mode when Preview radio button is clicked.</summary>
		/// 
		private void btPreview_Click( object sender, EventArgs e )
		{
			ChangeMode( btPreview.Checked );
		}



		/// <summary>Starts full-speed preview.</summary>
		/// 
		private void btRunPreview_Click( object sender, EventArgs e )
		{
			// Ignored while running. Frame -1 makes the first tick's due check pass at once and
			// step to frame 0, which paints the source. The timer period is half a frame, e.g. 20
			// ms at 25 fps.
			if ( CurrentState == LSState.RUNNING )
				return;
			if ( Duration != 0 )
			{
				CurrentState = LSState.RUNNING;
				CurrentFrame = -1;
				_frameTime = 1.0 / TargetFrameRate;
				double TimerInterval = _frameTime * 1000;
				// Our timing app will tell us the resolution of the timer on the initialization
				// dialogue box - for now assume that it is _less_ than 1ms (one tick).
				timer.Resolution = 1;
				timer.Period = (int)( TimerInterval / 2.0 );
				timer.Start();
				_startTime.Start();
			}
			else
			{
				// With zero duration there is nothing to animate; paused at frame 0 paints the
				// destination directly.
				CurrentState = LSState.PAUSED;
				CurrentFrame = 0;
			}
		}

		/// <summary>Stops any preview in progress and shows the source rectangle.</summary>
		/// 
		private void btStopPreview_Click( object sender, EventArgs e )
		{
			timer.Stop();
			CurrentFrame = 0;
			CurrentState = LSState.EDITING;
			this.Invalidate();
		}

		#endregion

		#region File open/save/etc.

		private void slider_ValueChanged( object sender, EventArgs e )
		{
			// Acts only outside a run and when the value differs from CurrentFrame, so slider updates
			// made by ShowCurrentFrame, such as frame -1 shown as 0, don't loop back. Dragging while
			// editing switches to paused to show the interpolated rectangle.
			if ( CurrentState != LSState.RUNNING && CurrentFrame != slider.Value )
			{
				if ( CurrentState == LSState.EDITING )
				{
					CurrentState = LSState.PAUSED;
				}
				CurrentFrame = slider.Value;
			}
		}

		/// <summary>
		/// Returns false on Cancel, or on Yes when Save fails, for instance when the Save As dialog
		/// is dismissed.
		/// </summary>
		public bool EnsureCanContinue()
		{
			if ( IsDraft() )
			{
				System.Windows.Forms.DialogResult r = MessageBox.Show(
					Properties.Resources.FileModified,
					Assembly.GetExecutingAssembly().GetName().Name,
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question );
				switch ( r )
				{
					case DialogResult.No: // No -> just continue, nothing happens.
						break;
					case DialogResult.Yes: // Yes, go save, and if that fails, cancel too.
						if ( !Save() )
							return false;
						break;
					case DialogResult.Cancel: // Cancel -> return cancel.
						return false;
				}
			}
			return true;
		}

		public void NewFile( bool initialNew )
		{
			// The initial call skips the prompt and keeps the current settings, only taking the
			// baseline snapshot.
			if ( !initialNew )
			{
				if ( !EnsureCanContinue() )
					return;
				ResetSettings();
			}
			SettingsTools.WriteLiveSettingsToString( this, out _initState );
			CurrentFile = Properties.Resources.Untitled;
			// Just to be really safe, re-do this here...
			_modifiedInOpen = false;
		}

		public bool Open( string fileName )
		{
			StreamReader reader = new StreamReader( fileName );
			// LoadText reports into a local, so a refused load leaves _modifiedInOpen as it was.
			bool modified;
			if ( LoadText( reader, out modified ) )
			{
				_modifiedInOpen = modified;
				reader.Close();
				CurrentFile = fileName;
				// Flag load as _not_ being a draft.
				SettingsTools.WriteLiveSettingsToString( this, out _initState );
				// Update the hosting form's caption, if set.
				if ( this.ParentForm != null && !this.DesignMode )
				{
					this.ParentForm.Text = ParentFormText + ": " +
											Path.GetFileName( CurrentFile );
				}
				return true;
			}
			reader.Close();
			return false;
		}

		public bool Save()
		{
			// A null or untitled name goes through Save As; exceptions from writing pass to the
			// caller.
			if ( CurrentFile != null && !CurrentFile.Equals( Properties.Resources.Untitled ) )
			{
				SaveTo( CurrentFile );
				return true;
			}
			return SaveAs();
		}

		public bool SaveAs()
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.AddExtension = true;
			dlg.DefaultExt = Properties.Resources.DefaultExtension;
			dlg.Filter = Properties.Resources.Filter;
			dlg.OverwritePrompt = true;
			dlg.FileName = CurrentFile;
			dlg.InitialDirectory = Path.GetDirectoryName( CurrentFile );
			DialogResult r = dlg.ShowDialog();
			if ( r == DialogResult.OK )
			{
				SaveTo( dlg.FileName );
				// The current name changes only after the file has been written.
				CurrentFile = dlg.FileName;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Saves the current settings as an XML formatted file of the specified name.
		/// </summary>
		/// <param name="fileName">Full path and filename of the file to save.</param>
		public void SaveTo( string fileName )
		{
			StreamWriter writer = new StreamWriter( fileName );
			string text;
			// One serialization is used both for the file and as the new baseline, so the caption
			// loses " *" on the next idle pass.
			SettingsTools.WriteLiveSettingsToString( this, out text );
			writer.Write( text );
			writer.Close();
			_initState = text;
			_modifiedInOpen = false;
		}

		private void btOpen_Click( object sender, EventArgs e )
		{
			Open();
		}

		public bool Open()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.AddExtension = true;
			dlg.DefaultExt = Properties.Resources.DefaultExtension;
			dlg.Filter = Properties.Resources.Filter;
			dlg.ValidateNames = true;
			dlg.FileName = CurrentFile;
			dlg.InitialDirectory = Path.GetDirectoryName( CurrentFile );
			DialogResult r = dlg.ShowDialog();
			// True only when the dialog returns OK and the load is accepted.
			if ( r == DialogResult.OK && Open( dlg.FileName ) )
			{
				return true;
			}
			return false;
		}

		#endregion

		#region ok, cancel, save, save as, "full" properties
		private void btOk_Click( object sender, EventArgs e )
		{
			// The parent closes with OK only after a successful save.
			if ( Save() )
			{
				if ( this.ParentForm == null )
					return;
				this.ParentForm.DialogResult = DialogResult.OK;
				this.ParentForm.Close();
			}
		}

		private void btSaveAs_Click( object sender, EventArgs e )
		{
			SaveAs();
		}

		/// <summary>
		/// Closes the parent without saving or prompting about changes.
		/// </summary>
		private void btCancel_Click( object sender, EventArgs e )
		{
			if ( this.ParentForm == null )
				return;
			this.ParentForm.DialogResult = DialogResult.Cancel;
			this.ParentForm.Close();
		}

		#endregion
	}
}
