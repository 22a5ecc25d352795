using System;
using System.ComponentModel;
using System.Drawing;
using ExtendedInterface.Windows.Forms;

namespace PritaRo.TitleProperties
{
	/// <summary>
	/// The property bag of a title region: each entry is a TitlePropertySpec whose value is read from and
	/// written to the region's title element.
	/// </summary>
	public class TitlePropertyBag : PropertyBag
	{
		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			e.Value = ((TitlePropertySpec)e.Property).Value;
		}

		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			((TitlePropertySpec)e.Property).Value = e.Value;
		}
	}

	/// <summary>Converter of double properties.</summary>
	public class TitleDoubleConverter : DoubleConverter
	{
	}

	/// <summary>Converter of point properties.</summary>
	public class TitlePointConverter : PointConverter
	{
	}

	/// <summary>Converter of size properties.</summary>
	public class TitleSizeConverter : SizeConverter
	{
	}
}
