// Types of LiveSettingsControl: the region event (as 005's EventsDefs.cs has it),
// the rectangle event's arguments and the choices the property grid offers.
using System;
using System.Drawing;
using ExtendedInterface.Localization;

namespace LiveSettingsControl
{
    public delegate void RegionChangedHandler(object sender, EventArgs e);

    /// <summary>
    /// A requested destination rectangle. Width and Height are negative for a rectangle dragged
    /// right to left or upwards; Right = Left + Width and Bottom = Top + Height.
    /// </summary>
    public class NewRectangleEventArgs : EventArgs
    {
        private readonly int _left;
        private readonly int _top;
        private readonly int _width;
        private readonly int _height;

        public NewRectangleEventArgs(Rectangle rect)
            : this(rect.Location, rect.Size)
        {
        }

        public NewRectangleEventArgs(Point location, Size size)
        {
            _left = location.X;
            _top = location.Y;
            _width = size.Width;
            _height = size.Height;
        }

        /// <summary>The rectangle dragged from <paramref name="start"/> to <paramref name="end"/>.</summary>
        public NewRectangleEventArgs(Point start, Point end)
            : this(start, new Size(end.X - start.X, end.Y - start.Y))
        {
        }

        public int Left { get { return _left; } }
        public int Top { get { return _top; } }
        public int Right { get { return _left + _width; } }
        public int Bottom { get { return _top + _height; } }
        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
    }

    public enum BoardNumbers
    {
        [LocDisplayName("BoardNumber1", typeof(BoardNumbers))]
        Board1 = 1,
        [LocDisplayName("BoardNumber2", typeof(BoardNumbers))]
        Board2 = 2,
        [LocDisplayName("BoardNumber3", typeof(BoardNumbers))]
        Board3 = 3,
        [LocDisplayName("BoardNumber4", typeof(BoardNumbers))]
        Board4 = 4
    }

    public enum VideoSources
    {
        [LocDisplayName("VideoSourcesCurrentInputDisplayName", typeof(VideoSources))]
        CurrentInput,
        [LocDisplayName("VideoSourcesInputLineADisplayName", typeof(VideoSources))]
        InputLineA,
        [LocDisplayName("VideoSourcesInputLineBDisplayName", typeof(VideoSources))]
        InputLineB,
        [LocDisplayName("VideoSourcesOutputDisplayName", typeof(VideoSources))]
        Output
    }

    public enum AudioLineNumbers
    {
        [LocDisplayName("AudioLineNumbersLine1DisplayName", typeof(AudioLineNumbers))]
        Line1 = 1,
        [LocDisplayName("AudioLineNumbersLine2DisplayName", typeof(AudioLineNumbers))]
        Line2 = 2,
        [LocDisplayName("AudioLineNumbersLine3DisplayName", typeof(AudioLineNumbers))]
        Line3 = 3
    }
}
