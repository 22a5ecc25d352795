using System;
using System.Runtime.InteropServices;

namespace Common {
  public class WinFileApi {
    // ------------------------------------------------------------------------
    // kernel32 API

    [DllImport("kernel32.dll", EntryPoint="CreateFile", SetLastError=true)]
    public static extern IntPtr CreateFile(string lpFileName, Access dwAccess,
     Share dwShare, IntPtr lpSecurityAttributes, Creation dwCreation,
     FlagsAndAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

    [DllImport("kernel32", EntryPoint="CloseHandle", SetLastError=true)]
    public static extern int CloseHandle(IntPtr hObject);

    [DllImport("kernel32.dll", EntryPoint="SetFilePointer", SetLastError=true)]
    public static extern uint SetFilePointer(IntPtr hFile, Int32 cbDistanceToMove,
     IntPtr pDistanceToMoveHigh, Origin fMoveMethod);

    [DllImport("kernel32.dll", EntryPoint="SetEndOfFile", SetLastError=true)]
    public static extern bool SetEndOfFile(IntPtr hFile);

    [DllImport("kernel32.dll", EntryPoint="GetFileSize", SetLastError=true)]
    public static extern uint GetFileSize(IntPtr hFile, IntPtr pFileSizeHigh);

    // ------------------------------------------------------------------------
    // File API

    [Flags]
    public enum Access : uint {
      GENERIC_READ    = 0x80000000,
      GENERIC_WRITE   = 0x40000000,
    }

    public enum Creation : uint {
      CREATE_NEW        = 1, // if file exists, fail CreateFile
      CREATE_ALWAYS     = 2, // if file exists, overwrite with new one
      OPEN_EXISTING     = 3, // if file does not exist, fail CreateFile
      OPEN_ALWAYS       = 4, // if file does not exist, create
      TRUNCATE_EXSTING  = 5, // if file exists, overwrite with empty one
    }

    [Flags]
    public enum Share : uint {
      FILE_SHARE_NONE   = 0,         // others may open after we do, fail
      FILE_SHARE_READ   = 0x00000001,// others may open for reading after we do
      FILE_SHARE_WRITE  = 0x00000002,// others may open for writing after we do
      FILE_SHARE_DELETE = 0x00000004,// others may delete after we open
    }

    [Flags]
    public enum FlagsAndAttributes : uint {
      FILE_ATTRIBUTES_ARCHIVE      = 0x00000020,
      FILE_ATTRIBUTE_HIDDEN        = 0x00000002,
      FILE_ATTRIBUTE_NORMAL        = 0x00000080,
      FILE_ATTRIBUTE_OFFLINE       = 0x00001000,
      FILE_ATTRIBUTE_READONLY      = 0x00000001,
      FILE_ATTRIBUTE_SYSTEM        = 0x00000004,
      FILE_ATTRIBUTE_TEMPORARY     = 0x00000100,
      FILE_FLAG_WRITE_THROUGH      = 0x80000000,
      FILE_FLAG_OVERLAPPED         = 0x40000000,
      FILE_FLAG_NO_BUFFERING       = 0x20000000,
      FILE_FLAG_RANDOM_ACCESS      = 0x10000000,
      FILE_FLAG_SEQUENTIAL_SCAN    = 0x08000000,
      FILE_FLAG_DELETE_ON          = 0x04000000,
      FILE_FLAG_POSIX_SEMANTICS    = 0x01000000,
      FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000,
      FILE_FLAG_OPEN_NO_CALL       = 0x00100000,
    }

    public enum Origin : uint {
      FILE_BEGIN    = 0,
      FILE_CURRENT  = 1,
      FILE_END      = 2,
    }

    public readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
    public readonly IntPtr INVALID_SET_FILE_POINTER = new IntPtr(-1);
  } // class WinFileApi
} // namespace Common
