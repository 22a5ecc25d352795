/*
 * The element's custom property editor interface, as far as the live-settings editor (005) calls it:
 * GetCustomParams asks the element about one of its properties; command 0 asks for the board family
 * that the property's live-settings file is meant for.
 */
using System;


namespace LogotypeLib
{
	public interface ISLTMTitleCustomUIEditor2
	{
		string GetCustomParams(int propertyIndex, uint cmd);
	}
}
