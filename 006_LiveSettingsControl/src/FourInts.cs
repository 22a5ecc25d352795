// FourInts: the four edge values (offsets or crops) that the property grid edits.
using System.ComponentModel;
using ExtendedInterface.Localization;

namespace LiveSettingsControl
{
    /// <summary>
    /// FourIntsConverter, set through the TypeConverter attribute, decides how the property grid
    /// turns a FourInts into text and back.
    /// </summary>
    [TypeConverter(typeof(FourIntsConverter))]
    public class FourInts
    {
        /// <summary>
        /// Arguments come in the order left, top, right, bottom, the same order SortIndex 1 to 4
        /// gives the grid rows. No value is range-checked, so negative or crossing edges pass
        /// unchanged.
        /// </summary>
        public FourInts(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Each edge's grid label and help text are localized resource keys looked up against
        /// FourInts.
        /// </summary>
        [LocDisplayName("LeftName", typeof(FourInts))]
        [LocDescription("LeftDescription", typeof(FourInts))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(1)]
        public int Left { get; set; }

        [LocDisplayName("TopName", typeof(FourInts))]
        [LocDescription("TopDescription", typeof(FourInts))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(2)]
        public int Top { get; set; }

        [LocDisplayName("RightName", typeof(FourInts))]
        [LocDescription("RightDescription", typeof(FourInts))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(3)]
        public int Right { get; set; }

        [LocDisplayName("BottomName", typeof(FourInts))]
        [LocDescription("BottomDescription", typeof(FourInts))]
        [ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.SortIndex(4)]
        public int Bottom { get; set; }
    }
}
