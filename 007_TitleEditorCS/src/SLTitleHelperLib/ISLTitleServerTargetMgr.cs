using System;
using System.Runtime.InteropServices;

namespace SLTitleHelperLib
{
    // The title-server target manager of an output board kind: its targets (one per board) by index.
    public interface ISLTitleServerTargetMgr
    {
        void get_TargetByIndex([In] int index, [MarshalAs(UnmanagedType.IUnknown)] out object target);
    }

    public interface ISLTitleServerTargetMgrExt
    {
        void get_TargetInfoByIndex([In] int index, [MarshalAs(UnmanagedType.BStr)] out string info, out sbyte developerMode);
    }
}
