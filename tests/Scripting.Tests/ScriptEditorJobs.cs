/*
 * Drives the editor's MainForm across its script jobs: creating a script with the tree's button
 * and wizard, the script IDE and its compile errors, preview, the property grid, undo and redo,
 * template export and update, saving and reloading, and the enable setting. NewObject builds a
 * project whose single object holds a text element. CreateScript presses the tree's button with
 * the question and wizard answered by ModalAnswer. xUnit makes a new instance for each test, so
 * the constructor's settings reset and ScriptEnable value of 1 come before every test.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ExtendedInterface.Windows.Forms;
using Microsoft.Win32;
using PritaRo.Scripting;
using TitleEditorCS;
using TitleEditorCS.Scripting;
using TitleEditorCS.Tests;
using Xunit;

namespace Scripting.Tests
{
  /// <summary>The script jobs of the editor, through MainForm as Program.Main starts it.</summary>
  public class ScriptEditorJobs
  {
    static readonly Guid TextElement = new Guid("7B1C4A8E-2F36-4D59-9E0A-C3B5D1F28A64");

    public ScriptEditorJobs()
    {
      Ui.ResetSettings();
      ScriptEnable(1);
      PritaRo.WarningBox.Suppress = false;     // the runtime's tests suppress message boxes as its host does
    }

    static void ScriptEnable(int value)
    {
      // CreateSubKey opens the key or creates it, and the value is set under LocalMachine.
      Registry.LocalMachine.CreateSubKey("SOFTWARE\\BelnoTia\\FDTitle").SetValue("ScriptEnable", value);
    }

    static void Press(Form wizard, string text)
    {
      // Single throws unless exactly one enabled button carries the text, so a wizard step reached
      // in the wrong state fails the test.
      wizard.Controls.OfType<Button>().Single(b => b.Text == text && b.Enabled).PerformClick();
    }

    /// <summary>A new project whose object has a text element; the object is selected in the tree.</summary>
    static TitleObjectDesign NewObject(MainForm form, out TitleRegion region)
    {
      TitleProjectDesign project = form.Project;
      // The element type is set before CreateRegion. The new element goes into the first object,
      // whose tree node is then selected before pending messages are handled.
      project.RegionGuid = TextElement;
      project.CreateRegion(new Rectangle(64, 48, 320, 80));
      region = (TitleRegion)project.SelectedRegions[0];
      TitleObjectDesign title = (TitleObjectDesign)project.Items[0];
      project.OnSelChanged(title.TreeNode);
      Application.DoEvents();
      return title;
    }

    /// <summary>The tree's Create Script button: the question (Yes: file-based), then the wizard's steps.</summary>
    static void CreateScript(MainForm form, DialogResult fileBased, Action<Form> wizardSteps)
    {
      var button = (ToolStripButton)Ui.Get(Ui.Get(form, "treeForm"), "createScriptToolStripButton");
      // UpdateUI is called first so the button reflects the current selection. Left must be zero
      // once the button's click returns.
      Ui.Call(Ui.Get(form, "treeForm"), "UpdateUI");
      Assert.True(button.Available && button.Enabled);
      using (var steps = new ModalAnswer(question => question.DialogResult = fileBased, wizardSteps))
      {
        button.PerformClick();
        Assert.Equal(0, steps.Left);
      }
    }

    /// <summary>An embedded script from the second template (start and stop).</summary>
    static void FromTemplate(Form wizard)
    {
      ((CommandLink)wizard.Controls.Find("commandFromTemplate", true).Single()).PerformClick();
      // Index 1 is the second template. Find with false searches only the wizard's direct
      // children.
      wizard.Controls.Find("EmbeddedFromTemplatePage", false).Single().Controls.OfType<ListBox>().Single().SelectedIndex = 1;
      Press(wizard, "&Next >");
      Press(wizard, "&Finish");
    }

    /// <summary>A file-based script from the first template, in the folder the template page offers.</summary>
    static void FileFromTemplate(Form wizard)
    {
      ((CommandLink)wizard.Controls.Find("commandFromTemplate", true).Single()).PerformClick();
      Press(wizard, "&Next >");     // the template page, with the project's folder and the object's name
      Press(wizard, "&Finish");
    }

    /// <summary>A main window whose object has a text element and an embedded script of the second template.</summary>
    static MainForm FormWithScript(out TitleObjectDesign title, out TitleRegion region)
    {
      MainForm form = Ui.NewForm();
      title = NewObject(form, out region);
      CreateScript(form, DialogResult.No, FromTemplate);
      return form;
    }

    static ScriptIDEForm Ide(MainForm form)
    {
      var container = (ScriptIDEsContainer)Ui.Get(form, "scriptIDEsContainer");
      // The container's first control is a tab control with one page per open IDE, and Single
      // asserts there is exactly one.
      return (ScriptIDEForm)((TabControl)container.Controls[0]).TabPages.Cast<TabPage>().Single().Controls[0];
    }

    static TextBox Source(ScriptIDEForm ide)
    {
      return (TextBox)Ui.Get(ide, "textBoxSource");
    }

    [Fact]
    public void CreateScriptWithTheWizardOpensItsIde()
    {
      using (MainForm form = Ui.NewForm())
      {
        TitleRegion region;
        TitleObjectDesign title = NewObject(form, out region);
        Assert.False(form.Project.IsObjectSelAndScriptPresent());
        CreateScript(form, DialogResult.No, FromTemplate);

        Assert.True(title.ScriptPresent);
        Assert.False(title.ScriptCode.FileBased);
        Assert.Contains("startCount++", title.ScriptCode.Source);
        Assert.True(form.Project.IsObjectSelAndScriptPresent());
        var container = (ScriptIDEsContainer)Ui.Get(form, "scriptIDEsContainer");
        Assert.Equal(1, container.IdeCount);
        Assert.True(container.Visible);
        Assert.Same(title, Ide(form).Host);
        Assert.Contains("startCount++", Source(Ide(form)).Text);
      }
    }

    [Fact]
    public void CompileListsAnErrorThatLeadsToItsLine()
    {
      TitleRegion region;
      TitleObjectDesign title;
      using (MainForm form = FormWithScript(out title, out region))
      {
        ScriptIDEForm ide = Ide(form);
        TextBox source = Source(ide);
        // The text box holds CRLF lines, and the stored source comes back with LF only.
        source.Text = "var a = 1;\r\nvar b = ;\r\n";
        Assert.False(ide.Compile());
        Assert.Equal(1, title.ScriptCompileErrorCount);

        object output = Ui.Get(Ui.Get(form, "scriptIDEsContainer"), "output");
        var list = (ListBox)Ui.Get(output, "listBox1");
        Assert.Contains("(Line:2 ", list.Items.Cast<object>().Single().ToString());
        list.SelectedIndex = 0;
        Ui.Call(output, "listBox1_DoubleClick", list, EventArgs.Empty);
        Assert.Equal(source.Text.IndexOf("var b = ;") + 8, source.SelectionStart);

        source.Text = "var a = 1;\r\nvar b = 2;\r\n";
        Assert.True(ide.Compile());
        // A clean compile empties the error list.
        Assert.Empty(list.Items);
        Assert.Equal(0, title.ScriptCompileErrorCount);
        Assert.Equal("var a = 1;\nvar b = 2;\n", title.ScriptCode.Source);
      }
    }

    [Fact]
    public void PreviewRunsTheStartHandler()
    {
      TitleRegion region;
      TitleObjectDesign title;
      using (MainForm form = FormWithScript(out title, out region))
      {
        // The script reaches the element through the element's name.
        Source(Ide(form)).Text = "function OnStart(tStart, tDuration) {\r\n  " + region.Name + "['Text'] = 'Scripted';\r\n}\r\n";
        Assert.True(Ide(form).Compile());

        // The screen's preview command: each object starts, here by its script alone.
        Ui.Click(form, "previewMenuItem_Click");
        // The menu item toggles preview. Messages are pumped for up to 10 s until the handler's
        // text shows. The second click, in finally, ends preview even when the assert fails.
        try
        {
          for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end && (string)region.ScriptWrapper["Text"] != "Scripted"; )
            Application.DoEvents();
          Assert.Equal("Scripted", region.ScriptWrapper["Text"]);
        }
        finally
        {
          Ui.Click(form, "previewMenuItem_Click");
        }
      }
    }

    [Fact]
    public void ScriptPropertiesInTheGridAndUndoWithTheIdeOpen()
    {
      TitleRegion region;
      TitleObjectDesign title;
      using (MainForm form = FormWithScript(out title, out region))
      {
        Ui.Idle(form);
        // After each undo and redo the object is read again from Items[0]. The open IDE's Host
        // must be that same instance, so the IDE follows the object the project now holds.
        object wrapper = title.propertyWrapper;     // what the grid shows for the object
        var bag = (ScriptPropertyBag)TypeDescriptor.GetProperties(wrapper)["ScriptProperties"].GetValue(wrapper);
        PropertyDescriptor enabled = TypeDescriptor.GetProperties(bag)["enabled"];
        Assert.Equal(true, enabled.GetValue(bag));
        enabled.SetValue(bag, false);
        Ui.Idle(form);

        form.Project.OnUnDo();
        var undone = (TitleObjectDesign)form.Project.Items[0];
        Assert.Equal(true, TypeDescriptor.GetProperties(undone.ScriptPropertyBag)["enabled"].GetValue(undone.ScriptPropertyBag));
        Assert.Same(undone, Ide(form).Host);
        form.Project.OnReDo();
        var redone = (TitleObjectDesign)form.Project.Items[0];
        Assert.Equal(false, TypeDescriptor.GetProperties(redone.ScriptPropertyBag)["enabled"].GetValue(redone.ScriptPropertyBag));
        Assert.Same(redone, Ide(form).Host);
      }
    }

    [Fact]
    public void TheGridShowsTheScriptCategoryOfAScriptedObject()
    {
      TitleRegion region;
      TitleObjectDesign title;
      using (MainForm form = FormWithScript(out title, out region))
      {
        ((TreeForm)Ui.Get(form, "treeForm")).TreeView.SelectedNodes = new System.Collections.ArrayList { title.TreeNode };
        // The selection is set on the tree, and then its after-select handler is called directly
        // with null arguments.
        Ui.Call(form.Project, "_treeView_AfterSelect", null, null);     // the object picked in the tree
        // The loop below climbs from the selected item to the grid's root so every category can be
        // searched.
        GridItem root = ((PropertyGrid)Ui.Get(form, "propertyGrid")).SelectedGridItem;
        while (root.Parent != null) root = root.Parent;
        GridItem script = root.GridItems.Cast<GridItem>().Single(c => c.Label == "Script");
        Assert.Contains("Script info", script.GridItems.Cast<GridItem>().Select(i => i.Label));
      }
    }

    [Fact]
    public void UndoAndRedoInAScriptedProjectLeaveTheZOrdersAsSet()
    {
      TitleRegion region;
      TitleObjectDesign title;
      using (MainForm form = FormWithScript(out title, out region))
      using (var answer = new ModalAnswer(DialogResult.OK))
      {
        Ui.Idle(form);
        // A second element is added, undone and redone. Both elements keep z-order 0, and no box
        // answered along the way may mention z-order.
        form.Project.CreateRegion(new Rectangle(64, 200, 320, 80));
        Ui.Idle(form);
        form.Project.OnUnDo();
        Ui.Idle(form);
        Assert.Single(form.Project.Items[0].Items);
        form.Project.OnReDo();
        Assert.Equal(new[] { 0, 0 }, form.Project.Items[0].Items.Cast<PritaRo.TitleRegionBase>().Select(r => r.Design.zOrder));
        Assert.DoesNotContain("z-order", answer.All);
      }
    }

    [Fact]
    public void TheIdesShownAreThoseOfTheProjectsObjects()
    {
      using (MainForm form = Ui.NewForm())
      {
        TitleRegion region;
        NewObject(form, out region);
        Ui.Idle(form);
        CreateScript(form, DialogResult.No, FromTemplate);
        Ui.Idle(form);
        var container = (ScriptIDEsContainer)Ui.Get(form, "scriptIDEsContainer");
        form.Project.OnUnDo();
        // Undoing the script's creation closes its IDE, and redo reopens it on the project's
        // object.
        Assert.Equal(0, container.IdeCount);
        form.Project.OnReDo();
        Assert.Same(form.Project.Items[0], Ide(form).Host);

        string file = Path.Combine(Ui.TempDir(), "Caption.tmpl");
        // Updating the object's script from a template it exported itself is accepted and keeps
        // the IDE on the same object. The New command, with its box answered No, leaves no IDE
        // open.
        Ui.Call(form.Project, "ExportTemplate", form.Project.Items[0], file, null, true);
        using (new ModalAnswer(DialogResult.OK))
        {
          Assert.True((bool)Ui.Call(form.Project, "UpdateScriptFromFile", file));
        }
        Assert.Same(form.Project.Items[0], Ide(form).Host);
        using (new ModalAnswer(DialogResult.No))
        {
          Ui.Click(form, "newMenuItem_Click");
        }
        Assert.Equal(0, container.IdeCount);
      }
    }

    [Fact]
    public void AFileBasedScriptOfANewProjectGoesToTheInitialFolder()
    {
      string dir = Ui.TempDir();
      // A project with no file name puts the file-based script in the configured initial folder,
      // named after the object.
      Config.Instance.InitialDirectory = dir;
      using (MainForm form = Ui.NewForm())
      {
        TitleRegion region;
        TitleObjectDesign title = NewObject(form, out region);
        CreateScript(form, DialogResult.Yes, FileFromTemplate);
        Assert.Equal(Path.Combine(dir, title.Name + ".js"), title.ScriptCode.FileName);
      }
    }

    [Fact]
    public void UpdateScriptFromATemplateFileRefusesOtherNames()
    {
      TitleRegion region;
      TitleObjectDesign title;
      using (MainForm form = FormWithScript(out title, out region))
      {
        string file = Path.Combine(Ui.TempDir(), "Caption.tmpl");
        Ui.Call(form.Project, "ExportTemplate", title, file, null, true);
        // The template is rewritten as UTF-16 with its counter step changed, and the update takes
        // it. A template whose ScriptName is Other is refused with a box naming Other, and the
        // source keeps += 2.
        string template = File.ReadAllText(file).Replace("startCount++", "startCount += 2");
        File.WriteAllText(file, template, System.Text.Encoding.Unicode);

        using (var answer = new ModalAnswer(DialogResult.OK))
        {
          // On failure, the assert message shows the answered boxes and the template text.
          Assert.True((bool)Ui.Call(form.Project, "UpdateScriptFromFile", file), answer.All + File.ReadAllText(file));
        }
        Assert.Contains("startCount += 2", title.ScriptCode.Source);

        File.WriteAllText(file, Regex.Replace(template, "<ScriptName>[^<]*</ScriptName>", "<ScriptName>Other</ScriptName>").Replace("startCount += 2", "startCount += 3"), System.Text.Encoding.Unicode);
        using (var answer = new ModalAnswer(DialogResult.OK))
        {
          Assert.Equal(false, Ui.Call(form.Project, "UpdateScriptFromFile", file));
          Assert.Contains("Other", answer.All);
        }
        Assert.Contains("startCount += 2", title.ScriptCode.Source);
      }
    }

    [Fact]
    public void SavedProjectKeepsEmbeddedAndFileBasedScripts()
    {
      string dir = Ui.TempDir(), file = Path.Combine(dir, "scripts.tpj");
      using (MainForm form = Ui.NewForm())
      {
        TitleRegion region;
        TitleObjectDesign title = NewObject(form, out region);
        // Setting the project's file name first makes the file-based script go beside it, named
        // after the object.
        form.Project.FileName = file;
        CreateScript(form, DialogResult.Yes, FileFromTemplate);
        string script = Path.Combine(dir, title.Name + ".js");
        Assert.Equal(script, title.ScriptCode.FileName);
        Assert.True(File.Exists(script));

        // A second object gets a text element and an embedded script.
        form.Project.OnNewObject();
        form.Project.RegionGuid = TextElement;
        form.Project.CreateRegion(new Rectangle(64, 200, 320, 80));
        form.Project.OnSelChanged(((TitleObjectDesign)form.Project.Items[1]).TreeNode);
        CreateScript(form, DialogResult.No, FromTemplate);
        Ui.Click(form, "saveMenuItem_Click");

        form.Project.New();
        // After New, loading the saved file brings back both objects. The first reads its source
        // from the .js file, and the second keeps its embedded template.
        Ui.Call(form.Project, "LoadFromFile", file);
        Assert.Equal(2, form.Project.Items.Count);
        Assert.Equal(script, form.Project.Items[0].ScriptCode.FileName);
        Assert.Equal(File.ReadAllText(script), form.Project.Items[0].ScriptCode.Source);
        Assert.False(form.Project.Items[1].ScriptCode.FileBased);
        Assert.Contains("startCount++", form.Project.Items[1].ScriptCode.Source);
      }
    }

    [Fact]
    public void CreateScriptButtonIsHiddenWhenScriptsAreOff()
    {
      // With ScriptEnable set to 0 before the form is made, the Create Script button is not
      // available.
      ScriptEnable(0);
      using (MainForm form = Ui.NewForm())
      {
        TitleRegion region;
        NewObject(form, out region);
        Ui.Call(Ui.Get(form, "treeForm"), "UpdateUI");
        Assert.False(((ToolStripButton)Ui.Get(Ui.Get(form, "treeForm"), "createScriptToolStripButton")).Available);
      }
    }
  }
}
