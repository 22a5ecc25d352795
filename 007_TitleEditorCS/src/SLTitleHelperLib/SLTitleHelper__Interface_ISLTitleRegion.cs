/*
 * Managed mirrors of native region data: a placement record, a bit mask that picks which placement
 * values a call applies, pixel-format codes, a shot descriptor, and the COM region interface that
 * uses them. A caller fills CRegionInfo and passes a mask of CSLTitleRegionPlacementFlds to
 * SetParameters. GetParameters returns a whole CRegionInfo through its out parameter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SLTitleHelperLib
{
	/// <summary>
	/// Twelve 4-byte ints in declared order with no padding, 48 bytes in all; field order and types
	/// must match the native struct exactly.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
    public struct CRegionInfo
	{
        public int x0;
        public int y0;
        public int x1;
        public int y1;
        public int z;

        public int alfa;
        public int ShowLastHalfShot;

        public int CurrShot;
        public int ToAlfa;
        public int FromAlfaShot;
        public int ToAlfaShot;
        public int GlobalShot;
	}

    /// <summary>
    /// Each member is a single bit, so values are combined with bitwise OR even though the enum has
    /// no Flags attribute.
    /// </summary>
    public enum CSLTitleRegionPlacementFlds
    {
        SLTRG_XYPosition = 0x0001,
        SLTRG_ZOrder = 0x0002,
        SLTRG_Alfa = 0x0004,
        SLTRG_ShowLastHalfShot = 0x0008,
        SLTRG_CurrShot = 0x0010,
        SLTRG_ToAlfa = 0x0020,

        /// <summary>
        /// 0x00FF covers only the low byte, so it includes the six placement bits above but none of
        /// the 0x0100-0x0800 bits; SLTRG_All | TitleRegionFld_SrctX0 gives 0x01FF.
        /// </summary>
        SLTRG_All = 0x00FF,

        TitleRegionFld_SrctX0 = 0x0100,
        TitleRegionFld_SrctY0 = 0x0200,
        TitleRegionFld_SrctX1 = 0x0400,
        TitleRegionFld_SrctY1 = 0x0800,
    }

    public enum CTitleShotDataType
    {
        TitleShotDataType_BGRA,
        TitleShotDataType_BGR,
        TitleShotDataType_UYVY,
        TitleShotDataType_YUY2,
        TitleShotDataType_UYVY_HD,
        TitleShotDataType_YUY2_HD,
        TitleShotDataType_BGRA_Premult,
        TitleShotDataType_BGRA_Flipped,
        TitleShotDataType_BGR_Flipped,
    }

	/// <summary>
	/// An int-sized enum followed by three ints gives 16 bytes with no padding.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
	public struct CTitleShotInfo 
	{
        public CTitleShotDataType DataType; // requested shot type
        public int ShotNumber;
        public int dx;
        public int dy;
	}


	/// <summary>
	/// An IUnknown-based COM interface is called by vtable slot position, so reordering or
	/// inserting methods here would call the wrong native function.
	/// </summary>
	[ComImport, Guid("468E281A-F147-4C71-8962-82053E4B5F9B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss()]
    public interface ISLTitleRegion
	{
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetParameters(
            [In]CSLTitleRegionPlacementFlds flds,
            out CSLTitleRegionPlacementFlds prtflds,
            [In]ref CRegionInfo pRegionInfo);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetParameters(
            out CRegionInfo pRegionInfo);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetActive(
            [In]int Active,
            [In]int Running,
            [In]int AtShot);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetShotBuff(
            [In]uint cb,
            [In]uint min_cb,
            [MarshalAs(UnmanagedType.SysInt), Out]System.IntPtr pAddr,
            out uint rt_cb,
            [In]int Timeout);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ConfirmShotSize(
            [In]uint skip_cb,
            [In]uint cb,
            [In]ref CTitleShotInfo Info);
	}
}
