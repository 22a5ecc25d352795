/*
 * Checks the title model's property specs on a loaded project. Values of each kind are set and
 * read back, survive a save and reload, and values out of range are refused without changing the
 * spec. A third test loads with a z-order base and checks how bases and element z-orders are
 * handed out and kept apart. Specs are looked up by name in a region's PropertyBag, and every test
 * ends with Uninit.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using LogotypeLib;
using PritaRo;
using PritaRo.TitleProperties;
using SLTMTitleRunTime;
using Xunit;

namespace SLTMTitleRunTime.Tests
{
  /// <summary>The title model's rules under the runtime: property specs, save and load, z-order.</summary>
  public class ModelRules
  {
    static TitlePropertySpec Spec(TitleRegionBase region, string name)
    {
      return (TitlePropertySpec)region.PropertyBag.Properties[region.PropertyBag.Properties.IndexOf(name)];
    }

    /// <summary>
    /// Each entry holds a region index, a property name and a value. There is one property of each
    /// value kind; the last is on region 1, the picture region, and the rest are on the text
    /// region.
    /// </summary>
    static readonly object[][] Values =
    {
      new object[] { 0, "Text", "Changed text" },
      new object[] { 0, "FontSize", 36.5 },
      new object[] { 0, "Color", Color.FromArgb(255, 10, 20, 30) },
      new object[] { 0, "Position", new Rectangle(10, 20, 300, 40) },
      new object[] { 0, "Offset", new Point(3, 4) },
      new object[] { 0, "Shadow", new Size(5, 6) },
      new object[] { 1, "Opacity", 128 },
    };

    [Fact]
    public void EachKindReadsBackAsSetAndSurvivesSaveAndLoad()
    {
      TitleProjectMgr mgr = Projects.Load(Projects.Project());
      TitleObject caption = Projects.Title(mgr, 0);
      foreach (object[] v in Values)
      {
        Spec(caption.Items[(int)v[0]], (string)v[1]).Value = v[2];
        Assert.Equal(v[2], Spec(caption.Items[(int)v[0]], (string)v[1]).Value);
      }
      Spec(caption.Items[0], "Align").Value = "Right";
      string logo = Path.Combine(Projects.Dir, "Logo.png");
      // An absolute FileName is saved as the bare name Logo.png, as the XML check shows. After
      // reload it resolves back to the full path beside Saved.tpj.
      Spec(caption.Items[1], "FileName").Value = logo;

      string saved = Path.Combine(Projects.Dir, "Saved.tpj");
      using (FileStream file = File.Create(saved))
        mgr.SaveToStream(file, false, saved);
      mgr.Uninit();

      // The same manager is loaded again after Uninit, now from the saved file.
      mgr.Init(saved, 0);
      caption = Projects.Title(mgr, 0);
      foreach (object[] v in Values)
        Assert.Equal(v[2], Spec(caption.Items[(int)v[0]], (string)v[1]).Value);
      Assert.Equal("Right", Spec(caption.Items[0], "Align").Value.ToString());
      Assert.Equal(logo, Spec(caption.Items[1], "FileName").Value);
      Assert.Contains("<FileName value=\"Logo.png\" />", File.ReadAllText(saved));
      mgr.Uninit();
    }

    [Theory]
    [InlineData(1, "Opacity", 256)]
    [InlineData(0, "FontSize", 0.5)]
    [InlineData(0, "Align", "Justify")]
    public void ValueOutOfRangeIsRefused(int region, string name, object value)
    {
      TitleProjectMgr mgr = Projects.Load(Projects.Project());
      TitlePropertySpec spec = Spec(Projects.Title(mgr, 0).Items[region], name);
      object before = spec.Value;
      Assert.Throws<SLArgumentOutOfRangeException>(() => spec.Value = value);
      // A refused value leaves the earlier one in place.
      Assert.Equal(before, spec.Value);
      mgr.Uninit();
    }

    [Fact]
    public void ZOrdersAreUniqueAndCountFromTheBase()
    {
      TitleProjectMgr mgr = new TitleProjectMgr();
      mgr.SuppressWarningBoxes(true, false);
      Guid board = new Guid("DD02FC80-7D6E-440B-BF32-1A29774DDC1A");
      ((ISLTMTitleRunTimeMgr4)mgr).Init(Projects.Write("Test.tpj", Projects.Project()), 0, ref board, 1000);
      TitleObject caption = Projects.Title(mgr, 0), clock = Projects.Title(mgr, 1);
      // With base 1000 the two objects get 1000 and 1100. The element values 1001 for caption item
      // 0 and 1102 for clock item 1 fit the object's base plus the element's index plus one.
      Assert.Equal(1000, caption.ZOrderBaseReal);
      Assert.Equal(1100, clock.ZOrderBaseReal);
      // The z-orders given to the elements on Init; their own ZOrder stays as the project set it (0: automatic).
      FieldInfo given = typeof(TitleElements.TitleElement).GetField("_runZOrder", BindingFlags.NonPublic | BindingFlags.Instance);
      Assert.Equal(1001, given.GetValue(caption.Items[0].Design));
      Assert.Equal(1102, given.GetValue(clock.Items[1].Design));
      Assert.Equal(0, caption.Items[0].Design.zOrder);

      clock.ZOrderBase = 300;
      // With bases 100 apart, clock at 300 reaches up to 399. So 340 is refused for the caption,
      // while 400 is accepted.
      Assert.Throws<SLArgumentException>(() => caption.ZOrderBase = 340);
      caption.ZOrderBase = 400;
      Assert.Equal(400, caption.ZOrderBase);

      Spec(caption.Items[0], "ZOrder").Value = 7;
      // While the caption's element holds z-order 7, no clock element may take it. Setting the
      // caption's back to 0 frees 7 for the clock.
      Assert.Throws<SLArgumentException>(() => Spec(clock.Items[0], "ZOrder").Value = 7);
      Spec(caption.Items[0], "ZOrder").Value = 0;
      Spec(clock.Items[0], "ZOrder").Value = 7;
      Assert.Equal(7, clock.Items[0].Design.zOrder);
      mgr.Uninit();
    }
  }
}
