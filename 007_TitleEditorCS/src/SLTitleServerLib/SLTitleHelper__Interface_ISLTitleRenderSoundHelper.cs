/*
 * Sound-side COM declarations: a sample format, a per-shot buffer descriptor, target sound
 * parameters with a field mask, a helper that takes a count of shot descriptors, and a target that
 * takes the sound parameters and a maximum shot count.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SLTitleServerLib
{
    public enum CSoundSampleType
    {
        SoundSampeType_16bit,
        SoundSampeType_Float
    }

    /// <summary>
    /// Two ints followed by a pointer: 12 bytes in a 32-bit process and 16 in a 64-bit one, because
    /// IntPtr matches the process pointer size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4), ComConversionLoss]
    public struct CSoundShotDescriptor
    {
        public int m_MaxSize;
        public int m_Size;
        public System.IntPtr m_Buffer;
    };

    /// <summary>Which fields of CSoundTargetParams a call sets.</summary>
    public enum CSoundTargetParamsFlags
    {
        /// <summary>
        /// -1 has every bit set, so any field mask tested against it matches.
        /// </summary>
        SoundTargetParam_All = -1
    }

    /// <summary>
    /// Pack 8 puts m_Type at offset 16, then pads so that m_FrameRate lands at 24, for 32 bytes in
    /// all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), ComConversionLoss]
    public struct CSoundTargetParams
    {
        public int m_Valid;
        public int m_SampleRate;
        public int m_SampleSize; // size of a single channel sample 
        public int m_Channels;
        public CSoundSampleType m_Type;
        public double m_FrameRate;
    }

    [ComImport, Guid("1E0865AB-A1C2-4F71-BA80-E80298634D51"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss()]
    public interface ISLTitleRenderSoundHelper
	{
        /// <summary>
        /// pSoundShots is marshaled as a pointer, so passing the first element of a descriptor
        /// array lets native code reach ShotsCount consecutive descriptors.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PutSoundBuffers(
            [In] int ShotsCount,
            [In] ref CSoundShotDescriptor pSoundShots);
    }

    [ComImport, Guid("B362F5ED-EE20-4585-880F-E0815C40E252"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss()]
    public interface ISLTitleServerSoundTarget
	{
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetSoundTargetParams(
            [In]ref CSoundTargetParams pSoundTargetParams,
            [In]int MaxSoundShotsNmb
        );
    }
}
