/*
 * Loads one-object projects whose script is embedded or read from a file, starts and aborts them,
 * and checks how script handlers share play with the regions. Starter's OnStart, OnAbort and
 * OnGetStatus take over start, abort and status. A compile error, a handler that fails, or a
 * handler that returns false lets the regions start themselves.
 */
using System.IO;
using System.Security;
using System.Threading;
using PritaRo;
using SLTMTitleRunTime;
using Xunit;
using SLTMRunTimeStatus = LogotypeLib.SLTMRunTimeStatus;

namespace Scripting.Tests
{
  /// <summary>Title objects with scripts, loaded and played as the runtime's host does.</summary>
  public class RunTimeScripts
  {
    /// <summary>
    /// Region CLSIDs, the same values the runtime's own tests write.
    /// </summary>
    const string Text = "{7b1c4a8e-2f36-4d59-9e0a-c3b5d1f28a64}";
    const string Picture = "{c4e2a9b7-5d13-4f8a-b6c0-1e7d3a92f585}";

    /// <summary>An object of a text and a picture region, with the script element <paramref name="script"/>.</summary>
    internal static string Project(string script)
    {
      // The script element follows the two regions inside Regions. Both regions last 5 s, so they
      // are still running whenever a test checks them.
      return "<TitleProject count=\"1\" size=\"720, 576\" name=\"Test\">"
        + "<Regions count=\"2\" ZOrderBase=\"0\" visible=\"true\" chief=\"0\" name=\"Caption\">"
        + "<region CLSID=\"" + Text + "\" visible=\"true\" name=\"CaptionText\"><Name value=\"CaptionText\"/>"
        + "<Text value=\"Hello\"/><Duration value=\"5\"/></region>"
        + "<region CLSID=\"" + Picture + "\" visible=\"true\" name=\"CaptionLogo\"><Name value=\"CaptionLogo\"/><Duration value=\"5\"/></region>"
        + script + "</Regions></TitleProject>";
    }

    static string Embedded(string source, string properties = "")
    {
      // SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities so the source
      // stays valid XML. properties is inserted as given after Source.
      return "<Script enabled=\"true\"><Source>" + SecurityElement.Escape(source) + "</Source>" + properties + "</Script>";
    }

    internal static TitleObject Load(string project, out TitleProjectMgr mgr)
    {
      string dir = Path.Combine(Path.GetTempPath(), "Scripting.Tests");
      Directory.CreateDirectory(dir);
      string file = Path.Combine(dir, "Test.tpj");
      // Every load overwrites the same Test.tpj.
      File.WriteAllText(file, project);
      mgr = new TitleProjectMgr();
      mgr.SuppressWarningBoxes(true, false);
      mgr.Init(file, 0);
      return (TitleObject)mgr.GetRunTimeInterface(0);
    }

    /// <summary>
    /// greeting is a script global. OnStart writes greeting plus the object's name, Caption, into
    /// the text region and starts only that region, returning nothing. OnGetStatus reports the text
    /// region's status as the object's.
    /// </summary>
    const string Starter =
      "var greeting = 'Scripted';\n" +
      "function OnStart(tStart, tDuration) {\n" +
      "  CaptionText['Text'] = greeting + ' ' + TitleObject.Name;\n" +
      "  CaptionText.Start(tStart, tDuration);\n" +
      "}\n" +
      "function OnAbort(tDuration) { CaptionText.Abort(tDuration); }\n" +
      "function OnGetStatus() { return CaptionText.Status; }\n";

    [Fact]
    public void StartHandlerTakesOverPlay()
    {
      TitleProjectMgr mgr;
      TitleObject title = Load(Project(Embedded(Starter)), out mgr);
      Assert.True(title.ScriptPresent);
      Assert.Equal(0, title.ScriptCompileErrorCount);

      title.Start(0, 0);
      Assert.Equal("Scripted Caption", title.Items[0].ScriptWrapper["Text"]);
      Assert.Equal(SLTMRunTimeStatus.SLTM_RT_STATUS_RUNN, title.Status);
      // The script started only the text: the built-in start of every region was skipped.
      Assert.Equal(SLTMRunTimeStatus.eStopped, title.Items[1].IRunTime.Status);
      title.Abort(0);
      Assert.Equal(SLTMRunTimeStatus.SLTM_RT_STATUS_STOP, title.Status);
      mgr.Uninit();
    }

