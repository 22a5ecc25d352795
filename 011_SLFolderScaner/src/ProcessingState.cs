/*
 * Four-phase lifecycle with transitional states between Inactive and Active.
 */
namespace SLFolderScaner {

    public enum ProcessingState {
        Inactive,
        Activating,
        Active,
        Deactivating
    }
    
}
