/*
 * One COM callback that receives a byte buffer together with its dx, dy, stride and byte count.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SLTitleServerLib
{
    [ComImport, Guid("4E54F11C-DF4C-4311-A180-58E4FEF5FDC7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss()]
    public interface ISLTitleRenderHelper_1
    {
        /// <summary>
        /// A ref Byte is marshaled as the address of that byte, so passing the first element of an
        /// array gives native code the start of cb bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PutBuffer(
            [In] int dx,
            [In] int dy,
            [In] int Stride,
            [In] int cb,
            [In] ref Byte Data
        );
    }
}
