using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using LogotypeLib;
using DrasaNor;
using PritaRo;
using TitleEditorCS.Properties;
using ExtendedInterface.Windows.Forms;

namespace TitleEditorCS
{
	public partial class TitleRegion : TitleRegionBase, ISynchronizeInvoke
	{
		public const int thick = 6;
		private const int MaxClipRect = 9;
		public TitleObjectDesign Parent
		{
			get { return (TitleObjectDesign)ParentBase; }
		}

		/// <summary>
		/// Size of minimum region
		/// </summary>
		public static int minX = 64;
		public static int minY = 20;

		static Cursor[] _cursors = new Cursor[MaxClipRect];
		//Array containing all of the possible rectangle sizing indecies
		Rectangle[] _clipRects = new Rectangle[MaxClipRect];
		Point _anchorPoint = new Point(0, 0);
		/// <summary>
		/// Used for drawing the handles only one is created and used for all rects
		/// </summary>
		Brush _whiteBrush = new SolidBrush(Color.White);

		private TreeNode    _treeNode;

		private Font        _font;
		private Color       _backColor;
		private Color       _foreColor;
		private Brush       _backBrush;
		private Brush       _foreBrush;

		private bool		_selected;
		public TreeNode TreeNode { get { return _treeNode; } }
		static bool _dragging = false;

