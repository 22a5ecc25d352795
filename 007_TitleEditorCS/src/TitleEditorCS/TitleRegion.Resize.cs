/*
 * Moves or resizes a title region when one of its handles is dragged to point pt. Each edge or
 * corner handle computes a new location and size that keep the opposite edge or corner fixed. The
 * center handle instead shifts the whole region by however far its anchor point moves.
 */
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
		/// <summary>
		/// Size of minimum region
		/// </summary>
		public static int minX = 64;
		public static int minY = 20;

		/// <summary>
		/// Runs only from the garbage collector and passes false, the dispose-pattern flag for a
		/// call that does not come from Dispose.
		/// </summary>
		~TitleRegion()
		{
			Dispose(false);
		}

		public void Resize(int resizeIndex, Point pt)
		{
			// An index of -1 means no handle is active, so the region stays unchanged.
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
				// The bottom-right corner stays fixed: a region at (10,10) sized 100x50 dragged to
				// (20,15) becomes (20,15) sized 90x45 and still ends at (110,60).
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
				// The top-left corner stays put here, so only the size changes.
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

					// The anchor is read back after it is set, so the offset uses whatever the
					// AnchorPoint setter actually stored.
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
	} // end of class TitleRegion
} // end of namespace TitleEditorCS
