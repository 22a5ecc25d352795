/*
 * Wraps each value that a title region's design object holds by index as a typed property-grid
 * entry, and reads and writes it as XML. Create picks a subclass from the property info's type
 * code, and the base constructor uses the same code to pick the CLR type, editor and converter
 * names. It also turns the flag bits into grid behaviour. Each subclass's Value converts between
 * the grid type and the stored form in Region.Design[Index], such as range-checked numbers or int
 * arrays for geometry, and some update shared state such as the static z-order table or the
 * region's size. Serialize writes one element per property with a value attribute, and Deserialize
 * reads it back through newValue unless the property is flagged read-only.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;

using ExtendedInterface;
using ExtendedInterface.Windows.Forms;


using LogotypeLib;
using SLTOOLKITLib;
using SLLogDllLib;

using ExtendedComponents;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using ExtendedInterface.Localization;

namespace PritaRo.TitleProperties
{
	public abstract partial class TitlePropertySpec : PropertySpec
	{
		/// <summary>
		/// Name of the XML attribute that carries a property's text in both Serialize and
		/// Deserialize.
		/// </summary>
		public const string valueXMLAttrStr		= "value";

		/// <summary>
		/// Owning region; its Design object stores the actual value at _index.
		/// </summary>
		protected readonly TitleRegionBase _region;
		/// <summary>
		/// Position of this property in Region.Design, used by every Value accessor.
		/// </summary>
		readonly int _index;
		/// <summary>
		/// Bit set of SLTM flags that drives the read-only, browsable, task, editor and merge
		/// behaviour below.
		/// </summary>
		SLTMPropertyFlags _flags;

		/// <summary>
		/// The base receives the CLR type, editor name and converter name derived from info.type,
		/// so these match the subclass that Create builds for the same type.
		/// </summary>
		protected TitlePropertySpec(TitleRegionBase region, SLTMPropertyInfo info)
			: base(info.name, info.displayName, GetTypeFromSLTMEnum(info.type), info.category, info.descr, info.defaultVal, GetUIEditor(info.type), GetTypeConverter(info.type))
		{
			_region	= region;
			_index	= info.index;
			_flags	= info.attributes;

			// Puts a MergablePropertyAttribute from the Mergable flag ahead of whatever attributes
			// the base constructor already set, then replaces base.Attributes with the combined
			// array.
			ArrayList arrayList = new ArrayList();

			MergablePropertyAttribute mergablePropertyAttribute = new MergablePropertyAttribute((_flags & SLTMPropertyFlags.SLTM_PropFlags_Mergable) != 0);
			arrayList.Add(mergablePropertyAttribute);

			// add everything else
			if (this.Attributes != null)
				arrayList.AddRange(this.Attributes);

			// copy the new list to Attributes
			base.Attributes = (Attribute[])arrayList.ToArray(typeof(Attribute));
		}

        #region Public methods

		/// <summary>
		/// True when the NoEditor flag is set; the GetEditor overrides then return no editor.
		/// </summary>
		public bool NoEditor
		{
			get { return (_flags & SLTMPropertyFlags.SLTM_PropFlags_NoEditor) != 0; }
		}

		public bool ReadOnly
		{
			get { return (_flags & SLTMPropertyFlags.SLTM_PropFlags_ReadOnly) != 0; }
		}

		/// <summary>
		/// In design mode only the ReadOnly flag counts; otherwise a property is also read-only
		/// unless it has the Preview flag. For example, flags Browsable alone are editable in
		/// design mode but read-only outside it.
		/// </summary>
		public override bool IsReadOnly
		{
			get { return Region._designMode ? (_flags & SLTMPropertyFlags.SLTM_PropFlags_ReadOnly) != 0 : (((_flags & SLTMPropertyFlags.SLTM_PropFlags_ReadOnly) != 0) || (_flags & SLTMPropertyFlags.SLTM_PropFlags_Preview) == 0); }
		}

		public virtual bool IsTask
		{
			get { return (_flags & SLTMPropertyFlags.SLTM_PropFlags_Task) != 0; }
		}

		/// <summary>
		/// Requires the Browsable flag; outside design mode a property that also has TaskEdit is
		/// hidden.
		/// </summary>
		public override bool IsBrowsable
		{
			get
			{
				bool res = ((_flags & SLTMPropertyFlags.SLTM_PropFlags_Browsable) != 0);

				if (!Region._designMode)
					res = res && ((_flags & SLTMPropertyFlags.SLTM_PropFlags_TaskEdit) == 0);

				return res;
			}
		}

		public virtual bool DoNotCheckRange
		{
			get { return (_flags & SLTMPropertyFlags.SLTM_PropFlags_DoNotCheckRange) != 0; }
		}

		/// <summary>
		/// Called with the reader on the property's element; implementations read its attributes
		/// and assign through newValue.
		/// </summary>
		public abstract void Deserialize(XmlTextReader xmlRd);

		/// <summary>
		/// Normal save: writes non-task properties too and skips values equal to the default.
		/// </summary>
		public void Serialize(XmlWriter xmlWr)
		{
			Serialize(xmlWr, false);
		}

		/// <summary>
		/// With saveTask true only task properties are written, and they are written even at their
		/// default value.
		/// </summary>
		public abstract void Serialize(XmlWriter xmlWr, bool saveTask);

        #endregion

        #region Public properties

		/// <summary>
		/// Must be paired with EndEdit, which calls EndInit on the same design object.
		/// </summary>
		public void BeginEdit()
		{
			Region.Design.BeginInit();
		}

		public void EndEdit()
		{
			Region.Design.EndInit();
		}

		public abstract object Value
		{
			get;
			set;
		}

		/// <summary>
		/// Deserialize assigns here so every loaded value passes NeedSet before reaching Value;
		/// NeedSet returns true for every value, so each assignment reaches the Value setter.
		/// </summary>
		protected object newValue
		{
			set
			{
				if (NeedSet(value))
					Value = value;
			}
		}

		public TitleRegionBase Region
		{
			get { return _region;}
		}

        public int Index
        {
            get { return _index; }
        }

		#endregion

		/// <summary>
		/// Skips non-task properties in a task save, and in a normal save skips a value that has
		/// the default's exact type and equals it. For example, an Int32 at default 0 is omitted
		/// normally but written in a task save if IsTask is set.
		/// </summary>
		protected bool NeedSave(object value, bool saveTask)
		{
			if (saveTask && !IsTask)
				return false;

			if (DefaultValue != null && DefaultValue.GetType() == value.GetType() && value.Equals(DefaultValue) && !saveTask)
				return false;

			return true;
		}

		protected bool NeedSet(object value)
		{
			return true;
		}

		/// <summary>
		/// Throws an SLXmlException carrying the reader's line and position when the value
		/// attribute is absent.
		/// </summary>
		protected string GetStrFromValueAttr(XmlTextReader xmlRd)
		{
			string valueStr = xmlRd[valueXMLAttrStr];

			if (valueStr == null)
				throw new SLXmlException(Region.TitleLog, LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), _region.Design.name, "XMLAttributeIsMissing", valueXMLAttrStr, xmlRd.Name), null, xmlRd.LineNumber, xmlRd.LinePosition);

			return valueStr;
		}

		#region ToType

		/// <summary>
		/// FileName maps to string like String; the two differ only in the editor chosen by
		/// GetUIEditor. An unknown code throws.
		/// </summary>
		public static Type GetTypeFromSLTMEnum(SLTMKnownTypes t)
		{
			switch (t)
			{
				case SLTMKnownTypes.SLTM_Type_Int32:		return typeof(int);
				case SLTMKnownTypes.SLTM_Type_Int64:		return typeof(long);
				case SLTMKnownTypes.SLTM_Type_Double:		return typeof(double);
				case SLTMKnownTypes.SLTM_Type_String:		return typeof(string);
				case SLTMKnownTypes.SLTM_Type_Rectangle:	return typeof(Rectangle);
				case SLTMKnownTypes.SLTM_Type_Point:		return typeof(Point);
				case SLTMKnownTypes.SLTM_Type_Size:			return typeof(Size);
				case SLTMKnownTypes.SLTM_Type_FileName:		return typeof(string);
				case SLTMKnownTypes.SLTM_Type_Color:		return typeof(Color);
				case SLTMKnownTypes.SLTM_Type_Enum:			return typeof(TitleEnum);
				default:									throw new Exception(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "UnknownType"));
			}
		}

		#endregion

		#region UIEditor

		/// <summary>
		/// Returns assembly-qualified editor type names, or null where the base gets no editor
		/// name; Int32 still gets an editor from its GetEditor override.
		/// </summary>
		public static string GetUIEditor(SLTMKnownTypes t)
		{
			switch (t)
			{
				case SLTMKnownTypes.SLTM_Type_Int32:		return null;
				case SLTMKnownTypes.SLTM_Type_Int64:		return null;
				case SLTMKnownTypes.SLTM_Type_Double:		return typeof(TitleDoubleEditor).AssemblyQualifiedName;
				case SLTMKnownTypes.SLTM_Type_String:		return null;
				case SLTMKnownTypes.SLTM_Type_Rectangle:	return null;
				case SLTMKnownTypes.SLTM_Type_Point:		return null;
				case SLTMKnownTypes.SLTM_Type_Size:			return null;
				case SLTMKnownTypes.SLTM_Type_FileName:		return typeof(TitleFileNameEditor).AssemblyQualifiedName;
				case SLTMKnownTypes.SLTM_Type_Color:		return null;
				case SLTMKnownTypes.SLTM_Type_Enum:			return null;
				default:									throw new Exception(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "UnknownType"));
			}
		}

		#endregion

		#region Converter

		/// <summary>
		/// Returns assembly-qualified converter type names; Color uses the standard ColorConverter.
		/// This switch, GetTypeFromSLTMEnum, GetUIEditor and Create must list the same type codes.
		/// </summary>
		public static string GetTypeConverter(SLTMKnownTypes t)
		{
			switch (t)
			{
				case SLTMKnownTypes.SLTM_Type_Int32:		return null;
				case SLTMKnownTypes.SLTM_Type_Int64:		return null;
				case SLTMKnownTypes.SLTM_Type_Double:		return typeof(TitleDoubleConverter).AssemblyQualifiedName;
				case SLTMKnownTypes.SLTM_Type_String:		return null;
				case SLTMKnownTypes.SLTM_Type_Rectangle:	return null;
				case SLTMKnownTypes.SLTM_Type_Point:		return typeof(TitlePointConverter).AssemblyQualifiedName;
				case SLTMKnownTypes.SLTM_Type_Size:			return typeof(TitleSizeConverter).AssemblyQualifiedName;
				case SLTMKnownTypes.SLTM_Type_FileName:		return null;
				case SLTMKnownTypes.SLTM_Type_Color:		return typeof(System.Drawing.ColorConverter).AssemblyQualifiedName;
				case SLTMKnownTypes.SLTM_Type_Enum:			return null;
				default:									throw new Exception(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "UnknownType"));
			}
		}

		#endregion

		/// <summary>
		/// Factory used instead of the constructors; each type code maps to the subclass that knows
		/// how Design stores that type.
		/// </summary>
		public static TitlePropertySpec Create(TitleRegionBase region, SLTMPropertyInfo info)
		{
			switch (info.type)
			{
				case SLTMKnownTypes.SLTM_Type_Int32:		return new TitlePropertySpecInt32(region, info);
				case SLTMKnownTypes.SLTM_Type_Int64:		return new TitlePropertySpecInt64(region, info);
				case SLTMKnownTypes.SLTM_Type_Double:		return new TitlePropertySpecDouble(region, info);
				case SLTMKnownTypes.SLTM_Type_String:		return new TitlePropertySpecString(region, info);
				case SLTMKnownTypes.SLTM_Type_Rectangle:	return new TitlePropertySpecRectangle(region, info);
				case SLTMKnownTypes.SLTM_Type_Point:		return new TitlePropertySpecPoint(region, info);
				case SLTMKnownTypes.SLTM_Type_Size:			return new TitlePropertySpecSize(region, info);
				case SLTMKnownTypes.SLTM_Type_FileName:		return new TitlePropertySpecFileName(region, info);
				case SLTMKnownTypes.SLTM_Type_Color:		return new TitlePropertySpecColor(region, info);
				case SLTMKnownTypes.SLTM_Type_Enum:			return new TitlePropertySpecEnum(region, info);
				default:									throw new Exception(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "UnknownType"));
			}
		}
	}

// ==========================================================================================
// Simple Types

	public class TitlePropertySpecInt32 : TitlePropertySpec
	{
		/// <summary>
		/// Inclusive bounds from info.extra, checked on every read and write of Value.
		/// </summary>
		protected int _min;
		protected int _max;

		public int Min
		{
			get { return _min; }
		}

		public int Max
		{
			get { return _max; }
		}

		/// <summary>
		/// info.extra must be an int[] of exactly two entries, min then max; anything else throws
		/// InvalidCastException.
		/// </summary>
		public TitlePropertySpecInt32(TitleRegionBase region, SLTMPropertyInfo info) : base(region, info)
		{
			int[] val = (int[])info.extra;

			if (val.Length != 2) throw new InvalidCastException();

			_min = val[0];
			_max = val[1];
		}

		/// <summary>
		/// Created on first request and reused for later GetEditor calls.
		/// </summary>
		TitleInt32Editor _editorObject;
		
		/// <summary>
		/// Only a request for a UITypeEditor gets the editor; other editor base types and NoEditor
		/// properties get null.
		/// </summary>
		public override object GetEditor(Type editorBaseType)
		{
			if (NoEditor) return null;

			if (editorBaseType.Equals(typeof(System.Drawing.Design.UITypeEditor)))
			{
				if (_editorObject == null)
					_editorObject = new TitleInt32Editor();

				 return _editorObject;
			}

			return null;
		}

		public override object Value
		{
			get
			{
				// A stored value outside [min, max] throws on read, so Serialize of such a
				// property throws too.
				int val = (int)Region.Design[Index];

                if (val > _max || val < _min)
                    throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, val, MessageFormat.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", Environment.NewLine, DisplayName, val, _min, _max));
                return val;
			}
			set
			{
				int val = (int)value;

				if (val > _max || val < _min)
                    throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, value, MessageFormat.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", Environment.NewLine, DisplayName, value, _min, _max));

                // The z-order property keeps TitleRegionBase.ZOrderCollection, a static map from
                // order number to region, in step, with 0 meaning no entry.
                if (Index == TitleControl.ZOrderSpecIndex)
					using (Region.TempPreviewOff)
					{
						// Previous order of this region, needed both to release its slot and for
						// the rollback below.
						int orderOld = (int)Region.Design[Index];

						// Setting 0 releases the old slot, and setting the same order changes
						// nothing in the map.
						if (val == 0 || orderOld == val)
						{
							if (orderOld != 0 && orderOld != val)
								TitleRegionBase.ZOrderCollection.Remove(orderOld);
						}
						else
						{
							// Another region already owns the requested order, so the set fails
							// with that region's name before anything changes.
							if (TitleRegionBase.ZOrderCollection.Contains(value))
							{
								TitleRegionBase tr = (TitleRegionBase)TitleRegionBase.ZOrderCollection[value];
								string exceptMsg = MessageFormat.Format(typeof(TitlePropertySpec), "InvalidZOrderProperty", Environment.NewLine, value, tr.Name);
								throw new SLArgumentException(Region.TitleLog, exceptMsg, DisplayName);
							}

							// Moves this region's entry; for example, going from 3 to 5 removes
							// key 3 and adds key 5.
							if (orderOld != 0)
								TitleRegionBase.ZOrderCollection.Remove(orderOld);

							TitleRegionBase.ZOrderCollection.Add(value, _region);
						}

						// The map was updated before the design write, so a failed write must undo
						// it.
						try
						{
							Region.Design[Index] = value;
						}
						catch
						{
							// Rollback: drops the newly added key and restores the old one, then
							// rethrows. In the 3 to 5 example, key 5 is removed and key 3
							// re-added.
							if (val != 0)
								TitleRegionBase.ZOrderCollection.Remove(value);

							if (orderOld != 0)
								TitleRegionBase.ZOrderCollection.Add(orderOld, _region);

							throw;
						}
					}
				else
					Region.Design[Index] = value;
			}
		}

		/// <summary>
		/// Reads through Value, so the range check applies; XmlConvert writes culture-invariant
		/// text.
		/// </summary>
		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			int val = (int)Value;

			if (!NeedSave(val, saveTask)) return;

			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString(val));
			xmlWr.WriteEndElement();
		}

		public override void Deserialize(XmlTextReader xmlRd)
		{
			// Uses the ReadOnly flag rather than IsReadOnly, so a property lacking Preview still
			// loads; malformed text throws from XmlConvert.
			if (ReadOnly) return;

			newValue = XmlConvert.ToInt32(GetStrFromValueAttr(xmlRd));
		}
	}

	public class TitlePropertySpecInt64 : TitlePropertySpec
	{
		protected Int64 _min;
		protected Int64 _max;

		public TitlePropertySpecInt64(TitleRegionBase region, SLTMPropertyInfo info) : base(region, info)
		{
			// Same contract as Int32: info.extra must be a long[] holding min and max.
			long[] val = (long[])info.extra;
			if (val.Length != 2) throw new InvalidCastException();

			_min = val[0];
			_max = val[1];
		}

		public override object Value
		{
			get
			{
				Int64 val = (Int64)Region.Design[Index];

                if (val > _max || val < _min)
                    throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, val, MessageFormat.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", Environment.NewLine, DisplayName, val, _min, _max));
                return val;
			}
			set
			{
                // value must be a boxed long; unboxing a boxed int here throws
                // InvalidCastException.
                if ((Int64)value > _max || (Int64)value < _min)
                    throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, value, MessageFormat.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", Environment.NewLine, DisplayName, value, _min, _max));

                Region.Design[Index] = value;
			}
		}

		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			Int64 val = (Int64)Value;

			if (!NeedSave(val, saveTask)) return;

			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString(val));
			xmlWr.WriteEndElement();
		}

		public override void Deserialize(XmlTextReader xmlRd)
		{
			if (ReadOnly) return;

			newValue = XmlConvert.ToInt64(GetStrFromValueAttr(xmlRd));
		}
	}

	public class TitlePropertySpecDouble : TitlePropertySpec
	{
		protected Double _min;
		protected Double _max;

		TitleDoubleEditor _editorObject;
		TypeConverter _converterObject;

		public double Min
		{
			get { return _min; }
		}

		public double Max
		{
			get { return _max; }
		}

		public TitlePropertySpecDouble(TitleRegionBase region, SLTMPropertyInfo info) : base(region, info)
		{
			double[] val = (double[])info.extra;

			if (val.Length != 2) throw new InvalidCastException();

			_min = val[0];
			_max = val[1];
		}

		/// <summary>
		/// Built on first use and cached; the base also received TitleDoubleConverter's name from
		/// GetTypeConverter.
		/// </summary>
		public override TypeConverter Converter
		{
			get
			{
				if (_converterObject == null)
					_converterObject = new TitleDoubleConverter();

				return _converterObject;
			}
		}

		public override object GetEditor(Type editorBaseType)
		{
			if (NoEditor) return null;

			if (editorBaseType.Equals(typeof(System.Drawing.Design.UITypeEditor)))
			{
				if (_editorObject == null)
					_editorObject = new TitleDoubleEditor();

				return _editorObject;
			}

			return null;
		}

		public override object Value
		{
			get
			{
				Double val = (Double)Region.Design[Index];
                // A NaN value passes this check because both comparisons are false.
                if (val > _max || val < _min)
                    throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, val, MessageFormat.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", Environment.NewLine, DisplayName, val, _min, _max));
                return val;
			}
			set
			{
				if ((Double)value > _max || (Double)value < _min)
                    throw new SLArgumentOutOfRangeException(Region.TitleLog, DisplayName, value, MessageFormat.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange", Environment.NewLine, DisplayName, value, _min, _max));
                Region.Design[Index] = value;
			}
		}

		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			Double val = (Double)Value;

			if (!NeedSave(val, saveTask)) return;

			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString(val));
			xmlWr.WriteEndElement();
		}

		public override void Deserialize(XmlTextReader xmlRd)
		{
			if (ReadOnly) return;

			newValue = XmlConvert.ToDouble(GetStrFromValueAttr(xmlRd));
		}
	}

// ==========================================================================================
// Complex Types

	public class TitlePropertySpecRectangle : TitlePropertySpec
	{
		public TitlePropertySpecRectangle(TitleRegionBase region, SLTMPropertyInfo info)
			: base(region, info)
		{
		}

		public override object Value
		{
			get
			{
                 // Design stores the rectangle as int[] {left, top, right, bottom}; anything other
                 // than a four-entry int[] makes the getter throw.
                 object obj = Region.Design[Index];
                 int[] arr = null;

                 if (obj is int[])
                     arr = (int[])obj;

                 if (arr.Length != 4)
					throw new InvalidCastException();

				return Rectangle.FromLTRB(arr[0], arr[1], arr[2], arr[3]);
			}
			set
			{
				// Converts to left-top-right-bottom form; for example, X 10, Y 20, Width 30,
				// Height 40 is stored as {10, 20, 40, 60}, and FromLTRB turns it back.
				int[] val = new int[4];

				Rectangle rect = (Rectangle)value;

				val[0] = rect.Left;
				val[1] = rect.Top;
				val[2] = rect.Right;
				val[3] = rect.Bottom;

				Region.Design[Index] = val;
				// Clip rectangles depend on this geometry, so they are rebuilt after every store.
				Region.BuildClipRects();
			}
		}

		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			// Unlike the numeric types there is no default-value check, so every rectangle is
			// written in a normal save.
			if (saveTask && !IsTask) return;

			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			// The invariant string lists X, Y, Width and Height, the form
			// ConvertFromInvariantString reads back in Deserialize.
			RectangleConverter converter = new RectangleConverter();
			xmlWr.WriteAttributeString(valueXMLAttrStr, converter.ConvertToInvariantString(Value));
			xmlWr.WriteEndElement();
		}

		public override void Deserialize(XmlTextReader xmlRd)
		{
			if (ReadOnly) return;

			RectangleConverter converter = new RectangleConverter();
			newValue = converter.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
		}
	}

	public class TitlePropertySpecPoint : TitlePropertySpec
	{
		TypeConverter _converterObject;

		public TitlePropertySpecPoint(TitleRegionBase region, SLTMPropertyInfo info)
			: base(region, info)
		{
		}

		/// <summary>
		/// The grid uses TitlePointConverter, while XML uses the standard PointConverter.
		/// </summary>
		public override TypeConverter Converter
		{
			get
			{
				if (_converterObject == null)
					_converterObject = new TitlePointConverter();

				return _converterObject;
			}
		}

		public override object Value
		{
			get
			{
                // Design stores a point as int[] {x, y}; any other form throws.
                object obj = Region.Design[Index];
                int[] arr = null;

                if (obj is int[])
                    arr = (int[])obj;

                if (arr.Length != 2)
					throw new InvalidCastException();

				return new Point(arr[0], arr[1]);
			}
			set
			{
				int[] val = new int[2];

				Point point = (Point)value;

				val[0] = point.X;
				val[1] = point.Y;

				// A point change alters region geometry, so clip rectangles are rebuilt.
				Region.Design[Index] = val;
				Region.BuildClipRects();
			}
		}

		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			if (saveTask && !IsTask) return;

			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			PointConverter converter = new PointConverter();
			xmlWr.WriteAttributeString(valueXMLAttrStr, converter.ConvertToInvariantString(Value));
			xmlWr.WriteEndElement();
		}

		public override void Deserialize(XmlTextReader xmlRd)
		{
			if (ReadOnly) return;

			PointConverter converter = new PointConverter();

			// Separate X and Y attributes win when both are non-empty; otherwise the value
			// attribute is required and its absence throws.
			if (xmlRd["X"] != null && xmlRd["X"] != string.Empty && xmlRd["Y"] != null && xmlRd["Y"] != string.Empty)
				newValue = new Point(XmlConvert.ToInt32(xmlRd["X"]), XmlConvert.ToInt32(xmlRd["Y"]));
			else
				newValue = converter.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
		}
	}

	public class TitlePropertySpecSize : TitlePropertySpec
	{
		TypeConverter _converterObject;

		public TitlePropertySpecSize(TitleRegionBase region, SLTMPropertyInfo info)
			: base(region, info)
		{
		}

		public override TypeConverter Converter
		{
			get
			{
				if (_converterObject == null)
					_converterObject = new TitleSizeConverter();

				return _converterObject;
			}
		}

		public override object Value
		{
			get
			{
                // Design stores a size as int[] {width, height}; any other form throws.
                object obj = Region.Design[Index];
                int[] arr = null;

                if (obj is int[])
                    arr = (int[])obj;
                

				if (arr.Length != 2)
					throw new InvalidCastException();

				return new Size(arr[0], arr[1]);
			}
			set
			{
				int[] val = new int[2];

				Size size = (Size)value;

				val[0] = size.Width;
				val[1] = size.Height;

				Region.Design[Index] = val;
				Region.BuildClipRects();
			}
		}

		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			if (saveTask && !IsTask) return;

			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			SizeConverter converter = new SizeConverter();
			xmlWr.WriteAttributeString(valueXMLAttrStr, converter.ConvertToInvariantString(Value));
			xmlWr.WriteEndElement();
		}

		public override void Deserialize(XmlTextReader xmlRd)
		{
			if (ReadOnly) return;

			// Width and Height attributes are used only when both are non-empty; otherwise the
			// value attribute is parsed.
			if (xmlRd["Width"] != null && xmlRd["Width"] != string.Empty && xmlRd["Height"] != null && xmlRd["Height"] != string.Empty)
				newValue = new Size(XmlConvert.ToInt32(xmlRd["Width"]), XmlConvert.ToInt32(xmlRd["Height"]));
			else
			{
				SizeConverter converter = new SizeConverter();
				newValue = converter.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
			}
		}
	}

	public class TitlePropertySpecString : TitlePropertySpec
	{
		public TitlePropertySpecString(TitleRegionBase region, SLTMPropertyInfo info)
			: base(region, info)
		{
		}

		public override object Value
		{
			// Returns the stored object unchanged, without a cast or check.
			get { return Region.Design[Index]; }
			set
			{
                switch (Index)
                {
                    // The name is passed through GetUniqueName before storing, so the stored name
                    // can differ from the one assigned.
                    case TitleControl.NameSpecIndex:
                    {
                        value = Region.GetUniqueName((string)value);
                        break;
                    }
                    // Color-key strings are checked against the parent's area and may widen the
                    // region before they are stored; any warning below returns without storing the
                    // value.
                    case TitleBox.BoxRegionColorKeysSpecIndex:
                    case TitleBox.BoxTextColorKeysSpecIndex:
                    {
                        TitleRegionBase parent = Region.Parent;
                        Point pnt = Point.Empty;

                        // Keys start at a point read from entry 9 of the parent's design
                        // properties.
                        if (parent != null)
                        {
                            ISLExtProperties parentProps = (ISLExtProperties)parent.Design;
                            
                            SLSize pbSize = (SLSize)(parentProps[9]);
                            pnt = new Point(pbSize.cx, pbSize.cy);
                        }
                        else
                        {
                            // Without a parent, the root region is used as the container and keys
                            // start at (0, 0).
                            parent = TitleForm._rootRegion;                           
                        }
                    
                        Size regSize;

                        // A non-box region starts from width 6, as the inline comments split it,
                        // and its current height.
                        if (Region is TitleBox)
                            regSize = ((TitleBox)Region).AreaSize;
                        else
                            regSize = new Size(2 /*initial x*/ + 2 /*middle x*/ + 2 /*final x*/, Region.Rectangle.Height);                       

                        List<ColorKey> colorKeys;

                        // An unparsable string is logged as a warning and discarded, leaving the
                        // old value in place.
                        try
                        {
                            colorKeys = ColorKeysConverter.ConvertFromString((String)value);
                        }
                        catch (Exception exc)
                        {
                            string message = MessageFormat.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidColorKeys", value);
                            Region.TitleLog.PutEntry(EntryType.Warning, message, exc);
                            return;
                        }

                        foreach (ColorKey key in colorKeys)
                        {
                            // A negative key X rejects the whole string.
                            if (key.X < 0)
                            {
                                string message = MessageFormat.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidColorKeys", value);
                                Region.TitleLog.PutEntry(EntryType.Warning, message);
                                return;
                            }

                            // Offsets accumulate, so each key is placed relative to the previous
                            // key's point rather than the start.
                            pnt.Offset(key.X, key.Y);

                            Rectangle keyRect = new Rectangle(pnt, new Size(key.Width, key.Height));

                            if (parent != null)
                            {
                                // keyRect does not change inside the loop, so either it fits and
                                // the loop breaks at once, or the width grows by 2 on each of
                                // ceil(w/2) passes. For example, w = 6 gives three passes and
                                // width 12. Each growth also resets the height to the region's
                                // current height.
                                for (int i = 0, w = regSize.Width; i < w; i += 2)
                                {
                                    if (!parent.ClipRect.Contains(keyRect))
                                    {
                                        regSize = new Size(regSize.Width + 2, Region.Rectangle.Height);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Same growth, but it tests only the right and bottom edges
                                // against the root region's clip rectangle.
                                for (int i = 0, w = regSize.Width; i < w; i += 2)
                                {
                                    if (keyRect.Right > TitleForm._rootRegion.ClipRect.Right || keyRect.Bottom > TitleForm._rootRegion.ClipRect.Bottom)
                                    {
                                        regSize = new Size(regSize.Width + 2, Region.Rectangle.Height);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }

                            // A key point left of or above the container is logged with the
                            // container's name and the whole string is discarded, with no size
                            // change applied.
                            if (pnt.X < 0 || pnt.Y < 0)
                            {
                                string message = MessageFormat.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidColorKeyCoord", value, (parent != null) ? MessageFormat.Format(typeof(TitlePropertySpec), "ParentRegion", parent.Name) : MessageFormat.Format(typeof(TitlePropertySpec), "ParentContainer"));
                                Region.TitleLog.PutEntry(EntryType.Warning, message);
                                return;
                            }
                        }

                        // The accumulated size is applied only after every key passed: AreaSize
                        // for a box, otherwise a new rectangle at the same location.
                        if (Region is TitleBox)
                            ((TitleBox)Region).AreaSize = regSize;
                        else
                            ((TitleControl)Region).Rectangle = new Rectangle(Region.Rectangle.Location, regSize);

                        break;
                    }
                }

                // Reached for all other string properties and for names and color keys that passed
                // their checks.
                Region.Design[Index] = value;
			}
		}

		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			string val = (string)Value;

			// A null string here would fail in NeedSave's GetType call when a default is set.
			if (!NeedSave(val, saveTask)) return;

			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			xmlWr.WriteAttributeString(valueXMLAttrStr, val);
			xmlWr.WriteEndElement();
		}

		public override void Deserialize(XmlTextReader xmlRd)
		{
			if (ReadOnly) return;

			string val = xmlRd[valueXMLAttrStr];

			// A missing value attribute loads as an empty string instead of throwing, unlike the
			// other types.
			newValue = (val == null) ? string.Empty : val;
		}
	}
}
