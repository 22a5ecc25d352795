/*
 * Byte-sized bit flags; Flat is zero, meaning no bits set.
 */
using System;

namespace SLFolderScaner {

    [Flags]
    enum FSTaskMode : byte {
        Flat = 0,
        Deep = 1,
        ForceFileProcessing = 2,
        /// <summary>
        /// Alias sharing value 2, so either name tests the same bit.
        /// </summary>
        FileProcessing = ForceFileProcessing
    }

}
