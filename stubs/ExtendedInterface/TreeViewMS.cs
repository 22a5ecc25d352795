// Stand-in for the maker's ExtendedInterface library, namespace ExtendedInterface.Windows.Forms (not in the repo):
// TreeViewMS, a tree view with several selected nodes (Ctrl+click toggles, Shift+click takes a range) and node
// drag and drop that asks its owner before a drop (TryDropEvent) and hands the drop over (DropEvent).
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ExtendedInterface.Windows.Forms
{
  public class TreeViewMS : TreeView
  {
    public class DropEventArgs : System.EventArgs
    {
      public DropEventArgs(TreeNode sourceNode, TreeNode targetNode)
      {
        SourceNode = sourceNode;
        TargetNode = targetNode;
      }

      public TreeNode SourceNode { get; private set; }
      public TreeNode TargetNode { get; private set; }
      public bool AllowDrop { get; set; }
    }

    public delegate void DropEventHandler(object sender, DropEventArgs e);

    /// <summary>Asked while a node is dragged over another: set AllowDrop to accept.</summary>
    public event DropEventHandler TryDropEvent;
    /// <summary>A dragged node was dropped on an accepting node.</summary>
    public event DropEventHandler DropEvent;

    private ArrayList _selectedNodes = new ArrayList();
    private TreeNode _anchor;

    public TreeViewMS()
    {
      HideSelection = false;
      AllowDrop = true;
    }

    /// <summary>True while the selection is set by code; selection events then come from that code.</summary>
    public bool Selecting { get; set; }

    /// <summary>The selected nodes, in selection order; setting it selects those nodes (null selects none).</summary>
    public ArrayList SelectedNodes
    {
      get { return _selectedNodes; }
      set
      {
        Paint(_selectedNodes, false);
        _selectedNodes = value == null ? new ArrayList() : new ArrayList(value);
        Paint(_selectedNodes, true);
        if (_selectedNodes.Count > 0)
        {
          bool selecting = Selecting;
          Selecting = true;
          try
          {
            SelectedNode = (TreeNode)_selectedNodes[_selectedNodes.Count - 1];
          }
          finally
          {
            Selecting = selecting;
          }
        }
      }
    }

    private void Paint(ArrayList nodes, bool selected)
    {
      foreach (TreeNode node in nodes)
      {
        node.BackColor = selected ? SystemColors.Highlight : BackColor;
        node.ForeColor = selected ? SystemColors.HighlightText : ForeColor;
      }
    }

    protected override void OnAfterSelect(TreeViewEventArgs e)
    {
      if (!Selecting && e.Node != null)
      {
        ArrayList nodes = new ArrayList();
        if ((ModifierKeys & Keys.Control) != 0)
        {
          nodes.AddRange(_selectedNodes);
          if (nodes.Contains(e.Node) && nodes.Count > 1)
          {
            nodes.Remove(e.Node);
          }
          else if (!nodes.Contains(e.Node))
          {
            nodes.Add(e.Node);
          }
        }
        else if ((ModifierKeys & Keys.Shift) != 0 && _anchor != null && _anchor.TreeView == this && _anchor.Parent == e.Node.Parent)
        {
          int from = System.Math.Min(_anchor.Index, e.Node.Index);
          int to = System.Math.Max(_anchor.Index, e.Node.Index);
          TreeNodeCollection siblings = e.Node.Parent == null ? Nodes : e.Node.Parent.Nodes;
          for (int i = from; i <= to; i++)
          {
            nodes.Add(siblings[i]);
          }
        }
        else
        {
          nodes.Add(e.Node);
          _anchor = e.Node;
        }
        Paint(_selectedNodes, false);
        _selectedNodes = nodes;
        Paint(_selectedNodes, true);
      }
      base.OnAfterSelect(e);
    }

    protected override void OnItemDrag(ItemDragEventArgs e)
    {
      base.OnItemDrag(e);
      TreeNode node = e.Item as TreeNode;
      if (node != null && e.Button == MouseButtons.Left)
      {
        DoDragDrop(node, DragDropEffects.Move);
      }
    }

    private DropEventArgs DropArgs(DragEventArgs e)
    {
      TreeNode source = e.Data.GetData(typeof(TreeNode)) as TreeNode;
      TreeNode target = GetNodeAt(PointToClient(new Point(e.X, e.Y)));
      if (source == null || target == null || source.TreeView != this)
      {
        return null;
      }
      DropEventArgs args = new DropEventArgs(source, target);
      if (TryDropEvent != null)
      {
        TryDropEvent(this, args);
      }
      return args;
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      base.OnDragOver(e);
      DropEventArgs args = DropArgs(e);
      e.Effect = args != null && args.AllowDrop ? DragDropEffects.Move : DragDropEffects.None;
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
      base.OnDragDrop(e);
      DropEventArgs args = DropArgs(e);
      if (args != null && args.AllowDrop && DropEvent != null)
      {
        DropEvent(this, args);
      }
    }
  }
}