		/// <summary>
		/// タイトル構成要素の基底クラスのデストラクタ
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					_backBrush.Dispose();
					_foreBrush.Dispose();
					_whiteBrush.Dispose();
					ProjectConfig.GridChangedEvent -= ProjectConfig_GridChangedEvent;
				}
			}
			base.Dispose(disposing);
		}
		~TitleRegion()
		{
			Dispose(false);
		}

		static TitleRegion()
		{
			FillCursors();
		}

		/// <summary>
		/// TitleRegion constructor
		/// </summary>
		public TitleRegion(TitleObjectDesign	parent,
		                   Guid					clsid,
		                   Rectangle			rc,
		                   int					imageIndex)
			: base(true, parent, clsid, rc)
		{
			try
			{
				BeginInit();
				EndInit();
			}
			catch
			{
			}
			InitializeControls(imageIndex);
		}

		/// <summary>
		/// TitleRegion constructor
		/// </summary>
		public TitleRegion(TitleObjectDesign	parent,
						   XmlTextReader		reader)
			: base (true, parent, reader)
		{
			int imageIndex = Parent.Parent.FindRegionImageIndexFromClsid(_titleClsid);
			InitializeControls(imageIndex);
		}

		protected void InitializeControls(int imageIndex)
		{
			try
			{
				BackColor = Color.LightPink;
				ForeColor = SystemColors.ControlText;
				_font = Control.DefaultFont;
				BuildClipRects();
				_treeNode = new TreeNode();
				TreeNode.Text = Name;
				TreeNode.Tag = this;
				TreeNode.ImageIndex = imageIndex;
				TreeNode.SelectedImageIndex = imageIndex;
				TreeNode.Checked = Visible;
				Parent.TreeNode.Nodes.Add(TreeNode);
				
				ProjectConfig.GridChangedEvent += new ProjectConfig.GridChangedHandle(ProjectConfig_GridChangedEvent);
			}
			catch (Exception err)
			{
				PritaRo.Error.Show(err, "TitleRegion Constructor");
				throw;
			}
		}

		#region プロパティ
		[Browsable(false)]
		public Point AnchorPoint
		{
			get
			{
				return _anchorPoint;
			}
			set
			{
				_anchorPoint.X = round(value.X, GridSize.Width);
				_anchorPoint.Y = round(value.Y, GridSize.Height);
			}
		}

		/// <summary>
		/// Font for string
		/// </summary>
		public Font Font
		{
			get
			{
				return _font;
			}
			set
			{
				_font = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Region fill color
		/// </summary>
		public Color BackColor
		{
			get
			{
				return _backColor;
			}
			set
			{
				int temp = 60;

				_backColor = Color.FromArgb(temp, value); // BackColorとAlphaの混合が必要
				_backBrush = new SolidBrush(_backColor);

				Parent.Parent.OnRefreshInfo(Rect);
			}
		}

		/// <summary>
		/// Region text color
		/// </summary>
		public Color ForeColor
		{
			get
			{
				return _foreColor;
			}
			set
			{
				_foreColor = value;
				_foreBrush = new SolidBrush(value);

				Parent.Parent.OnRefreshInfo(Rect);
			}
		}

		public override string Name
		{
			get
			{
				string name = base.Name;
				if (null != _treeNode && name != _treeNode.Text)
				{
					_treeNode.Text = name;
				}
				return name;
			}
			set
			{
				base.Name = value;
				Parent.Parent.OnRefreshInfo(Rect);
			}
		}

		public Rectangle RectEx
		{
			get
			{
				if( Selected )
				{
					return _clipRects[_clipRects.Length-1];
				}
				return  Rect;
			}
		}

		public override Rectangle Rect
		{
			get
			{
				return base.Rect;
			}
			set
			{
				int minX, minY;
				Rectangle rect;  
				
				minX = GridSize.Width;
				minY = GridSize.Height;
				rect = this.Rect;

				if ((value.Left	 == rect.Left) && (value.Right != rect.Right))
				{
					if (value.Width >= TitleRegion.minX)
						rect.Width = round(value.Width, minX);
					else
						rect.Width = TitleRegion.minX;
				}
				else if ((value.Left != rect.Left) && (value.Right == rect.Right))
				{
					int right = rect.Right;
					if( value.Width >= TitleRegion.minX )
					{
						rect.X = round(value.X, minX);
					}
					else
					{
						rect.X = right - TitleRegion.minX;
					}
					rect.Width = right - rect.X;
				}
				else
				{
					rect.X = round(value.X, minX);
					
					if (value.Width >= TitleRegion.minX)
						rect.Width = round(value.Right - rect.Left, minX);
					else
						rect.Width = TitleRegion.minX;
				}

				if ((value.Top == rect.Top ) && (value.Bottom != rect.Bottom))
				{
					
					if (value.Height >= TitleRegion.minY)
						rect.Height = round(value.Height, minY);
					else
						rect.Height = TitleRegion.minY;
				}
				else if ((value.Top != rect.Top ) && (value.Bottom == rect.Bottom))
				{
					int top = rect.Bottom;
					if (value.Height >= TitleRegion.minY)
					{
						rect.Y = round(value.Y, minY);
					}
					else
					{
						rect.Y = top - TitleRegion.minY;
					}
					rect.Height = top - rect.Y;
				}
				else
				{
					rect.Y = round(value.Y, minY);
					if (value.Height >= TitleRegion.minY)
						rect.Height = round(value.Bottom - rect.Top, minY);
					else
						rect.Height = TitleRegion.minY;
				}

				if (base.Rect != rect)
				{
					base.Rect = rect;
				}
			}
		}

		public override Point Location
		{
			get
			{
				return base.Location;
			}
			set
			{
				base.Location = value;
			}
		}

		public override Size Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				base.Size = value;
			}
		}
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				_selected = value;
				Invalidate();
			}
		}

		public override Boolean Visible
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

		#endregion //end プロパティ

		#region パブリックメソッド

		public void CheckPreview()
		{
			try
			{
				if (Preview)
				{
					if (IsVisible())
					{
						IRunTime.StartPreview();
					}
					else
					{
						IRunTime.StopPreview();
					}
				}
			}
			catch { }
		}
		public void OnPaint(PaintEventArgs e)
		{
			if (false == IsVisible())
			{
				return;
			}

			Graphics g = e.Graphics;

			
			//region base
			g.FillRectangle(_backBrush, Rect);

			int textMargin = (int)(TitleRegion.thick * Config.Instance.ProjectConfig.Zoom);
			
			//draw text
			g.DrawString(this.ToString(),
				Font, _foreBrush, new Rectangle(Location.X + textMargin,
					Location.Y + textMargin, Size.Width - textMargin, Size.Height - textMargin));

			if (Selected)
			{
				//frame
				ControlPaint.DrawSelectionFrame(g, true, Rect,
					Rectangle.Inflate(Rect, -textMargin, -textMargin), Color.Black);


				//draw handles
				BuildClipRects();

				for (int i = 0; i < _clipRects.Length - 1; ++i)
				{
					g.FillRectangle(_whiteBrush, _clipRects[i].X, _clipRects[i].Y, _clipRects[i].Width, _clipRects[i].Height);
				}
			}
		}

		public Cursor GetDragCursor(Point pt)
		{
			if( !IsVisible() )
				return Cursors.Hand;

			for (int i = 0; i < _clipRects.Length; ++i)
			{
				if (_clipRects[i].Contains(pt))
				{
					return _cursors[i];
				}
			}
			return Cursors.Hand;
		}

		public int GetDragIndex(Point pt)
		{
			if( !IsVisible() )
				return -1;

			for (int i = 0; i < _clipRects.Length; ++i)
			{
				if (_clipRects[i].Contains(pt))
				{
					if( i == _clipRects.Length-1 )
					{
						AnchorPoint = pt;
					}
					return i;
				}
			}
			return -1;
		}

		public static void SetAnchorPoint(TitleRegionsCollection regions, Point pt)
		{
			foreach (TitleRegionBase rc in regions)
			{
				TitleRegion region = (TitleRegion)rc;
				region.AnchorPoint = pt;
			}
		}

		public override bool Contains(Point pt)
		{
			if( !IsVisible() )
				return false;

			Rectangle rect = Rect;
			if (Selected)
			{
				rect = RectEx;
			}
			return rect.Contains(pt);
		}
		#endregion //パブリックメソッド


		#region プライベートメソッド
		static void FillCursors()
		{
			_cursors[0]	= Cursors.SizeNWSE;	//top left
			_cursors[1]	= Cursors.SizeNESW;	//top right
			_cursors[2]	= Cursors.SizeNWSE;	//bottom right
			_cursors[3]	= Cursors.SizeNESW;	//bottom left
			_cursors[4]	= Cursors.SizeNS;	//top center
			_cursors[5]	= Cursors.SizeWE;	//center right
			_cursors[6]	= Cursors.SizeNS;	//bottom center
			_cursors[7]	= Cursors.SizeWE;	//center left
			_cursors[8]	= Cursors.SizeAll;	//center (move region)
		}

		public override void BuildClipRects()
		{
			Point ptBase = this.Location;

			int thick = (int)(TitleRegion.thick * Config.Instance.ProjectConfig.Zoom);
			//resizing handles
			
			_clipRects[0] = new Rectangle(		ptBase.X,								
												ptBase.Y,				
												thick,
												thick);
			
			_clipRects[1] = new Rectangle(		ptBase.X + Size.Width - thick,
												ptBase.Y,
												thick,
												thick);
			
			_clipRects[2] = new Rectangle(		ptBase.X + Size.Width - thick,		
												ptBase.Y + Size.Height - thick,		
												thick,
												thick);
			
			_clipRects[3] = new Rectangle(		ptBase.X,									
												ptBase.Y + Size.Height - thick,	
												thick,
												thick);
			
			_clipRects[4] = new Rectangle(		ptBase.X + Size.Width / 2 - thick / 2, 
												ptBase.Y,
												thick,
												thick);
			
			_clipRects[5] = new Rectangle(		ptBase.X + Size.Width - thick,								
												ptBase.Y + Size.Height / 2 - thick / 2,
												thick,
												thick);
			
			_clipRects[6] = new Rectangle(		ptBase.X + Size.Width / 2 - thick / 2,		
												ptBase.Y + Size.Height - thick,
												thick,
												thick);
			
			_clipRects[7] = new Rectangle(		ptBase.X,
												ptBase.Y + Size.Height / 2 - thick / 2,
												thick,
												thick);
			
			_clipRects[8] = this.Rect;
		}

		public void Resize(int resizeIndex, Point pt)
		{
			if (resizeIndex == -1)
			{
				return;
			}

			Point pos = default(Point);
			Size size = default(Size);
			Point basePos = this.Location;
			Size baseSize = this.Size;

			switch (resizeIndex)
			{
				case (int)ResizeMode.ClipTopLeft:
					pos = pt;
					size = new Size(baseSize.Width + basePos.X - pt.X,
										baseSize.Height + basePos.Y - pt.Y);
					this.Rect = new Rectangle(pos, size);
					break;
				case (int)ResizeMode.ClipTopRight:
					pos = new Point(basePos.X, pt.Y);
					size = new Size(pt.X - basePos.X, baseSize.Height + basePos.Y - pt.Y);
					this.Rect = new Rectangle(pos, size);
					break;
				case (int)ResizeMode.ClipBottomRight:
					this.Size = new Size(pt.X - basePos.X, pt.Y - basePos.Y);
					break;
				case (int)ResizeMode.ClipBottomLeft:
					pos = new Point(pt.X, basePos.Y);
					size = new Size(baseSize.Width - pt.X + basePos.X, pt.Y - basePos.Y);
					this.Rect = new Rectangle(pos, size);
					break;
				case (int)ResizeMode.ClipTopCenter:
					pos = new Point(basePos.X, pt.Y);
					size = new Size(baseSize.Width, baseSize.Height - pt.Y + basePos.Y);
					this.Rect = new Rectangle(pos, size);
					break;
				case (int)ResizeMode.ClipMiddleRight:
					this.Size = new Size(pt.X - basePos.X, baseSize.Height);
					break;
				case (int)ResizeMode.ClipBottomCenter:
					this.Size = new Size(baseSize.Width, pt.Y - basePos.Y);
					break;
				case (int)ResizeMode.ClipMiddleLeft:
					pos = new Point(pt.X, basePos.Y);
					size = new Size(baseSize.Width - pt.X + basePos.X, baseSize.Height);
					this.Rect = new Rectangle(pos, size);
					break;
				case (int)ResizeMode.ClipCenter:
					pos = basePos;

					Point oldPt = AnchorPoint;
					AnchorPoint = pt;
					Point newPt = AnchorPoint;
					pos.Offset(
						newPt.X - oldPt.X,
						AnchorPoint.Y - oldPt.Y);

					this.Location = pos;
					break;
			}
		}

		//Figure out our rect that contains all selected rects
		protected static Rectangle GetContainingRect(TitleRegionsCollection regions)
		{
			int topmost = int.MaxValue;
			int leftmost = int.MaxValue;
			int rightmost = int.MinValue;
			int bottommost = int.MinValue;

			foreach (TitleRegionBase rc in regions)
			{
				TitleRegion region = (TitleRegion)rc;
				Rectangle rect = region.Rect;

				leftmost = Math.Min(leftmost, rect.Left);
				topmost = Math.Min(topmost, rect.Top);
				rightmost = Math.Max(rightmost, rect.Right);
				bottommost = Math.Max(bottommost, rect.Bottom);
			}

			return new Rectangle(
				leftmost,
				topmost,
				rightmost - leftmost,
				bottommost - topmost
				);
		}

		public static Point CorrectPoint(TitleRegionsCollection regions, Point newPt, Size screenSize, Point anchorPoint)
		{
			int ofstX = newPt.X - anchorPoint.X;
			int ofstY = newPt.Y - anchorPoint.Y;
			Rectangle rc = GetContainingRect(regions);

			if ((rc.Left + ofstX) < 0)
			{
				newPt.X -= rc.Left + ofstX;
			}
			else if ((rc.Right + ofstX) >= screenSize.Width)
			{
				newPt.X -= (rc.Right + ofstX) - screenSize.Width;
			}

			if( rc.Top + ofstY < 0 )
			{
				newPt.Y -= rc.Top + ofstY;
			}
			else if ((rc.Bottom + ofstY) >= screenSize.Height)
			{
				newPt.Y -= (rc.Bottom + ofstY) - screenSize.Height;
			}

			return newPt;
		}

		//画面外に出そうなRegionを、画面外に出ないよう
		//補正します。
		public Point correctPoint(Point newPt)
		{
			int ofstX = newPt.X - AnchorPoint.X;
			int ofstY = newPt.Y - AnchorPoint.Y;
			Rectangle rc = Rect;

			if((rc.Left + ofstX) < 0)
			{
				newPt.X -= rc.Left + ofstX;
			}
			else if( (rc.Right + ofstX) >= Parent.ScreenSize.Width )
			{
				newPt.X -= (rc.Right + ofstX) - Parent.ScreenSize.Width;
			}

			if(rc.Top + ofstY < 0)
			{
				newPt.Y -= rc.Top + ofstY;
			}
			else if((rc.Bottom + ofstY) >= Parent.ScreenSize.Height)
			{
				newPt.Y -= (rc.Bottom + ofstY) - Parent.ScreenSize.Height;
			}

			return newPt;
		}

		public static void Select(TitleRegionsCollection regions, bool sel)
		{
			foreach (TitleRegionBase rc in regions)
			{
				TitleRegion region = (TitleRegion)rc;
				region._selected = sel;
			}
		}

		public static void SelectInvalidate(TitleRegionsCollection regions, bool sel)
		{
			foreach (TitleRegionBase rc in regions)
			{
				TitleRegion region = (TitleRegion)rc;
				region.Selected = sel;
			}
		}
		#endregion //end プライベートメソッド

		public static bool Dragging
		{
			set { _dragging = value; }
			get { return _dragging; }
		}

		#region public interfaces of runtime
		public override void Invalidate()
		{
			if (null != TreeNode)
			{
				TreeNode.Checked = Visible;
			}
			Rectangle rect = RectEx;
			// None が見え隠れするのを防ぐ。
			Parent.Parent.ScreenControl.InvalidateRedraw(rect);
		}
		public override void InvalidateAll()
		{
			if (null != TreeNode)
			{
				TreeNode.Checked = Visible;
			}
			// None が見え隠れするのを防ぐ。
			Parent.Parent.ScreenControl.InvalidateRedraw();
		}

		private void ProjectConfig_GridChangedEvent(object sender, ProjectConfig.GridChangedEventArgs e)
		{
			LogotypeLib.tagSIZE sz;
			sz.cx = e.cx;
			sz.cy = e.cy;
			Design.grid = sz;
		}
		public LogotypeLib.SLTMRunTimeStatus RunTimeStatus
		{
			get
			{
				return IRunTime.Status;
			}
		}


		public void StartPreview()
		{
			if (IsVisible())
				IRunTime.StartPreview();
		}

		public void StopPreview()
		{
			IRunTime.StopPreview();
		}

		public override void Uninit()
		{
			try
			{
				// プレビュー停止
				IRunTime.StopPreview();
			}
			catch { }
			finally
			{
				base.Uninit();
			}
		}
		public void SetParent(TitleObjectDesign newParent, Int32 index)
		{
			TitleObjectDesign oldParent = Parent;
			Boolean sameParent = false;
			if (oldParent == newParent && null != oldParent)
			{
				sameParent = IsChief;
			}
			oldParent.Remove(this);
			oldParent.TreeNode.Nodes.Remove(TreeNode);
			this.ParentBase = newParent;
			if (null != newParent)
			{
				newParent.Insert(index, this);

				// ツリービューの変更
				newParent.TreeNode.Nodes.Insert(index, TreeNode);
				newParent.TreeNode.ExpandAll();

				// 先頭位置要素ならセットし直す。
				if (sameParent)
				{
					newParent.ChiefElementIndex = index + 1;
				}
			}
		}
		private delegate void PropertyValueChangedDelegat(Int32 index);
		private void PropertyValueChanged(Int32 index)
		{
			// ディスポーズチェック
			if (disposed)
			{
				return;
			}

			if (index == 2 || index == 3) //Size
			{
				BuildClipRects();
			}
			
			//変更通知
			if (!Dragging)
			{
				Parent.OnRefreshInfo();
			}

		}
		private delegate void PropertyInfoChangedDelegate(Int32 index);
		private void PropertyInfoChanged(Int32 index)
		{
			// ディスポーズチェック
			if (disposed)
			{
				return;
			}

			if (index < PropertyBag.Properties.Count)
			{

				// サブプロパティの作り直し
				LogotypeLib.SLTMPropertyInfo pi = Design.GetPropertyInfo(index);
				TitleProperties.TitlePropertySpec newTps = TitleProperties.TitlePropertySpec.Create(this, pi, false);
				TitleProperties.TitlePropertySpec oldTps = (TitleProperties.TitlePropertySpec)PropertyBag.Properties[index];
				oldTps.ClearSubProperties(); // より安全に
				PropertyBag.Properties[index] = newTps;
				newTps.LoadSubProperties(oldTps.SubPropertyBag);
			}

			Parent.OnRefreshInfo();
		}
		public override void OnPropertyValueChanged(Int32 index)
		{
			// invoke チェックを行うのは UI 関連を行うメソッドだけでよい
			if( InvokeRequired )
			{
				// イベントで来るのは、たいていスクリーンコントロールのウインドウハンドルから
				// なので、スクリーンコントロールに対して invoke させる。

				// ディスポーズチェックは各メソッドで行う
				BeginInvoke( new PropertyValueChangedDelegat(this.PropertyValueChanged), new Object[]{index} );
				return;
			}
			PropertyValueChanged( index );
		}

		public override void OnPropertyInfoChanged(Int32 index)
		{
			// invoke チェックを行うのは UI 関連を行うメソッドだけでよい
			if( InvokeRequired )
			{
				// イベントで来るのは、たいていスクリーンコントロールのウインドウハンドルから
				// なので、スクリーンコントロールに対して invoke させる。

				// ディスポーズチェックは各メソッドで行う
				BeginInvoke( new PropertyInfoChangedDelegate(PropertyInfoChanged), new Object[]{index} );
				return;
			}
			PropertyInfoChanged( index );

		}

		public Object EndInvoke(IAsyncResult result)
		{
			return Parent.Parent.ScreenControl.EndInvoke(result);
		}

		public Object Invoke(Delegate method, Object[] args)
		{
			return Parent.Parent.ScreenControl.Invoke(method, args);
		}

		public Boolean InvokeRequired
		{
			get
			{
				return Parent.Parent.ScreenControl.InvokeRequired;
			}
		}

		public IAsyncResult BeginInvoke(Delegate method, Object[] args)
		{
			return Parent.Parent.ScreenControl.BeginInvoke(method, args);
		}
		#endregion

		#region ファイル・DBファイル 読み込み・保存操作(タイトルオブジェクトのみ操作)
        /// <summary>
        /// ファイル／データベースファイルの読み込み
        /// </summary>
		public  void LoadTask()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			try
			{
				// 現在指定している Task ファイルをインサートして開くので、
				// あえて初期値を指定する。
				string destinationName = IRunTime.TaskName;
				if (!String.IsNullOrEmpty(destinationName)&& TitleProperties.TitlePropertySpecFileName.IsFileSpec(destinationName))
				{
					dlg.FileName = destinationName;
					dlg.InitialDirectory = System.IO.Path.GetDirectoryName(destinationName);
				}
				else
				{
					dlg.InitialDirectory = Config.Instance.InitialDirectory;
				}

				try
				{
					dlg.Filter = IRunTime.GetFileMask() + Resources.AllFilesFilter;
				}
				catch(NotImplementedException)
				{
					// テロップなどのデータベース操作用のオブジェクトだと、
					// コールしたら NotImplementedException が返る。
					return;
				}
				dlg.Title=Resources.LoadElementTaskTitle;

				if (DialogResult.OK == dlg.ShowDialog())
				{
					Config.Instance.InitialDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
					TitleProperties.TitlePropertySpecFileName.DestinationFileName = dlg.FileName;
					base.InternalLoadTask(dlg.FileName);
				}
			}
			catch( PritaRo.ProcessedException) { }
			catch (Exception err)
			{
				// 背面が透けないように、エラーメッセージを出力すしてから
				// 画面を再描画させる。

				PritaRo.Error.Show(err, Resources.TitleRegionLoadTask);
			}
			finally
			{
				Parent.Parent.ScreenControl.Focus();
			}
		}// LoadTask
		#endregion
	} // end of class TitleRegion
} // end of namespace TitleEditorCS
