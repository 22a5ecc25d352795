/*
 * Callback contract for being told that an entry was removed.
 */
namespace SLFolderScaner {

    interface IFSEListListener {
        void OnEntryRemoved(IFSEntry entry);
    }

}
