/*
 * Checks that a SetsFile tree of attributes and folders is written to Settings.xml and read back,
 * that a missing file gives an Error while the defaults stay in place, and that attributes
 * normalize or limit text set on them.
 */
using System;
using System.IO;
using Common;
using ElnoLia;
using Xunit;

namespace Common.Tests
{
  public class SettingsTests
  {
    // The tree MainSettings builds below its window parts: Settings' values and the folder list.
    class Sets : SetsFile
    {
      public AttrString TypesIn, TypeOut;
      public AttrBool StartInTray;
      public AttrDateTime LastScan;
      public FoldersSettings Folders;
      /// <summary>
      /// Folder is set after the base constructor, and SaveSettings and LoadSettings work from it.
      /// </summary>
      public Sets(string folder) : base("unused")
      {
        Folder = folder;
        // Each attribute is registered under the "Settings" element together with its default
        // value.
        Elem settings = new Elem(this, "Settings");
        TypesIn = new AttrString(settings, "TypesIn", "");
        TypeOut = new AttrString(settings, "TypeOut", "sldv");
        StartInTray = new AttrBool(settings, "StartInTray", false);
        LastScan = new AttrDateTime(settings, "LastScan", DateTime.MinValue);
        Folders = new FoldersSettings(this, "Folders");
      }
    }

    [Fact]
    public void SettingsAreSavedToSettingsXmlAndLoadedBack()
    {
      // The path ends with a separator because the test appends "Settings.xml" directly. The
      // folder is not created here, so the File.Exists check below also shows that saving creates
      // it.
      string dir = Path.Combine(Path.GetTempPath(), "CommonTests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
      var saved = new Sets(dir);
      saved.TypesIn.Val = "dvsd,DV25";
      saved.StartInTray.Val = true;
      // The 500 ms part checks that milliseconds survive the round trip.
      saved.LastScan.Val = new DateTime(2024, 5, 6, 7, 8, 9, 500);
      new FolderSettings("/videos/a", true).SetParent(saved.Folders, FolderSettings.FName);
      new FolderSettings("/videos/b", false).SetParent(saved.Folders, FolderSettings.FName);
      saved.SaveSettings();
      Assert.Null(saved.Error);
      Assert.True(File.Exists(dir + "Settings.xml"));

      // A fresh tree starts from the defaults, so TypeOut reads back "sldv" because the saved tree
      // never changed it.
      var loaded = new Sets(dir);
      loaded.LoadSettings();
      Assert.Null(loaded.Error);
      Assert.Equal("dvsd,DV25", loaded.TypesIn.Val);
      Assert.Equal("sldv", loaded.TypeOut.Val);
      Assert.True(loaded.StartInTray.Val);
      Assert.Equal(saved.LastScan.Val, loaded.LastScan.Val);
      // Folders are rebuilt from the XML in saved order, each with its Recursive flag.
      Assert.Equal(2, loaded.Folders.Count);
      Assert.Equal("/videos/a", loaded.Folders[0].ShowPath);
      Assert.True(loaded.Folders[0].Recursive.Val);
      Assert.False(loaded.Folders[1].Recursive.Val);

      var missing = new Sets(dir + "none" + Path.DirectorySeparatorChar);
      // A file that can't be read sets Error instead of throwing, and the defaults remain.
      missing.LoadSettings();
      Assert.NotNull(missing.Error);
      Assert.Equal("sldv", missing.TypeOut.Val);
      Directory.Delete(dir, true);
    }

    [Fact]
    public void AttributeTextIsNormalizedAndLimited()
    {
      // An element with no parent is enough to test attributes alone.
      var elem = new Elem(null, "E");
      var range = new AttrIntRange(elem, "R", 50, 1, 100);
      var select = new AttrStringSelect(elem, "S", "b", new[] { "a", "b" });
      var flag = new AttrBool(elem, "B", true);
      Assert.Equal(50, range.Val);
      // 250 is outside 1..100 and is clamped to the upper limit, 100.
      range.Value = "250";
      Assert.Equal("100", range.Value);
      // A value not in the list gives the first entry, "a", not the default "b".
      select.Value = "c";
      Assert.Equal("a", select.Val);
      // "yes" is not accepted as true; the text normalizes to "False".
      flag.Value = "yes";
      Assert.Equal("False", flag.Value);
    }
  }
}
