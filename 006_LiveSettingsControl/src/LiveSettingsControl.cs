/*
 * Keeps one LiveSettings object, which holds four edge offsets and a transition time in frames,
 * and shows it in a property grid. A DrawingCtrl child owns the screen, region, source and
 * destination rectangles. Rectangles drawn with the mouse and region changes come in as events and
 * are turned into offsets relative to the region. A three-state machine (editing, paused, running)
 * decides which controls are enabled and what OnPaint draws. The slider picks a frame in paused
 * preview, and a periodic timer advances frames in running preview. Each frame's rectangle moves
 * from the source rectangle by offset/duration per frame, and settings are read and written as
 * text through LiveSettings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using ExtendedInterface;
using ExtendedInterface.Multimedia;
using ExtendedInterface.PerfCounters;

namespace LiveSettingsControl
{
    /// <summary>
    /// Describes on which event the destination rectangle should be updated.
    /// </summary>
    public enum DestinationUpdateMode
    {
        /// <summary>
        /// Just set offsets to zero.
        /// </summary>
        Reset,

        /// <summary>
        /// Update offsets to preserve the current destination rectangle.
        /// </summary>
        KeepOffsets,

        /// <summary>
        /// Update the destination rectangle to be at the same place it was.
        /// </summary>
        KeepPosition,
    }

    /// <summary>
    /// This is a user control, which may be used to define some animation settings.  The output of this control is the full definition of a transition.
    /// Besides, one is able to draw some rectangles using the mouse, and the control may preview the transition as it is configured.
    /// </summary>
    public class LiveSettingsCtrl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Defines various states this control may be in.
        /// </summary>
        private enum LSState
        {
            /// <summary>
            /// Current state is unknown.  Shouldn't be used.
            /// </summary>
            UNKNOWN,
            /// <summary>
            /// User is editing source or destination rectangles with mouse.  In this state you may change source rect, destination rect and region.
            /// Destination rectangle is defined by region and the settings control.
            /// </summary>
            EDITING,
            /// <summary>
            /// The preview is in paused state &mdash; actually all rectangles are drawn, and moving the slider stops the preview.  One still may change
            /// the settings, but not the rectangles.
            /// </summary>
            PAUSED,
            /// <summary>
            /// Preview is playing.
            /// </summary>
            RUNNING
        };

        /// <summary>
        /// FrameRate from user settings.
        /// </summary>
        private double _FrameRate;
        /// <summary>
        /// PreviewSkipFrame from user settings.
        /// </summary>
        private bool _PreviewSkipFrames;
        /// <summary>
        /// This is where we store current user settings.
        /// </summary>
        private LiveSettings _settings;
        /// <summary>
        /// Current state as defined above.  The CurrentState property updates the controls when it changes.
        /// </summary>
        private LSState _CurrentState;
        /// <summary>
        /// Destination update mode in accordance with DestinationUpdateMode enum.
        /// </summary>
        private DestinationUpdateMode _DestUpdateMode;
        /// <summary>
        /// This timer is used only for preview purposes.
        /// </summary>
        private ExtendedInterface.Multimedia.Timer timer;
        /// <summary>
        /// Counts time to difference between two frames (since FrameRate may be non-integer).
        /// </summary>
        private double _frameTime;
        /// <summary>
        /// Used to measure actual time between frames to decide which frames to drop.
        /// </summary>
        private IPerfCounter _startTime;
        /// <summary>
        /// Current frame number.
        /// </summary>
        private int _CurrentFrame;
        /// <summary>
        /// Simple locking to avoid timer timeout events re-entering the event.
        /// </summary>
        private int _timerReenter;

        /// <summary>
        /// Container disposed in Dispose; imageList1 is created with it, so disposing it releases
        /// the image list.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel DrawingControlPanel;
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
        /// <summary>
        /// Owns the layout and all the rectangles; the layout and color properties of this control
        /// only forward to it.
        /// </summary>
        private DrawingCtrl drawingCtrl1;

        /// <summary>
        /// Sets up layout variables.
        /// </summary>
        /// <param name="szScreenSize">Size of clean picture (720x576 for a typical DV picture).</param>
        /// <param name="rectRegionRectangle">Region rectangle in clean picture (usually equal to picture size).</param>
        public void SetLayout(Size szScreenSize, Rectangle rectRegionRectangle)
        {
            // Both the ScreenSize and RegionRectangle setters go through here, each passing the
            // other value unchanged.
            drawingCtrl1.SetLayout(szScreenSize, rectRegionRectangle);
        }

        /// <summary>
        /// Size of clean picture (720x576 for a typical DV picture).  Uses SetLayout with the current region rectangle.
        /// </summary>
        public Size ScreenSize
        {
            get
            {
                return drawingCtrl1.ScreenSize;
            }
            set
            {
                // An ArgumentException from the layout is rethrown with the resource message for a
                // bad screen size, so callers see the same text whatever drawingCtrl1 reported.
                try
                {
                    SetLayout(value, drawingCtrl1.RegionRectangle);
                }
                catch (System.ArgumentException)
                {
                    throw new System.ArgumentException(Properties.Resources.ErrorBadScreenSize);
                }
                // Repaints so the rectangles are redrawn at the new screen size.
                Invalidate();
            }
        }

        /// <summary>
        /// Region rectangle in clean picture (usually equal to picture size).  Uses SetLayout with the current screen size.
        /// </summary>
        public Rectangle RegionRectangle
        {
            get
            {
                return drawingCtrl1.RegionRectangle;
            }
            set
            {
                try
                {
                    // Keeps the current screen size and replaces only the region; a rejected
                    // region surfaces as an ArgumentException with the region message.
                    SetLayout(
                        drawingCtrl1.ScreenSize,
                        value);
                }
                catch (System.ArgumentException)
                {
                    throw new System.ArgumentException(Properties.Resources.ErrorBadRegionRect);
                }
            }
        }

        /// <summary>
        /// Source rectangle.  Read-only.
        /// </summary>
        public Rectangle SourceRectangle
        {
            get
            {
                return drawingCtrl1.SourceRectangle;
            }
        }

        /// <summary>
        /// Frame rate (changing it won't update animation speed, but will save the property).  Must be positive.
        /// </summary>
        public double FrameRate
        {
            get
            {
                return _FrameRate;
            }
            set
            {
                // In the designer the assignment is ignored, so the field keeps the 25.0 set in
                // the constructor.
                if (DesignMode)
                {
                    return;
                }
                // Zero and negative rates are dropped without error, which keeps the divisions by
                // FrameRate in timerTick and btRunPreview_Click away from zero.
                if(value>0)
                {
                    _FrameRate=value;
                }
            }
        }

        /// <summary>
        /// Duration of transition in frames.  Reassigning this value is done using CurrentSettings.TransitionTime.
        /// </summary>
        public int Duration
        {
            get
            {
                return CurrentSettings.TransitionTime;
            }
            set
            {
                // Negative durations are ignored.
                if (value >= 0)
                {
                    // The settings are written only on change, but UpdateDuration runs every time,
                    // so even assigning the same value resets the frame to 0 and returns to
                    // editing.
                    if(CurrentSettings.TransitionTime!=value)
                    {
                        CurrentSettings.TransitionTime=value;
                    }
                    UpdateDuration();
                }
            }
        }

        /// <summary>
        /// Color which is used to draw "screen" rectangle.  Remember that this rectangle plays no part in settings, and is drawn only for visualization.
        /// </summary>
        [Browsable(false)]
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

        /// <summary>
        /// Color which is used to draw region rectangle.
        /// </summary>
        [Browsable(false)]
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

        /// <summary>
        /// Color which is used to draw destination rectangle.
        /// </summary>
        [Browsable(false)]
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

        /// <summary>
        /// Should region rectangle be drawn during preview.
        /// </summary>
        public bool PreviewShowRegion
        {
            get
            {
                return drawingCtrl1.PreviewShowRegion;
            }
            set
            {
                drawingCtrl1.PreviewShowRegion = value;
                // Only the paused state paints from this control's OnPaint, so only then must the
                // view be redrawn to add or drop the region.
                if (CurrentState == LSState.PAUSED)
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Should we skip frames if timer timeout events are missing, or should we wait for events then.
        /// </summary>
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

        /// <summary>
        /// Current state as defined by members enum.
        /// </summary>
        private LSState CurrentState
        {
            get
            {
                return _CurrentState;
            }
            set
            {
                // Repeated assignment of the same state does nothing, so drawingCtrl1's preview
                // mode is not toggled again and nothing is repainted.
                if(_CurrentState!=value)
                {
                    _CurrentState = value;

                    switch(value)
                    {
                        // Editing: the slider stays usable, and moving it switches to paused (see
                        // slider_ValueChanged).
                        case LSState.EDITING:
                            btDraw.Checked = true;
                            btPreview.Checked = false;
                            drawingCtrl1.DisablePreview();
                            slider.Enabled = true;
                            propGrid.Enabled = true;
                            break;

                        // Paused: rectangles are frozen and the grid is disabled, so the settings
                        // cannot change while a frame is shown.
                        case LSState.PAUSED:
                            btDraw.Checked = false;
                            btPreview.Checked = true;
                            drawingCtrl1.SetPreviewPaused();
                            slider.Enabled = true;
                            propGrid.Enabled = false;
                            break;

                        // Running: the slider is disabled as well, because timerTick drives
                        // CurrentFrame.
                        case LSState.RUNNING:
                            btDraw.Checked = false;
                            btPreview.Checked = true;
                            drawingCtrl1.SetPreviewActive();
                            slider.Enabled = false;
                            propGrid.Enabled = false;
                            break;
                    }
                    // Repaints so OnPaint draws what the new state needs.
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Destination update mode in accordance with DestinationUpdateMode enum.
        /// </summary>
        public DestinationUpdateMode DestUpdateMode
        {
            get
            {
                return _DestUpdateMode;
            }
            set
            {
                _DestUpdateMode = value;
            }
        }

        /// <summary>
        /// Current frame number.
        /// </summary>
        private int CurrentFrame
        {
            get
            {
                return _CurrentFrame;
            }
            set
            {
                // The field is set before ShowCurrentFrame moves the slider. For any non-negative
                // frame, the slider's ValueChanged handler then finds CurrentFrame equal to
                // slider.Value and does not assign it again.
                _CurrentFrame = value;
                ShowCurrentFrame();
                // While running, timerTick paints each frame itself and OnPaint draws nothing, so
                // invalidating would only add work.
                if (CurrentState != LSState.RUNNING)
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Current settings.  It resets propGrid view on reassignment.
        /// </summary>
        private LiveSettings CurrentSettings
        {
            get
            {
                return _settings;
            }
            set
            {
                // Only a different object is installed; it is enabled and bound to the property
                // grid once, and reassigning the same instance does not rebind the grid.
                if (!object.ReferenceEquals(_settings,value))
                {
                    _settings = value;
                    _settings.Enabled = true;
                    _settings.SetView(propGrid);
                }
            }
        }

		/// <summary>
		/// Main constructor (parameterless).
		/// </summary>
        public LiveSettingsCtrl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Region edits in the drawing recompute offsets according to DestUpdateMode.
            drawingCtrl1.RegionChangedEvent += new RegionChangedHandler(this.OnRegionChanged);

            // A rectangle drawn with the mouse becomes new offsets relative to the region.
            drawingCtrl1.NewRectangleEvent += new NewRectangleHandler(this.OnNewRectangle);

            // Initial values match the 25 fps default: 0.04 s per frame and a 40 ms period.
            // btRunPreview_Click recomputes both from FrameRate before every run.
            timer = new ExtendedInterface.Multimedia.Timer();
            timer.Mode = TimerMode.Periodic;
            _frameTime = 0.04;
            timer.Resolution = 1;
            timer.Period = 40;

            // Ticks are delivered through this control, which timerTick relies on when it touches
            // the slider, textboxes and drawingCtrl1.
            timer.SynchronizingObject = this;
            timer.Tick += new EventHandler(timerTick);

            // _CurrentState starts at its default UNKNOWN, so this assignment passes the change
            // check and runs the editing branch that sets up the buttons. It comes before any
            // settings exist, and that branch does not use them.
            CurrentState = LSState.EDITING;
            _DestUpdateMode = DestinationUpdateMode.Reset;

            _PreviewSkipFrames = false;
            _FrameRate = 25.0;

            // Rectangles reported through the static LiveSettings event are handled the same way
            // as those drawn in drawingCtrl1.
            LiveSettings.NewRectangleEvent += new NewRectangleHandler(this.OnNewRectangle);

            // Needs InitializeComponent to have run, because the CurrentSettings setter binds the
            // new object to propGrid.
            CurrentSettings = new LiveSettings(this);

            // Its FromStart value is read in timerTick as seconds elapsed since Start is called in
            // btRunPreview_Click.
            _startTime = new MMediaCounter(1u);

            // Shows frame 0 and the duration of the fresh settings.
            ShowCurrentFrame();
            tbDurationView.Text = Duration.ToString();
        }

        void OnRegionChanged(object sender, EventArgs e)
        {
            // Decides what happens to the destination when the region changes.
            switch (DestUpdateMode)
            {
                // Zero offsets make the destination equal to the new region.
                case DestinationUpdateMode.Reset:
                    CurrentSettings.Offsets = new FourInts(0,0,0,0);
                    break;
                // The offsets stay, so the destination moves with the region. Passing true means a
                // destination that gets rejected zeroes the offsets instead of throwing.
                case DestinationUpdateMode.KeepOffsets:
                    UpdateDestination(true);
                    Invalidate();
                    break;
                // Offsets are recomputed so the destination keeps its place. Example: new region
                // left 10 and destination left 50 give LeftOffset 40; region right 700 and
                // destination right 650 give RightOffset 50.
                case DestinationUpdateMode.KeepPosition:
                    try
                    {
                        Rectangle region = drawingCtrl1.RegionRectangle;
                        Rectangle destination = drawingCtrl1.DestinationRectangle;
                        CurrentSettings.Offsets = new FourInts(
                            destination.Left - region.Left,
                            destination.Top - region.Top,
                            region.Right - destination.Right,
                            region.Bottom - destination.Bottom);
                    }
                    catch (System.ArgumentException)
                    {
                        // Any ArgumentException while reading the rectangles or assigning offsets
                        // falls back to zero offsets.
                        CurrentSettings.Offsets = new FourInts(0,0,0,0);
                    }
                    break;
            }
            // The offsets were changed outside the grid, so it must be refreshed to show them.
            propGrid.Refresh();
        }

        /// <summary>
        /// Draws the rectangles on the control.  In paused preview only the current animated rectangle is painted according to current settings.
        /// </summary>
        /// <param name="e">Paint event arguments.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            switch (CurrentState)
            {
                // Editing: drawingCtrl1 draws all the rectangles itself.
                case LSState.EDITING:
                    drawingCtrl1.Draw();
                    drawingCtrl1.Invalidate();
                    break;
                case LSState.PAUSED:
                    // Each edge moves by its offset divided by Duration per frame: left and top by
                    // +offset, right and bottom by -offset. Example: Duration 50 and LeftOffset
                    // 100 give 2 px per frame, so frame 25 from source left 0 paints left 50.
                    // Every edge is rounded separately with Math.Round.
                    if (0 != Duration)
                    {
                        float step = Duration;
                        float left = CurrentSettings.LeftOffset / step;
                        float right = -CurrentSettings.RightOffset / step;
                        float top = CurrentSettings.TopOffset / step;
                        float bottom = -CurrentSettings.BottomOffset / step;
                        Rectangle rect = Rectangle.FromLTRB(
                            (int)Math.Round((double)(SourceRectangle.Left + (CurrentFrame * left))),
                            (int)Math.Round((double)(SourceRectangle.Top + (CurrentFrame * top))),
                            (int)Math.Round((double)(SourceRectangle.Right + (CurrentFrame * right))),
                            (int)Math.Round((double)(SourceRectangle.Bottom + (CurrentFrame * bottom))));
                        PaintRect(rect, Color.Black);
                    }
                    else
                    {
                        // With zero duration there is nothing to interpolate, so the destination
                        // is painted using the same region-minus-offsets formula as
                        // UpdateDestination.
                        PaintRect(Rectangle.FromLTRB(
                            RegionRectangle.Left + CurrentSettings.LeftOffset,
                            RegionRectangle.Top + CurrentSettings.TopOffset,
                            RegionRectangle.Right - CurrentSettings.RightOffset,
                            RegionRectangle.Bottom - CurrentSettings.BottomOffset),
                            Color.Black);
                    }
                    drawingCtrl1.Invalidate();
                    break;
                // Running: timerTick paints every frame directly.
                case LSState.RUNNING:
                    break;
            }
        }

        /// <summary>
        /// Invalidates the drawing panel and calls base.
        /// </summary>
        /// <param name="e">Paint event arguments.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Invalidates the panel but not its children (false) before the background is painted.
            DrawingControlPanel.Invalidate(false);
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// This is actually preview event.  It happens in synronized between draw and form thread, and shouldn't be long.
        /// </summary>
        /// <param name="sender">A timer.</param>
        /// <param name="args">Event arguments.</param>
        void timerTick(object sender, EventArgs args)
        {
            // A tick that arrives while another is still being handled returns at once. Both this
            // early return and the finally block decrement the counter, so it always returns to
            // zero.
            if (Interlocked.Increment(ref _timerReenter) > 1)
            {
                Interlocked.Decrement(ref _timerReenter);
                return;
            }
            try
            {
                // Leaving the running state or reaching the last frame stops the timer. A run that
                // reached its end goes to paused, so the last frame stays drawn and the slider can
                // be used.
                if (CurrentState != LSState.RUNNING || CurrentFrame >= Duration)
                {
                    if (CurrentState == LSState.RUNNING)
                        CurrentState = LSState.PAUSED;
                    timer.Stop();
                    Invalidate();
                    return;
                }
                // Expected start of the current frame in seconds; frame 10 at 25 fps is 0.4 s.
                double estimatedTime = CurrentFrame / FrameRate;
                double realTime = _startTime.FromStart;
                // Advances only once a full frame period, less 1 ms of tolerance, has passed since
                // that start. Example at 25 fps: frame 10 with realTime 0.44 gives 0.04 ≥ 0.039
                // and advances; with 0.42 it waits. The timer period is half a frame, so roughly
                // every other tick advances. With CurrentFrame at -1 the estimate is negative, so
                // the first tick moves to frame 0 at once.
                if (realTime - estimatedTime >= _frameTime - 0.001)
                {
                    // With skipping, the frame jumps to match elapsed time, clamped to Duration;
                    // realTime 1.03 s at 25 fps gives round(25.75) = 26. Without skipping, late
                    // ticks slow the playback down instead of dropping frames.
                    if (PreviewSkipFrames)
                        CurrentFrame = Math.Min((int)Math.Round(realTime * FrameRate), Duration);
                    else
                        ++CurrentFrame;
                }
                else
                    return;
                // Frame 0 is the source rectangle itself and would divide nothing, so it is
                // painted directly.
                if (0 == CurrentFrame)
                {
                    PaintRect(SourceRectangle, Color.Black);
                }
                else
                {
                    // Same interpolation as in OnPaint for the previous and the current frame.
                    // ChangeRect gets both rectangles but paints only the new one.
                    float step = Duration;
                    float left = CurrentSettings.LeftOffset / step;
                    float right = -CurrentSettings.RightOffset / step;
                    float top = CurrentSettings.TopOffset / step;
                    float bottom = -CurrentSettings.BottomOffset / step;
                    Rectangle oldrect = Rectangle.FromLTRB(
                        (int)Math.Round((double)(SourceRectangle.Left + ((CurrentFrame - 1) * left))),
                        (int)Math.Round((double)(SourceRectangle.Top + ((CurrentFrame - 1) * top))),
                        (int)Math.Round((double)(SourceRectangle.Right + ((CurrentFrame - 1) * right))),
                        (int)Math.Round((double)(SourceRectangle.Bottom + ((CurrentFrame - 1) * bottom)))
                        );
                    Rectangle rect = Rectangle.FromLTRB(
                        (int)Math.Round((double)(SourceRectangle.Left + (CurrentFrame * left))),
                        (int)Math.Round((double)(SourceRectangle.Top + (CurrentFrame * top))),
                        (int)Math.Round((double)(SourceRectangle.Right + (CurrentFrame * right))),
                        (int)Math.Round((double)(SourceRectangle.Bottom + (CurrentFrame * bottom)))
                    );
                    ChangeRect(oldrect, rect, Color.Black);
                }
            }
            finally
            {
                Interlocked.Decrement(ref _timerReenter);
            }
        }

        /// <summary>
        /// Resets current settings.
        /// </summary>
        public void ResetSettings()
        {
            // The new object replaces the current one and is bound to the grid through the
            // CurrentSettings setter.
            CurrentSettings = new LiveSettings(this);
        }

        /// <summary>
        /// Loads settings from file (stream variant).
        /// </summary>
        /// <param name="reader">Where to read settings from.</param>
        /// <param name="modified">Was the settings were actually modified during loading.</param>
        /// <returns>Was the loading performed.</returns>
        /// <remarks>If a loading error occurs, the user is asked whether to accept the settings anyway.  Since LoadFromText isn't
        /// parameterless, we're assigning an object, not it's member.</remarks>
        public bool LoadText(TextReader reader, out bool modified)
        {
            // Loads into a fresh object, so the current settings stay in place if the user
            // declines. A null loadingError means the load succeeded.
            modified = false;
            string loadingError;
            LiveSettings newSettings = new LiveSettings(this);
            newSettings.LoadFromText(reader, out loadingError);
            if (null != loadingError)
            {
                // Yes keeps the partially loaded settings and sets modified, so the caller knows
                // they differ from the text it read.
                if (DialogResult.No == MessageBox.Show(loadingError + "\n\n" + Properties.Resources.LoadingErrorQuestion, Properties.Resources.LoadingErrorCaption, MessageBoxButtons.YesNo))
                {
                    return false;
                }
                else
                {
                    modified = true;
                }
            }
            // Installing the new object rebinds the property grid.
            CurrentSettings = newSettings;
            return true;
        }

        /// <summary>
        /// Saves settings to file (stream variant).
        /// </summary>
        /// <param name="writer">Where to save settings to.</param>
        public void SaveToText(TextWriter writer)
        {
            CurrentSettings.SaveToText(writer);
        }

        /// <summary>
        /// Turns a rectangle drawn in drawingCtrl1 into offsets measured inward from the region's
        /// edges.
        /// </summary>
        void OnNewRectangle(object sender, NewRectangleEventArgs e)
        {
            int left=0, top=0, right=0, bottom=0;
            // A negative width means the rectangle was dragged right to left. Example: Left 200,
            // Width -100 and Right 100 normalize to edges 100..200, so a region 0..720 gives left
            // 100 and right 520. Zero width takes this branch's first path.
            if (e.Width > 0)
            {
                left = e.Left - RegionRectangle.Left;
                right = RegionRectangle.Right - e.Right;
            }
            else
            {
                left = e.Left + e.Width - RegionRectangle.Left;
                right = RegionRectangle.Right - (e.Right - e.Width);
            }
            // The same normalization applies vertically for a rectangle dragged upward.
            if (e.Height > 0)
            {
                top = e.Top - RegionRectangle.Top;
                bottom = RegionRectangle.Bottom - e.Bottom;
            }
            else
            {
                top = e.Top + e.Height - RegionRectangle.Top;
                bottom = RegionRectangle.Bottom - (e.Bottom - e.Height);
            }
            // don't reassign RegionRect here, since it's reassigned on (each assignment of) Offsets
            CurrentSettings.Offsets = new FourInts(left, top, right, bottom);
            // The offsets were set outside the grid, so it is refreshed to show them.
            propGrid.Refresh();
        }

        /// <summary>
        /// Updates destination rectangle in accordance with settings.
        /// </summary>
        public void UpdateDestination(bool resetOnFail)
        {
            // The destination is the region shrunk by the offsets; region (0,0,720,576) with
            // offsets 10,20,30,40 gives (10,20,690,536). If the assignment throws
            // ArgumentException, the offsets are either zeroed or the exception is rethrown,
            // depending on resetOnFail.
            try
            {
                drawingCtrl1.DestinationRectangle = Rectangle.FromLTRB(
                RegionRectangle.Left + CurrentSettings.LeftOffset,
                RegionRectangle.Top + CurrentSettings.TopOffset,
                RegionRectangle.Right - CurrentSettings.RightOffset,
                RegionRectangle.Bottom - CurrentSettings.BottomOffset);
            }
            catch (ArgumentException)
            {
                if (resetOnFail)
                {
                    CurrentSettings.Offsets = new FourInts(0,0,0,0);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates the duration to current settings value.
        /// </summary>
        public void UpdateDuration()
        {
            // Resizes the slider to the new duration and restarts the view at frame 0 in editing.
            int duration = CurrentSettings.TransitionTime;
            /* Unconfuse the bounds and ticks.  Tick frequency is set to about 100 ticks over the whole duration. */
            slider.TickStyle = TickStyle.None;
            // Ticks are hidden while Maximum and the frequency change and shown again afterwards.
            // Integer division: a duration of 1000 gives a tick every 10 frames.
            slider.Maximum = CurrentSettings.TransitionTime;
            slider.TickFrequency = duration / 100;
            slider.TickStyle = TickStyle.BottomRight;
            tbDurationView.Text = CurrentSettings.TransitionTime.ToString();
            // If a preview was running, its next tick sees the state is no longer running and
            // stops the timer.
            CurrentFrame = 0;
            CurrentState = LSState.EDITING;
        }

        /// <summary>
        /// Updates slider and current frame textbox.
        /// </summary>
        private void ShowCurrentFrame()
        {
            // The -1 used at the start of a run shows as 0. Only the lower bound is clamped here;
            // the callers keep the frame at or below Duration, the slider maximum.
            int cf = CurrentFrame;
            int sliderVal = cf > 0 ? cf : 0;
            slider.Value = sliderVal;
            tbCurrentFrameView.Text = sliderVal.ToString();
            // Forces the textbox to repaint at once instead of waiting for a paint message, so the
            // frame number keeps up with the running preview.
            tbCurrentFrameView.Update();
        }

        /// <summary>
        /// Paints a rectangle in a given color.
        /// </summary>
        /// <param name="rect">Rectangle to be drawn.</param>
        /// <param name="clr">Color used for it.</param>
        private void PaintRect(Rectangle rect, Color clr)
        {
            // Each rectangle is painted inside its own StartPainting/StopPainting pair on
            // drawingCtrl1.
            drawingCtrl1.StartPainting();
            drawingCtrl1.PaintRectangle(rect, clr);
            drawingCtrl1.StopPainting();
        }

		/// <summary>
		/// Rectangle update.  Simply paints the new rectangle.
		/// </summary>
		/// <param name="oldRect">Old rectangle.</param>
		/// <param name="newRect">New rectangle.</param>
		/// <param name="clr">Color to use.</param>
        private void ChangeRect(Rectangle oldRect, Rectangle newRect, Color clr)
        {
            PaintRect(newRect, clr);
        }

        /// <summary>
        /// Layouting DrawingControlPanel.
        /// </summary>
        private void DrawingControlPanel_Layout(object sender, LayoutEventArgs e)
        {
            // Layout passes reuse the resize logic, so the drawing is recentred whenever the panel
            // lays out.
            DrawingControlPanel_Resize(this, System.EventArgs.Empty);
        }
        /// <summary>
        /// Resizing DrawingControlPanel.
        /// </summary>
        private void DrawingControlPanel_Resize(object sender, System.EventArgs e)
        {
            Panel myPanel = DrawingControlPanel;
            myPanel.SuspendLayout();
            // A panel wider than the drawing centers it without a scrollbar; client width 800 and
            // control width 720 give Left 40. Otherwise the drawing is pinned at 0 and the
            // scrollbar spans its full width.
            if (myPanel.ClientSize.Width - drawingCtrl1.Size.Width > 0)
            {
                myPanel.HorizontalScroll.Visible = false;
                drawingCtrl1.Left = (myPanel.ClientSize.Width - drawingCtrl1.Size.Width) / 2;
            }
            else
            {
                myPanel.HorizontalScroll.Visible = true;
                myPanel.HorizontalScroll.Value = 0;
                myPanel.HorizontalScroll.Maximum = drawingCtrl1.Size.Width;
                drawingCtrl1.Left = 0;
            }
            // The same rule applies vertically.
            if (myPanel.ClientSize.Height - drawingCtrl1.Size.Height > 0)
            {
                myPanel.VerticalScroll.Visible = false;
                drawingCtrl1.Top = (myPanel.ClientSize.Height - drawingCtrl1.Size.Height) / 2;
            }
            else
            {
                myPanel.VerticalScroll.Visible = true;
                myPanel.VerticalScroll.Value = 0;
                myPanel.VerticalScroll.Maximum = drawingCtrl1.Size.Height;
                drawingCtrl1.Top = 0;
            }
            myPanel.ResumeLayout();
        }

        /// <summary>
        /// Change from/to preview and editor.
        /// </summary>
        /// <param name="bToPreviewMode">Should we change to preview mode or to editor mode</param>
        private void ChangeMode(bool bToPreviewMode)
        {
            if (bToPreviewMode)
            {
                // Preview is entered only from editing, so a paused or running preview is left as
                // it is. Editing is always entered, and a running timer stops on its next tick.
                if (CurrentState == LSState.EDITING)
                {
                    CurrentState = LSState.PAUSED;
                }
            }
            else
            {
                CurrentState = LSState.EDITING;
            }
        }
        /// <summary>
        /// Draw radio button was clicked.
        /// </summary>
        private void btDraw_Click(object sender, EventArgs e)
        {
            // After the click the radio button is checked, so this passes false and asks for
            // editing mode.
            ChangeMode(!btDraw.Checked);
        }
        /// <summary>
        /// Preview radio button was clicked.
        /// </summary>
        private void btPreview_Click(object sender, EventArgs e)
        {
            // A checked preview button asks for preview mode.
            ChangeMode(btPreview.Checked);
        }

        /// <summary>
        /// Starts preview.
        /// </summary>
        private void btRunPreview_Click(object sender, EventArgs e)
        {
            // A second press during a run does nothing.
            if (CurrentState == LSState.RUNNING)
                return;
            if (Duration != 0)
            {
                // The state is set to running first, so the CurrentFrame setter does not
                // invalidate. Frame -1 makes the first advance land on frame 0.
                CurrentState = LSState.RUNNING;
                CurrentFrame = -1;
                // At 25 fps the frame time is 0.04 s (40 ms), so the timer ticks every 20 ms,
                // twice per frame.
                _frameTime = 1.0 / FrameRate;
                double framems = _frameTime * 1000.0;
                timer.Resolution = 1;
                timer.Period = (int)(framems / 2);
                timer.Start();
                _startTime.Start();
            }
            else
            {
                // Zero duration has nothing to animate, so it shows the paused view at frame 0,
                // where OnPaint draws the destination.
                CurrentState = LSState.PAUSED;
                CurrentFrame = 0;
            }
        }

        /// <summary>
        /// Stops preview (if any).  Actually sets state into editing, thus the slider is back to zero.
        /// </summary>
        private void btStopPreview_Click(object sender, EventArgs e)
        {
            // The timer is stopped before the frame is reset, so no late tick paints over the
            // reset view.
            timer.Stop();
            CurrentFrame = 0;
            CurrentState = LSState.EDITING;
            Invalidate();
        }

        /// <summary>
        /// Event for changing trackbox value.
        /// </summary>
        private void slider_ValueChanged(object sender, EventArgs e)
        {
            // Changes caused by ShowCurrentFrame match CurrentFrame, or come during a run, and are
            // skipped. A user move while editing switches to paused, so OnPaint draws the
            // interpolated rectangle for that frame.
            if (CurrentState != LSState.RUNNING && CurrentFrame != slider.Value)
            {
                if (CurrentState == LSState.EDITING)
                    CurrentState = LSState.PAUSED;
                CurrentFrame = slider.Value;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The static event handler, the preview timer and the designer container are released
            // here; child controls are released by the base class.
            if( disposing )
            {
                LiveSettings.NewRectangleEvent -= new NewRectangleHandler(this.OnNewRectangle);
                timer.Stop();
                timer.Dispose();
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveSettingsCtrl));
            this.DrawingControlPanel = new System.Windows.Forms.Panel();
            this.drawingCtrl1 = new LiveSettingsControl.DrawingCtrl();
            this.slider = new System.Windows.Forms.TrackBar();
            this.tbCurrentFrameView = new System.Windows.Forms.TextBox();
            this.tbDurationView = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btRunPreview = new System.Windows.Forms.Button();
            this.btStopPreview = new System.Windows.Forms.Button();
            this.btDraw = new System.Windows.Forms.RadioButton();
            this.btPreview = new System.Windows.Forms.RadioButton();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.propGrid = new System.Windows.Forms.PropertyGrid();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.DrawingControlPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.slider)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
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
            this.drawingCtrl1.BackColor = System.Drawing.Color.DarkSlateGray;
            this.drawingCtrl1.DestinationColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.drawingCtrl1.DestinationRectangle = new System.Drawing.Rectangle(0, 0, 720, 576);
            resources.ApplyResources(this.drawingCtrl1, "drawingCtrl1");
            this.drawingCtrl1.Name = "drawingCtrl1";
            this.drawingCtrl1.PreviewShowRegion = true;
            this.drawingCtrl1.RegionColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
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
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "UI_open.gif");
            this.imageList1.Images.SetKeyName(1, "UI_save.gif");
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btDraw);
            this.groupBox2.Controls.Add(this.btPreview);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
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
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.DrawingControlPanel);
            this.Name = "LiveSettingsCtrl";
            this.DrawingControlPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.slider)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
