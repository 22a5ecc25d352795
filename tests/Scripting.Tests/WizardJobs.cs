using System.IO;
using System.Linq;
using System.Windows.Forms;
using BririNix.ScriptWizard;
using ExtendedInterface.Windows.Forms;
using SLTMTitleRunTime;
using Xunit;

namespace Scripting.Tests
{
  /// <summary>The script wizard's routes, clicked through as a user does.</summary>
  public class WizardJobs
  {
    static T Page<T>(ScriptWizardForm wizard) where T : Control
    {
      return wizard.Controls.OfType<T>().Single(p => p.GetType() == typeof(T));
    }

    static Button Button(ScriptWizardForm wizard, string text)
    {
      return wizard.Controls.OfType<Button>().Single(b => !(b is CommandLink) && b.Text == text);
    }

    static TitleObject Title(out TitleProjectMgr mgr)
    {
      TitleObject title = RunTimeScripts.Load(RunTimeScripts.Project(""), out mgr);
      Assert.False(title.ScriptPresent);
      return title;
    }

    [Fact]
    public void EmbeddedFromTemplate()
    {
      TitleProjectMgr mgr;
      TitleObject title = Title(out mgr);
      using (ScriptWizardForm wizard = new ScriptWizardForm(title, false, null))
      {
        wizard.Show();
        Assert.True(wizard.CurrentPage is SourcePage);
        ((CommandLink)Page<SourcePage>(wizard).Controls["commandFromTemplate"]).PerformClick();
        Assert.True(wizard.CurrentPage is EmbeddedFromTemplatePage);
        wizard.Controls.OfType<EmbeddedFromTemplatePage>().First().Controls.OfType<ListBox>().Single().SelectedIndex = 1;
        Button(wizard, "&Next >").PerformClick();
        Assert.True(wizard.CurrentPage is FinishPage);
        Button(wizard, "&Finish").PerformClick();
      }
      Assert.True(title.ScriptPresent);
      Assert.False(title.ScriptCode.FileBased);
      Assert.Contains("startCount++", title.ScriptCode.Source);
      Assert.Equal(0, title.ScriptCompileErrorCount);
      Assert.Equal(2, title.ScriptPropertyBag.Properties.Count);
      mgr.Uninit();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FileBasedFromExistingFile(bool inplace)
    {
      string dir = Path.Combine(Path.GetTempPath(), "Scripting.Tests");
      string source = Path.Combine(dir, "Source.js"), copy = Path.Combine(dir, "Caption.js");
      File.WriteAllText(source, "function OnStart(a, b) { return false; }");
      File.Delete(copy);
      TitleProjectMgr mgr;
      TitleObject title = Title(out mgr);
      using (ScriptWizardForm wizard = new ScriptWizardForm(title, true, dir))
      {
        wizard.Show();
        ((CommandLink)Page<SourcePage>(wizard).Controls["commandFromFile"]).PerformClick();
        FileFromFilePage page = Page<FileFromFilePage>(wizard);
        Assert.Same(page, wizard.CurrentPage);
        page.Controls.OfType<TextBox>().Single(t => t.Name == "textBoxSourceFile").Text = source;
        page.Controls.OfType<CheckBox>().Single(c => c.Name == "checkBoxInplace").Checked = inplace;
        Button(wizard, "&Next >").PerformClick();
        Button(wizard, "&Finish").PerformClick();
      }
      Assert.Equal(inplace ? source : copy, title.ScriptCode.FileName);
      Assert.Equal(inplace, !File.Exists(copy));
      Assert.Equal("function OnStart(a, b) { return false; }", title.ScriptCode.Source);
      mgr.Uninit();
    }
  }
}
