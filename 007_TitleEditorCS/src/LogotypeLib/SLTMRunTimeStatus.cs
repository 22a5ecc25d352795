/*
 * Run states: eNone is -1 and the rest count up implicitly, from eStopping at 0 to eRunning at 4.
 * Callers compare them by order (the lowest state of an object's elements wins).
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	public enum SLTMRunTimeStatus    
	{
		eNone = -1,
		eStopping,
		ePreparing,
		eStopped,
		eStarting,
		eRunning,
		// The same states under the names the runtime (018) and the older editor files use.
		eError = ePreparing,
		SLTM_RT_STATUS_ERR = ePreparing,
		SLTM_RT_STATUS_BUSY = ePreparing,
		SLTM_RT_STATUS_STOP = eStopped,
		SLTM_RT_STATUS_PAUSE = eStarting,
		SLTM_RT_STATUS_RUNN = eRunning,
		SLTM_RT_STATUS_COMPLETED = eRunning
	}
}
