/*
 * The writing end of a Windows mailslot \\<machine>\mailslot\<name> (machine null: this computer),
 * opened through kernel32 as WinFileApi declares. Write sends one UTF-16 text as one message.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Common {
  public class MailSlotClient {
    [DllImport("kernel32.dll", SetLastError=true)]
    static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

    IntPtr Handle;

    public MailSlotClient(string machine, string name) {
      Handle = WinFileApi.CreateFile(@"\\" + (machine ?? ".") + @"\mailslot\" + name,
        WinFileApi.Access.GENERIC_WRITE, WinFileApi.Share.FILE_SHARE_READ, IntPtr.Zero,
        WinFileApi.Creation.OPEN_EXISTING, WinFileApi.FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
    }

    public void Write(string value) {
      byte[] buffer = Encoding.Unicode.GetBytes(value);
      int written;
      if (Handle != new IntPtr(-1))
        WriteFile(Handle, buffer, buffer.Length, out written, IntPtr.Zero);
    }

    public void Close() {
      if (Handle != new IntPtr(-1))
        WinFileApi.CloseHandle(Handle);
      Handle = new IntPtr(-1);
    }
  }
}
