/*
 * The description of one indexed property of a title element (ISLTMTitleDesign.GetPropertyInfo):
 * its names, type, category, default value, flags and type-specific extra data (int[2] / long[2] /
 * double[2] range, string[] enum names, string file filter). Also the RECT and POINT layouts the
 * design interface uses for the element's geometry.
 */
using System;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	public enum SLTMKnownTypes
	{
		SLTM_Type_Int32,
		SLTM_Type_Int64,
		SLTM_Type_Double,
		SLTM_Type_String,
		SLTM_Type_Rectangle,
		SLTM_Type_Point,
		SLTM_Type_Size,
		SLTM_Type_FileName,
		SLTM_Type_Color,
		SLTM_Type_Enum
	}

	[Flags]
	public enum SLTMPropertyFlags
	{
		SLTM_PropFlags_None = 0,
		SLTM_PropFlags_Mergable = 0x0001,
		SLTM_PropFlags_NoEditor = 0x0002,
		SLTM_PropFlags_ReadOnly = 0x0004,
		SLTM_PropFlags_Preview = 0x0008,
		SLTM_PropFlags_Task = 0x0010,
		SLTM_PropFlags_Browsable = 0x0020,
		SLTM_PropFlags_TaskEdit = 0x0040,
		SLTM_PropFlags_DoNotCheckRange = 0x0080
	}

	public struct SLTMPropertyInfo
	{
		public string name;
		public string displayName;
		public SLTMKnownTypes type;
		public string category;
		public string descr;
		public object defaultVal;
		public int index;
		public SLTMPropertyFlags attributes;
		public object extra;
	}

	[StructLayout(LayoutKind.Sequential, Pack=4)]
	public struct tagRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	[StructLayout(LayoutKind.Sequential, Pack=4)]
	public struct tagPOINT
	{
		public int x;
		public int y;
	}
}
