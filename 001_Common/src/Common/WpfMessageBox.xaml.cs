/*
 * Implements a modal message box whose result is the index of the clicked button. Each added
 * button stores its index in Tag, or -1 if it is a cancel button. The click handler copies that
 * value into ButtonResult and closes the box. Closing the window without pressing a button also
 * yields -1. The static Show helpers build the box, make the first button the default and the last
 * the cancel button, and show it over the active window.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Drawing;

namespace Common
{
  public partial class WpfMessageBox : Window
  {
    int _ButtonCount;
    int _ButtonResult;

    public WpfMessageBox()
    {
      InitializeComponent();
      _ButtonResult = -1;
    }

    public int ButtonCount { get { return _ButtonCount; } }

    public int ButtonResult { get { return _ButtonResult; } }

    public ImageSource Image
    {
      get { return imageImage.Source; }
      set
      {
        imageImage.Source = value;
        imageImage.Margin = value == null ? new Thickness(0) : new Thickness(8);
        labelContent.HorizontalAlignment = value == null ? HorizontalAlignment.Center :  HorizontalAlignment.Left;
      }
    }

    /// <summary>
    /// Replaces Window.Content, so setting it fills the label instead of replacing the window's
    /// layout.
    /// </summary>
    public object Content
    {
      get { return labelContent.Content; }
      set { labelContent.Content = value; }
    }

    public void AddButton(Button button)
    {
      button.Margin = new Thickness(4);
      // The count still rises for a cancel button, so later indexes are unchanged: Yes, No and
      // Cancel give 0, 1 and -1.
      button.Tag = button.IsCancel ? -1 : _ButtonCount;
      button.Click += button_Click;

      _ButtonCount++;
      stackPanelButtons.Children.Add(button);
    }

    void button_Click(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      _ButtonResult = (int)button.Tag;
      this.Close();
    }

    public int ShowMessageBox(Window owner)
    {
      // Reset so that a box closed without a click returns -1.
      _ButtonResult = -1;
      // With no owner given, the application's active window is used; if none is active, the box
      // has no owner.
      if (owner == null)
        foreach (Window w in Application.Current.Windows)
          if (w.IsActive)
          {
            owner = w;
            break;
          }
      Owner = owner;
      ShowDialog();
      return _ButtonResult;
    }

    public void AddButton(string text, bool def, bool cancel)
    {
      Button button = new Button();
      button.Content = text;
      button.IsDefault = def;
      button.IsCancel = cancel;
      button.MinWidth = 75;
      AddButton(button);
    }

    public static int Show(ImageSource image, object content, string title, string button0, string button1, string button2)
    {
      WpfMessageBox msgBox = new WpfMessageBox();
      msgBox.Image = image;
      msgBox.Title = title;
      msgBox.Content = content;
      // Whichever given button comes last becomes the cancel button, so Escape picks it.
      if (button0 != null) msgBox.AddButton(button0, true, button1 == null);
      if (button1 != null) msgBox.AddButton(button1, false, button2 == null);
      if (button2 != null) msgBox.AddButton(button2, false, true);
      return msgBox.ShowMessageBox(null);
    }

    public static int Show(SystemIcon icon, object content, string title, string button0, string button1, string button2)
    {
      return Show(SystemImage.Icon(icon), content, title, button0, button1, button2);
    }

    public static void ShowOk(SystemIcon icon, string content, string title)
    {
      // The single Ok button is also the cancel button, so the result is -1 and is ignored.
      Show(icon, content, title, "Ok", null, null);
    }

    public static bool ShowOkCancel(SystemIcon icon, string content, string title)
    {
      // Cancel carries -1, so only Ok gives 0.
      return Show(icon, content, title, "Ok", "Cancel", null) == 0;
    }

    public static int ShowYesNoCancel(SystemIcon icon, string content, string title)
    {
      // Returns 0 for Yes, 1 for No and -1 for Cancel or for closing the box.
      return Show(icon, content, title, "Yes", "No", "Cancel");
    }
  }
}
