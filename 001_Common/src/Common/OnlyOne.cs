using System.Text;
using System.Windows;

namespace Common
{
  // Checks that only one copy of the program is running.
  // A second copy sends its command line to the running one and exits if requested;
  // the running copy activates its main window.

  public class OnlyOne : MailSlotServer
  {
    public OnlyOne(string name, bool exit)
      : base(name, 64000)
    {
      if (Exist)
      {
        StringBuilder builder = new StringBuilder();
        string[] parts = System.Environment.GetCommandLineArgs();
        builder.Append("onlyone");
        foreach (string part in parts)
        {
          builder.AppendLine();
          builder.Append(part);
        }

        MailSlotClient client = new MailSlotClient(null, name);
        client.Write(builder.ToString());
        client.Close();

        if (exit)
          System.Environment.Exit(0);
      }
      else
        Message += new VoidStringDelegate(OnlyOne_Message);
    }

    void OnlyOne_Message(string value)
    {
      Application.Current.MainWindow.Activate();
    }
  }
}
