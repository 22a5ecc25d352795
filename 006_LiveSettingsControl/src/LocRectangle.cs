using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using ExtendedInterface.Localization;

namespace LiveSettingsControl
{
    /// <summary>
    /// Rectangle with localized property names for the property grid
    /// </summary>
    [TypeConverter(typeof(LocRectangleConverter))]
    public class LocRectangle
    {
        private int _x;
        private int _y;
        private int _width;
        private int _height;

        /// <summary>
        /// LocRectangle
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public LocRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// LocRectangle
        /// </summary>
        /// <param name="value"></param>
        public LocRectangle(Rectangle value)
        {
            X = value.X;
            Y = value.Y;
            Width = value.Width;
            Height = value.Height;
        }

        [LocDescription("LocationXDescription", typeof(LocRectangle))]
        [LocDisplayName("LocationX", typeof(LocRectangle))]
        public int X
        {
            get { return _x; }
            set { _x = value; }
        }

        [LocDisplayName("LocationY", typeof(LocRectangle))]
        [LocDescription("LocationYDescription", typeof(LocRectangle))]
        public int Y
        {
            get { return _y; }
            set { _y = value; }
        }


        [LocDisplayName("Width", typeof(LocRectangle))]
        [LocDescription("WidthDescription", typeof(LocRectangle))]
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        [LocDescription("HeightDescription", typeof(LocRectangle))]
        [LocDisplayName("Height", typeof(LocRectangle))]
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }
    }

    /// <summary>
    /// Creates a displayable properties for the new type
    /// </summary>
    public class LocRectangleConverter : TypeConverter
    {
        /// <summary>
        /// Parsing and formatting are delegated to the framework's Rectangle converter, which fixes
        /// the text format.
        /// </summary>
        private RectangleConverter _rectangleConverter = new RectangleConverter();

        /// <summary>
        /// Returns whether this object supports properties, using the specified context.
        /// </summary>
        /// <param name="context"> A formatter context.  This object can be used to retrieve additional information about
        /// the environment this converter is being invoked from.  This may be null. </param>
        /// <returns>
        /// true if <see cref="M:System.ComponentModel.TypeConverter.GetProperties(System.ComponentModel.ITypeDescriptorContext,System.Object,System.Attribute[])"/> should be called to find the properties of this object; otherwise, false.
        /// </returns>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// When overridden in a derived class, returns whether this converter can convert an object to the given destination type using the context.
        /// </summary>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        /// <param name="context">A formatter context. This object can be used to get additional information about the environment this converter is being called from. This may be null, so you should always check. Also, properties on the context object may also return null.</param><param name="sourceType">A <see cref="T:System.Type"/> that represents the type you want to convert from.</param>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// When overridden in a derived class, returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        /// <param name="context">A formatter context. This object can be used to get additional information about the environment from which this converter is being invoked. This may be null, so you should always check. Also, properties on the context object may also return null. </param><param name="destinationType">A <see cref="T:System.Type"/> that represents the type you want to convert to. </param>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Strings are reported as a target, matching what ConvertTo produces through the
            // Rectangle converter.
            return (destinationType == typeof(string));
        }

        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"></see> to use as the current culture.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that represents the converted value. 
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            Rectangle rect = new Rectangle();
            try
            {
                // The invariant culture keeps the list separator fixed, so the same text parses on
                // any system locale.
                rect = (Rectangle)_rectangleConverter.ConvertFrom(context, System.Globalization.CultureInfo.InvariantCulture, value);
            }
            catch (Exception ex)
            {
                // Argument errors and plain Exception are reported with the localized format
                // message. Other exception types are rethrown as they are.
                if (ex is ArgumentException || ex.GetType().Equals(typeof(Exception)))
                {
                    throw new ArgumentException(String.Format(Properties.Resources.WrongFormatMessage, value,
                        Properties.Resources.RectangleFormat));
                }
                else
                {
                    throw ex;
                }
            }
            return new LocRectangle(rect);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo"></see>. If null is passed, the current culture is assumed.</param>
        /// <param name="destinationType">The <see cref="T:System.Type"></see> to convert the <paramref name="value"/> parameter to.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="destinationType"/> parameter is null.</exception>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is LocRectangle)
            {
                LocRectangle rect = (LocRectangle)value;
                // Formats through Rectangle with the invariant culture, so the text matches what
                // ConvertFrom accepts.
                return _rectangleConverter.ConvertTo(context, System.Globalization.CultureInfo.InvariantCulture, new Rectangle(rect.X, rect.Y, rect.Width, rect.Height), destinationType);
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a collection of properties for the type of object specified by the value parameter, using the specified context and attributes.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="value">An <see cref="T:System.Object"></see> that specifies the type of object to get the properties for</param>
        /// <param name="attributes">An array of type <see cref="T:Attribute"></see> that will be used as a filter.</param>
        /// <returns>
        /// A <see cref="T:System.ComponentModel.PropertyDescriptorCollection"></see> that contains the property descriptions for the specified object. If there are no properties, null is returned.
        /// </returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Properties are read through the localizing wrapper and sorted by the grid sort
            // comparer. Each one is then re-bound to the unwrapped object, so edits act on the
            // rectangle itself.
            PropDispNameWrapper tmpProp = new PropDispNameWrapper(value);
            PropertyDescriptorCollection colProps = ((ICustomTypeDescriptor)tmpProp).GetProperties(attributes);
            PropertyDescriptorCollection retVal = new PropertyDescriptorCollection(null);
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            foreach (PropertyDescriptor prop in colProps)
            {
                list.Add(prop);
            }
            list.Sort(0, list.Count, new PropertyGridSortComparer());
            for (int i = 0; i < list.Count; ++i)
            {
                retVal.Add(new MyPropDesc(tmpProp.Unwrap, (PropertyDescriptor)list[i]));
            }
            return retVal;
        }

        /// <summary>
        /// When overridden in a derived class, creates an instance of this type given a set of property values for the object.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="propertyValues">An <see cref="T:System.Collections.IDictionary"></see> of new property values.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> representing the given <see cref="T:System.Collections.IDictionary"></see>.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="propertyValues"/> array is null.</exception>
        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            if (propertyValues == null)
            {
                throw new ArgumentNullException("propertyValues");
            }
            // All four keys must be present and boxed ints. Anything else is rejected before
            // construction.
            object[] valueArray = new object[] { propertyValues["X"], propertyValues["Y"], propertyValues["Width"], propertyValues["Height"] };
            for (int i = 0; i < valueArray.Length; i++)
            {
                if ((valueArray[i] == null) || !(valueArray[i] is int))
                {
                    throw new ArgumentException("PropertyValueInvalidEntry");
                }
            }
            return new LocRectangle((int)valueArray[0], (int)valueArray[1], (int)valueArray[2], (int)valueArray[3]);
        }

        /// <summary>
        /// When overridden in a derived class, returns whether changing a value on this object requires a call to <see cref="ITypeDescriptorContext"></see>.
        /// </summary>
        /// <param name="context">A formatter context. This object can be used to get additional information about the environment this converter is being invoked from. This may be null, so you should always check. Also, properties on the context object may also return null.</param>
        /// <returns>
        /// true if <see cref="M:System.ComponentModel.TypeConverter.CreateInstance(System.Collections.IDictionary)"></see> should be called when a change is made to any of the object's properties; otherwise, false.
        /// </returns>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            // Lets the grid rebuild the rectangle from its four sub-values after each edit.
            return true;
        }
    }
}
