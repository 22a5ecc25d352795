/*
 * Two-way choice between selecting folders or selecting files.
 */
namespace SLFolderScaner {

    public enum FileSelectionMode {
        Folders,
        Files
    }

}
