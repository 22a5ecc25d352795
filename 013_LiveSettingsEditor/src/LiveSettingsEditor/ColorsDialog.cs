// Tools > Colors: the screen, region and destination colours of the settings control.
using System;
using System.Drawing;
using System.Windows.Forms;
using LiveSettingsControl;

namespace LiveSettingsEditor
{
  /// <summary>
  /// Copies the control's three colours into the buttons' Tag values and writes them back only in
  /// btOk_Click, so Cancel leaves the control unchanged.
  /// </summary>
  public class ColorsDialog : Form
  {
    private readonly LiveSettingsCtrl _control;
    private readonly Button btScreen = new Button();
    private readonly Button btRegion = new Button();
    private readonly Button btDestination = new Button();

    public ColorsDialog(LiveSettingsCtrl control)
    {
      _control = control;
      Text = "Colors";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(260, 160);

      AddRow(0, "Screen:", btScreen, control.ScreenColor);
      AddRow(1, "Region:", btRegion, control.RegionColor);
      AddRow(2, "Destination:", btDestination, control.DestinationColor);

      // OK has no DialogResult of its own: the click handler copies the colours first and then
      // sets DialogResult, which closes the dialog. Cancel closes directly.
      Button btOk = new Button { Text = "OK", Location = new Point(90, 120), Size = new Size(75, 25) };
      Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(173, 120), Size = new Size(75, 25) };
      btOk.Click += btOk_Click;
      Controls.Add(btOk);
      Controls.Add(btCancel);
      AcceptButton = btOk;
      CancelButton = btCancel;
    }

    private void AddRow(int row, string caption, Button button, Color color)
    {
      // Rows sit 34 pixels apart starting at 14, so row 2 is at y = 82. The label is 4 pixels
      // lower so it lines up with the button text.
      int y = 14 + row * 34;
      Controls.Add(new Label { Text = caption, Location = new Point(10, y + 4), Size = new Size(100, 20) });
      button.SetBounds(120, y, 128, 25);
      SetColor(button, color);
      button.Click += btColor_Click;
      Controls.Add(button);
    }

    /// <summary>The colour is kept in Tag; the button shows it opaque (a button can't be translucent).</summary>
    private static void SetColor(Button button, Color color)
    {
      button.Tag = color;
      // Only the alpha is forced to 255 and the RGB is kept, so a half-transparent red is shown as
      // plain red while Tag still holds the translucent value.
      button.BackColor = Color.FromArgb(255, color);
    }

    private void btColor_Click(object sender, EventArgs e)
    {
      Button button = (Button)sender;
      using (ColorDialog dialog = new ColorDialog())
      {
        // The picker opens at the stored colour. If it is cancelled, the button keeps its colour.
        dialog.Color = (Color)button.Tag;
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
          SetColor(button, dialog.Color);
        }
      }
    }

    private void btOk_Click(object sender, EventArgs e)
    {
      // The Tag values are the only source here, whether or not a button was ever clicked.
      _control.ScreenColor = (Color)btScreen.Tag;
      _control.RegionColor = (Color)btRegion.Tag;
      _control.DestinationColor = (Color)btDestination.Tag;
      DialogResult = DialogResult.OK;
    }
  }
}
