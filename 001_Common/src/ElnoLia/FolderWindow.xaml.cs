/*
 * A modal dialog that edits a FolderSettings' path and subfolder flag. Show copies the values in,
 * waits for the dialog, and copies them back only if OK was pressed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Common;
namespace ElnoLia
{
public partial class FolderWindow {

	public static TransString TitleNew = "Add new folder";
	public static TransString TitleEdit = "Folder properties";
	public FolderSettings Folder;
	public string LastPath;
	public bool Result;

	public FolderWindow () {
		InitializeComponent();
	}

	public bool Show (FolderSettings folder, bool isnew) {
		Owner = Application.Current.MainWindow;
		// Centres the dialog over the main window. For example, an owner at Left 100 that is 800
		// wide, with this 420-wide window, gives Left 100 + 400 - 210 = 290.
		Left = Owner.Left + Owner.ActualWidth/2 - Width/2;
		Top = Owner.Top + Owner.ActualHeight/2 - Height/2;
		Folder = folder;
		Title = isnew ? TitleNew : TitleEdit;
		textBoxPath.Text = Folder.Path.Val;
		checkBoxSubfolders.IsChecked = Folder.Recursive.Val;
		// For a new folder, OK stays disabled until Browse has set a path. For an existing folder,
		// the path cannot be changed here.
		buttonBrowse.IsEnabled = isnew;
		buttonOk.IsEnabled = !isnew;
		Result = false;
		ShowDialog();
		if(!Result) return false;
		Folder.Path.Val = textBoxPath.Text;
		Folder.Recursive.Val = checkBoxSubfolders.IsChecked.IsTrue();
		return true;
	}

	private void buttonOk_Click(object sender, RoutedEventArgs e) { Result = true; DialogResult = true; }

	private void buttonBrowse_Click (object sender, RoutedEventArgs e) {
		if(!FolderBrowserDialog.Show(ref LastPath)) return;
		textBoxPath.Text = LastPath;
		buttonOk.IsEnabled = true;
	}

	private void Window_Closing (object sender, CancelEventArgs e) {
		// Closing always becomes Hide, so the same instance can be shown again, and the outcome is
		// read from Result, which only OK sets.
		e.Cancel = true;
		Hide();
	}

}
}
