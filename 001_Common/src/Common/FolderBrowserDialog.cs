/*
 * Opens the Windows Forms folder picker, rooted at the desktop and starting at path. On OK it
 * writes the chosen folder into path and returns true.
 */
using System.Windows.Forms;
namespace Common
{
public static class FolderBrowserDialog {
	public static bool Show (ref string path) {
		var dialog = new System.Windows.Forms.FolderBrowserDialog();
		dialog.RootFolder = System.Environment.SpecialFolder.Desktop;
		dialog.SelectedPath = path;
		dialog.ShowNewFolderButton = true;
		if(dialog.ShowDialog() != DialogResult.OK) return false;
		path = dialog.SelectedPath;
		return true;
	}
}
}
