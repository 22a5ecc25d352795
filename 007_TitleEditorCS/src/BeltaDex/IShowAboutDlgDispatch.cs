/*
 * Dual-interface counterpart of IShowAboutDlg. Its ShowAboutDlg2 takes the parent window and
 * module handles as 64-bit long values instead of int.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace BeltaDex
{
	[Guid("D09CB827-1A1F-46E1-BDFE-92BD8D96D8E1")]            
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]    
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]    
	public interface IShowAboutDlgDispatch    
	{
		[DispId(1)]
		void ShowAboutDlg2(long lParentHwnd, long lModuleHandle, int lIconID, int lUserLicenseRequire, int lLocale);
	}
}
