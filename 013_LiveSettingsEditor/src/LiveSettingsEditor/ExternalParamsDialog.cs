// Tools > Parameters: screen size, region and frame rate of the settings control.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using LiveSettingsControl;
using LiveSettingsEditor.Properties;

namespace LiveSettingsEditor
{
  /// <summary>
  /// Shows the control's screen size, region and frame rate in text boxes. On OK every value is
  /// checked before any of them is written back, and any failed check keeps the dialog open.
  /// </summary>
  public class ExternalParamsDialog : Form
  {
    private readonly LiveSettingsCtrl _control;
    private readonly TextBox tbScreenWidth = new TextBox();
    private readonly TextBox tbScreenHeight = new TextBox();
    private readonly TextBox tbRegionX = new TextBox();
    private readonly TextBox tbRegionY = new TextBox();
    private readonly TextBox tbRegionWidth = new TextBox();
    private readonly TextBox tbRegionHeight = new TextBox();
    private readonly TextBox tbFrameRate = new TextBox();

    public ExternalParamsDialog(LiveSettingsCtrl control)
    {
      _control = control;
      Text = "Parameters";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(330, 190);

      AddRow(0, "Screen size (width, height):", tbScreenWidth, tbScreenHeight);
      AddRow(1, "Region position (x, y):", tbRegionX, tbRegionY);
      AddRow(2, "Region size (width, height):", tbRegionWidth, tbRegionHeight);
      // Only the frame-rate row passes no second box, so it gets a single field.
      AddRow(3, "Frame rate (frames/s):", tbFrameRate, null);

      Rectangle region = control.RegionRectangle;
      tbScreenWidth.Text = control.ScreenSize.Width.ToString();
      tbScreenHeight.Text = control.ScreenSize.Height.ToString();
      tbRegionX.Text = region.X.ToString();
      tbRegionY.Text = region.Y.ToString();
      tbRegionWidth.Text = region.Width.ToString();
      tbRegionHeight.Text = region.Height.ToString();
      // Formatted in the current culture, matching the parse in btOk_Click, so a value such as
      // "25,5" under a comma-decimal culture reads back the same.
      tbFrameRate.Text = control.FrameRate.ToString(CultureInfo.CurrentCulture);

      Button btOk = new Button { Text = "OK", Location = new Point(160, 150), Size = new Size(75, 25) };
      Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(243, 150), Size = new Size(75, 25) };
      btOk.Click += btOk_Click;
      Controls.Add(btOk);
      Controls.Add(btCancel);
      AcceptButton = btOk;
      CancelButton = btCancel;
    }

    private void AddRow(int row, string caption, TextBox first, TextBox second)
    {
      // Rows are 32 pixels apart: row 3 sits at y = 110.
      int y = 14 + row * 32;
      Controls.Add(new Label { Text = caption, Location = new Point(10, y + 3), Size = new Size(170, 20) });
      first.SetBounds(185, y, 60, 20);
      Controls.Add(first);
      if (second != null)
      {
        second.SetBounds(255, y, 60, 20);
        Controls.Add(second);
      }
    }

    /// <summary>Reads a non-negative integer; false (and a message) otherwise.</summary>
    private bool ReadNonnegative(TextBox box, out int value)
    {
      // Surrounding spaces are trimmed, while "-3" or "abc" fail. The message shows the text as
      // typed.
      if (int.TryParse(box.Text.Trim(), out value) && value >= 0)
      {
        return true;
      }
      ShowError(box, box.Text + ": " + Resources.NonnegativeIntegerRequired);
      return false;
    }

    private void ShowError(TextBox box, string message)
    {
      // The message box uses the dialog's caption, then focuses and selects the offending box so
      // it can be retyped.
      MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
      box.Focus();
      box.SelectAll();
    }

    private void btOk_Click(object sender, EventArgs e)
    {
      int screenWidth, screenHeight, x, y, width, height;
      // The || chain stops at the first bad box, so only one message is shown for it.
      if (!ReadNonnegative(tbScreenWidth, out screenWidth) || !ReadNonnegative(tbScreenHeight, out screenHeight)
        || !ReadNonnegative(tbRegionX, out x) || !ReadNonnegative(tbRegionY, out y)
        || !ReadNonnegative(tbRegionWidth, out width) || !ReadNonnegative(tbRegionHeight, out height))
      {
        return;
      }
      // The screen must hold the region's size, and the region must lie inside the screen.
      if (screenWidth == 0 || screenHeight == 0 || screenWidth < width || screenHeight < height)
      {
        // For example, a 1920×1080 screen with a region width of 2000 fails here. A zero screen
        // size also fails, even though zero passes ReadNonnegative.
        ShowError(tbScreenWidth, Resources.ErrSmallScreen + Environment.NewLine + Resources.ErrSmallScreenHelper);
        return;
      }
      // For example, with a screen width of 1920, x = 1000 and width = 1000 give 2000 and are
      // rejected, while x = 920 fits exactly.
      if (x + width > screenWidth || y + height > screenHeight)
      {
        ShowError(tbRegionX, Resources.ErrBigRegion);
        return;
      }
      double frameRate;
      // NumberStyles.Float also accepts an exponent such as "2.5e1". Zero and negative rates are
      // rejected.
      if (!double.TryParse(tbFrameRate.Text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out frameRate) || frameRate <= 0)
      {
        ShowError(tbFrameRate, Resources.CorrectFrameRateRequired);
        return;
      }
      // Reached only after every check has passed; size and region are handed over together in one
      // call.
      _control.SetLayout(new Size(screenWidth, screenHeight), new Rectangle(x, y, width, height));
      _control.FrameRate = frameRate;
      DialogResult = DialogResult.OK;
    }
  }
}
