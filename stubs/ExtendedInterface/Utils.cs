// Stand-in for the maker's ExtendedInterface library, class ExtendedInterface.Utils (not in the repo).
using System;
using System.IO;

namespace ExtendedInterface
{
  public static class Utils
  {
    private const string Ellipsis = "...";

    /// <summary>
    /// Shortens <paramref name="path"/> to at most <paramref name="maxLength"/> characters by replacing
    /// folders after the root with "...", keeping the file name: "C:\a\b\c\file.ses" → "C:\...\c\file.ses".
    /// A file name longer than the limit is cut at its start.
    /// </summary>
    public static string TrimPath(string path, int maxLength)
    {
      if (path == null || path.Length <= maxLength)
      {
        return path;
      }
      char[] separators = { '\\', '/' };
      string root = Path.GetPathRoot(path) ?? string.Empty;
      if (root.Length == 0 && path.IndexOfAny(separators) > 0)
      {
        root = path.Substring(0, path.IndexOfAny(separators) + 1);
      }
      string rest = path.Substring(root.Length);
      int cut = 0;
      while (root.Length + Ellipsis.Length + rest.Length - cut > maxLength)
      {
        int next = rest.IndexOfAny(separators, cut);
        if (next < 0)
        {
          string name = rest.Substring(cut);
          int keep = Math.Max(0, maxLength - Ellipsis.Length);
          return Ellipsis + name.Substring(Math.Max(0, name.Length - keep));
        }
        cut = next + 1;
      }
      return root + Ellipsis + rest.Substring(cut - 1);
    }
  }
}
