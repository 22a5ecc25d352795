// Dialog's text slots, numbered as eBeltaDexInfoType's slots of the same names, and the resource id of the exe's
// application icon (32512, the compiler's id for the icon of <ApplicationIcon>).
namespace BeltaDex
{
	public enum SetStrings
	{
		SetStr_AboutDlgTitle,
		SetStr_ProgramName,
		SetStr_VersionNum,
		SetStr_ProgramDescr,
		SetStr_CopyrightStr,
		SetStr_CopyrightCompany
	}

	public enum IconRes
	{
		ViewIcon_AppIcon = 32512
	}
}
