/*
 * Mirrors each GridView column's width in a double attribute named by its position (Column0,
 * Column1 and so on), defaulting to the width at construction. GetColumns copies the widths into
 * the attributes and SetColumns applies them back.
 */
using System.Windows.Controls;
using System.Xml.Linq;

namespace Common
{
  // Creates a list of persistable GridView columns
  // Read the column widths with GetColumns() and apply them with SetColumns()
  
  public class GridViewColumns: Elem
  {
    public GridViewColumns(Elem parent, XName name, GridView view)
      : base(parent, name)
    {
      int index = 0;
      foreach (GridViewColumn col in view.Columns)
      {
        // The attribute is not kept here but is reached later through Attributes, which must hold
        // only AttrColumn items for the casts below. Reordering the view's columns makes saved
        // widths land on other columns.
        new AttrColumn(this, index, col);
        index ++;
      }
    }
    
    public void GetColumns()
    {
      foreach (Attr attr in Attributes)
        ((AttrColumn)attr).GetWidth();
    }
    
    public void SetColumns()
    {
      foreach (Attr attr in Attributes)
        ((AttrColumn)attr).SetWidth();
    }

    public class AttrColumn: AttrDouble
    {
      GridViewColumn Column;
      
      public AttrColumn(Elem parent, int index, GridViewColumn column): base(parent, "Column" + index.ToString(), column.Width)
      {
        Column = column;
      }
      
      public void GetWidth()
      {
        Val = Column.Width;
      }
      
      public void SetWidth()
      {
        Column.Width = Val;
      }
    }
  }
}
