using System;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using System.ComponentModel.Design;
using PritaRo;
using TitleProperties = PritaRo.TitleProperties;
using DrasaNor;
using LogotypeLib;
using TitleEditorCS.Properties;

namespace TitleEditorCS
{
	public partial class TitleRegion : TitleRegionBase, ISynchronizeInvoke
	{
		/*--------------------- private ------------------------------------ */

		/// <summary>The handles that Resize takes (ResizeMode, the order of _clipRects) under the screen's names.</summary>
		public static class RESIZE_INDEX
		{
			public const int RIGHT = (int)ExtendedInterface.Windows.Forms.ResizeMode.ClipMiddleRight;
			public const int BOTTOM = (int)ExtendedInterface.Windows.Forms.ResizeMode.ClipBottomCenter;
			public const int MOVE = (int)ExtendedInterface.Windows.Forms.ResizeMode.ClipCenter;
		}

		private Rectangle[] _clipRects = new Rectangle[9];
		private static System.Windows.Forms.Cursor[] _cursors
			= new System.Windows.Forms.Cursor[9];
		private Point _anchorPoint = new Point(0, 0);
		private System.Windows.Forms.TreeNode _treeNode;
		private static bool _dragging = false;
		// Font object to be used for drawing the text.
		private System.Drawing.Font _font;
		// Structure defining a custom color.
		private Color _backColor;
		private Brush _backBrush;
		// Brush for drawing the text.
		private Brush _foreBrush;
		// Foreground color
		private Color _foreColor;
		// White brush for Frame.
		private Brush _whiteBrush = new SolidBrush(Color.White);
		// True: Region is selected.
		private bool _selected = false;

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

		#region Public properties
		public new TitleObjectDesign Parent
		{
			get { return (TitleObjectDesign)this.ParentBase; }
		}
		public new TreeNode TreeNode
		{
			get { return _treeNode; }
		}
		#endregion

