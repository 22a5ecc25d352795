/*
 * Server-side COM declarations: target geometry and timing, an indexed integer property setter, a
 * target that advances frames and renders through an ISLTitleRenderHelper_1 callback, and setters
 * for anchor and per-frame global shot times. CTargetParams here repeats the helper library's
 * struct field for field, but the two are distinct types. Moving values between them needs a
 * field-by-field copy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SLTitleServerLib
{
    /// <summary>
    /// Same 40-byte layout as the helper library's CTargetParams: ints at 0 and 4, doubles at 8, 16
    /// and 24, and the last int at 32.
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

    /// <summary>
    /// Members take their position as their value, starting at 0, so inserting or reordering
    /// members changes the integers sent to TitleServerSetProperty.
    /// </summary>
    public enum CTitleServerSetProperty
    {
        TitleServerProperty_LockSharedRAM,
        TitleServerProperty_MultipleMixThreads,
        TitleServerProperty_MixCPUAffinity,
        TitleServerProperty_RealTimeMode,
        TitleServerProperty_MaxWaitShotTime,
        TitleServerProperty_EnableROTRegistration,
        TitleServerProperty_AlignmentX,
        TitleServerProperty_AlignmentY,
        TitleServerProperty_AlignmentDX,
        TitleServerProperty_AlignmentDY,
        TitleServerProperty_CanScaleExternaly,
        TitleServerProperty_RealDeviceDX,
        TitleServerProperty_RealDeviceDY,
        TitleServerProperty_RealDevice_16_9,
        TitleServerProperty_EnableKeepAlive,
        TitleServerProperty_AllwaysPutBuffer,
        TitleServerProperty_VirtInputPreroll,
        TitleServerProperty_UsePutTilesAPI,
        TitleServerProperty_NoAlfaNeeded,
        TitleServerProperty_IsBGO,
        TitleServerProperty_IsAO,
        TitleServerProperty_UseExternalTimeSource,
    };

	[ComImport, Guid("ED8D9DBC-6A1F-42FA-A8A9-78A3B22225B9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleServerMiscProperties
	{
        /// <summary>
        /// Each property value goes across as a single int, whatever that property means.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void TitleServerSetProperty(
            [In] CTitleServerSetProperty PropertyIndex,
            [In] int Val);
    }

	/// <summary>
	/// Method order here fixes the native vtable slots and must follow the native declaration.
	/// </summary>
	[ComImport, Guid("760679AA-0E34-4A48-8451-E9E440DFC6DF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss()]
    public interface ISLTitleServerTarget
	{
        /// <summary>
        /// The struct is passed by reference, so native code receives a pointer to the caller's
        /// CTargetParams rather than a copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetTargetParams(
                [In]ref CTargetParams pTargetParams);

        // Sets current target position to nexts frame.
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void NextFrame(
            [In] int ShotsToSkip);

        // Performs real rendering.
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RenderFrame_1(
            [In, MarshalAs(UnmanagedType.Interface)] ISLTitleRenderHelper_1 pRenderHelper);
    }

	[ComImport, Guid("A1948CE8-8868-4543-9BFC-956D886528CE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleServerTargetTimesEx
	{
        /// <summary>
        /// Ties one global shot number to three readings of system time: milliseconds, FILETIME
        /// units and performance-counter ticks scaled to 100 ns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetTargetAnchorTimes(
            [In] UInt64 ShowGlobalShot, [In] UInt32 SystemTimeInMs, [In] UInt64 SystemTimeAsFileTime, [In] UInt64 PerformanceCounterIn100ns);

        /// <summary>
        /// Takes two unsigned 64-bit shot numbers, one for rendering and one for showing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetTargetTimes(
            [In] UInt64 RenderGlobalShot, [In] UInt64 ShowGlobalShot);
    }
}
