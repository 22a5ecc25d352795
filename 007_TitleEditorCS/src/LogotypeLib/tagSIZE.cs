/*
 * Two 32-bit ints laid out like the Win32 SIZE structure, used as the grid argument of the title
 * interfaces.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LogotypeLib
{
	[StructLayout(LayoutKind.Sequential, Pack=4)]
	public struct tagSIZE    
	{
		public int cx;

		public int cy;
	}
}
