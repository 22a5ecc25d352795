/*
 * Typed attributes for the settings tree. Each Attr registers itself with its owning Elem when
 * constructed and keeps its value both as a typed Val and as the string Value. In Attr<T>, every
 * write to Val runs Validate and then ValueToString, and a write to Value runs StringToValue
 * first, so the stored string is always the normalized form of the typed value. Subclasses supply
 * the conversions, mostly with the invariant culture, and the Select and Range variants limit
 * values to a list or clamp them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;
using System.Windows;

namespace Common
{
    public class Attr
    {
        protected XName _Name;
        protected string _Value;

        public Attr(Elem elem, XName name)
        {
            _Name = name;
            // Registers with the owning element during construction; a null elem throws here.
            elem.Add(this);
        }

        public XName Name { get { return _Name; } }

        /// <summary>
        /// Plain string slot; Attr&lt;T&gt; overrides only the setter, so reads still come from
        /// _Value.
        /// </summary>
        public virtual string Value { get { return _Value; } set { _Value = value; } }
    }

    public class Attr<T> : Attr
    {
        protected T _Val;

        public Attr(Elem elem, XName name, T value)
            : base(elem, name)
        {
            // Val is set through the property, so Validate runs before a derived constructor has
            // set its list or bounds. The Select and Range subclasses assign Val a second time for
            // that reason.
            Val = value;
        }

        public T Val
        {
            get
            {
                return _Val;
            }
            set
            {
                _Val = Validate(value);
                // The string form is refreshed on every write, keeping it in step with the
                // validated value.
                _Value = ValueToString(_Val);
            }
        }

        /// <summary>
        /// The text is parsed, then passed through Val, so the stored string is normalized. For
        /// AttrBool, setting "yes" fails to parse, becomes false and is stored as "False".
        /// </summary>
        public override string Value { set { Val = StringToValue(value); } }
        public virtual T Validate(T value) { return value; }
        /// <summary>
        /// The base conversions return null and default(T); each concrete type overrides both.
        /// </summary>
        public virtual string ValueToString(T value) { return null; }
        public virtual T StringToValue(string value) { return default(T); }
        /// <summary>
        /// Normalizes a string without storing it. For AttrIntRange 1 to 100, "250" parses to 250,
        /// clamps to 100 and comes back as "100".
        /// </summary>
        public string ValidateString(string value) { return ValueToString(Validate(StringToValue(value))); }
    }

    public class AttrString : Attr<string>
    {
        public AttrString(Elem elem, XName name, string value) 
            : base(elem, name, value) { }
        public override string ValueToString(string value) { return value; }
        public override string StringToValue(string value) { return value; }
    }

    public class AttrStringSelect : AttrString
    {
        public string[] List;

        public AttrStringSelect(Elem elem, XName name, string value, string[] list)
            : base(elem, name, value)
        {
            List = list;
            // Applied again now that List is set; during the base constructor List was still null
            // and Validate let any value through.
            Val = value;
        }

        /// <summary>
        /// Keeps only exact members of List and falls back to its first entry; a null or empty list
        /// keeps everything.
        /// </summary>
        public override string Validate(string value)
        {
            if (List == null || List.Length == 0)
                return value;
            foreach (string item in List)
                if (item == value)
                    return value;
            return List[0];
        }
    }

    public class AttrBool : Attr<bool>
    {
        public AttrBool(Elem elem, XName name, bool value)
            : base(elem, name, value) { }
        public override string ValueToString(bool value) { return value.ToString(CultureInfo.InvariantCulture); }
        /// <summary>
        /// Text that does not parse, including null, gives false.
        /// </summary>
        public override bool StringToValue(string value) 
        {
            bool val = false;
            bool.TryParse(value, out val);
            return val; 
        }
    }

    public class AttrInt : Attr<int>
    {
        public AttrInt(Elem elem, XName name, int value)
            : base(elem, name, value) { }
        public override string ValueToString(int value) { return value.ToString(CultureInfo.InvariantCulture); }
        public override int StringToValue(string value) 
        {
            int val = 0;
            // The Integer style allows a sign and surrounding spaces but no thousands separators;
            // overflow or other text gives 0.
            Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out val);
            return val; 
        }
    }

    public class AttrIntSelect : AttrInt
    {
        public int[] List;
        
        public AttrIntSelect(Elem elem, XName name, int value, int[] list)
            : base(elem, name, value) 
        {
            List = list;
            Val = value;
        }

        /// <summary>
        /// With the list {10, 20, 30}, 20 is kept and 25 becomes 10.
        /// </summary>
        public override int Validate(int value)
        {
            if (List == null || List.Length == 0)
                return value;
            foreach (int item in List)
                if (item == value)
                    return value;
            return List[0];
        }
    }

    public class AttrIntRange : AttrInt
    {
        public int MinValue;
        public int MaxValue;

        public AttrIntRange(Elem elem, XName name, int value, int min, int max)
            : base(elem, name, value) 
        {
            MinValue = min;
            MaxValue = max;
            // Re-applied after the bounds are set. In the base constructor both bounds were 0, so
            // a value of 50 was clamped to 0; with bounds 1 to 100 it now stays 50.
            Val = value;
        }
        
        public override int Validate(int value)
        {
            // Clamps into [MinValue, MaxValue]; if MinValue exceeds MaxValue, the result is always
            // MinValue.
            return Math.Max(MinValue, Math.Min(MaxValue, value));
        }
    }

    public class AttrLong : Attr<long>
    {
        public AttrLong(Elem elem, XName name, long value)
            : base(elem, name, value) { }
        public override string ValueToString(long value) { return value.ToString(CultureInfo.InvariantCulture); }
        /// <summary>
        /// Same parsing rules as AttrInt, over the 64-bit range.
        /// </summary>
        public override long StringToValue(string value)
        {
            long val = 0;
            Int64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out val);
            return val;
        }
    }

    public class AttrLongSelect : AttrLong
    {
        private long[] List;

        public AttrLongSelect(Elem elem, XName name, long value, long[] list)
            : base(elem, name, value)
        {
            List = list;
            Val = value;
        }

        public override long Validate(long value)
        {
            if (List == null || List.Length == 0)
                return value;
            foreach (long item in List)
                if (item == value)
                    return value;
            return List[0];
        }
    }

    public class AttrLongRange : AttrLong
    {
        public long MinValue;
        public long MaxValue;

        public AttrLongRange(Elem elem, XName name, long value, long min, long max)
            : base(elem, name, value)
        {
            MinValue = min;
            MaxValue = max;
            Val = value;
        }

        public override long Validate(long value)
        {
            return Math.Max(MinValue, Math.Min(MaxValue, value));
        }
    }

    public class AttrDouble : Attr<double>
    {
        public AttrDouble(Elem elem, XName name, double value)
            : base(elem, name, value) { }
        public override string ValueToString(double value) { return value.ToString(CultureInfo.InvariantCulture); }
        public override double StringToValue(string value) 
        {
            double val = 0.0;
            // The Float style accepts a point, an exponent and a sign, but "1,5" fails and gives
            // 0.0.
            Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out val);
            return val;
        }
    }

    public class AttrDoubleSelect : AttrDouble
    {
        private double[] List;

        public AttrDoubleSelect(Elem elem, XName name, double value, double[] list)
            : base(elem, name, value) 
        {
            List = list;
            Val = value;
        }

        public override double Validate(double value)
        {
            if (List == null || List.Length == 0)
                return value;
            foreach (double item in List)
            {
                // Matching uses exact equality, so a computed value must equal a list entry
                // exactly to be kept.
                if (item == value)
                    return value;
            }
            return List[0];
        }
    }

    public class AttrDoubleRange : AttrDouble
    {
        public double MinValue;
        public double MaxValue;

        public AttrDoubleRange(Elem elem, XName name, double value, double min, double max)
            : base(elem, name, value) 
        {
            MinValue = min;
            MaxValue = max;
            Val = value;
        }
        
        public override double Validate(double value)
        {
            // A NaN value passes through unclamped, since Math.Min and Math.Max return NaN.
            return Math.Max(MinValue, Math.Min(MaxValue, value));
        }
    }

    public class AttrPoint : Attr<Point>
    {
        public AttrPoint(Elem elem, XName name, Point value)
            : base(elem, name, value) { }
        public override string ValueToString(Point value) { return string.Format("{0},{1}", value.X.ToString(CultureInfo.InvariantCulture), value.Y.ToString(CultureInfo.InvariantCulture)); }
        public override Point StringToValue(string value)
        {
            double vX = 0.0;
            double vY = 0.0;
            // Splitting on spaces and commas reads "3.5,2" and "3.5 2" alike. A missing or
            // unparsable part becomes 0, so "7" gives (7, 0).
            string[] svalue = value.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (svalue.Length > 0) Double.TryParse(svalue[0], NumberStyles.Float, CultureInfo.InvariantCulture, out vX);
            if (svalue.Length > 1) Double.TryParse(svalue[1], NumberStyles.Float, CultureInfo.InvariantCulture, out vY);
            return new Point(vX, vY);
        }
    }

    public class AttrRect: Attr<Rect>
    {
        public AttrRect(Elem elem, XName name, Rect value)
            : base(elem, name, value) { }
        public override string ValueToString(Rect value) { return string.Format("{0},{1},{2},{3}", value.X.ToString(CultureInfo.InvariantCulture), value.Y.ToString(CultureInfo.InvariantCulture), value.Width.ToString(CultureInfo.InvariantCulture), value.Height.ToString(CultureInfo.InvariantCulture)); }
        public override Rect StringToValue(string value)
        {
            double vX = 0.0;
            double vY = 0.0;
            double vW = 0.0;
            double vH = 0.0;
            // Parts fill X, Y, Width and Height in order, so "10,20,300" gives a rect 300 wide
            // with height 0. A negative width or height makes the Rect constructor throw.
            string[] svalue = value.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (svalue.Length > 0) Double.TryParse(svalue[0], NumberStyles.Float, CultureInfo.InvariantCulture, out vX);
            if (svalue.Length > 1) Double.TryParse(svalue[1], NumberStyles.Float, CultureInfo.InvariantCulture, out vY);
            if (svalue.Length > 2) Double.TryParse(svalue[2], NumberStyles.Float, CultureInfo.InvariantCulture, out vW);
            if (svalue.Length > 3) Double.TryParse(svalue[3], NumberStyles.Float, CultureInfo.InvariantCulture, out vH);
            return new Rect(vX, vY, vW, vH);
        }
    }

    public class AttrTimeSpan : Attr<TimeSpan>
    {
        public AttrTimeSpan(Elem elem, XName name, TimeSpan value)
            : base(elem, name, value)
        {
        }
        /// <summary>
        /// The default ToString writes the constant form, such as 1.02:03:04, which TryParse reads
        /// back.
        /// </summary>
        public override string ValueToString(TimeSpan value) { return value.ToString(); }
        public override TimeSpan StringToValue(string value)
        {
            TimeSpan val = TimeSpan.MinValue;
            TimeSpan.TryParse(value, out val);
            return val;
        }
    }

    public class AttrDateTime : Attr<DateTime>
    {
        public AttrDateTime(Elem elem, XName name, DateTime value)
            : base(elem, name, value)
        {
        }
        /// <summary>
        /// The F digits drop trailing zeros of the fraction, so whole seconds are written with no
        /// fraction and ParseExact still accepts them.
        /// </summary>
        public static string DateTimeFormat() { return "yyyy-MM-dd HH:mm:ss.FFFFFFF"; }
        public override string ValueToString(DateTime value) { return value.ToString(DateTimeFormat(), CultureInfo.InvariantCulture); }
        public override DateTime StringToValue(string value)
        {
            DateTime val = DateTime.MinValue;
            // Any text not in exactly this format falls back to DateTime.MinValue.
            try { val = DateTime.ParseExact(value, DateTimeFormat(), CultureInfo.InvariantCulture); }
            catch { }
            return val;
        }
    }

}
