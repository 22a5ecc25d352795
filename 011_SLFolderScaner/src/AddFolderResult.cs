/*
 * Four named outcomes that an add-folder operation can report.
 */
namespace SLFolderScaner {

    public enum AddFolderResult {
        NewFolder,
        ChildExist,
        ParentExist,
        AlreadyExist
    }

}
