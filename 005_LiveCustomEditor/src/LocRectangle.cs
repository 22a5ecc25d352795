/*
 * Gives the property grid an editable rectangle whose X, Y, Width and Height carry localized names
 * and descriptions. LocRectangleConverter parses and formats it as text through
 * System.Drawing.RectangleConverter, using the invariant culture in both directions. It also
 * builds new instances from edited sub-values and supplies sorted, wrapped property descriptors so
 * the sub-properties show their localized labels. LocRectangle itself is a mutable holder with no
 * checks, so negative or zero sizes pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using ExtendedInterface.Localization;

namespace LiveCustomEditor
{
    [TypeConverter(typeof(LocRectangleConverter))]
    public class LocRectangle
    {
        public LocRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Copies the four fields of a System.Drawing.Rectangle; ConvertFrom uses this to turn a
        /// parsed result into a LocRectangle.
        /// </summary>
        public LocRectangle(System.Drawing.Rectangle value)
        {
            X = value.X;
            Y = value.Y;
            Width = value.Width;
            Height = value.Height;
        }
        
        private int _x;
        [LocDescription("LocationXDescription", typeof(LocRectangle))]
        [LocDisplayName("LocationX", typeof(LocRectangle))]
        public int X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }

        private int _y;
        [LocDisplayName("LocationY", typeof(LocRectangle))]
        [LocDescription("LocationYDescription", typeof(LocRectangle))]
        public int Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        private int _width;
        [LocDescription("WidthDescription", typeof(LocRectangle))]
        [LocDisplayName("Width", typeof(LocRectangle))]
        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        private int _height;
        [LocDisplayName("Height", typeof(LocRectangle))]
        [LocDescription("HeightDescription", typeof(LocRectangle))]
        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }
    }

    public class LocRectangleConverter : TypeConverter
    {
        /// <summary>
        /// Each converter instance keeps its own RectangleConverter, which does the actual text
        /// handling in both directions.
        /// </summary>
        System.Drawing.RectangleConverter _rectangleConverter = new System.Drawing.RectangleConverter();

        public LocRectangleConverter()
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Beyond what the base allows, only strings are accepted; their layout is whatever
            // RectangleConverter reads, such as "10, 20, 300, 200".
            return (sourceType == typeof(string)) || base.CanConvertFrom(context, sourceType);
        }

        // Can convert to the destination type
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return (destinationType == typeof(string)) || base.CanConvertTo(context, destinationType);
        }

        // Convert from the source, if it's a string
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            System.Drawing.Rectangle nvalue = new System.Drawing.Rectangle();
            try
            {
                // The culture argument is replaced by InvariantCulture, so the comma list
                // separator is used on every machine, and "10, 20, 300, 200" becomes X 10, Y 20,
                // Width 300, Height 200.
                nvalue = (System.Drawing.Rectangle)_rectangleConverter.ConvertFrom(context, System.Globalization.CultureInfo.InvariantCulture, value);
            }
            catch (Exception ex)
            {
                // Argument errors and plain Exception are turned into an ArgumentException
                // carrying the localized wrong-format message, which names the input and the
                // expected rectangle format; other exception types are thrown again.
                if (ex is ArgumentException || ex.GetType().Equals(typeof(Exception)))
                {
                    throw new ArgumentException(string.Format(LiveCustomEditor.Properties.Resources.WrongFormatMessage, value, LiveCustomEditor.Properties.Resources.RectangleFormat));
                }
                else
                    throw ex;   
            }

            return new LocRectangle(nvalue);
        }

        // Convert to the destination, to a string
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is LocRectangle)
            {
                LocRectangle lrect = (LocRectangle)value;
                // Goes through a System.Drawing.Rectangle in the invariant culture, so the text
                // produced here matches what ConvertFrom reads back.
                return _rectangleConverter.ConvertTo(context, System.Globalization.CultureInfo.InvariantCulture, new System.Drawing.Rectangle(lrect.X, lrect.Y, lrect.Width, lrect.Height), destinationType);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        // Properties
        public override PropertyDescriptorCollection GetProperties(
           ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Descriptors come from the PropDispNameWrapper so they carry the localized display
            // names; they are then sorted with PropertyGridSortComparer, and each one is wrapped
            // in MyPropDesc bound to the unwrapped LocRectangle.
            PropDispNameWrapper wrapper = new PropDispNameWrapper(value);
            PropertyDescriptorCollection p = ((ICustomTypeDescriptor)wrapper).GetProperties(attributes);
            PropertyDescriptorCollection res = new PropertyDescriptorCollection(null);
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            foreach(PropertyDescriptor pd in p)
            {
                list.Add(pd);
            }
            list.Sort(0, list.Count, new PropertyGridSortComparer());
            for (int i = 0; i < list.Count; i++)
                res.Add(new MyPropDesc(wrapper.Unwrap, list[i] as PropertyDescriptor));
            return res;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            // Because GetCreateInstanceSupported returns true, the grid calls this after a
            // sub-property edit to build a new rectangle. All four keys must hold boxed ints,
            // otherwise ArgumentException is thrown.
            if (propertyValues == null)
                throw new System.ArgumentNullException("propertyValues");
                
            Object[] values = new Object[4];
            values[0] = propertyValues["X"]; // one int
            values[1] = propertyValues["Y"];
            values[2] = propertyValues["Width"];
            values[3] = propertyValues["Height"];

            for (int pos = 0; pos < values.Length; pos++)
            {
                if ((values[pos] == null) || !(values[pos] is int))
                    throw new System.ArgumentException("PropertyValueInvalidEntry");
            }

            return new LocRectangle((int)values[0], (int)values[1], (int)values[2], (int)values[3]);
        }

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
