/*
 * Drives the script wizard along its from-a-file route on a title that starts with no script,
 * clicking the same controls a user would, then checks where the script ended up. Page and Button
 * find controls among the wizard's direct children by exact type or by caption, and Title loads
 * the title the wizard works on. The theory runs twice: once using the source file in place and
 * once copying it beside the project.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BririNix.ScriptWizard;
using ExtendedInterface.Windows.Forms;
using SLTMTitleRunTime;
using TitleEditorCS.Tests;
using Xunit;

namespace Scripting.Tests
{
  /// <summary>The script wizard's routes from an existing file, clicked through as a user does (from a template: ScriptEditorJobs).</summary>
  public class WizardJobs
  {
    static T Page<T>(ScriptWizardForm wizard) where T : Control
    {
      // The exact type match keeps a page that derives from T from also matching; Single fails the
      // test if the page is missing or doubled.
      return wizard.Controls.OfType<T>().Single(p => p.GetType() == typeof(T));
    }

    static Button Button(ScriptWizardForm wizard, string text)
    {
      // A CommandLink is a Button too, so command links are excluded in case one shares the
      // caption.
      return wizard.Controls.OfType<Button>().Single(b => !(b is CommandLink) && b.Text == text);
    }

    static TitleObject Title(out TitleProjectMgr mgr)
    {
      TitleObject title = RunTimeScripts.Load(RunTimeScripts.Project(""), out mgr);
      // The wizard must start with no script, so that the script checked at the end can only come
      // from this run.
      Assert.False(title.ScriptPresent);
      return title;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FileBasedFromExistingFile(bool inplace)
    {
      string dir = Path.Combine(Path.GetTempPath(), "Scripting.Tests");
      string source = Path.Combine(dir, "Source.js"), copy = Path.Combine(dir, "Caption.js");
      Directory.CreateDirectory(dir);
      File.WriteAllText(source, "function OnStart(a, b) { return false; }");
      // Removing a copy left by an earlier run lets the File.Exists check below speak for this run
      // alone.
      File.Delete(copy);
      TitleProjectMgr mgr;
      TitleObject title = Title(out mgr);
      using (ScriptWizardForm wizard = new ScriptWizardForm(title, true, dir))
      {
        wizard.Show();
        ((CommandLink)Page<SourcePage>(wizard).Controls["commandFromFile"]).PerformClick();
        FileFromFilePage page = Page<FileFromFilePage>(wizard);
        // The wizard's private _page field must hold the from-file page, which shows the command
        // link really moved the wizard on.
        Assert.Same(page, Ui.Get(wizard, "_page"));
        page.Controls.OfType<TextBox>().Single(t => t.Name == "textBoxSourceFile").Text = source;
        page.Controls.OfType<CheckBox>().Single(c => c.Name == "checkBoxInplace").Checked = inplace;
        Button(wizard, "&Next >").PerformClick();
        Button(wizard, "&Finish").PerformClick();
      }
      Assert.Equal(inplace ? source : copy, title.ScriptCode.FileName);
      // In place, no copy is written; otherwise Caption.js appears in the folder handed to the
      // wizard.
      Assert.Equal(inplace, !File.Exists(copy));
      Assert.Equal("function OnStart(a, b) { return false; }", title.ScriptCode.Source);
      mgr.Uninit();
    }
  }
}
