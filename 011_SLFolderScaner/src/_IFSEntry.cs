/*
 * Read-only view of an entry, plus a separate marker for deletion.
 */
namespace SLFolderScaner {

    interface IFSEntry {
        string FullName { get; }
        bool Exists { get; }
        bool IsAlive { get; }
    }

}

namespace @internal.@private {

    interface IFSEntryHelper {
        void markAsDeleted();
    }

}
