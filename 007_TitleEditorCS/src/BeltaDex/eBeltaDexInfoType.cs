/*
 * Implicitly numbered kinds of About-box text, from eSLAInfoAboutDlgTitle at 0 to
 * eSLAInfoSoftwareTitle at 8.
 */
using System.Runtime.CompilerServices;


namespace BeltaDex
{
	public enum eBeltaDexInfoType    
	{
		eSLAInfoAboutDlgTitle,
		eSLAInfoProgramName,
		eSLAInfoVersionNum,
		eSLAInfoProgramDescr,
		eSLAInfoCopyrightStr,
		eSLAInfoCopyrightCompany,
		eSLAInfoRegisteredTo,
		eSLAInfoProductsList,
		eSLAInfoSoftwareTitle
	}
}
