/*
 * Sequential length-and-pointer pair with 4-byte packing, filled through
 * ISLTMTitleIcons.GetSmallIcon. The pointer refers to memory outside the struct.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	[StructLayout(LayoutKind.Sequential, Pack=4)]    
	[Guid("0007D08C-0585-4262-9636-BCEACDC37F3F")]    
	public struct SLTMSmallIcon    
	{
		public int length;

		public IntPtr aIcon;
	}
}
