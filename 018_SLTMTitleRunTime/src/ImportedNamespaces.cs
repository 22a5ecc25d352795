// A namespace that TitleProjectMgr.cs imports but uses no type of: declared here, empty, so that the using line resolves.
namespace PritaRo.TitleProjectProperties { }
