/*
 * Choice of flat or deep processing; Flat is the default zero.
 */
namespace SLFolderScaner {

    public enum FolderProcessingMode {
        Flat,
        Deep
    }

}
