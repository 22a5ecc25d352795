/*
 * Run states: eNone is -1 and the rest count up implicitly, from eStopping at 0 to eRunning at 4.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	[TypeIdentifier("9deabbf8-2b80-4a5c-a5ac-e6819f36d0e8", "LogotypeLib.SLTMRunTimeStatus")]    
	public enum SLTMRunTimeStatus    
	{
		eNone = -1,
		eStopping,
		ePreparing,
		eStopped,
		eStarting,
		eRunning
	}
}
