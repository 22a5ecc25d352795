// Stand-in for the maker's ExtendedInterface library, namespace ExtendedInterface.Windows.Forms (not in the repo):
// ResizeMode, the nine handles of a resizable rectangle: the four corners, the four side middles, and the centre
// (a move). The title editor's regions number their handles in this order.
namespace ExtendedInterface.Windows.Forms
{
  public enum ResizeMode
  {
    ClipTopLeft,
    ClipTopRight,
    ClipBottomRight,
    ClipBottomLeft,
    ClipTopCenter,
    ClipMiddleRight,
    ClipBottomCenter,
    ClipMiddleLeft,
    ClipCenter
  }
}
