/*
 * Checks how LiveSettingsCtrl moves its destination when the region changes under each
 * DestinationUpdateMode, and which rectangles and sizes it refuses. One control is driven through
 * all the modes in turn, so each step starts from the destination the previous step left.
 */
using System;
using System.Drawing;
using LiveSettingsControl;
using Xunit;

namespace LiveSettingsEditor.Tests
{
  public class ControlRulesTests
  {
    [Fact]
    public void RegionChangesKeepTheDestinationInsideTheRegion()
    {
      using (var control = new LiveSettingsCtrl())
      {
        var drawing = (DrawingCtrl)Ui.Get(control, "drawingCtrl1");
        control.SetLayout(new Size(720, 576), new Rectangle(0, 0, 720, 576));
        Ui.SetProperty(control, "OffsetsNamed", "100, 50, 200, 100");

        control.DestUpdateMode = DestinationUpdateMode.KeepPosition;
        control.RegionRectangle = new Rectangle(50, 0, 600, 576);
        // KeepPosition holds the destination at (100, 50)-(520, 476) and recomputes the offsets
        // against the region (50, 0)-(650, 576): 100-50=50, 50, 650-520=130 and 576-476=100.
        Assert.Equal("50, 50, 130, 100", Ui.PropertyText(control, "OffsetsNamed"));
        Assert.Equal(Rectangle.FromLTRB(100, 50, 520, 476), drawing.DestinationRectangle);

        control.DestUpdateMode = DestinationUpdateMode.KeepOffsets;
        control.RegionRectangle = new Rectangle(0, 0, 400, 300);
        // KeepOffsets reapplies 50, 50, 130, 100 to (0, 0)-(400, 300), giving right 400-130=270
        // and bottom 300-100=200.
        Assert.Equal(Rectangle.FromLTRB(50, 50, 270, 200), drawing.DestinationRectangle);
        // Offsets that no longer fit the region are dropped.
        control.RegionRectangle = new Rectangle(0, 0, 100, 100);
        Assert.Equal("0, 0, 0, 0", Ui.PropertyText(control, "OffsetsNamed"));

        Ui.SetProperty(control, "OffsetsNamed", "10, 10, 10, 10");
        control.DestUpdateMode = DestinationUpdateMode.Reset;
        control.RegionRectangle = new Rectangle(0, 0, 200, 100);
        Assert.Equal(new Rectangle(0, 0, 200, 100), drawing.DestinationRectangle);

        // A destination reaching x 250 leaves the 200-wide region, and a region 800 wide exceeds
        // the 720 screen; a screen smaller than the region is refused and the old size stays.
        Assert.Throws<ArgumentException>(() => drawing.DestinationRectangle = new Rectangle(150, 0, 100, 50));
        var e = Assert.Throws<ArgumentException>(() => control.RegionRectangle = new Rectangle(0, 0, 800, 100));
        Assert.Equal("Element {0} of the Region Rectangle is incorrectly set.", e.Message);
        Assert.Throws<ArgumentException>(() => control.ScreenSize = new Size(100, 100));
        Assert.Equal(new Size(720, 576), control.ScreenSize);
      }
    }
  }
}
