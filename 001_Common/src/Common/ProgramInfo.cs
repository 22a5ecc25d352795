/*
 * Reads the entry assembly's descriptive attributes into static fields, once, in the static
 * constructor on first use. A field whose attribute is absent stays null.
 */
using System;
using System.Reflection;

namespace Common {
  public static class ProgramInfo {
    public static string Title;
    public static string Description;
    public static string Company;
    public static string Product;
    public static string Copyright;
    public static string Trademark;
    public static string FileVersion;
    public static string ShortVersion;
    public static string Location;

    /// <summary>
    /// GetEntryAssembly is used, so the values describe the launched executable rather than this
    /// library.
    /// </summary>
    static ProgramInfo() {
      Assembly ea = Assembly.GetEntryAssembly();
      Location = ea.Location;
      // Only attributes declared on the assembly itself are read; each known type is copied into
      // its field and any other attribute is ignored.
      object[] ca = ea.GetCustomAttributes(false);
      foreach (object c in ca) {
        if (c is AssemblyTitleAttribute) {
          Title=((AssemblyTitleAttribute)c).Title;
          continue;
        }
        if (c is AssemblyDescriptionAttribute) {
          Description=((AssemblyDescriptionAttribute)c).Description;
          continue;
        }
        if (c is AssemblyCompanyAttribute) {
          Company=((AssemblyCompanyAttribute)c).Company;
          continue;
        }
        if (c is AssemblyProductAttribute) {
          Product=((AssemblyProductAttribute)c).Product;
          continue;
        }
        if (c is AssemblyCopyrightAttribute) {
          Copyright=((AssemblyCopyrightAttribute)c).Copyright;
          continue;
        }
        if (c is AssemblyTrademarkAttribute) {
          Trademark=((AssemblyTrademarkAttribute)c).Trademark;
          continue;
        }
        if (c is AssemblyFileVersionAttribute) {
          FileVersion=((AssemblyFileVersionAttribute)c).Version;
          continue;
        }
      }
      if (FileVersion!=null) {
        int di=FileVersion.LastIndexOf('.');
        if (di>0) {
          ShortVersion=FileVersion.Substring(0, di);
        }
      }
    }
  } // class ProgramInfo
} // namespace Common
