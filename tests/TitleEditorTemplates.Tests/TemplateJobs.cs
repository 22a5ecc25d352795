/*
 * Runs object-template export and import through MainForm's own handlers. Caption builds a
 * one-region object and selects it in the tree. Export opens the export wizard with the tree's
 * handler inside a ModalAnswer, which passes the wizard to the test's steps and cancels it if it
 * is still shown. Import goes through the project's private ImportTemplateFromFile method. The
 * tests cover a plain object, a script with its info (which Config keeps for later), a refused
 * certificate together with the overwrite prompt, and a file that is not a template.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExtendedInterface.Windows.Forms;
using PritaRo;
using PritaRo.Scripting;
using PritaRo.TitleProperties;
using TitleEditorCS;
using TitleEditorCS.ExportTemplateWizard;
using TitleEditorCS.Tests;
using Xunit;

namespace TitleEditorTemplates.Tests
{
  /// <summary>Object templates: the export wizard from the tree as MainForm opens it, and the import into a project.</summary>
  public class TemplateJobs
  {
    /// <summary>
    /// The same element id as in the preview tests, so CreateRegion makes a text region that has a
    /// Text spec.
    /// </summary>
    static readonly Guid TextElement = new Guid("7B1C4A8E-2F36-4D59-9E0A-C3B5D1F28A64");
    /// <summary>
    /// A small script whose source must come back unchanged after export and import.
    /// </summary>
    const string Script = "var Speed = 2;\nfunction OnGetLoopped() { return true; }";

    readonly string _dir;

    /// <summary>
    /// Each test gets a folder from ResetSettings, and its .tot files and certificate are written
    /// there.
    /// </summary>
    public TemplateJobs() { _dir = Ui.ResetSettings(); }

    /// <summary>A project whose object "Caption" holds one text region, selected in the tree.</summary>
    static TitleObjectDesign Caption(MainForm form)
    {
      TitleProjectDesign project = form.Project;
      // A new form's project holds one object at Items[0]; after CreateRegion, that object's
      // Items[0] is the text region.
      TitleObjectDesign title = (TitleObjectDesign)project.Items[0];
      title.Name = "Caption";
      project.RegionGuid = TextElement;
      project.CreateRegion(new Rectangle(64, 48, 200, 80));
      Ui.Spec((TitleRegionBase)title.Items[0], "Text").Value = "Hello";
      ((TreeForm)Ui.Get(form, "treeForm")).TreeView.SelectedNodes = new ArrayList { title.TreeNode };
      // Returned after its tree node is selected, which is the state in which the tests run the
      // tree's export command.
      return title;
    }

    static T Find<T>(Control page, string name) where T : Control
    {
      // Searches the whole control tree under the page. Single throws if the name is missing or
      // appears twice, so a renamed control fails the test at once.
      return (T)page.Controls.Find(name, true).Single();
    }

    static Button Button(WizardForm wizard, string name) { return (Button)Ui.Get(wizard, name); }

    static Control Page(WizardForm wizard) { return (Control)Ui.Get(wizard, "_page"); }

    /// <summary>Runs the tree's export command; <paramref name="steps"/> works the wizard it shows, which is then closed.</summary>
    static void Export(MainForm form, Action<ExportTemplateWizard> steps)
    {
      // ModalAnswer's callback receives the wizard that the click opens. The steps run there, and
      // a wizard still shown afterwards is cancelled so the modal call returns and the click can
      // finish.
      using (new ModalAnswer(wizard =>
      {
        steps((ExportTemplateWizard)wizard);
        // IsDisposed is checked first because Finish may already have closed and disposed the
        // wizard.
        if (!wizard.IsDisposed && wizard.Visible) wizard.DialogResult = DialogResult.Cancel;
      }))
        Ui.Click(form, "treeForm_ExportObjectTemplateHandler");
    }

    [Fact]
    public void AnObjectWithoutAScriptIsExportedAndImportedIntoAnotherProject()
    {
      string file = Path.Combine(_dir, "Caption.tot");
      using (MainForm form = Ui.NewForm())
      {
        Caption(form);
        Export(form, wizard =>
        {
          Find<TextBox>(Page(wizard), "tbFileName").Text = file;
          // With no script, the encryption box is hidden and Next goes straight to the finish
          // page, skipping the info page.
          Assert.False(Find<CheckBox>(Page(wizard), "cbEncrypted").Visible);
          Button(wizard, "m_nextButton").PerformClick();
          Assert.IsType<ExportTemplateFinishPage>(Page(wizard));
          Button(wizard, "m_finishButton").PerformClick();
        });
        // The written file contains a "<Regions" element.
        Assert.Contains("<Regions", File.ReadAllText(file));

        // "No" answers the question the New command asks about the current project, leaving an
        // empty project to import into.
        using (new ModalAnswer(DialogResult.No))
          Ui.Click(form, "newMenuItem_Click");
        TitleProjectDesign project = form.Project;
        Assert.True((bool)Ui.Call(project, "ImportTemplateFromFile", file));
        // Single requires the import to leave exactly one object in the project.
        TitleObjectBase imported = project.Items.Cast<TitleObjectBase>().Single();
        Assert.Equal("Caption", imported.Name);
        TitleRegion region = (TitleRegion)imported.Items.Cast<TitleRegionBase>().Single();
        Assert.Equal(new Rectangle(64, 48, 200, 80), region.Rect);
        Assert.Equal("Hello", Ui.Spec(region, "Text").Value);
        Assert.False(imported.ScriptPresent);
      }
    }

    [Fact]
    public void AnUnencryptedScriptGoesWithItsScriptInfoAndConfigKeepsTheInfo()
    {
      string file = Path.Combine(_dir, "Scripted.tot");
      using (MainForm form = Ui.NewForm())
      {
        // With a script present, the wizard shows the info page between the file page and the
        // finish page.
        Caption(form).CreateScript(new ScriptCode(Script, "", false, false));
        Export(form, wizard =>
        {
          Find<TextBox>(Page(wizard), "tbFileName").Text = file;
          Button(wizard, "m_nextButton").PerformClick();
          // The info page's property grid edits the script info. ScriptName starts as the object's
          // name, and values set through the descriptors reach the exported file, as the import
          // checks below confirm.
          Control page = Assert.IsType<ExportTemplateInfoUser>(Page(wizard));
          object info = Find<PropertyGrid>(page, "propertyGridCert").SelectedObject;
          PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(info);
          Assert.Equal("Caption", properties["ScriptName"].GetValue(info));
          properties["Version"].SetValue(info, "1.2.0.0");
          properties["Developer"].SetValue(info, "Studio");
          Button(wizard, "m_nextButton").PerformClick();
          Assert.Contains(file, Find<Label>(Page(wizard), "labelFinishText").Text);
          Button(wizard, "m_finishButton").PerformClick();
        });
        Config.Instance.Save();   // kept in the settings for the next export
        // Reload rereads the settings, so the assertions read what Save stored.
        Config.Reload();
        Assert.Equal("Studio", Config.Instance.ScriptInfo.Developer);
        Assert.Equal("1.2.0.0", Config.Instance.ScriptInfo.Version);

        using (new ModalAnswer(DialogResult.No))
          Ui.Click(form, "newMenuItem_Click");
        Assert.True((bool)Ui.Call(form.Project, "ImportTemplateFromFile", file));
        TitleObjectBase imported = form.Project.Items.Cast<TitleObjectBase>().Single();
        Assert.True(imported.ScriptPresent);
        // Without encryption the script travels as plain text: IsEncryptedScript is false and
        // Source matches Script exactly.
        Assert.False(imported.IsEncryptedScript);
        Assert.Equal(Script, imported.ScriptCode.Source);
        Assert.Equal("Caption", imported.ScriptCodeInfo.ScriptCert.ScriptName);
        Assert.Equal("1.2.0.0", imported.ScriptCodeInfo.ScriptCert.Version);
        Assert.Equal("Studio", imported.ScriptCodeInfo.ScriptCert.Developer);
      }
    }

    [Fact]
    public void ACertificateTheRootKeyCantOpenIsRefusedAndAnExistingFileAsksFirst()
    {
      string file = Path.Combine(_dir, "Existing.tot"), certificate = Path.Combine(_dir, "developer.cer");
      File.WriteAllText(file, "old");
      File.WriteAllText(certificate, "<RenroNorFullCert><Pub>AAAA</Pub><FullKey>AAAA</FullKey><RootName>AAAA</RootName></RenroNorFullCert>");
      using (MainForm form = Ui.NewForm())
      {
        Caption(form).CreateScript(new ScriptCode(Script, "", false, false));
        Export(form, wizard =>
        {
          Control page = Page(wizard);
          Button next = Button(wizard, "m_nextButton");
          Find<TextBox>(page, "tbFileName").Text = file;
          Find<CheckBox>(page, "cbEncrypted").Checked = true;
          TextBox certificateBox = Find<TextBox>(page, "tbCertificateFile");
          certificateBox.Text = certificate;
          // A certificate the root key can't open puts an error on the certificate box, keeps Next
          // disabled and leaves FullCertificate null.
          Assert.NotEmpty(((ErrorProvider)Ui.Get(page, "errorProvider1")).GetError(certificateBox));
          Assert.False(next.Enabled);
          Assert.Null(wizard.FullCertificate);

          // Once encryption is unchecked the certificate is no longer needed, so Next goes on to
          // the overwrite check.
          Find<CheckBox>(page, "cbEncrypted").Checked = false;
          using (var answer = new ModalAnswer(DialogResult.No))
          {
            next.PerformClick();
            // answer.All gathers the text of the dialogs shown. The overwrite question contains
            // "Replace", and answering No keeps the wizard on the same page.
            Assert.Contains("Replace", answer.All);
          }
          Assert.Same(page, Page(wizard));
          // Answering Yes allows the file to be replaced, and the wizard moves on to the info
          // page.
          using (new ModalAnswer(DialogResult.Yes))
            next.PerformClick();
          Assert.IsType<ExportTemplateInfoUser>(Page(wizard));
        });
        // The file still holds "old" because the wizard is cancelled before Finish, so nothing is
        // written.
        Assert.Equal("old", File.ReadAllText(file));
      }
    }

    [Fact]
    public void AFileThatIsNotATemplateIsRefusedWithItsError()
    {
      string file = Path.Combine(_dir, "NotATemplate.tot");
      // A project document rather than a template: the import returns false, shows its error in a
      // message box answered with OK, and adds no object.
      File.WriteAllText(file, "<TitleProject count=\"0\"/>");
      using (MainForm form = Ui.NewForm())
      using (var answer = new ModalAnswer(DialogResult.OK))
      {
        Assert.False((bool)Ui.Call(form.Project, "ImportTemplateFromFile", file));
        Assert.Contains("improperly formatted", answer.All);
        Assert.Single(form.Project.Items);
      }
    }
  }
}
