// DrawingTools: the layout checks DrawingCtrl uses.
using System;
using System.Drawing;

namespace LiveSettingsControl
{
    public static class DrawingTools
    {
        /// <summary>True when the screen has a positive size and the region (possibly empty) lies inside it.</summary>
        public static bool CheckLayout(Size screenSize, Rectangle region)
        {
            return screenSize.Width > 0 && screenSize.Height > 0
                && region.Width >= 0 && region.Height >= 0
                && region.Left >= 0 && region.Top >= 0
                && region.Right <= screenSize.Width && region.Bottom <= screenSize.Height;
        }

        /// <summary>The point clamped into <paramref name="bounds"/> (edges included).</summary>
        public static Point ValidatePoint(Point pt, Rectangle bounds)
        {
            return new Point(Math.Min(Math.Max(pt.X, bounds.Left), bounds.Right),
                             Math.Min(Math.Max(pt.Y, bounds.Top), bounds.Bottom));
        }

        /// <summary>The rectangle moved, keeping its size, so that it lies inside <paramref name="bounds"/>.</summary>
        public static Rectangle AlignRect(Rectangle rect, Rectangle bounds)
        {
            Point loc = rect.Location;
            loc.X = Math.Max(Math.Min(loc.X, bounds.Right - rect.Width), bounds.Left);
            loc.Y = Math.Max(Math.Min(loc.Y, bounds.Bottom - rect.Height), bounds.Top);
            return new Rectangle(loc, rect.Size);
        }
    }
}
