/*
 * COM interface for a title's design properties, addressed by the DispIds shown. Description (2)
 * is read-only, name (6) is read-write and grid (10), a tagSIZE, can only be set. Strings cross
 * the COM boundary as BSTR. The members after grid are the rest of the element's design interface
 * that PritaRo calls: geometry, z-order and the indexed property list described by SLTMPropertyInfo.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	[ComImport]    
	[Guid("31D9B777-0F77-422B-B837-75D1FDE02DA1")]                    
	public interface ISLTMTitleDesign    
	{
		[DispId(2)]
		string Description
		{
			[DispId(2)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(6)]
		string name
		{
			[DispId(6)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			get;
			[DispId(6)]
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			set;
		}



		[DispId(10)]
		tagSIZE grid
		{
			[DispId(10)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			set;
		}

		int zOrder { get; set; }

		int zOrderBase { set; }

		int AlignToGrid { get; }

		tagRECT Rect { get; set; }

		tagPOINT Location { get; set; }

		tagSIZE Size { get; set; }

		tagSIZE TargetSize { set; }

		int PropertyCount { get; }

		SLTMPropertyInfo GetPropertyInfo(int index);

		void Init(tagSIZE grid, [MarshalAs(UnmanagedType.IUnknown)] object pICallback, int bDesignMode);

		void BeginInit();

		void EndInit();

		/// <summary>The value of property <paramref name="index"/>; get_Prop / set_Prop are the same property by name.</summary>
		object this[int index] { get; set; }

		object get_Prop(int index);

		void set_Prop(int index, object val);
	}
}
