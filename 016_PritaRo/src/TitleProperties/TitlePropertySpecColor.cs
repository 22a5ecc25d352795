/*
 * Exposes an integer property of the region's design as a Color and saves it to XML as an
 * invariant-culture color string. Serialize writes the current value, while Deserialize only
 * stores the parsed color in newValue rather than writing the design.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
	public class TitlePropertySpecColor : TitlePropertySpec
	{
		public TitlePropertySpecColor(TitleRegionBase region, SLTMPropertyInfo info)
			: base(region, info)
		{
		}

		public override object Value
		{
			get 
			{
				object intVal = Region.Design.get_Prop(Index);
				// The stored int is read as packed ARGB, so alpha comes along; e.g. -16777216
				// becomes opaque black.
				Color color = Color.FromArgb((int)intVal);
				return color;
			}
			set 
			{
				int intVal = ((Color)value).ToArgb();
				Region.Design.set_Prop(Index, intVal);
			}
		}

		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			if (saveTask && !IsTask)
				return;

			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			ColorConverter colConv = new ColorConverter();
			xmlWr.WriteAttributeString(valueXMLAttrStr, colConv.ConvertToInvariantString(Value));

			xmlWr.WriteEndElement();
		}

		public override void Deserialize(XmlTextReader xmlRd)
		{
			if (ReadOnly)
			{
				return;
			}

			ColorConverter colConv = new ColorConverter();
			newValue = colConv.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
		}
	}
}
