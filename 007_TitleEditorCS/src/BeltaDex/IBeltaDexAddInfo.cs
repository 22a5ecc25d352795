/*
 * IUnknown-based interface that passes three strings in one call: additional information text,
 * button text and caption.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace BeltaDex
{
	[Guid("424ED810-EE03-4BC1-8058-E882B1C6E330")]    
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]            
	[TypeLibType(TypeLibTypeFlags.FNonExtensible)]    
	public interface IBeltaDexAddInfo   
	{
		// Methods
		void SetAddInfo(string bstrAddInfo, string bstrButton, string bstrCaption);
	}
}
