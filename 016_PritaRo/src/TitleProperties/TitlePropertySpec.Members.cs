using System;
using ExtendedInterface.Windows.Forms;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
	/// <summary>
	/// Sub-properties: a spec may carry a bag of its own (an element that adds properties to a table), which is
	/// moved over when the element's property information changes and the spec is created again. None of
	/// the kinds here has sub-properties.
	/// </summary>
	public abstract partial class TitlePropertySpec
	{
		/// <summary>A new spec; with <paramref name="withSubProperties"/> false, its sub-properties are loaded afterwards (LoadSubProperties).</summary>
		public static TitlePropertySpec Create(TitleRegionBase region, SLTMPropertyInfo info, bool withSubProperties)
		{
			return Create(region, info);
		}

		public virtual PropertyBag SubPropertyBag
		{
			get { return null; }
		}

		public virtual void ClearSubProperties()
		{
		}

		public virtual void LoadSubProperties(PropertyBag subProperties)
		{
		}
	}
}
