// Stand-in for the maker's toolkit COM server (SLTOOLKITLib, not in the repo): the resource holder that
// the runtime and the editor create and hand to the title elements. No member of it is called.
using System.Runtime.InteropServices;

namespace SLTOOLKITLib
{
  public interface ISLResourceHolder
  {
  }

  /// <summary>The coclass interface, as the type library names it.</summary>
  public interface SLResourceHolder : ISLResourceHolder
  {
  }

  [Guid("0B7C5E11-6A2D-4F7B-8C39-5E2A9D41C7F3")]
  public class SLResourceHolderClass : SLResourceHolder
  {
  }
}
