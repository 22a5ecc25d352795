/*
 * Declares COM contracts for an About dialog: an enumeration of numbered text slots, interfaces
 * that accept a string at an integer index or an extra info text with a button and caption, and
 * two interfaces that show the dialog for a parent window, module, icon, license flag and locale.
 * Each interface has a fixed Guid, so COM clients can still find it if the .NET type is renamed.
 */
#region Using Statements

using System;

#endregion

namespace BeltaDex {
#region Subordinate Types
    public enum eBeltaDexInfoType {
        /// <summary>
        /// Only the first member has an explicit value and the rest count up from it, so
        /// eSLAInfoSoftwareTitle is 8. Inserting or reordering members shifts every later number.
        /// </summary>
        eSLAInfoAboutDlgTitle = 0
      , eSLAInfoProgramName
      , eSLAInfoVersionNum
      , eSLAInfoProgramDescr
      , eSLAInfoCopyrightStr
      , eSLAInfoCopyrightCompany
      , eSLAInfoRegisteredTo
      , eSLAInfoProductsList
      , eSLAInfoSoftwareTitle
    }
#endregion Subordinate Types
#region Interface IBeltaDexAddInfo
    [System.Runtime.InteropServices.InterfaceType(1)]
    [System.Runtime.InteropServices.TypeLibType((short)128)]
    [System.Runtime.InteropServices.Guid("424ED810-EE03-4BC1-8058-E882B1C6E330")]
    public interface IBeltaDexAddInfo
    {
        void SetAddInfo(string bstrAddInfo, string bstrButton, string bstrCaption);
    }
#endregion Interface IBeltaDexAddInfo

#region Interface IBeltaDexSetString
    [System.Runtime.InteropServices.Guid("E3608DE0-A4FC-4B80-B7DE-FF1E84885DA6")]
    [System.Runtime.InteropServices.TypeLibType((short)128)]
    [System.Runtime.InteropServices.InterfaceType(1)]
    public interface IBeltaDexSetString
    {
        /// <summary>
        /// lIndex is a plain int, so callers can pass any value, not only members of
        /// eBeltaDexInfoType.
        /// </summary>
        void SetString(int lIndex, string bstrString);
    }
#endregion Interface IBeltaDexSetString
  
#region Interface IShowAboutDlg
    [System.Runtime.InteropServices.InterfaceType(1)]
    [System.Runtime.InteropServices.TypeLibType((short)192)]
    [System.Runtime.InteropServices.Guid("8D578F9B-D703-4377-A3B3-A59CC0991AC7")]
    public interface IShowAboutDlg
    {
        [System.Runtime.InteropServices.DispId(1610678272)]
        void ShowAboutDlg(int lParentHwnd, int lModuleHandle, int lIconID, int lUserLicenseRequire, int lLocale);
    }
#endregion Interface IShowAboutDlg

#region Interface IShowAboutDlgDispatch
    /// <summary>
    /// Dual interface: clients can call through the vtable or late-bound through IDispatch, where
    /// DispId 1 identifies the method.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable | System.Runtime.InteropServices.TypeLibTypeFlags.FDual)]
    [System.Runtime.InteropServices.Guid("D09CB827-1A1F-46E1-BDFE-92BD8D96D8E1")]
    public interface IShowAboutDlgDispatch
    {
        /// <summary>
        /// Unlike ShowAboutDlg, both handle parameters are 64-bit long, so a handle wider than 32
        /// bits is not truncated.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        void ShowAboutDlg2(long lParentHwnd, long lModuleHandle, int lIconID, int lUserLicenseRequire, int lLocale);
    }
#endregion Interface IShowAboutDlgDispatch
} // namespace BeltaDex
