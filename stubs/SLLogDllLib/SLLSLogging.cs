// Stand-in for the maker's logging COM server (SLLogDllLib, not in the repo): a logger with a source name
// that hands its lines to a parent logger, or, without one, writes them to FileName or else to the console.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SLLogDllLib
{
  public interface ISLLSLogging
  {
    void SetParent([MarshalAs(UnmanagedType.IUnknown)] object parent);
    void SetSource(string source);
    void Log(string type, string message);
  }

  [Guid("5D1E7A52-3C47-4B8E-9E0B-2F6C1B7D4A10")]
  public class SLLSLogging : ISLLSLogging
  {
    private ISLLSLogging _parent;
    private string _source = "";

    /// <summary>The file the lines are appended to when there is no parent; the console when empty.</summary>
    public string FileName { get; set; }

    public void SetParent(object parent)
    {
      _parent = parent as ISLLSLogging;
    }

    public void SetSource(string source)
    {
      _source = source;
    }

    public void Log(string type, string message)
    {
      if (_parent != null)
      {
        _parent.Log(type, _source + ": " + message);
        return;
      }
      string line = String.Format("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, type, _source, message);
      if (String.IsNullOrEmpty(FileName))
      {
        Console.WriteLine(line);
      }
      else
      {
        File.AppendAllText(FileName, line + Environment.NewLine);
      }
    }
  }
}
