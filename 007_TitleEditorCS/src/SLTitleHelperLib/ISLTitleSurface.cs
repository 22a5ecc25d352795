/*
 * COM import of one surface interface; the runtime supplies its implementation, and its single
 * call takes an IUnknown resource holder plus two FIFO sizes and returns an IUnknown object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SLTitleHelperLib
{
	[ComImport, Guid("2B63D274-A988-4928-A9BA-75262B3FE28D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss()]
    public interface ISLTitleSurface
	{
        /// <summary>
        /// A failing HRESULT becomes a managed exception because PreserveSig is not set, and the
        /// returned object is the native out value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        Object CreateTitleRectRegion
            (
                [In, MarshalAs(UnmanagedType.IUnknown)]object pUnkResourceHolder,
                [In]int FifoSize,
                [In]int MinFifoSize
            );
    }
};
