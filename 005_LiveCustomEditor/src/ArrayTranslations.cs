/*
 * Lets a property grid show an int property as one of a list of names: the int is an index into a
 * string array, and conversion maps an index to its name and a name back to its index.
 * StringsArrayTypeConverter holds all the logic and asks subclasses for the array through
 * GetStrings. Each subclass unwraps the edited object from its PropDispNameWrapper as a
 * LiveSettings and returns one of its name arrays. A null array turns the conversions off, and
 * they fall back to the base TypeConverter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using ExtendedInterface.Localization;

namespace LiveCustomEditor
{
    public abstract class StringsArrayTypeConverter : TypeConverter
    {
        /// <summary>
        /// Returns the names indexed by the property value, or null when none are available; every
        /// other member calls it again, so the list is read fresh on each conversion.
        /// </summary>
        public abstract string[] GetStrings(ITypeDescriptorContext context);

        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            // Any int below the array length passes, so for an array of length 3 the values 0, 1
            // and 2 are valid and 3 is not.
            string[] names = GetStrings(context);
            if ((names != null) && (value is int) && ((int)value < names.Length))
                return true;
            else
                return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if ((destinationType == typeof(string)) && (GetStrings(context) != null))
                return true;
            return false;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if ((sourceType == typeof(string)) && (GetStrings(context) != null))
                return true;
            return false;
        }
        
        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo info, object value)
        {
            if (value is string)
            {
                // Any exception from GetStrings or the search is swallowed, so the value goes on
                // to the base conversion instead.
                try
                {
                    string[] names = GetStrings(context);
                    if (names != null)
                    {
                        string text = value as string;

                        // A linear search returns the first index whose name matches exactly and
                        // case-sensitively, so with names {"A", "", "C"} the text "C" becomes 2;
                        // with duplicate names the lowest index wins.
                        for (int index = 0; index < names.Length; ++index)
                        {
                            if (names[index] == text)
                                return index;
                        }
                    }
                }
                catch
                {
                }
            }
            // Reached for non-strings, unmatched text or a null array; the base TypeConverter
            // rejects a plain string here with NotSupportedException.
            return base.ConvertFrom(context, info, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destinationType)
        {
            string[] names = GetStrings(context);
            if ((names != null) && (value is int) && (destinationType == typeof(string)))
            {
                int index = (int)value;
                // An index at or past the end throws instead of producing text, so the stored
                // value has to stay inside the current array.
                if (index >= names.Length)
                    throw new ArgumentOutOfRangeException("VideoLines");
                return names[index];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }


        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }


        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            string[] names = GetStrings(context);
            if (names != null)
            {
                // Only indexes with a non-empty name are offered, so for {"A", "", "C"} the
                // drop-down lists 0 and 2, shown through ConvertTo as "A" and "C".
                ArrayList indexes = new ArrayList();
                for (int index = 0; index < names.Length; ++index)
                {
                    if (!string.IsNullOrEmpty(names[index]))
                        indexes.Add(index);
                }
                return new StandardValuesCollection(indexes);
            }
            return base.GetStandardValues(context);
        }
        
        /// <summary>
        /// Exclusive standard values make the grid offer a closed drop-down list rather than a free
        /// text box.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
    
    public class VideoBoardNumberTypeConverter : StringsArrayTypeConverter
    {
        /// <summary>
        /// Expects context.Instance to be a PropDispNameWrapper whose Unwrap is a LiveSettings;
        /// with no context it returns null, so conversions fall back to the base converter.
        /// </summary>
        public override string[] GetStrings(ITypeDescriptorContext context)
        {
            if (context == null)
                return null;
            LiveSettings settings = (LiveSettings)((PropDispNameWrapper)context.Instance).Unwrap;
            if (settings != null)
                return settings.VideoBoardNumberNames;
            else
                return null;
        }
    }

    public class VideoSourceNamesTypeConverter : StringsArrayTypeConverter
    {
        /// <summary>
        /// Same pattern as VideoBoardNumberTypeConverter, but reads VideoSourceNames.
        /// </summary>
        public override string[] GetStrings(ITypeDescriptorContext context)
        {
            if (context == null)
                return null;
            LiveSettings settings = (LiveSettings)((PropDispNameWrapper)context.Instance).Unwrap;
            if (settings != null)
                return settings.VideoSourceNames;
            else
                return null;
        }
    }

    public class VideoBoardsTypeConverter : StringsArrayTypeConverter
    {
        /// <summary>
        /// Same pattern, but reads VideoBoradsNames.
        /// </summary>
        public override string[] GetStrings(ITypeDescriptorContext context)
        {
            if (context == null)
                return null;
            LiveSettings settings = (LiveSettings)((PropDispNameWrapper)context.Instance).Unwrap;
            if (settings != null)
                return settings.VideoBoradsNames;
            else
                return null;
        }
    }

    public class VideoLinesTypeConverter : StringsArrayTypeConverter
    {
        /// <summary>
        /// Same pattern, but reads VideoLinesNames.
        /// </summary>
        public override string[] GetStrings(ITypeDescriptorContext context)
        {
            if (context == null)
                return null;
            LiveSettings settings = (LiveSettings)((PropDispNameWrapper)context.Instance).Unwrap;
            if (settings != null)
                return settings.VideoLinesNames;
            else
                return null;
        }
    }

    public class AudioLinesTypeConverter : StringsArrayTypeConverter
    {
        /// <summary>
        /// Same pattern, but reads AudioLinesNames.
        /// </summary>
        public override string[] GetStrings(ITypeDescriptorContext context)
        {
            if (context == null)
                return null;
            LiveSettings settings = (LiveSettings)((PropDispNameWrapper)context.Instance).Unwrap;
            if (settings != null)
                return settings.AudioLinesNames;
            else
                return null;
        }
    }
}
