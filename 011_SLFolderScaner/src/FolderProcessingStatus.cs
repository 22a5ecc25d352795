/*
 * Four status values; Idle is zero and so the default.
 */
namespace SLFolderScaner {

    public enum FolderProcessingStatus {
        Idle,
        Scanning,
        ProcessingFile,
        Waiting
    }

}
