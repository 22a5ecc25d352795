/*
 * Crash dialog choices: eSDNever is -1, eSDShow is 0 and eSDNotShow is 1.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SLMiniDumpLib
{
	public enum EShowDialogFlags    
	{
		eSDNever = -1,
		eSDShow = 0,
		eSDNotShow = 1
	}
}
