/*
 * Crash dump choices: eDTNoDump is 0, eDTMini is 1 and eDTFull is 2.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SLMiniDumpLib
{
	public enum EDumpTypeFlags    
	{
		eDTNoDump,
		eDTMini,
		eDTFull
	}
}
