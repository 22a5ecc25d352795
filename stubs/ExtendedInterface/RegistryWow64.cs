// Stand-in for the maker's RegistryWow64 helper (ExtendedInterface library, not in the repo):
// opens HKLM keys in the 64-bit or 32-bit registry view through the managed registry API.
using Microsoft.Win32;

public static class RegistryWow64
{
  public enum RegWow64Options
  {
    None = 0,
    KEY_WOW64_64KEY = 0x0100,
    KEY_WOW64_32KEY = 0x0200
  }

  public const RegistryHive HKEY_LOCAL_MACHINE = RegistryHive.LocalMachine;

  /// <summary>Opens <paramref name="subKey"/> under the hive of <paramref name="parent"/> in the view the options name; null when it is missing.</summary>
  public static RegistryKey OpenSubKey(RegistryKey parent, string subKey, bool writable, RegWow64Options options)
  {
    RegistryView view = options == RegWow64Options.KEY_WOW64_64KEY ? RegistryView.Registry64
      : options == RegWow64Options.KEY_WOW64_32KEY ? RegistryView.Registry32 : RegistryView.Default;
    RegistryHive hive = parent == Registry.CurrentUser ? RegistryHive.CurrentUser
      : parent == Registry.ClassesRoot ? RegistryHive.ClassesRoot
      : parent == Registry.Users ? RegistryHive.Users : RegistryHive.LocalMachine;
    using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
    {
      return root.OpenSubKey(subKey, writable);
    }
  }

  /// <summary>The string value <paramref name="valueName"/> of <paramref name="subKey"/> in the 64-bit view; null when either is missing.</summary>
  public static string ReadRegKey(RegistryHive hive, string subKey, string valueName)
  {
    using (RegistryKey root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
    using (RegistryKey key = root.OpenSubKey(subKey, false))
    {
      return key == null ? null : key.GetValue(valueName) as string;
    }
  }
}
