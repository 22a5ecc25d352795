/*
 * IUnknown-based interface that sets a single string identified by an integer index.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace BeltaDex
{
	[Guid("E3608DE0-A4FC-4B80-B7DE-FF1E84885DA6")]    
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]            
	[TypeLibType(TypeLibTypeFlags.FNonExtensible)]    
	public interface IBeltaDexSetString   
	{
		// Methods
		void SetString(int lIndex, string bstrString);
	}
}
