/*
 * Builds title project XML, writes it into one fixed temporary folder and loads it into a
 * TitleProjectMgr on board 0. ModelRules and RunTimeJobs get their managers and objects through
 * these helpers. Write and Load reuse the same file names, so each load replaces the file the
 * previous test wrote.
 */
using System;
using System.IO;
using LogotypeLib.Extensions;
using SLTMTitleRunTime;

namespace SLTMTitleRunTime.Tests
{
  /// <summary>Title projects written to a temporary folder and loaded as the host loads them.</summary>
  static class Projects
  {
    /// <summary>
    /// Region CLSIDs, written into each region element of the project XML.
    /// </summary>
    public const string Text = "{7b1c4a8e-2f36-4d59-9e0a-c3b5d1f28a64}";
    public const string Picture = "{c4e2a9b7-5d13-4f8a-b6c0-1e7d3a92f585}";

    /// <summary>Two objects of a text and a picture region each; the second has its picture as chief.</summary>
    public static string Project(string captionCount = "2", string textClsid = Text, string fontSize = "24")
    {
      // The parameters let a test break one thing at a time: a Regions count other than the two
      // regions written, another CLSID, or a FontSize value. ClockText lasts 30 s against its
      // chief's 0.4 s, so it is still running when the chief stops.
      return "<TitleProject count=\"2\" size=\"720, 576\" name=\"Test\">"
        + "<Regions count=\"" + captionCount + "\" ZOrderBase=\"0\" visible=\"true\" chief=\"0\" name=\"Caption\">"
        + "<region CLSID=\"" + textClsid + "\" visible=\"true\" name=\"CaptionText\"><Name value=\"CaptionText\"/>"
        + "<Text value=\"Hello\"/><FontSize value=\"" + fontSize + "\"/><Duration value=\"0.4\"/></region>"
        + "<region CLSID=\"" + Picture + "\" visible=\"true\" name=\"CaptionLogo\"><Name value=\"CaptionLogo\"/>"
        + "<FileName value=\"Logo.png\"/><Duration value=\"0.4\"/></region></Regions>"
        + "<Regions count=\"2\" ZOrderBase=\"0\" visible=\"true\" chief=\"1\" name=\"Clock\">"
        + "<region CLSID=\"" + Picture + "\" visible=\"true\" name=\"ClockFace\"><Name value=\"ClockFace\"/><Duration value=\"0.4\"/></region>"
        + "<region CLSID=\"" + Text + "\" visible=\"true\" name=\"ClockText\"><Name value=\"ClockText\"/><Duration value=\"30\"/></region>"
        + "</Regions></TitleProject>";
    }

    public static string Dir
    {
      // Each read creates the folder and rewrites Logo.png, the picture the projects' FileName
      // values name, so the file exists before any load.
      get
      {
        string dir = Path.Combine(Path.GetTempPath(), "SLTMTitleRunTime.Tests");
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "Logo.png"), Convert.FromBase64String(
          "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg=="));
        return dir;
      }
    }

    public static string Write(string name, string content)
    {
      string file = Path.Combine(Dir, name);
      File.WriteAllText(file, content);
      return file;
    }

    /// <summary>A runtime manager with the project loaded onto board 0, message boxes suppressed as a host does.</summary>
    public static TitleProjectMgr Load(string project)
    {
      TitleProjectMgr mgr = new TitleProjectMgr();
      mgr.SuppressWarningBoxes(true, false);
      mgr.Init(Write("Test.tpj", project), 0);
      return mgr;
    }

    public static TitleObject Title(TitleProjectMgr mgr, int index)
    {
      // The index follows the order of the Regions elements in the project.
      return (TitleObject)mgr.GetRunTimeInterface(index);
    }
  }
}
