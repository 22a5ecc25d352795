/*
 * Crash dialog choices: eSDNever is -1, eSDShow is 0 and eSDNotShow is 1.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SLMiniDumpLib
{
	[TypeIdentifier("6979e6a7-5fac-472f-89a9-dec95378f0f0", "SLMiniDumpLib.EShowDialogFlags")]    
	public enum EShowDialogFlags    
	{
		eSDNever = -1,
		eSDShow = 0,
		eSDNotShow = 1
	}
}
