// Namespaces that PritaRo's files import but use no type of (libraries of the renderer and of other
// title systems): declared here, empty, so that those using lines resolve.
namespace Logotype { }
namespace SLEI { }
namespace ColorFormatContainers { }
namespace ExtendedComponents { }
