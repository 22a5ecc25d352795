/*
 * Shows the program's about box through the BelleVio About dialog, filled from ProgramInfo and
 * the translatable Description. If that throws, a WpfMessageBox showing the same facts appears in
 * its place.
 */
using System;
using System.Threading;
using Drawing = System.Drawing;
using BeltaDex = BelleVio.About;
using WPFMB = Common.WpfMessageBox;
using Media = System.Windows.Media;

namespace Common
{
public static class BeltaDexDialog {

	public static Drawing.Icon ProgramIcon;
	public static Media.Imaging.BitmapSource ProgramImage;
	public static TransString Description = ProgramInfo.Description;
	public static TransString Title = "About program";
	public static TransString Ok = "Ok";

	/// <summary>
	/// Needs to run before Show, otherwise both dialogs are given a null icon.
	/// </summary>
	public static void SetIcon (Type type, string icon) {
		ProgramIcon = new Drawing.Icon(type,icon);
		ProgramImage = SystemImage.GetBitmapSourceFromIcon(ProgramIcon);
	}

	public static void Show () {
		try {
			var cur = Thread.CurrentThread.CurrentCulture;
			var uicur = Thread.CurrentThread.CurrentUICulture;
			var about = new BeltaDex();
			about.ProgramCopyright = ProgramInfo.Copyright;
			about.ProgramDescription = Description;
			about.ProgramName = ProgramInfo.Product;
			about.ProgramVersion = ProgramInfo.FileVersion;
			about.ProgramIcon = ProgramIcon;
			about.ShowDialog();
			about.Dispose();
		} catch {
			// Description is formatted through ToString, which returns its current translation.
			// Product and version share the first line of the message.
			WPFMB.Show(ProgramImage,string.Format("{0} {1}\n{2}\n{3}",ProgramInfo.Product,ProgramInfo.FileVersion,Description,ProgramInfo.Copyright),Title,Ok,null,null);
		}
	}

}
}
