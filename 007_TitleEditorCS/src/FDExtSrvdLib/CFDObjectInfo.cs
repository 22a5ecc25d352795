/*
 * Marshaled record for one enumerated device, laid out sequentially with 4-byte packing. Each
 * ushort array field is inline and holds exactly 128 elements. Field order, field types and array
 * sizes must stay as declared so the managed layout matches the native one.
 */
using System.Runtime.InteropServices;


namespace FDExtSrvdLib
{
	[StructLayout(LayoutKind.Sequential, Pack=4)]
	public struct CFDObjectInfo
	{
		public int m_Valid;

		public CFDObjType m_FDObjType;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=128, ArraySubType=(UnmanagedType)80)]
		public ushort[] m_FDObjRegName;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=128, ArraySubType=(UnmanagedType)80)]
		public ushort[] m_FDObjName;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=128, ArraySubType=(UnmanagedType)80)]
		public ushort[] m_FDObjFriendlyName;

		public int m_BoardIndex;

		public int m_IndexInBoard;

		public int m_ObjTypeChannel;

		public int m_SoundChannels;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=128, ArraySubType=(UnmanagedType)80)]
		public ushort[] m_BoardName;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=128, ArraySubType=(UnmanagedType)80)]
		public ushort[] m_BoardType;
	}
}
