/*
 * A Windows Forms control that shows a screen, a region rectangle and a destination rectangle
 * inside it, and lets the user move, resize or redraw the destination with the mouse. The mouse
 * handlers run a small state machine over State: hovering picks one of nine hit rectangles built
 * by CreatePoints, dragging a handle computes a proposed rectangle and raises NewRectangleEvent,
 * and a free drag inside the region draws a reversible dashed frame and reports its corners on
 * release. The handlers never assign DestinationRectangle themselves, so subscribers decide
 * whether to apply the proposal. All drawing goes into an off-screen 32-bit bitmap the size of the
 * region, built by CreateMemoryGraphics. Draw fills it between StartPainting and StopPainting, and
 * DrawMemoryToScreen copies it straight to the control's device context.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using LiveSettingsControl.Properties;
namespace LiveSettingsControl
{
	public class DrawingCtrl : UserControl
	{

		/// <summary>
		/// Backing delegates for the two events; the mouse handlers invoke them directly.
		/// </summary>
		private RegionChangedHandler 	regionChangedHandler;
        private NewRectangleHandler 	newRectangleHandler;

        #region >>> Properties <<<
		private System.Drawing.Color 				_ScreenColor;
		private System.Drawing.Color 				_RegionColor; 
		private System.Drawing.Color 				_DestinationColor ;
		private bool 								_PreviewShowRegion ;
		private System.Drawing.Size 				_ScreenSize;
		/// <summary>
		/// Region in control coordinates; its size sets the bitmap size, and its top-left corner
		/// maps to bitmap pixel (0,0).
		/// </summary>
		private System.Drawing.Rectangle 			_RegionRectangle ;
		/// <summary>
		/// The setter only accepts rectangles lying wholly inside the region.
		/// </summary>
		private System.Drawing.Rectangle 			_DestinationRectangle;
        /// <summary>
        /// The preview states block mouse editing, and PreviewActive also suppresses all painting
        /// of the region.
        /// </summary>
        private enum State { None, NewRectDrawing, Editing , PreviewPaused, PreviewActive};
        /// <summary>
        /// Nine hit rectangles: 0-3 corners, 4-7 edge midpoints, 8 the whole destination. Each
        /// index matches the cursor in _cursors and the case in the Editing switch.
        /// </summary>
        private Rectangle[] points;
        /// <summary>
        /// Static, so every instance shares one cursor table filled by the static constructor.
        /// </summary>
        private static Cursor[]      _cursors;
        #endregion

        private static readonly short  numPoints = 9;
        /// <summary>
        /// Side length in pixels of each handle, and also the border width of the selection frame
        /// drawn in Draw.
        /// </summary>
        private static readonly short  thick     = 5;
		
        #region >>> Members <<<
        /// <summary>
        /// Start corner and last drawn corner of the rubber-band frame; (-1,-1) while no frame is
        /// being drawn.
        /// </summary>
        private Point       ptStart;
        private Point       ptPrev;
        private State       currentState;
        /// <summary>
        /// Mouse position at the previous move event while dragging the centre, so each event
        /// applies only the movement since the last one.
        /// </summary>
        private Point       anchorPoint;
        private readonly int 	minWidth	= 1;
        private readonly int 	minHeight	= 1;
        /// <summary>
        /// -1 means no handle is under the mouse.
        /// </summary>
        private short 			activePointInd = (short)(-1);
        /// <summary>
        /// The button that began the drag; MouseUp ignores releases of any other button.
        /// </summary>
        private MouseButtons 	currentButton = MouseButtons.None;
        #endregion
		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		private Bitmap _mImage = null;// In the Image our pitcures realera
		private Graphics _mGraphics = null ;// Graphics for the Image draw 
		
		/// <summary>
		/// PaintRectangle and ChangeRectangle draw only while this is true, between StartPainting
		/// and StopPainting.
		/// </summary>
		private bool bPainting = false;


        /// <summary>
        /// DrawingTools.CheckLayout decides whether the pair is acceptable; otherwise
        /// ArgumentException is thrown and nothing changes. Changed values are applied one by one,
        /// and an unchanged region skips the bitmap rebuild, event and redraw.
        /// </summary>
        public void SetLayout(Size szScreenSize , Rectangle rectRegionRectangle ) 
        {
            if( DrawingTools.CheckLayout( szScreenSize , rectRegionRectangle ))
            {
                if(szScreenSize != this.ScreenSize)
                {
                _ScreenSize = szScreenSize;
                this.Size = _ScreenSize;
                }

                if( rectRegionRectangle != RegionRectangle) 
                {
                    _RegionRectangle = rectRegionRectangle;
                    // The bitmap is rebuilt before the event and Draw run, so both see a bitmap of
                    // the new region size.
                    CreateMemoryGraphics();
				    regionChangedHandler?.Invoke( this , EventArgs.Empty);
                    Draw();
                }
                this.Invalidate();
            }
            else
            {
                throw new ArgumentException(Resources.ErrorBadLayout);
            }
        }


        #region >>> Public Properties <<<
        [Browsable(false)]
        public Size ScreenSize
        {
            get {return _ScreenSize ;}
        }

        [Browsable(false)]
        public Rectangle RegionRectangle
        {
            get {return _RegionRectangle ;}
        }
	
        [Browsable(false)]
        public Rectangle SourceRectangle
        {
            // Same value as RegionRectangle.
            get {return RegionRectangle;}
        }
	
        #endregion

        #region >>> Events <<<
        public event RegionChangedHandler RegionChangedEvent
        {
            // Synchronized instance accessors lock on this control while the delegate is combined
            // or removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                regionChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                regionChangedHandler -= value;
            }
        }

        public event NewRectangleHandler NewRectangleEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                newRectangleHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                newRectangleHandler -= value;
            }
        }

	
        #endregion

        #region >>> Preview <<<

        [Browsable(false)]
        public bool Preview
        {
            // True in either preview state.
            get {return currentState==State.PreviewActive || currentState == State.PreviewPaused;}
        }

        public void SetPreviewPaused()
        {
            currentState = State.PreviewPaused;
        }

        public void SetPreviewActive()
        {
            currentState = State.PreviewActive;
        }

        public void DisablePreview()
        {
            // Leaves None only from a preview state, so an ongoing Editing or NewRectDrawing is
            // not reset here.
            if(this.Preview)
            currentState = State.None;
        }



        #endregion

        #region >>> Public Properties <<<
        [Browsable(false)]
        public Rectangle 		DestinationRectangle
        {
            get {return _DestinationRectangle ;}
                
            set 
            {
                // Intersect returns value unchanged only if value lies inside the region. Example:
                // region (0,0,720,576) and value (700,0,40,10) intersect to (700,0,20,10), so it
                // throws. Only the handles are rebuilt; the caller must call Draw to show the
                // change.
                if( Rectangle.Intersect(value, RegionRectangle) == value && value.Width >=0 && value.Height >= 0)
                {
                    _DestinationRectangle = value ;
                    CreatePoints(); 
                }
                else
                {
                    throw new ArgumentException(Resources.ErrorBadDestinationRect);
                }
            }
        }
	
        [Browsable(false)]
        public Color ScreenColor
        {
            get {return _ScreenColor;}
            set 
            {
                _ScreenColor = value ;
                // BackColor is kept in step so default background painting uses the same colour.
                this.BackColor = value;
                this.Invalidate();
            }
        }
	
        [Browsable(false)]
        public Color RegionColor
        {
            get {return _RegionColor;}
            set 
            {
                _RegionColor =  value;
                if (this.currentState != State.PreviewActive) Draw(); // Draw region only when Preview is not Active
            }
        }
	
        [Browsable(false)]
        public Color DestinationColor
        {
            get {return _DestinationColor ;}
            set 
            {
                _DestinationColor = value ;
                if (this.currentState != State.PreviewActive) Draw();// Draw region only when Preview is not Active
            }
        }
	
        [Browsable(false)]
        public bool PreviewShowRegion
        {
            get {return _PreviewShowRegion ;}
            set {_PreviewShowRegion = value ;}
        }
	
        /// <summary>
        /// In preview, the region area outside the destination takes this colour, which is the
        /// screen colour when PreviewShowRegion is false.
        /// </summary>
        Color PreviewRegionColor
        {
            get
            {
                if(this.PreviewShowRegion) return this.RegionColor;
                return this.ScreenColor;
            }
        }
        #endregion

		/// <summary>
		/// Defaults: a 720x576 screen whose region covers it all, with the destination equal to the
		/// region. No bitmap exists yet, so the Draw calls made by the colour setters return at
		/// once.
		/// </summary>
		public DrawingCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            
            currentState = State.None;

            this._ScreenSize = new Size(720,576);
            this.Size = this.ScreenSize;
            this._RegionRectangle = new Rectangle(new Point(0,0) , this._ScreenSize );
            this._DestinationRectangle = this._RegionRectangle;

            // (-1,-1) marks that no rubber-band frame is in progress.
            ptStart = new Point(-1,-1);
            ptPrev  = new Point(-1,-1);

            this.ScreenColor = Color.DarkSlateGray;
            this.RegionColor = Color.Green;
            this.DestinationColor = Color.Red;
            this.PreviewShowRegion = true ;
		}
        static DrawingCtrl()
        {
            _cursors = new Cursor[numPoints];
            FillCursors();
        } 

        /// <summary>
        /// Example: destination (100,50,200,100) and thick 5 give points[1] = (295,50,5,5) and
        /// points[4] = (100+100-2,50) = (198,50,5,5), because thick/2 is 2 in integer division.
        /// </summary>
        private void CreatePoints()
        {
            if (points == null) 
                points = new Rectangle[numPoints];

            Point 	pt;
            Size	sz;

            pt = DestinationRectangle.Location;
            sz = new Size(DestinationRectangle.Width, DestinationRectangle.Height);

               points[0] = new Rectangle(pt.X, pt.Y, thick, thick);// leftUP
             points[1] = new Rectangle(pt.X + sz.Width - thick, pt.Y, thick, thick);//rightUp
             points[2] = new Rectangle(pt.X + sz.Width - thick, pt.Y + sz.Height - thick, thick, thick);//rightDn
             points[3] = new Rectangle(pt.X, pt.Y + sz.Height - thick, thick, thick);//leftDn
             points[4] = new Rectangle(pt.X + sz.Width/2 - thick/2, pt.Y, thick, thick);
             points[5] = new Rectangle(pt.X + sz.Width - thick, pt.Y + sz.Height/2 - thick/2, thick, thick);
             points[6] = new Rectangle(pt.X + sz.Width/2 - thick/2, pt.Y + sz.Height - thick, thick, thick);
             points[7] = new Rectangle(pt.X, pt.Y + sz.Height/2 - thick/2, thick, thick);
             points[8] = DestinationRectangle;//Center
        }
        private static void FillCursors()
        {
            _cursors[0] = Cursors.SizeNWSE;
            _cursors[1] = Cursors.SizeNESW;
            _cursors[2] = Cursors.SizeNWSE;
            _cursors[3] = Cursors.SizeNESW;
            _cursors[4] = Cursors.SizeNS;
            _cursors[5] = Cursors.SizeWE;
            _cursors[6] = Cursors.SizeNS;
            _cursors[7] = Cursors.SizeWE;
            _cursors[8] = Cursors.SizeAll;
        }

        /// <summary>
        /// Returns the first match. Index 8, the whole rectangle, is tested last, so a handle wins
        /// where both contain the point.
        /// </summary>
        private short GetHoverPointIndex(Point pt)
        {
            if (points == null)
                return -1;
            for (short i = 0; i < numPoints; ++i)
                if (points[i].Contains(pt)) 
                    return i;
            return -1;
        }

        /// <summary>
        /// Only acts from State.None outside preview. A left press on a handle starts Editing. A
        /// right press on a handle falls through to rubber-band drawing.
        /// </summary>
        private void DrawingCtrl_MouseDown(object sender, MouseEventArgs e)
        {
            if(this.Preview || currentState != State.None) return;
            // edit destination rectangle
            activePointInd = GetHoverPointIndex(e.Location);
            if (activePointInd >= 0 && e.Button == MouseButtons.Left)
            {
                currentState = State.Editing;
                currentButton = e.Button;

                // get anchor point
                if (activePointInd == 8)
                    anchorPoint = e.Location;
                return; // no more processing
            }

            // draw source rectangle
            if (e.X < RegionRectangle.Left   || 
                e.X > RegionRectangle.Right  || 
                e.Y < RegionRectangle.Top    ||
                e.Y > RegionRectangle.Bottom)
                return;

            if (e.Button == MouseButtons.Left ||
                e.Button == MouseButtons.Right)
            {
                ptStart = e.Location; 
                ptPrev  = e.Location;
                currentState = State.NewRectDrawing;
                currentButton = e.Button; 
            }
        }

        private void DrawingCtrl_MouseMove(object sender, MouseEventArgs e)
        {
            switch (currentState)
            {
                // The frame is drawn with XOR, so redrawing the previous frame erases it before
                // the new one is drawn. Moves outside the region leave the frame and ptPrev where
                // they were.
                case State.NewRectDrawing:
                    if (e.X < RegionRectangle.Left   || 
                        e.X > RegionRectangle.Right  || 
                        e.Y < RegionRectangle.Top    ||
                        e.Y > RegionRectangle.Bottom)
                        break;

                    DrawFrame(ptStart, ptPrev);
                    DrawFrame(ptStart, e.Location);
                    ptPrev = e.Location;
                    break;

                case State.None:
                    if (!this.Preview)
                    {
                        short i = GetHoverPointIndex(e.Location);
                        if (i >= 0) 
                            this.Cursor = _cursors[i];
                        else 
                            this.Cursor = Cursors.Default;
                    }
                    break;

                // The corner or edge opposite the dragged one stays fixed. The result is only
                // proposed to subscribers, and Draw then shows whatever DestinationRectangle
                // holds.
                case State.Editing:
                    {
                        Point 	oldLoc = DestinationRectangle.Location;
                        Size	oldSz  = DestinationRectangle.Size ;

                        Point 	newLoc = DrawingTools.ValidatePoint(e.Location, RegionRectangle);
                        Point 	loc    = oldLoc;
                        Size 	sz     = oldSz;
                        Rectangle rect = new Rectangle();
                        switch (activePointInd)
                        { 
                                //leftupp
                            case 0:
                                // Example: old (100,50,200,100) with the mouse at (320,60) gives
                                // width 100+200-320 = -20, so loc.X becomes 320-21 = 299. After
                                // clamping the width to 1, the right edge stays at 300.
                                loc = newLoc;
                                sz  = new Size(oldLoc.X + oldSz.Width - newLoc.X,
                                               oldLoc.Y + oldSz.Height - newLoc.Y);
                                if (sz.Width < minWidth)
                                    loc.X -= minWidth - sz.Width;
                                if (sz.Height < minHeight)
                                    loc.Y -= minHeight - sz.Height;
                                break;
                                //rightUp
                            case 1:
                                loc = new Point(oldLoc.X, newLoc.Y);
                                // Width depends on the fixed left edge, so only the top needs
                                // shifting; a negative width is clamped later.
                                sz  = new Size(newLoc.X - oldLoc.X, 
                                               oldLoc.Y + oldSz.Height - newLoc.Y); 
                                if (sz.Height < minHeight)
                                    loc.Y -= minHeight - sz.Height;
                                break;
                                //rightDn
                            case 2:
                                loc = oldLoc;
                                // The top-left corner is fixed, so both sizes are only clamped
                                // later and no shift is needed.
                                sz  = new Size(newLoc.X - oldLoc.X, newLoc.Y - oldLoc.Y);
                                break;
                                //leftDn
                            case 3:
                                loc = new Point(newLoc.X, oldLoc.Y); ;
                                sz  = new Size(oldLoc.X + oldSz.Width - newLoc.X,
                                               newLoc.Y - oldLoc.Y);
                                if (sz.Width < minWidth)
                                    loc.X -= minWidth - sz.Width;
                                break;
                                //carcas up
                            case 4:
                                loc = new Point(oldLoc.X, newLoc.Y);
                                sz  = new Size(oldSz.Width, oldLoc.Y + oldSz.Height - newLoc.Y);
                                if (sz.Height < minHeight)
                                    loc.Y -= minHeight - sz.Height;
                                break;
                                //carcas right
                            case 5:
                                loc = oldLoc;
                                sz  = new Size(newLoc.X - oldLoc.X, oldSz.Height);
                                break;
                                //carcas bottom
                            case 6:
                                loc = oldLoc;
                                sz  = new Size(oldSz.Width, newLoc.Y - oldLoc.Y);
                                break;
                                //carcas left
                            case 7:
                                loc = new Point(newLoc.X, oldLoc.Y);
                                sz  = new Size(oldLoc.X + oldSz.Width - newLoc.X, oldSz.Height);
                                if (sz.Width < minWidth)
                                    loc.X -= minWidth - sz.Width;
                                break;
                                //center
                            case 8:
                                // Movement since the previous event, added to the current location
                                // and passed through DrawingTools.AlignRect against the region.
                                Size delta = new Size(
                                    newLoc.X - anchorPoint.X,
                                    newLoc.Y - anchorPoint.Y);
                                Point movedLoc = Point.Add(DestinationRectangle.Location, delta);
                                rect = new Rectangle(movedLoc, sz);
                                rect = DrawingTools.AlignRect(rect, RegionRectangle); 
                                // Resetting the anchor keeps the deltas from adding up across
                                // events.
                                anchorPoint = newLoc;
                               
                                newRectangleHandler?.Invoke(this, new NewRectangleEventArgs(rect));
                              
                                break;
                        }
                        // Handles 0-7 report here after clamping; the centre case already raised
                        // its event above.
                        if (activePointInd >= 0 && activePointInd < numPoints- 1)
                        {
                            sz.Width  = Math.Max(sz.Width , minWidth);
                            sz.Height = Math.Max(sz.Height, minHeight);
                            newRectangleHandler?.Invoke(this, new NewRectangleEventArgs(loc, sz));
                        }


                        Draw();
                    }
                    break;
            }
        }

        /// <summary>
        /// Ignored in preview and for a button other than the one that began the drag.
        /// </summary>
        private void DrawingCtrl_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.Preview) return;
            if (e.Button != currentButton) return;

            if (currentState == State.NewRectDrawing)
            {
                // A second XOR draw at the same corners erases the frame left on screen.
                if(ptPrev.X >= RegionRectangle.Left && ptPrev.X <= RegionRectangle.Right && ptPrev.Y >= RegionRectangle.Top && ptPrev.Y <= RegionRectangle.Bottom)
                {
                  DrawFrame(ptStart, ptPrev);
                }

                // Both spans must exceed the minimum, which means at least 2 pixels, and they use
                // ptPrev, the last in-region point, rather than the release point. Example: start
                // (10,10) and prev (11,40) give a span of 1 in X, so no event is raised.
                if (newRectangleHandler != null && Math.Abs(ptStart.X - ptPrev.X) > minWidth && Math.Abs(ptStart.Y - ptPrev.Y) > minHeight)
                {
                    newRectangleHandler(this, new NewRectangleEventArgs(ptStart, ptPrev));
                }
            }

            // Always returns to None, which also ends Editing.
            currentButton = MouseButtons.None;
            currentState  = State.None;
            ptStart       = new Point(-1,-1);
            ptPrev        = new Point(-1,-1);

        }

        /// <summary>
        /// DrawReversibleFrame inverts screen pixels, so the same call twice restores them.
        /// Dragging up or left gives negative width or height.
        /// </summary>
        private void DrawFrame(Point start, Point stop)
		{	
			System.Windows.Forms.ControlPaint.DrawReversibleFrame(
                RectangleToScreen(new Rectangle(start.X, start.Y, stop.X - start.X, stop.Y - start.Y)),
				Color.DarkRed,
				System.Windows.Forms.FrameStyle.Dashed);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// While the preview is active, nothing is painted over the region area.
			if (this.currentState==State.PreviewActive) return;
            if (this._mGraphics == null) return;

            Rectangle clip = Rectangle.Intersect(this.RegionRectangle, e.ClipRectangle);
            DrawMemoryToScreen(clip);
		}

        /// <summary>
        /// Fills only the area outside the region, leaving the region area to the bitmap copy in
        /// OnPaint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.DesignMode) 
            {
                base.OnPaintBackground(e);
                return;  
            }
			using (Region clipRegion = new Region(e.ClipRectangle))
			using (SolidBrush screenBrush = new SolidBrush(this.ScreenColor))
			{
			if ((RegionRectangle.Width != 0) && (RegionRectangle.Height != 0))
            {
                clipRegion.Exclude(RegionRectangle);
            }
            e.Graphics.FillRegion(screenBrush, clipRegion);
			}
        }
		
		/// <summary>
		/// The old bitmap and Graphics are disposed before being replaced. A zero width or height
		/// leaves both null, which turns Draw, PaintRectangle, ChangeRectangle and OnPaint into
		/// no-ops.
		/// </summary>
		private void CreateMemoryGraphics() 
		{
			if(_mGraphics!=null) 
			{
				_mGraphics.Dispose();
			}
			if(_mImage!=null) 
			{
				_mImage.Dispose();	
			}
			if ((_RegionRectangle.Width != 0) && (_RegionRectangle.Height != 0))
			{
				_mImage = new Bitmap(	_RegionRectangle.Width, 
										_RegionRectangle.Height, 
										PixelFormat.Format32bppArgb);
				_mGraphics = Graphics.FromImage(_mImage);
				// A new bitmap starts filled with the region colour.
				_mGraphics.Clear(RegionColor);
			}
			else
			{
				_mImage = null;
				_mGraphics = null;
			}
		}
		
		// Draw routines
        public void StartPainting() 
		{
			// Creates the bitmap lazily if it does not exist yet.
			if(_mGraphics==null) 
			{
				CreateMemoryGraphics();
			}
			bPainting = true;
		}

        /// <summary>
        /// Redraws the whole bitmap in order: region fill, destination fill, selection frame, then
        /// white handles 0-7. The loop stops before index 8 because that entry is the whole
        /// rectangle. StopPainting then copies the result to the screen.
        /// </summary>
        public void Draw()
		{
			if(_mGraphics==null) return;

			this.StartPainting();
			this.PaintRectangle(RegionRectangle, _RegionColor);
			this.PaintRectangle(DestinationRectangle, _DestinationColor);
		
			// The selection frame fills the band between the destination and the destination inset
			// by thick on every side.
			ControlPaint.DrawSelectionFrame( _mGraphics, true, this.ControlToImage(DestinationRectangle), this.ControlToImage(Rectangle.Inflate(DestinationRectangle, -thick, -thick)), Color.Black);
			
            if (points != null)
			{
				for( int i=0; i<points.Length-1; i++) 
				{
					_mGraphics.FillRectangle(Brushes.White, ControlToImage(points[i])); 
				}
			}
			this.StopPainting();
		}
	
        /// <summary>
        /// Example: region at (40,30) maps control point (100,50) to bitmap point (60,20).
        /// </summary>
        public Point ControlToImage( Point pt  )
		{
			Point ptLoc = this.RegionRectangle.Location;
			return new Point(pt.X-ptLoc.X, pt.Y-ptLoc.Y);
		}
		
		public Rectangle ControlToImage( Rectangle rect )
		{
            return new Rectangle(ControlToImage(rect.Location), rect.Size);
		}

		/// <summary>
		/// Fills the whole bitmap outside rect with the region colour (or the preview colour), then
		/// fills rect with color. For RegionRectangle the converted rect equals the whole bitmap,
		/// so the outer area is empty and everything gets color.
		/// </summary>
		public void PaintRectangle(Rectangle rect, Color color) 
		{
			if(_mGraphics==null) return ;
			if(bPainting==true) 
			{
				Rectangle temp = new Rectangle(Point.Empty, RegionRectangle.Size);
				Rectangle recTrans = ControlToImage(rect);
			
                using (Region outterRegion = new Region(temp))
                {
				outterRegion.Exclude(recTrans);
				
				if(!Preview) 
				{
					using (SolidBrush outerBrush = new SolidBrush(RegionColor))
						_mGraphics.FillRegion(outerBrush, outterRegion);
		
				} else 
				{
					using (SolidBrush outerBrush = new SolidBrush(PreviewRegionColor))
						_mGraphics.FillRegion(outerBrush, outterRegion);
				}
                }

				using (SolidBrush innerBrush = new SolidBrush(color))
					_mGraphics.FillRectangle(innerBrush, recTrans);
			}
		}

		/// <summary>
		/// Repaints only the part of the old rectangle not covered by the new one, then fills the
		/// new rectangle, instead of refilling the whole bitmap.
		/// </summary>
		public void ChangeRectangle(Rectangle oldRect, Rectangle newRect, Color color) 
		{
			if(_mGraphics==null) return ;
			if(bPainting==true) 
			{
				Rectangle oldImRect = ControlToImage(oldRect);
				Rectangle newImRect = ControlToImage(newRect);

				Region outterRegion = new Region(oldImRect);
				outterRegion.Exclude(newImRect);

				if(!Preview) 
				{
					_mGraphics.FillRegion(new SolidBrush(RegionColor), outterRegion);
				} else 
				{
					_mGraphics.FillRegion(new SolidBrush(PreviewRegionColor), outterRegion);
				}

				Region innerRegion = new Region(newImRect);
				outterRegion.Exclude(oldImRect);
				_mGraphics.FillRegion(new SolidBrush(color), innerRegion);
			}
		}

        
        public void StopPainting() 
		{
			if(_mGraphics==null) return ;
			// Always copies the whole region, then ends the painting pass.
			this.DrawMemoryToScreen( RegionRectangle );
			bPainting =false;
		}

        
        /// <summary>
        /// Copies the bitmap pixels straight to the control's device context at the region's
        /// origin, bypassing Graphics. The device context is released in the outer finally even if
        /// the copy throws.
        /// </summary>
        public void DrawMemoryToScreen( Rectangle controlRect  )
		{		
			const int DIB_RGB_COLORS = 0;
			int	rc;
			 //Get a reference to the device context of the control.
			IntPtr hDC = Win32.User.GetDC(this.Handle);
			if(hDC !=IntPtr.Zero) 
			{
				try 
				{
					Win32.BITMAPINFO bi = new Win32.BITMAPINFO();
					bi.bmiColors = new Win32.RGBQUAD();
					bi.bmiHeader.biSize = Marshal.SizeOf(bi.bmiHeader);
					bi.bmiHeader.biWidth  = RegionRectangle.Width;
					// A negative height describes a top-down DIB, so the first row of the locked
					// Bitmap data appears at the top.
					bi.bmiHeader.biHeight = -RegionRectangle.Height;
					bi.bmiHeader.biPlanes = 1;
					bi.bmiHeader.biBitCount = 32;
					bi.bmiHeader.biCompression = 0;     // BI_RGB
					// Bytes per pixel times the pixel count of the region, which is the same size
					// as the bitmap.
					bi.bmiHeader.biSizeImage =  RegionRectangle.Width * RegionRectangle.Height * Marshal.SizeOf(typeof(Win32.RGBQUAD));
					bi.bmiHeader.biXPelsPerMeter = 0;
					bi.bmiHeader.biYPelsPerMeter = 0;
					bi.bmiHeader.biClrUsed = 0;
					bi.bmiHeader.biClrImportant = 0;
	
					// capy DIB (this._mImage) --> controlRect.
					Rectangle imageRect = new Rectangle( new Point(0,0), this._mImage.Size );
					// LockBits fixes the pixel buffer so Scan0 stays valid during
					// SetDIBitsToDevice; the inner finally always unlocks it.
					BitmapData srcData = _mImage.LockBits(imageRect, ImageLockMode.ReadWrite, _mImage.PixelFormat);
					try 
					{
						rc = Win32.GDI.SetDIBitsToDevice(   hDC,
							RegionRectangle.X,
							RegionRectangle.Y,
							RegionRectangle.Width,
							RegionRectangle.Height,
							0,						// xSrc
							0,						// ySrc
							0,						// firstScan
							srcData.Height,			// numScans
							srcData.Scan0,	// bitmap bits
							ref bi,					// bitmap data
							DIB_RGB_COLORS);		// rgb format
					} finally 
					{
						_mImage.UnlockBits(srcData);
					}
		
				}finally 
				{
					//Release the device context that we obtained.
					Win32.User.ReleaseDC(this.Handle, hDC);
				}
			}

		}

		
        /// <summary> 
		/// Clean up any resources being used.
        /// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer component container and the off-screen bitmap are disposed here.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(_mGraphics != null)
				{
					_mGraphics.Dispose();
					_mGraphics = null;
				}
				if(_mImage != null)
				{
					_mImage.Dispose();
					_mImage = null;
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
			// 
			// DrawingCtrl
			// 
            this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.Name = "DrawingCtrl";
			this.MouseMove += new MouseEventHandler(this.DrawingCtrl_MouseMove) ;
			this.MouseDown += new MouseEventHandler(this.DrawingCtrl_MouseDown);
			this.MouseUp += new MouseEventHandler(this.DrawingCtrl_MouseUp);
            this.ResumeLayout(false);
		}
		#endregion	
	}
}
