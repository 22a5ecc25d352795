/*
 * Crash dump choices: eDTNoDump is 0, eDTMini is 1 and eDTFull is 2.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SLMiniDumpLib
{
	[TypeIdentifier("6979e6a7-5fac-472f-89a9-dec95378f0f0", "SLMiniDumpLib.EDumpTypeFlags")]    
	public enum EDumpTypeFlags    
	{
		eDTNoDump,
		eDTMini,
		eDTFull
	}
}
