using System.Windows;

namespace ElnoLia {
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application {
  }
}