    [Fact]
    public void ScriptPropertiesAreSavedAndReachTheScript()
    {
      TitleProjectMgr mgr;
      TitleObject title = Load(Project(Embedded(Starter, "<Property name=\"greeting\" value=\"Saved\"/>")), out mgr);
      Assert.Equal("Saved", TypeValue(title, "greeting"));

      // The property is changed through TypeDescriptor, as a property grid would do. The next
      // Start yields "Changed Caption", so the property's value replaces the global's initial
      // 'Scripted'.
      System.ComponentModel.TypeDescriptor.GetProperties(title.ScriptPropertyBag)["greeting"].SetValue(title.ScriptPropertyBag, "Changed");
      title.Start(0, 0);
      Assert.Equal("Changed Caption", title.Items[0].ScriptWrapper["Text"]);
      title.Abort(0);

      MemoryStream saved = new MemoryStream();
      title.SaveToStream(saved);
      // The saved stream is UTF-16, so it is read back with Encoding.Unicode.
      string xml = System.Text.Encoding.Unicode.GetString(saved.ToArray());
      Assert.Contains("name=\"greeting\" value=\"Changed\"", xml);
      Assert.Contains("CaptionText.Start(tStart, tDuration);", xml);
      mgr.Uninit();
    }

    static object TypeValue(TitleObject title, string name)
    {
      return System.ComponentModel.TypeDescriptor.GetProperties(title.ScriptPropertyBag)[name].GetValue(title.ScriptPropertyBag);
    }

    [Fact]
    public void CompileErrorIsListedAndRegionsPlayOn()
    {
      TitleProjectMgr mgr;
      TitleObject title = Load(Project(Embedded("function OnStart(a, b) {\n  var x = ;\n}\n")), out mgr);
      Assert.Equal(1, title.ScriptCompileErrorCount);
      // Lines count from 1, and the bad statement is on the source's second line.
      Assert.Equal(2, title.CompileErrors[0].Line);
      Assert.Equal("  var x = ;", title.CompileErrors[0].LineText);

      title.Start(0, 0);
      // With no compiled handler, the regions start themselves.
      Assert.Equal(SLTMRunTimeStatus.eRunning, title.Items[1].IRunTime.Status);
      title.Abort(0);

      Assert.True(title.Compile("function OnStart(a, b) { return false; }"));
      Assert.Equal(0, title.ScriptCompileErrorCount);
      mgr.Uninit();
    }

    [Fact]
    public void FailingHandlerLeavesPlayToTheRegions()
    {
      TitleProjectMgr mgr;
      // This compiles but fails when run, since no element has that name. Start then falls back to
      // the regions.
      TitleObject title = Load(Project(Embedded("function OnStart(a, b) { NoSuchElement.Start(a, b); }")), out mgr);
      Assert.Equal(0, title.ScriptCompileErrorCount);
      title.Start(0, 0);
      Assert.Equal(SLTMRunTimeStatus.eRunning, title.Items[0].IRunTime.Status);
      title.Abort(0);
      mgr.Uninit();
    }

    [Fact]
    public void FileBasedScriptIsReadFromItsFile()
    {
      string file = Path.Combine(Path.GetTempPath(), "Scripting.Tests.Start.js");
      File.WriteAllText(file, "function OnStart(a, b) { CaptionText['Text'] = 'From file'; return false; }");
      TitleProjectMgr mgr;
      // The file attribute carries the script's full path, and the project holds no Source of its
      // own.
      TitleObject title = Load(Project("<Script file=\"" + file + "\" readOnly=\"true\"/>"), out mgr);
      Assert.True(title.ScriptCode.FileBased);
      title.Start(0, 0);
      Assert.Equal("From file", title.Items[0].ScriptWrapper["Text"]);
      // The handler returned false: the regions start as well.
      Assert.Equal(SLTMRunTimeStatus.eRunning, title.Items[1].IRunTime.Status);
      title.Abort(0);
      mgr.Uninit();
    }
  }
}
