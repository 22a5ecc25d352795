/*
 * Defines an attribute that carries a fixed file-name filter string, set once by the constructor
 * and read back through Filter; nothing here applies the filter.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Windows.Forms;

using ExtendedInterface;
using ExtendedComponents;
using ExtendedInterface.Windows.Forms;
using ExtendedInterface.Localization;

using Microsoft.Win32;
using ColorFormatContainers;

namespace PritaRo.TitleProperties
{
	public class TitleFileNameFilterAttribute : Attribute
	{
		string _filter;

		public string Filter
		{
			get { return _filter; }
		}

		public TitleFileNameFilterAttribute(string filter)
		{
			_filter = filter;
		}
	}
}
