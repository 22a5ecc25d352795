/*
 * Gives each running copy of the program a numbered mail slot named from name plus a number. A
 * first argument like "#3" selects slot 3; if that slot already exists, the arguments are sent to
 * it as one message, "onlymany" followed by each argument on its own line, and the process may
 * exit. Otherwise the slot is kept open and any message received brings the main window to the
 * front.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;

namespace Common {
  public class OnlyMany {
    public MailSlotServer MailServer;
    public int Number;

    public OnlyMany(string name, bool exit) {
      string[] args=Environment.GetCommandLineArgs();
      if (args.Length>1 && args[1].Length>0 && args[1][0]=='#') {
        Int32.TryParse(args[1].Substring(1), NumberStyles.Integer, 
          CultureInfo.InvariantCulture, out Number);
        // An unparsable or non-positive number after '#' falls back to 1.
        if (Number<1)
          Number=1;
        MailServer=new MailSlotServer(name+Number.ToString(), 64000);
        if (MailServer.Exist) {
          StringBuilder sb=new StringBuilder();
          sb.Append("onlymany");
          foreach (string s in args) {
            sb.AppendLine();
            sb.Append(s);
          }
          MailSlotClient client=new MailSlotClient(null, MailServer.Name);
          client.Write(sb.ToString());
          client.Close();
          if (exit) {
            Environment.Exit(0);
          }
        }
        else {
          MailServer.Message+=OnlyMany_Message;
        }
      }
      else {
        Number=1;
        while (true) {
          MailServer=new MailSlotServer(name+Number.ToString(), 64000);
          if (!MailServer.Exist)
            break;
          ++Number;
        }
        MailServer.Message+=OnlyMany_Message;
      }
    }

    public void Close() {
      if (MailServer!=null)
        MailServer.Close();
    }

    private void OnlyMany_Message(string value) {
      Application.Current.MainWindow.Activate();
    }
  }
}
