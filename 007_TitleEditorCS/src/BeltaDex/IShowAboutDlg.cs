/*
 * Interface with one call that takes the parent window and module handles as 32-bit ints, plus an
 * icon ID, a license-requirement value and a locale.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace BeltaDex
{
	[Guid("8D578F9B-D703-4377-A3B3-A59CC0991AC7")]    
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]            
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]    
	public interface IShowAboutDlg    
	{
		[DispId(0x60010000)]
		void ShowAboutDlg(int lParentHwnd, int lModuleHandle, int lIconID, int lUserLicenseRequire, int lLocale);
	}
}
