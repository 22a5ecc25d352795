/*
 * Covers the editing a user does in the main window: drawing regions from the palette, selecting,
 * moving and resizing them, editing properties in the grid, the clipboard, tree operations, undo
 * and task files. Helpers call the screen control's private mouse and key handlers by name, with
 * points of the TV screen at 1:1 zoom, so Drag is one press, two moves and a release. Draw is a
 * palette pick followed by such a drag, and it returns the first selected region. Each test starts
 * from settings reset in the constructor and a new form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExtendedInterface.Windows.Forms;
using PritaRo;
using TitleEditorCS;
using Xunit;

namespace TitleEditorCS.Tests
{
  /// <summary>The editing jobs: the palette, the screen, the tree and the property grid as MainForm joins them.</summary>
  public class EditingTests
  {
    /// <summary>
    /// Runs before every test, so each starts with fresh settings and no handlers left from earlier
    /// forms.
    /// </summary>
    public EditingTests() { Ui.ResetSettings(); }

    /// <summary>Clicks the palette button of the element type (0 text, 1 picture).</summary>
    static void Pick(MainForm form, int type)
    {
      var strip = (ToolStrip)Ui.Get(Ui.Get(form, "typesForm"), "elementsToolStrip");
      // Clicking the palette item sets the project's RegionGuid, which the next drag on the screen
      // uses to draw.
      strip.Items[type].PerformClick();
    }

    /// <summary>A mouse action on the screen at a point of the TV screen (zoom 1:1).</summary>
    static void Mouse(MainForm form, string action, int x, int y)
    {
      if (action == "Down") form.Project.ScreenControl.Focus();   // a click takes the focus from the grid
      // The handler name is built from the action, so action must be Down, Move or Up; the point
      // is passed unchanged because the zoom is 1:1.
      Ui.Call(form.Project.ScreenControl, "ScreenControl_Mouse" + action, form.Project.ScreenControl, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
    }

    static void Drag(MainForm form, Point from, Point to)
    {
      Mouse(form, "Down", from.X, from.Y);
      // The midpoint gives the handler a move between press and release: from (13,21) to (150,90)
      // it moves to (81,55) first.
      Mouse(form, "Move", (from.X + to.X) / 2, (from.Y + to.Y) / 2);
      Mouse(form, "Move", to.X, to.Y);
      Mouse(form, "Up", to.X, to.Y);
    }

    static TitleRegion Draw(MainForm form, int type, Rectangle rc)
    {
      Pick(form, type);
      Drag(form, rc.Location, new Point(rc.Right, rc.Bottom));
      // The region just drawn is the only one selected, so index 0 is that region.
      return (TitleRegion)form.Project.SelectedRegions[0];
    }

    static void Key(MainForm form, Keys keys)
    {
      Ui.Call(form.Project.ScreenControl, "ScreenControl_KeyDown", form.Project.ScreenControl, new KeyEventArgs(keys));
    }

    static IEnumerable<GridItem> GridItems(PropertyGrid grid)
    {
      // The walk starts from the root, so items of every category are reached, not only those
      // under the selected item.
      GridItem root = grid.SelectedGridItem;
      while (root.Parent != null) root = root.Parent;
      var all = new List<GridItem> { root };
      // The list grows while it is scanned, giving a breadth-first walk in which each item of the
      // grid's tree is added once.
      for (int i = 0; i < all.Count; i++) all.AddRange(all[i].GridItems.Cast<GridItem>());
      return all;
    }

    static PropertyGrid Grid(MainForm form) { return (PropertyGrid)Ui.Get(form, "propertyGrid"); }
    /// <summary>
    /// The result is null if the project's tree view is not a TreeViewMS.
    /// </summary>
    static TreeViewMS Tree(MainForm form) { return form.Project.TreeNode.TreeView as TreeViewMS; }

    [Fact]
    public void AnElementPickedInThePaletteIsDrawnOnTheGridSelectedAndInTheTree()
    {
      using (MainForm form = Ui.NewForm())
      {
        Pick(form, 0);
        // Picking an element sets the region type the next drag will draw.
        Assert.NotEqual(Guid.Empty, form.Project.RegionGuid);
        Drag(form, new Point(13, 21), new Point(150, 90));
        TitleRegion region = (TitleRegion)form.Project.SelectedRegions.Cast<TitleRegionBase>().Single();
        // The corners land on multiples of 8: (13,21) becomes (16,24) and (150,90) becomes
        // (152,88), giving 136×64.
        Assert.Equal(new Rectangle(16, 24, 136, 64), region.Rect);
        Assert.True(region.Selected);
        Assert.Same(region.PropertyBag, Grid(form).SelectedObject);
        Assert.Same(((TitleObjectDesign)form.Project.Items[0]).TreeNode, region.TreeNode.Parent);
        Assert.Equal(new[] { region.TreeNode }, Tree(form).SelectedNodes.Cast<TreeNode>());

        // Smaller than 64×20: no region; a drag with no element picked selects instead of drawing.
        Pick(form, 1);
        // At 40 pixels wide this drag is narrower than 64, so nothing is drawn.
        Drag(form, new Point(300, 300), new Point(340, 400));
        // No element is picked after the refused drag, so this 200×100 drag selects and does not
        // draw.
        Drag(form, new Point(400, 300), new Point(600, 400));
        Assert.Single(form.Project.Items[0].Items);
      }
    }

    [Fact]
    public void RegionsAreSelectedByClickCycleShiftRubberBandSelectAllAndTheTree()
    {
      using (MainForm form = Ui.NewForm())
      {
        TitleProjectDesign project = form.Project;
        TitleRegion a = Draw(form, 0, new Rectangle(16, 24, 136, 64));
        TitleRegion b = Draw(form, 1, new Rectangle(96, 48, 136, 64));
        TitleRegion c = Draw(form, 0, new Rectangle(400, 300, 80, 40));

        // The point (40,40) lies only in a, which spans x 16–152 and y 24–88; b starts at x 96.
        Mouse(form, "Down", 40, 40); Mouse(form, "Up", 40, 40);
        Assert.Equal(new[] { a }, project.SelectedRegions.Cast<TitleRegion>());
        // Alt+click in the overlap goes through the regions under the point, one after the other.
        Assert.Same(b, project.FindNextRegionFromPoint(new Point(120, 70)));
        project.OnSelChanged(b);
        // With b selected, the next region under (120,70) wraps back to a, since both cover that
        // point.
        Assert.Same(a, project.FindNextRegionFromPoint(new Point(120, 70)));
        // Toggling adds c to the current selection of b rather than replacing it.
        project.OnToggleSelection(c);
        Assert.Equal(new[] { b, c }, project.SelectedRegions.Cast<TitleRegion>());
        // Two selected regions put both property bags in the grid at once.
        Assert.Equal(2, Grid(form).SelectedObjects.Length);
        Assert.Contains(GridItems(Grid(form)), i => i.Label == "Duration");   // what the two kinds share

        // The band from (8,8) to (300,200) covers a (to 152,88) and b (to 232,112) but not c at
        // (400,300), and it replaces the earlier selection.
        Drag(form, new Point(8, 8), new Point(300, 200));
        Assert.Equal(new[] { a, b }, project.SelectedRegions.Cast<TitleRegion>());
        Ui.Click(form, "selectAllMenuItem_Click");
        Assert.Equal(3, project.SelectedRegions.Count);
        Assert.Equal(new[] { a.PropertyBag, b.PropertyBag, c.PropertyBag }, Grid(form).SelectedObjects);

        TitleObjectDesign title = (TitleObjectDesign)project.Items[0];
        // Selecting the object's node clears the region selection and puts the object's wrapper in
        // the grid.
        Tree(form).SelectedNode = title.TreeNode;
        Assert.Empty(project.SelectedRegions);
        Assert.Same(title.propertyWrapper, Grid(form).SelectedObject);
        Tree(form).SelectedNode = c.TreeNode;
        Assert.Equal(new[] { c }, project.SelectedRegions.Cast<TitleRegion>());
        // The project node brings the project settings back into the grid.
        Tree(form).SelectedNode = project.TreeNode;
        Assert.Same(ProjectConfig.Instance, ((ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.PropDispNameWrapper)Grid(form).SelectedObject).Unwrap);
      }
    }

    [Fact]
    public void HandlesArrowsAndShiftArrowsMoveAndResizeAndTheStatusBarFollows()
    {
      using (MainForm form = Ui.NewForm())
      {
        TitleRegion a = Draw(form, 0, new Rectangle(16, 24, 136, 64));
        var size = (ToolStripItem)Ui.Get(form, "sizeLabel");
        // (150,86) is at a's bottom-right corner (152,88); dragging it by (40,24) grows a from
        // 136×64 to 176×88 while the top left stays put.
        Drag(form, new Point(150, 86), new Point(190, 110));     // the bottom right handle
        Assert.Equal(new Rectangle(16, 24, 176, 88), a.Rect);
        Assert.Equal("176x88", size.Text);
        // A drag that starts inside moves the region by (24,16), so (16,24) becomes (40,40) and
        // the size is kept.
        Drag(form, new Point(60, 60), new Point(84, 76));        // inside: moves
        Assert.Equal(new Rectangle(40, 40, 176, 88), a.Rect);
        // An arrow key moves the region by 8: Right and Up take (40,40) to (48,32).
        Key(form, Keys.Right);
        Key(form, Keys.Up);
        Assert.Equal(new Point(48, 32), a.Rect.Location);
        // Shift with an arrow resizes by 8 instead of moving: the width goes from 176 to 168 and
        // the height from 88 to 96.
        Key(form, Keys.Shift | Keys.Left);
        Key(form, Keys.Shift | Keys.Down);
        Assert.Equal(new Rectangle(48, 32, 168, 96), a.Rect);
        Assert.Equal("168x96", size.Text);
        // The bottom-right corner is 48+168 = 216 and 32+96 = 128.
        Assert.Equal("216, 128", ((ToolStripItem)Ui.Get(form, "rightBottomLabel")).Text);
      }
    }

    [Fact]
    public void TheGridEditsEachKindOfPropertyAndRefusesABadValueWithItsMessage()
    {
      using (MainForm form = Ui.NewForm())
      {
        Draw(form, 0, new Rectangle(16, 24, 136, 64));
        object bag = Grid(form).SelectedObject;
        PropertyDescriptorCollection props = TypeDescriptor.GetProperties(bag);
        string text = Path.Combine(Ui.TempDir(), "t.txt");
        File.WriteAllText(text, "From a file");
        props["Text"].SetValue(bag, "Hello");
        props["FontSize"].SetValue(bag, 36.0);
        props["Color"].SetValue(bag, Color.Red);
        // Align's value is built with its own converter and the grid item as context, so the test
        // needs no knowledge of the property's type.
        var align = (ITypeDescriptorContext)GridItems(Grid(form)).Single(i => i.Label == "Align");
        props["Align"].SetValue(bag, align.PropertyDescriptor.Converter.ConvertFromString(align, null, "Right"));
        Assert.Equal("Hello", props["Text"].GetValue(bag));
        Assert.Equal(36.0, props["FontSize"].GetValue(bag));
        Assert.Equal(Color.Red.ToArgb(), ((Color)props["Color"].GetValue(bag)).ToArgb());
        Assert.Equal("Right", align.PropertyDescriptor.Converter.ConvertToString(align, null, props["Align"].GetValue(bag)));
        // Setting FileName loads that file's contents into Text.
        props["FileName"].SetValue(bag, text);
        Assert.Equal(text, props["FileName"].GetValue(bag));
        Assert.Equal("From a file", props["Text"].GetValue(bag));

        // 1000 is refused with a message naming the property, and the earlier 36 stays.
        Exception refused = Assert.ThrowsAny<Exception>(() => props["FontSize"].SetValue(bag, 1000.0));
        Assert.Contains("FontSize", refused.Message);
        Assert.Equal(36.0, props["FontSize"].GetValue(bag));
      }
    }

    [Fact]
    public void CutCopyPasteAndDeleteRegionsAndObjectsDeletingAnObjectAsksFirst()
    {
      using (MainForm form = Ui.NewForm())
      {
        TitleProjectDesign project = form.Project;
        TitleRegion a = Draw(form, 0, new Rectangle(16, 24, 136, 64));
        Ui.Click(form, "copyMenuItem_Click");
        // Copy turns on the paste flag and puts text that contains the region's name on the
        // clipboard.
        Assert.True((project.UIFlags & MainForm.UIFlags.paste) != 0);
        Assert.Contains(a.Name, Clipboard.GetText());
        Ui.Click(form, "pasteMenuItem_Click");
        TitleObjectBase title = project.Items[0];
        Assert.Equal(2, title.Items.Count);
        TitleRegion copy = (TitleRegion)project.SelectedRegions.Cast<TitleRegionBase>().Single();
        // The pasted region is selected alone and gets a new name but the same rectangle.
        Assert.NotEqual(a.Name, copy.Name);
        Assert.Equal(a.Rect, copy.Rect);

        // Cut removes the selected copy, pasting brings a region back, and Delete removes the
        // selection again.
        Ui.Click(form, "cutMenuItem_Click");
        Assert.Single(title.Items);
        Ui.Click(form, "pasteMenuItem_Click");
        Assert.Equal(2, title.Items.Count);
        Ui.Click(form, "deleteMenuItem_Click");
        Assert.Single(title.Items);

        // An object: copied whole, pasted as a new object; deleting it asks, No keeps it.
        Tree(form).SelectedNode = ((TitleObjectDesign)title).TreeNode;
        // With the object's node selected, copy and paste act on the whole object, adding a second
        // object that holds its one region.
        Ui.Click(form, "copyMenuItem_Click");
        Ui.Click(form, "pasteMenuItem_Click");
        Assert.Equal(2, project.Items.Count);
        Assert.Single(project.Items[1].Items);
        using (var answer = new ModalAnswer(DialogResult.No))
        {
          Ui.Click(form, "deleteMenuItem_Click");
          // The delete question names the object that would be removed.
          Assert.Contains(project.Items[1].Name, answer.All);
        }
        Assert.Equal(2, project.Items.Count);
        using (new ModalAnswer(DialogResult.Yes))
        {
          Ui.Click(form, "deleteMenuItem_Click");
        }
        Assert.Single(project.Items);
      }
    }

    [Fact]
    public void ObjectsAreAddedMovedRenamedHiddenAndTakeARegionDraggedInTheTree()
    {
      using (MainForm form = Ui.NewForm())
      {
        TitleProjectDesign project = form.Project;
        object treeForm = Ui.Get(form, "treeForm");
        TreeViewMS tree = Tree(form);
        TitleRegion a = Draw(form, 0, new Rectangle(16, 24, 136, 64));
        // The new object is appended to the project and becomes the only node selected in the
        // tree.
        Ui.Click(treeForm, "miNewGroup_Click");
        Assert.Equal(2, project.Items.Count);
        TitleObjectDesign first = (TitleObjectDesign)project.Items[0], second = (TitleObjectDesign)project.Items[1];
        Assert.Equal(new[] { second.TreeNode }, tree.SelectedNodes.Cast<TreeNode>());

        // Moving up reorders both the project's items and the tree's nodes; moving down puts them
        // back.
        Ui.Click(treeForm, "miMoveUp_Click");
        Assert.Same(second, project.Items[0]);
        Assert.Same(second.TreeNode, project.TreeNode.Nodes[0]);
        Ui.Click(treeForm, "miMoveDown_Click");
        Assert.Same(second, project.Items[1]);

        // The label is typed into the tree's in-place TextBox; EndEdit(false) commits it, renaming
        // both the object and its node.
        second.TreeNode.BeginEdit();
        tree.Controls.OfType<TextBox>().Single().Text = "Captions";
        second.TreeNode.EndEdit(false);
        Assert.Equal("Captions", second.Name);
        Assert.Equal("Captions", second.TreeNode.Text);

        a.TreeNode.Checked = false;
        // OnAfterCheck is called with ByMouse, so the tree reacts as it would to a user's click
        // and hides the region.
        Ui.Call(tree, "OnAfterCheck", new TreeViewEventArgs(a.TreeNode, TreeViewAction.ByMouse));
        Assert.False(a.IsVisible());
        // Unchecking the object hides the object as a whole.
        first.TreeNode.Checked = false;
        Ui.Call(tree, "OnAfterCheck", new TreeViewEventArgs(first.TreeNode, TreeViewAction.ByMouse));
        Assert.False(first.Visible);
        // The object is checked again before the region, so the region ends up visible.
        foreach (TreeNode node in new[] { first.TreeNode, a.TreeNode })
        {
          node.Checked = true;
          Ui.Call(tree, "OnAfterCheck", new TreeViewEventArgs(node, TreeViewAction.ByMouse));
        }
        Assert.True(a.IsVisible());

        // Drag the region's node onto the other object's node.
        tree.ExpandAll();
        // DragEventArgs carries screen coordinates, so a point inside the second object's node is
        // converted with PointToScreen.
        Point target = tree.PointToScreen(new Point(second.TreeNode.Bounds.X + 4, second.TreeNode.Bounds.Y + 4));
        // The dragged data is the region's TreeNode, with Move both allowed and chosen.
        Ui.Call(tree, "OnDragDrop", new DragEventArgs(new DataObject(a.TreeNode), 0, target.X, target.Y, DragDropEffects.Move, DragDropEffects.Move));
        Assert.Same(second, a.Parent);
        Assert.Same(second.TreeNode, a.TreeNode.Parent);
        Assert.Empty(first.Items);
      }
    }

    [Fact]
    public void UndoAndRedoGoThroughTheChangesUpToTheConfiguredCapacity()
    {
      // The capacity is set before the form is built, so the form's undo manager starts with 3
      // steps.
      Config.Instance.UnDoCapacity = 3;
      using (MainForm form = Ui.NewForm())
      {
        TitleProjectDesign project = form.Project;
        // Idle records the starting state; with no history, neither back nor forward is possible.
        Ui.Idle(form);
        Assert.Equal(MainForm.UIFlags.none, project.UIFlags & (MainForm.UIFlags.canBwd | MainForm.UIFlags.canFwd));
        TitleRegion a = Draw(form, 0, new Rectangle(16, 24, 136, 64));
        Ui.Idle(form);
        Assert.True(project.Draft);
        Key(form, Keys.Right);
        Ui.Idle(form);
        Ui.Click(form, "copyMenuItem_Click");
        Ui.Click(form, "pasteMenuItem_Click");
        Ui.Idle(form);
        // Four changes are now recorded (draw, move, paste and delete), one more than the
        // capacity.
        Ui.Click(form, "deleteMenuItem_Click");
        Ui.Idle(form);
        Assert.Single(project.Items[0].Items);

        // The first undo brings back the deleted copy.
        Ui.Click(form, "undoMenuItem_Click");
        Assert.Equal(2, project.Items[0].Items.Count);
        Ui.Click(form, "undoMenuItem_Click");
        // Undoing the paste leaves a at x 24, after the Right move of 8 from 16.
        Assert.Equal(new Point(24, 24), project.Items[0].Items[0].Rect.Location);
        Ui.Click(form, "undoMenuItem_Click");
        // Undoing the move returns a to (16,24).
        Assert.Equal(new Point(16, 24), project.Items[0].Items[0].Rect.Location);
        // Three steps back are kept: the empty project before the drawing is gone.
        Assert.Equal(MainForm.UIFlags.canFwd, project.UIFlags & (MainForm.UIFlags.canBwd | MainForm.UIFlags.canFwd));
        Ui.Click(form, "undoMenuItem_Click");
        // The fourth undo changes nothing, because the step back to the empty project was dropped.
        Assert.Single(project.Items[0].Items);

        // Two redos reapply the move and the paste, giving two regions; the third reapplies the
        // delete and leaves no forward step.
        Ui.Click(form, "redoMenuItem_Click");
        Ui.Click(form, "redoMenuItem_Click");
        Assert.Equal(2, project.Items[0].Items.Count);
        Ui.Click(form, "redoMenuItem_Click");
        Assert.Single(project.Items[0].Items);
        Assert.Equal(MainForm.UIFlags.canBwd, project.UIFlags & (MainForm.UIFlags.canBwd | MainForm.UIFlags.canFwd));
      }
    }

    [Fact]
    public void ADoubleClickLoadsARegionsTaskFileAndTheTreeSavesAndLoadsAnObjectsTask()
    {
      using (MainForm form = Ui.NewForm())
      {
        TitleProjectDesign project = form.Project;
        ScreenControl screen = project.ScreenControl;
        TitleRegion a = Draw(form, 0, new Rectangle(16, 24, 136, 64));
        string dir = Ui.TempDir(), text = Path.Combine(dir, "news.txt");
        File.WriteAllText(text, "Evening news");
        // EventArgs.Empty carries no point, so the cursor is placed over a at (60,50) for the
        // double-click to find it.
        Cursor.Position = screen.PointToScreen(new Point(60, 50));
        // ModalAnswer supplies the text file's path to the file dialog the double-click opens.
        using (new ModalAnswer(text))
        {
          Ui.Call(screen, "ScreenControl_DoubleClick", screen, EventArgs.Empty);
        }
        object bag = a.PropertyBag;
        Assert.Equal("Evening news", TypeDescriptor.GetProperties(bag)["Text"].GetValue(bag));

        // The tree's task buttons follow the selection of an object with regions.
        TitleObjectDesign title = (TitleObjectDesign)project.Items[0];
        object treeForm = Ui.Get(form, "treeForm");
        var save = (ToolStripItem)Ui.Get(treeForm, "treeSaveTaskToolStripButton");
        // UpdateUI is called by hand to refresh the task buttons; while a region is selected, the
        // save button stays off.
        Ui.Call(treeForm, "UpdateUI");
        Assert.False(save.Enabled);
        Tree(form).SelectedNode = title.TreeNode;
        Ui.Call(treeForm, "UpdateUI");
        Assert.True(save.Enabled);
        Assert.True(((ToolStripItem)Ui.Get(treeForm, "treeLoadTaskToolStripButton")).Enabled);

        // The file name is the extension string itself, placed in the temporary folder.
        string task = Path.Combine(dir, title.GetTaskExtension());
        using (new ModalAnswer(task))
        {
          save.PerformClick();
        }
        Assert.True(File.Exists(task));
        // Changing the text first lets the load below be seen to restore the saved value.
        TypeDescriptor.GetProperties(bag)["Text"].SetValue(bag, "Changed");
        using (new ModalAnswer(task))
        {
          ((ToolStripItem)Ui.Get(treeForm, "treeLoadTaskToolStripButton")).PerformClick();
        }
        Assert.Equal("Evening news", TypeDescriptor.GetProperties(bag)["Text"].GetValue(bag));
      }
    }
  }
}
