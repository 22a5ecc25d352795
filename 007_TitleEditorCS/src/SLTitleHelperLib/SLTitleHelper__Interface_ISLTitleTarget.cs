/*
 * COM target interface that accepts a peer object as IUnknown and returns a CTargetParams holding
 * frame size, frame rate, two field timer shifts and a field-order value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SLTitleHelperLib
{
    /// <summary>
    /// Pack 8 aligns the doubles: ints sit at offsets 0 and 4, the doubles at 8, 16 and 24, and
    /// m_UpperFirst at 32, for 40 bytes after padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), ComConversionLoss]
    public struct CTargetParams
    {
        public int m_DX;
        public int m_DY;
        public double m_FrameRate;
        public double m_UpperFieldTimerShift;
        public double m_LowerFieldTimerShift;
        public int m_UpperFirst;
    }

	[ComImport, Guid("A551C773-8D88-408C-95D3-3BBB5764CD59"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss()]
    public interface ISLTitleTarget
	{
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ConnectPearTarget(
            [In][MarshalAs(UnmanagedType.IUnknown)]Object pIUnk);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        CTargetParams GetTargetParams();
    }
}
