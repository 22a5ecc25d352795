/*
 * Kinds of device objects that the FD enumerator can list, numbered from 0 to 24. FDObjType_Any is
 * 0, and FDObjType_Total, at 25, equals the number of kinds before it.
 */
using System.Runtime.InteropServices;


namespace FDExtSrvdLib
{
	public enum CFDObjType
	{
		FDObjType_Any = 0,
		FDObjType_Board = 1,
		FDObjType_VideoSrc = 2,
		FDObjType_VideoOut = 3,
		FDObjType_TitleTarget = 4,
		FDObjType_ASISrc = 5,
		FDObjType_RawASISrc = 6,
		FDObjType_ASIOut = 7,
		FDObjType_RawASIOut = 8,
		FDObjType_VideoMixSrc = 9,
		FDObjType_VideoPreviewSrc = 10,
		FDObjType_VideoStereoSrc = 11,
		FDObjType_WatchDog = 12,
		FDObjType_GenlockSrc = 13,
		FDObjType_ColorKeyer = 14,
		FDObjType_AudioSrc = 15,
		FDObjType_AudioMixSrc = 16,
		FDObjType_SoundOut = 17,
		FDObjType_AudioAuxSrc = 18,
		FDObjType_RawSDISrc = 19,
		FDObjType_SyncGen = 20,
		FDObjType_FreeRunVideoSrc = 21,
		FDObjType_FreeRunAudioSrc = 22,
		FDObjType_AudioPreviewSrc = 23,
		/// <summary>
		/// AnchorClock passes this value to enumerate clock devices.
		/// </summary>
		FDObjType_Clock = 24,
		FDObjType_Total = 25
	}
}