		/*--------------------- protected --------------------------------- */
		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// Clean up the managed code.
					_backBrush.Dispose();
					_foreBrush.Dispose();
					_whiteBrush.Dispose();
					ProjectConfig.GridChangedEvent -= new ProjectConfig.GridChangedHandle(ProjectConfig_GridChangedEvent);
				}
			}
			base.Dispose(disposing);
		}

		/*--------------------- public ------------------------------------ */

		static TitleRegion()
		{
			FillCursors();
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">Parent TitleRegionsCollection.</param>
		/// <param name="clsid">CLSID of title region</param>
		/// <param name="rc">Boundary rectangle.</param>
		/// <param name="imageIndex">Index of the image associated with the region.</param>
		public TitleRegion(TitleObjectDesign parent, Guid clsid, Rectangle rc, int imageIndex)
			:
			base(true, parent, clsid, rc)
		{
			try
			{
				this.BeginInit();
				this.EndInit();
			}
			catch { }
			InitializeControls(imageIndex);
		}
		public TitleRegion(TitleObjectDesign parent, XmlTextReader reader)
			:
			base(true, parent, reader)
		{
			int imageIndex = Parent.Parent.FindRegionImageIndexFromClsid(_titleClsid);
			InitializeControls(imageIndex);
		}
		protected void InitializeControls(int imageIndex)
		{
			try
			{
				this.BackColor = Color.LightPink;
				this.ForeColor = SystemColors.ControlText;

				this._font = Control.DefaultFont;

				BuildClipRects();

				_treeNode = new TreeNode();
				TreeNode.Text = this.Name;
				TreeNode.Tag = this;
				TreeNode.ImageIndex = imageIndex;
				TreeNode.SelectedImageIndex = imageIndex;
				TreeNode.Checked = this.Visible;
				Parent.TreeNode.Nodes.Add(TreeNode);
				ProjectConfig.GridChangedEvent += new ProjectConfig.GridChangedHandle(ProjectConfig_GridChangedEvent);
			}
			catch (Exception ex)
			{
				Error.Show(ex, "TitleRegion Constructor");
				throw;
			}
		}

		/// <summary> Anchor point for moving </summary>
		[Browsable(false)]
		public Point AnchorPoint
		{
			get { return _anchorPoint; }
			set
			{
				_anchorPoint.X = round(value.X, this.GridSize.Width);
				_anchorPoint.Y = round(value.Y, this.GridSize.Height);
			}
		}

		public Font Font
		{
			get { return _font; }
			set
			{
				_font = value;
				Invalidate();
			}
		}

		public Color BackColor
		{
			get { return _backColor; }
			set
			{
				int alpha = 60;
				_backColor = Color.FromArgb(alpha, value);
				if (_backBrush != null)
					_backBrush.Dispose();
				_backBrush = new SolidBrush(_backColor);
				// Changes the title text.
				this.Parent.Parent.OnRefreshInfo(this.Rect);
			}
		}
		public Color ForeColor
		{
			get { return _foreColor; }
			set
			{
				_foreColor = value;
				if (_foreBrush != null)
					_foreBrush.Dispose();
				_foreBrush = new SolidBrush(value);
				// Changes the title text.
				this.Parent.Parent.OnRefreshInfo(this.Rect);
			}
		}

		public override string Name
		{
			// get title
			get
			{
				string name = base.Name;
				if (_treeNode != null && name != _treeNode.Text)
				{
					_treeNode.Text = name;
				}
				return name;
			}
			// set title
			set
			{
				base.Name = value;

				// Changes the title text.
				this.Parent.Parent.OnRefreshInfo(this.Rect);
			}
		}

		/// <summary>
		/// Extended Rectangle contains border.
		/// </summary>
		public Rectangle RectEx
		{
			get
			{
				if (!this.Selected)
					return this.Rect;
				return _clipRects[_clipRects.Length - 1];
			}
		}

		/// <summary>
		/// Boundary rectangle.
		/// </summary>
		public override Rectangle Rect
		{
			get { return base.Rect; }
			set
			{
				Size gridSize = this.GridSize;
				int grid_x = gridSize.Width;
				int grid_y = gridSize.Height;

				Rectangle rect = this.Rect;

				Rectangle newRect = rect;

				// Width
				if(newRect.Left == value.Left && newRect.Right != value.Right)
				{	// Right side is chenged.
					if(value.Width >= minX)
						newRect.Width = round(value.Width, grid_x);
					else
						newRect.Width = minX;
				}
				else if(newRect.Left != value.Left && newRect.Right == value.Right)
				{	// Left side changed.
					int right = newRect.Right;
					if(value.Width >= minX)
						newRect.X = round(value.X, grid_x);
					else
						newRect.X = right - minX;
					newRect.Width = right - newRect.X;
				}
				else
				{	// Both side are chenged.
					newRect.X = round(value.X, grid_x);
					if(value.Width >= minX)
						newRect.Width = round(value.Right - newRect.Left, grid_x);
					else
						newRect.Width = minX;
				}

				// height
				if(newRect.Top == value.Top && newRect.Bottom != value.Bottom)
				{	// Bottom size chenged.
					if(value.Height >= minY)
						newRect.Height = round(value.Height, grid_y);
					else
						newRect.Height = minY;
				}
				else if(newRect.Top != value.Top && newRect.Bottom == value.Bottom)
				{	// Top side chenged.
					int bottom = newRect.Bottom;
					if(value.Height >= minY)
						newRect.Y = round(value.Y, grid_y);
					else
						newRect.Y = bottom - minY;
					newRect.Height = bottom - newRect.Y;
				}
				else
				{	// Both side chenged.
					newRect.Y = round(value.Y, grid_y);
					if(value.Height >= minY)
						newRect.Height = round(value.Bottom - newRect.Top, grid_y);
					else
						newRect.Height = minY;
				}

				// Set to base.
				if (rect != newRect)
					base.Rect = newRect;
			}
		}
 
		public override Point Location
		{
			get { return base.Location; }
			set
			{
				base.Location = value;
			}
		}

		public override Size Size
		{
			get { return base.Size; }
			set
			{
				base.Size = value;
			}
		}

		/// <summary>True if the region is selected. </summary>
		public bool Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				Invalidate();
			}
		}

		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
				InvalidateAll();
				CheckPreview();
			}
		}
		public void CheckPreview()
		{
			try
			{
				if (this.Preview)
				{
					if (this.IsVisible())
						this.IRunTime.StartPreview();
					else
						this.IRunTime.StopPreview();
				}
			}
			catch { }
		}

		/// <summary>Draw the Image.</summary>
        public void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if (!this.IsVisible())
				return;
			Graphics graphics = e.Graphics;
			// draw background
			graphics.FillRectangle(_backBrush, Rect);
			// draw text
			int borderWidth = (int)(6 * Config.Instance.ProjectConfig.Zoom);
			graphics.DrawString(
				ToString(),
				this.Font,
				_foreBrush,
				new Rectangle(
				Location.X + borderWidth,
				Location.Y + borderWidth,
				Size.Width - borderWidth,
				Size.Height - borderWidth)
				);

			if (this.Selected)
			{	// Draw frame.
				ControlPaint.DrawSelectionFrame(
					graphics,
					true,
					Rect,						// Box
					Rectangle.Inflate(Rect, -borderWidth, -borderWidth),	// Dragable
					Color.Black
					);
				BuildClipRects();
				for (int i = 0; i < _clipRects.Length - 1; i++)
				{
					graphics.FillRectangle(
						_whiteBrush,
						_clipRects[i].X,
						_clipRects[i].Y,
						_clipRects[i].Width,
						_clipRects[i].Height);
				}
			}
		}

		/// <summary>
		/// GetDragCursor
		/// </summary>
		/// <param name="pt">pt</param>
		/// <returns>Cursor</returns>
		public Cursor GetDragCursor(Point pt)
		{
			if (!this.IsVisible())
				return Cursors.Hand;

			for (int i = 0; i < _clipRects.Length; i++)
			{
				if (_clipRects[i].Contains(pt))
					return _cursors[i];
			}
			return Cursors.Hand;
		}
		/// <summary>
		/// GetDragIndex
		/// </summary>
		/// <param name="pt">pt</param>
		/// <returns>int</returns>
		public int GetDragIndex(Point pt)
		{
			if (!this.IsVisible())
				return -1;

			for (int i = 0; i < _clipRects.Length; i++)
			{
				if (_clipRects[i].Contains(pt))
				{
					if (i == _clipRects.Length - 1)
						AnchorPoint = pt;
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Set Anchor Point
		/// </summary>
		/// <param name="regions">Collection of TitleRegion.</param>
		/// <param name="pt">Anchor point.</param>
		public static void SetAnchorPoint(TitleRegionsCollection regions, Point pt)
		{
			foreach (TitleRegionBase region in regions)
			{
				TitleRegion thisRegion = (TitleRegion)region;
				thisRegion.AnchorPoint = pt;
			}
		}

		/// <summary>True if title region is visible and Pt is inside the region.</summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		public override bool Contains(Point pt)
		{
			if (!this.IsVisible())
				return false;
			Rectangle rect = this.Rect;
			if (this.Selected)
				rect = this.RectEx;
			return rect.Contains(pt);
		}

		/// <summary>
		/// BuildClipRects
		/// </summary>
		public override void BuildClipRects()
		{
			Point pt = this.Location;
			int borderWidth = (int)(6 * Config.Instance.ProjectConfig.Zoom);
			// top left
			_clipRects[0] = new Rectangle(
				pt.X,
				pt.Y,
				borderWidth, borderWidth);
			// top right
			_clipRects[1] = new Rectangle(
				pt.X + this.Size.Width - borderWidth,
				pt.Y,
				borderWidth, borderWidth);
			// bottom right
			_clipRects[2] = new Rectangle(
				pt.X + this.Size.Width - borderWidth,
				pt.Y + this.Size.Height - borderWidth,
				borderWidth, borderWidth);
			// bottom left
			_clipRects[3] = new Rectangle(
				pt.X,
				pt.Y + this.Size.Height - borderWidth,
				borderWidth, borderWidth);
			// top middle
			_clipRects[4] = new Rectangle(
				pt.X + this.Size.Width / 2 - borderWidth / 2,
				pt.Y,
				borderWidth, borderWidth);
			// right middle
			_clipRects[5] = new Rectangle(
				pt.X + this.Size.Width - borderWidth,
				pt.Y + this.Size.Height / 2 - borderWidth / 2,
				borderWidth, borderWidth);
			// bottom middle
			_clipRects[6] = new Rectangle(
				pt.X + this.Size.Width / 2 - borderWidth / 2,
				pt.Y + this.Size.Height - borderWidth,
				borderWidth, borderWidth);
			// left middle
			_clipRects[7] = new Rectangle(
				pt.X,
				pt.Y + this.Size.Height / 2 - borderWidth / 2,
				borderWidth, borderWidth);
			// extended box
			_clipRects[8] = this.Rect;
		}

		/// <summary>
		/// Select
		/// </summary>
		/// <param name="regions">regions</param>
		/// <param name="sel">selected or not</param>
		public static void Select(TitleRegionsCollection regions, bool sel)
		{
			foreach (TitleRegionBase region in regions)
			{
				TitleRegion thisRegion = (TitleRegion)region;
				thisRegion._selected = sel;
			}
		}

		/// <summary>
		/// GetContainingRect
		/// </summary>
		/// <param name="regions"></param>
		/// <returns></returns>
		protected static Rectangle GetContainingRect(TitleRegionsCollection regions)
		{
			int top = Int32.MaxValue;
			int left = Int32.MaxValue;
			int bottom = Int32.MinValue;
			int right = Int32.MinValue;

			foreach (TitleRegionBase region in regions)
			{
				TitleRegion thisRegion = (TitleRegion)region;
				Rectangle r = thisRegion.Rect;
				left = Math.Min(left, r.Left);
				top = Math.Min(top, r.Top);
				right = Math.Max(right, r.Right);
				bottom = Math.Max(bottom, r.Bottom);
			}
			return new Rectangle(left, top, right - left, bottom - top);
		}
		/// <summary>
		/// Correct Mouse Point within ScreenSize.
		/// </summary>
		/// <param name="regions">Regions</param>
		/// <param name="newPt">New point</param>
		/// <param name="screenSize">Screen size</param>
		/// <param name="anchorPoint">Anchor point</param>
		/// <returns>Corrected point</returns>
		public static Point CorrectPoint(TitleRegionsCollection regions, Point newPt, Size screenSize, Point anchorPoint)
		{
			int x = newPt.X - anchorPoint.X;
			int y = newPt.Y - anchorPoint.Y;
			Rectangle r = GetContainingRect(regions);
			if (r.Left + x < 0)
				newPt.X -= r.Left + x;
			else if (r.Right + x >= screenSize.Width)
				newPt.X -= r.Right + x - screenSize.Width;
			if (r.Top + y < 0)
				newPt.Y -= r.Top + y;
			else if (r.Bottom + y >= screenSize.Height)
				newPt.Y -= r.Bottom + y - screenSize.Height;
			return newPt;
		}

		/// <summary>
		/// correctPoint
		/// </summary>
		/// <param name="newPt"></param>
		/// <returns></returns>
		public Point correctPoint(Point newPt)
		{
			int x = newPt.X - AnchorPoint.X;
			int y = newPt.Y - AnchorPoint.Y;
			Rectangle r = Rect;
			if (r.Left + x < 0)
				newPt.X -= r.Left + x;
			else if (r.Right + x >= this.Parent.ScreenSize.Width)
				newPt.X = newPt.X - (r.Right + x - this.Parent.ScreenSize.Width);
			if (r.Top + y < 0)
				newPt.Y -= r.Top + y;
			else if (r.Bottom + y >= this.Parent.ScreenSize.Height)
				newPt.Y = newPt.Y - (r.Bottom + y - this.Parent.ScreenSize.Height);
			return newPt;
		}

		/// <summary>
		/// Select Invalidate
		/// </summary>
		/// <param name="regions">Regions</param>
		/// <param name="sel">Select or not.</param>
		public static void SelectInvalidate(TitleRegionsCollection regions, bool sel)
		{
			foreach (TitleRegionBase region in regions)
			{
				TitleRegion thisRegion = (TitleRegion)region;
				thisRegion.Selected = sel;
			}
		}

		/// <summary>Flag to indicate whether the object is dragging </summary>
		public static bool Dragging
		{
			get { return _dragging; }
			set { _dragging = value; }
		}

		/// <summary>
		/// Invalidate part of screen.
		/// </summary>
		public override void Invalidate()
		{
			if (TreeNode != null)
				TreeNode.Checked = Visible;
			Rectangle rect = this.RectEx;
			Parent.Parent.ScreenControl.InvalidateRedraw(rect);
		}
		/// <summary>
		/// Invalidate all screen.
		/// </summary>
		public override void InvalidateAll()
		{
			if (TreeNode != null)
				TreeNode.Checked = Visible;
			Parent.Parent.ScreenControl.InvalidateRedraw();
		}

		private void ProjectConfig_GridChangedEvent(object sender, ProjectConfig.GridChangedEventArgs e)
		{
			LogotypeLib.tagSIZE gridSize;
			gridSize.cx = e.cx;
			gridSize.cy = e.cy;
			this.Design.grid = gridSize;
		}

		/// <summary>
		/// RunTime Status.
		/// </summary>
		public SLTMRunTimeStatus RunTimeStatus
		{
			get { return this.IRunTime.Status; }
		}

		///<summary>Start preview. </summary>
		public void StartPreview()
		{
			if (IsVisible())
				this.IRunTime.StartPreview();
		}
		/// <summary>Stop preview. </summary>
		public void StopPreview()
		{
			this.IRunTime.StopPreview();
		}

        /// <summary>
        /// Uninitialize Region.
        /// </summary>
		public override void Uninit()
		{
			try
			{
				this.IRunTime.StopPreview();
			}
			catch { }
			finally
			{
				base.Uninit();
			}
		}
		
        /// <summary>
        /// Set new parent.
        /// </summary>
        /// <param name="newParent">New parent.</param>
        public void SetParent(TitleObjectDesign newParent, int index)
		{
			// Remove from current parent
			TitleObjectDesign oldParent = this.Parent;
			Boolean wasChief = false;
			if (oldParent == newParent && oldParent != null)
				wasChief = this.IsChief;
			oldParent.Remove(this);
			oldParent.TreeNode.Nodes.Remove(TreeNode);

			// Set new parent.
			this.ParentBase = newParent;

			// Add this to new parent.
			if (newParent != null)
			{
				newParent.Insert(index, this);
				newParent.TreeNode.Nodes.Insert(index, TreeNode);
				newParent.TreeNode.ExpandAll();
				if (wasChief)
					newParent.ChiefElementIndex = index + 1;
			}
		}

		private void PropertyValueChanged(int index)
		{
			if (this.disposed)
				return;
			if (index == (int)PropertyIndex.PositionX || index == (int)PropertyIndex.PositionY)
				this.BuildClipRects();
			if (!Dragging)
				Parent.OnRefreshInfo();
		}

		private void PropertyInfoChanged(int index)
		{
			ReloadPropertyInfo(index, false);
			Parent.OnRefreshInfo();
		}

		/// <summary>
		/// The method to be called when the current value of a property is changed.
		/// </summary>
		/// <param name="index">The propertyIndex of the changed property.</param>
		public override void OnPropertyValueChanged(int index)
		{
			PropertyValueChanged(index);
		}
		/// <summary>
		/// The method to be called when the information of a property is changed.
		/// </summary>
		/// <param name="index">The propertyIndex of the changed property.</param>
		public override void OnPropertyInfoChanged(int index)
		{
			PropertyInfoChanged(index);
		}

		#region ISynchronInvoke Member

		/// <summary>
		/// Waits for the return value of the execution of a
		/// delegate that was asynchronously invoked using <see cref="M:System.ComponentModel.ISynchronizeInvoke.BeginInvoke(System.Delegate,System.Object[])"></see>.
		/// </summary>
		/// <param name="result">The result of the asynchronous invocation.</param>
		/// <returns>
		/// An <see cref="T:System.Object"></see> containing the return value of the delegate invocation.
		/// </returns>
		/// <exception cref="T:System.InvalidOperationException">
		/// Called from a thread that did not create the underlying window
		/// handle.
		/// </exception>
		/// <exception cref="T:System.ArgumentException">
		/// The <paramref name="result"/> does not correspond to the specified
		/// asynchronous operation.
		/// </exception>
		public object EndInvoke(IAsyncResult result)
		{
			return this.Parent.Parent.ScreenControl.EndInvoke(result);
		}

		/// <summary>
		/// Executes the specified delegate with the specified arguments synchronously on
		/// the thread that the implementing control's underlying handle was created on.
		/// </summary>
		/// <param name="method">A delegate to a method that takes parameters of the same number and type that are contained in the <paramref name="args"/> parameter.</param>
		/// <param name="args">An array of type Object that represents the arguments to be passed to the method represented by the <paramref name="method"/> parameter.</param>
		/// <returns>
		/// An <see cref="T:System.Object"></see> that represents the return value from
		/// the delegate being invoked, or null if the delegate has no return value.
		/// </returns>
		/// <exception cref="T:System.InvalidOperationException">
		/// Called from a thread that did not create the underlying window
		/// handle.
		/// </exception>
		public object Invoke(Delegate method, object[] args)
		{
			return this.Parent.Parent.ScreenControl.Invoke(method, args);
		}

		/// <summary>
		/// Gets a value indicating whether the caller must call <see cref="M:System.ComponentModel.ISynchronizeInvoke.Invoke(System.Delegate,System.Object[])"></see>
		/// when calling an object that implements this interface.
		/// </summary>
		/// <value></value>
		/// <returns>true if the caller must call <see cref="M:System.ComponentModel.ISynchronizeInvoke.Invoke(System.Delegate,System.Object[])"></see>; otherwise, false.
		/// </returns>
		public bool InvokeRequired
		{
			get { return this.Parent.Parent.ScreenControl.InvokeRequired; }
		}

		/// <summary>
		/// Executes the specified delegate asynchronously with the specified arguments
		/// on the thread on which the implementing control's underlying handle was created.
		/// </summary>
		/// <param name="method">A delegate to a method that takes parameters of the same number and type that are contained in the <paramref name="args"/> parameter.</param>
		/// <param name="args">An array of type Object that represents the arguments to be passed to the method represented by the <paramref name="method"/> parameter.</param>
		/// <returns>
		/// An IAsyncResult object that represents the result of the <see cref="M:System.ComponentModel.ISynchronizeInvoke.BeginInvoke(System.Delegate,System.Object[])"></see>
		/// operation.
		/// </returns>
		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			return this.Parent.Parent.ScreenControl.BeginInvoke(method, args);
		}

		#endregion

		#region Load/Save
		/// <summary>
		/// Load Task.
		/// </summary>
		public void LoadTask()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			try
			{
				string taskName = this.IRunTime.TaskName;
				if (!String.IsNullOrEmpty(taskName)
					&& TitleProperties.TitlePropertySpecFileName.IsFileSpec(taskName))
				{
					dlg.FileName = taskName;
					dlg.InitialDirectory = Path.GetDirectoryName(taskName);
				}
				else
				{
					dlg.InitialDirectory = Config.Instance.InitialDirectory;
				}
				try
				{
					// Filter
					dlg.Filter =
						this.IRunTime.GetFileMask()
						+ TitleEditorCS.Properties.Resources.AllFilesFilter;
				}
				catch (NotImplementedException)
				{ return; }
				dlg.Title = TitleEditorCS.Properties.Resources.LoadElementTaskTitle;
				if (DialogResult.OK == dlg.ShowDialog())
				{
					Config.Instance.InitialDirectory = Path.GetDirectoryName(dlg.FileName);
					TitleProperties.TitlePropertySpecFileName.DestinationFileName = dlg.FileName;
					InternalLoadTask(dlg.FileName);
				}
			}
			catch (ProcessedException)
			{ }
			catch (Exception ex)
			{
				Error.Show(ex, TitleEditorCS.Properties.Resources.TitleRegionLoadTask);
			}
			finally
			{
				Parent.Parent.ScreenControl.Focus();
				dlg.Dispose();
			}
		}
        #endregion
    }
}
