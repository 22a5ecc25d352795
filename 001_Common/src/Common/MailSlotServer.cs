/*
 * The reading end of a Windows mailslot \\.\mailslot\<Name>, made through kernel32. When the name is
 * already taken by another process, Exist is true and nothing is read. Otherwise a timer on the
 * creating thread's dispatcher polls the slot and raises Message with each text that arrived, so the
 * handlers run on the window's thread. Texts are UTF-16, as MailSlotClient writes them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;

namespace Common {
  public class MailSlotServer {
    [DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
    static extern IntPtr CreateMailslot(string lpName, int nMaxMessageSize, int lReadTimeout, IntPtr lpSecurityAttributes);

    [DllImport("kernel32.dll", SetLastError=true)]
    static extern bool GetMailslotInfo(IntPtr hMailslot, IntPtr lpMaxMessageSize, out int lpNextSize, out int lpMessageCount, IntPtr lpReadTimeout);

    [DllImport("kernel32.dll", SetLastError=true)]
    static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

    const int MAILSLOT_NO_MESSAGE = -1;

    IntPtr Handle;
    string _Name;
    DispatcherTimer Timer;

    public event VoidStringDelegate Message;

    public MailSlotServer(string name, int maxMessageSize) {
      _Name = name;
      Handle = CreateMailslot(@"\\.\mailslot\" + name, maxMessageSize, 0, IntPtr.Zero);
      if (Exist)
        return;
      Timer = new DispatcherTimer();
      Timer.Interval = TimeSpan.FromMilliseconds(250);
      Timer.Tick += Timer_Tick;
      Timer.Start();
    }

    public string Name { get { return _Name; } }

    public bool Exist { get { return Handle == new IntPtr(-1); } }

    void Timer_Tick(object sender, EventArgs e) {
      int size, count;
      while (!Exist && GetMailslotInfo(Handle, IntPtr.Zero, out size, out count, IntPtr.Zero) && size != MAILSLOT_NO_MESSAGE) {
        byte[] buffer = new byte[size];
        int read;
        if (!ReadFile(Handle, buffer, size, out read, IntPtr.Zero))
          break;
        if (Message != null)
          Message(Encoding.Unicode.GetString(buffer, 0, read));
      }
    }

    public void Close() {
      if (Timer != null)
        Timer.Stop();
      if (!Exist)
        WinFileApi.CloseHandle(Handle);
      Handle = new IntPtr(-1);
    }
  }
}
