/*
 * Wraps a FourInts value in a PropDispNameWrapper so a property grid can show it as an expandable
 * object, while parsing, formatting and construction go to a shared FourIntsConverter. The
 * converter translates at the boundary in both directions: results from the inner converter are
 * wrapped on the way in, and the wrapper is unwrapped before the value goes back out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using LiveSettingsControl;

namespace LiveCustomEditor
{
    [TypeConverter(typeof(FourIntsNWConverter))]
    public class FourIntsNameWrapper : PropDispNameWrapper
    {
        public FourIntsNameWrapper(FourInts fi)
            : base(fi)
        {
        }

        /// <summary>
        /// Hides the base Unwrap with a typed one; the cast relies on the constructor having been
        /// given a FourInts.
        /// </summary>
        public new FourInts Unwrap
        {
            get { return (FourInts)base.Unwrap; }
        }
    }

    public class FourIntsNWConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// A single static instance serves every FourIntsNWConverter object.
        /// </summary>
        static FourIntsConverter fic = new FourIntsConverter();
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            // Expects the inner converter to build a FourInts from the edited sub-values, which is
            // then wrapped so the grid keeps showing the wrapper.
            return new FourIntsNameWrapper((FourInts)fic.CreateInstance(context, propertyValues));
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return fic.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            object res = fic.ConvertFrom(context, culture, value);
            // Results that are not FourInts pass through unwrapped, so callers may get either type
            // back.
            FourInts ints = res as FourInts;
            if (ints != null)
                return new FourIntsNameWrapper(ints);
            else
                return res;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is FourIntsNameWrapper)
            {
                return fic.ConvertTo(context, culture, ((FourIntsNameWrapper)value).Unwrap, destinationType);
            }
            // Values that are not wrappers go to ExpandableObjectConverter's default handling.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
