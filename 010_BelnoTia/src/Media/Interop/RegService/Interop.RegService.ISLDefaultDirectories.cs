/*
 * Declares a COM interop binding with two methods, and each returns a BSTR that is marshaled to a
 * managed string. The CoClass attribute lets code write new SLDefaultDirectories() and get an
 * instance of SLDefaultDirectoriesClass, which shares that interface's GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BelnoTia.Media.Interop.RegService
{
    [ComImport(), Guid("AF581F2B-A951-489B-AFE6-8D6D9D2D0B16"), CoClass(typeof(SLDefaultDirectoriesClass))]
    internal interface SLDefaultDirectories : ISLDefaultDirectories
    {
    }

    [ComImport(), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), Guid("AF581F2B-A951-489B-AFE6-8D6D9D2D0B16")]
    internal class SLDefaultDirectoriesClass : SLDefaultDirectories, ISLDefaultDirectories
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetSettingsDirectory();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetDefaultDirectory();
    }

    /// <summary>
    /// An IUnknown-based interface is bound by vtable slot, so these methods must stay in their
    /// declared order.
    /// </summary>
    [ComImport(), Guid("BE10BA73-F6EB-4C16-B00D-E29FD93146F6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ISLDefaultDirectories
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetSettingsDirectory();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDefaultDirectory();
    }
}
