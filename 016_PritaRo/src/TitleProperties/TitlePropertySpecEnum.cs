using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using System.ComponentModel;
using System.Collections;
using ExtendedInterface.Localization;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
	public class EnumStringsAttribute : Attribute
	{
		public string[] Strings {get {return strings;}}

		public EnumStringsAttribute(string[] strings)
		{
			this.strings = strings;
		}

		private string[] strings;
	}
	
	[TypeConverter(typeof(TitleEnumConverter))]
	internal class TitleEnum
	{
		[Browsable(false)]
		public int Value
		{
			get {return _value;}
			set	
			{
				if (value < 0 || value >= _propSpec.Strings.Length)
				{
					string strDescr = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), _propSpec.Region.Design.name, "InvalidRange",
						Environment.NewLine, _propSpec.DisplayName, value, 0, _propSpec.Strings.Length - 1);

					throw new SLArgumentOutOfRangeException(_propSpec.Region.TitleLog, _propSpec.DisplayName, value, strDescr);
				}

				_value = value;
			}
		}
		
		public TitleEnum(int val, TitlePropertySpecEnum propSpec)
		{
			if (propSpec == null)
			{
				throw new ArgumentNullException("propSpec");
			}
			if (propSpec.Strings.Length == 0)
			{
				throw new ArgumentOutOfRangeException("propSpec");
			}
			
			_propSpec = propSpec;

			Value = val;
		}

		public TitleEnum(TitleEnum copy)
			: this (copy._value, copy._propSpec)
		{
		}

		public override bool Equals(object obj)
		{
			TitleEnum tEnum = obj as TitleEnum;

			// Arrays are created dinamically
			// So, we should check !! different objects but containing same value list
			// (obj may be created while deserialization or so) 
			if (tEnum == null || (tEnum._propSpec.Strings.Length != _propSpec.Strings.Length)
				|| tEnum._propSpec.Name != _propSpec.Name)
			{
				return false;
			}
			
			return (_value == tEnum._value);
		}
		
		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return _propSpec.Strings[_value];
		}

		int _value;
		private TitlePropertySpecEnum _propSpec;
	}
	
	
	public class TitlePropertySpecEnum: TitlePropertySpec
	{
		public string[] Strings {get{return _stringsAttr.Strings;}}

		public TitlePropertySpecEnum(TitleRegionBase region, SLTMPropertyInfo info)
			: base(region, info)
		{
			string[] strings = info.extra as string[];

			string strErr = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), region.Design.name, "InvalidEnumList", info.displayName);
			
			if (strings == null)
				throw new ArgumentNullException(this.DisplayName, strErr);
			if (strings.Length <= 0)
				throw new SLArgumentException(Region.TitleLog, strErr, this.DisplayName);

			_stringsAttr = new EnumStringsAttribute(strings);

			ArrayList attrs = new ArrayList();
			attrs.Add(_stringsAttr);
			foreach (Attribute attr in typeof(TitleEnum).GetCustomAttributes(false))
			{
				attrs.Add(attr);
			}

			if (Attributes != null)
			{
				attrs.AddRange(Attributes);
			}
			Attributes = attrs.ToArray(typeof(Attribute)) as Attribute[];

			DefaultValue = new TitleEnum((int)DefaultValue, this);
		}

		public override TypeConverter Converter
		{
			get
			{
				if (_converterObject == null)
				{
					_converterObject = new TitleEnumConverter();
				}
				return _converterObject;
			}
		}

		public override object Value
		{
			get 
			{
				int val = (int)Region.Design.get_Prop(Index);
				return new TitleEnum(val, this);
			}
			set 
			{
				int val = 0;
				if (value is TitleEnum)
				{
					TitleEnum tEnum = (TitleEnum)value;
					val = tEnum.Value;
				}
				else if (value is string)
				{
					for (string str = (string)value; val < Strings.Length && Strings[val] != str; val++) ;
					if (val >= Strings.Length)
					{
						string strDescr = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange",
							Environment.NewLine, this.DisplayName, value, 0, Strings.Length - 1);

						throw new SLArgumentOutOfRangeException(Region.TitleLog, this.DisplayName, val, strDescr);	
					}
				}
				Region.Design.set_Prop(Index, val);
			}
		}

		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			int val = ((TitleEnum)this.Value).Value;

			if (!NeedSave(val, saveTask))
				return;
			
			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			
			xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString(val));
			
			xmlWr.WriteEndElement();
		}

		public override void  Deserialize(XmlTextReader xmlRd)
		{
			if (ReadOnly)
			{
				return;
			}
	
			int val = XmlConvert.ToInt32(GetStrFromValueAttr(xmlRd));

			if (this.DoNotCheckRange)
			{
				try
				{
					object prev = Region.Design.get_Prop(Index);
					if (NeedSet(prev))
					{
						Region.Design.set_Prop(Index, val);
					}
				}
				catch (ArgumentException)
				{
					string strDescr = LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name, "InvalidRange",
						Environment.NewLine, this.DisplayName, val, 0, Strings.Length - 1);

					throw new SLArgumentOutOfRangeException(Region.TitleLog, this.DisplayName, val, strDescr);	
				}
			}
			else
			{
				newValue = new TitleEnum(val, this);
			} 
		}

		EnumStringsAttribute _stringsAttr;

		private TypeConverter _converterObject;

	}

	internal class TitleFileNameEditor : UITypeEditor
	{
		/// <summary>
		/// Edits the specified object's value using the editor style indicated by the
		/// <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"></see> method.
		/// </summary>
		/// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that can be used to gain additional context information.</param>
		/// <param name="provider">An <see cref="T:System.IServiceProvider"></see> that this editor can use to obtain services.</param>
		/// <param name="value">The object to edit.</param>
		/// <returns>
		/// The new value of the object. If the value of the object hasn't changed, this should return the original value.
		/// </returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context != null && provider != null)
			{
				TitleFileNameFilterAttribute attr = context.PropertyDescriptor.Attributes[typeof(TitleFileNameFilterAttribute)] as TitleFileNameFilterAttribute;
				if (attr != null)
				{
					if(openFileDialog == null)
					{
						openFileDialog = new OpenFileDialog();
					}

					openFileDialog.Filter = attr.Filter;

					if (value is string)
					{
						openFileDialog.FileName = (string)value;
					}

					if(openFileDialog.ShowDialog() == DialogResult.OK)
					{
						value = openFileDialog.FileName;
					}
				}
			}
			
			return value;
		}

		/// <summary>
		/// Gets the editor style used by the
		/// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)"></see> method.
		/// </summary>
		/// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that can be used to gain additional context information.</param>
		/// <returns>
		/// A <see cref="T:System.Drawing.Design.UITypeEditorEditStyle"></see> value that indicates the style of editor used by
		/// the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)"></see> method. If the <see cref="T:System.Drawing.Design.UITypeEditor"></see> does not support this method,
		/// then <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"></see>
		/// will return
		/// <see cref="F:System.Drawing.Design.UITypeEditorEditStyle.None"></see>.
		/// </returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context != null && context.PropertyDescriptor.IsReadOnly)
			{
				return UITypeEditorEditStyle.None;
			}
			return UITypeEditorEditStyle.Modal;
		}

		protected OpenFileDialog openFileDialog;
	}


	public class TitleEnumEditor : UITypeEditor
	{
		private IWindowsFormsEditorService _windowsFormsEditorService;

		private EnumStringsAttribute FindEnumStringAttribute(ITypeDescriptorContext context)
		{
			EnumStringsAttribute attr = context.PropertyDescriptor.Attributes[typeof(EnumStringsAttribute)] as EnumStringsAttribute;
			if (attr == null && context.Instance is Array)
			{
				// At design time in grid the instance is Array..
				ExtendedInterface.Windows.Forms.PropertyBag propBag = ((Array)context.Instance).GetValue(0) as ExtendedInterface.Windows.Forms.PropertyBag;
				if (propBag != null)
				{
					// Lets check the Attribute for it..
					int index = propBag.Properties.IndexOf(context.PropertyDescriptor.Name);
					if (index != -1)
					{
						// Lets find the atribute in PropertySpec
						foreach (Attribute a in propBag.Properties[index].Attributes)
						{
							if (a is EnumStringsAttribute)
							{
								attr = (EnumStringsAttribute)a;
								break;
							}
						}
					}
				}
							
			}
			return attr;
		}

		/// <summary>
		/// Edits the specified value using the editor style provided.
		/// </summary>
		/// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that indicates context information about a particular context.</param>
		/// <param name="provider">An <see cref="T:System.IServiceProvider"></see> that indicates context information about a particular services.</param>
		/// <param name="value">The object to edit.</param>
		/// <returns>
		/// The new value of the object.
		/// </returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context != null && context.Instance != null && provider != null)
			{
				TitleEnumConverter conv = new TitleEnumConverter();
				TitlePropertySpecEnum propSpec = conv.FindPropertySpecEnum(context);

				_windowsFormsEditorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
				
				if (_windowsFormsEditorService != null && propSpec != null)
				{
					ListBox lb = new ListBox();
					lb.BorderStyle = BorderStyle.None;
					lb.Sorted = false;
					
					int width = 0;
					using (Graphics g = lb.CreateGraphics())
					{
						int height = 0;
						foreach (string text in propSpec.Strings)
						{
							SizeF textSize = g.MeasureString(text, lb.Font);
							if (textSize.Width > width)
							{
								width = (int)Math.Ceiling(textSize.Width);
							}
							height += (int)Math.Ceiling(textSize.Height);
						}
						
						lb.Size = new System.Drawing.Size(width, height);
					}
					
					lb.Items.AddRange(propSpec.Strings);
					if (value != null && value is TitleEnum)
					{
						lb.SelectedIndex = ((TitleEnum)value).Value;
					}
					lb.SelectedIndexChanged += new EventHandler(ListBox_SelectedIndexChanged);
					lb.FontChanged += new EventHandler(listBox_FontChanged);
					
					try
					{
						propSpec.BeginEdit();
						_windowsFormsEditorService.DropDownControl(lb);
					}
					finally
					{
						propSpec.EndEdit();
					}
					
					if (lb.SelectedIndex != -1)
					{
						value = new TitleEnum(lb.SelectedIndex, propSpec);
					}

					lb.SelectedIndexChanged -= new EventHandler(ListBox_SelectedIndexChanged);
					lb.FontChanged -= new EventHandler(listBox_FontChanged);
					lb.Dispose();
					
					_windowsFormsEditorService = null;
				}
			}

			return value;
		}

		/// <summary>
		/// Gets the editor style used by the
		/// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)"></see> method.
		/// </summary>
		/// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that can be used to gain additional context information.</param>
		/// <returns>
		/// A <see cref="T:System.Drawing.Design.UITypeEditorEditStyle"></see> value that indicates the style of editor used by
		/// the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)"></see> method. If the <see cref="T:System.Drawing.Design.UITypeEditor"></see> does not support this method,
		/// then <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"></see>
		/// will return
		/// <see cref="F:System.Drawing.Design.UITypeEditorEditStyle.None"></see>.
		/// </returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		private void ListBox_SelectedIndexChanged(object objSender, EventArgs eventArgs)
		{
			if (_windowsFormsEditorService != null)
			{
				_windowsFormsEditorService.CloseDropDown();
			}
		}

		private void listBox_FontChanged(object sender, EventArgs e)
		{
			ListBox lb = sender as ListBox;
			if (lb == null)
			{
				return;
			}

			int width = lb.Width;
			int height = 0;
			using (Graphics g = lb.CreateGraphics())
			{
				foreach (string text in lb.Items)
				{
					SizeF textSize = g.MeasureString(text, lb.Font);
					height += (int)Math.Ceiling(textSize.Height);
				}
			}
			lb.Size = new Size(width, height);
		}
	}

	/// <summary>
	/// Provides a type converter to convert
	/// <see cref="TitleEnum">TitleEnum</see> objects to and from
	/// various other representations.
	/// </summary>
	public class TitleEnumConverter : TypeConverter
	{
		public TitlePropertySpecEnum FindPropertySpecEnum(ITypeDescriptorContext context)
		{
			if (context == null)
			{
				return null;
			}
			// Try find by direct cast
			TitlePropertySpecEnum propSpec;
			ExtendedInterface.Windows.Forms.PropertyBag propBag = context.Instance as ExtendedInterface.Windows.Forms.PropertyBag;
			if (propBag == null && context.Instance is Array)
			{
				// At design time in grid the instance is Array..
				propBag = ((Array)context.Instance).GetValue(0) as ExtendedInterface.Windows.Forms.PropertyBag;
			}
			if (propBag != null)
			{
				// Lets check the Type for it..
				int index = propBag.Properties.IndexOf(context.PropertyDescriptor.Name);
				if (index != -1)
				{
					// Lets find the atribute in PropertySpec
					propSpec = propBag.Properties[index] as TitlePropertySpecEnum;
					if (propSpec != null)
					{
						return propSpec;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Determines if the specified value is a valid value for this
		/// <see cref="TypeConverter">TypeConverter</see>.
		/// </summary>
		/// <param name="value">The <see cref="Object">object</see> to validate.</param>
		/// <param name="typeDescriptorContext">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that provides the
		/// valid value range.</param>
		/// <returns>
		/// <b>true</b> if the value is valid based on the range; otherwise, <b>false</b>.
		/// </returns>
		public override bool IsValid(ITypeDescriptorContext typeDescriptorContext, object value)
		{
			if (value is TitleEnum)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether this converter can convert an object from the specified type to
		/// the converter's native type.
		/// </summary>
		/// <param name="context">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that provides the type.
		/// </param>
		/// <param name="sourceType">The type to convert to the converter's native type.</param>
		/// <returns>
		/// <b>true</b> if this converter can convert from the specified object; otherwise,
		/// <b>false</b>.
		/// </returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string) && FindPropertySpecEnum(context) != null)
			{
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Converts the object to the type of this converter.
		/// </summary>
		/// <param name="context">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that provides the value.
		/// </param>
		/// <param name="info">The <see cref="CultureInfo">CultureInfo</see> to use.</param>
		/// <param name="value">The <see cref="Object">object</see> to convert.</param>
		/// <returns>
		/// A <see cref="TitleEnum">TitleEnum</see> representing the converted value.
		/// </returns>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo info, object value)
		{
			if (value is string)
			{
				// Lets convert from the "EnumValue to string"
				// this way we make sure that our string is one of the "range" items...
				try
				{
					TitlePropertySpecEnum propSpec = FindPropertySpecEnum(context);
					if (propSpec != null)
					{
						string str = value as string;
						for (int i = 0; i < propSpec.Strings.Length; i++)
						{
							if (propSpec.Strings[i] == str)
							{
								return new TitleEnum(i, propSpec);
							}
						}
					}
				}
				catch
				{
				}
				throw new ArgumentException(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "InvalidValue"));
			}
			return base.ConvertFrom(context, info, value);
		}

		/// <summary>
		/// Indicates whether this converter supports a standard set of values
		/// that can be picked from a list.
		/// </summary>
		/// <param name="context">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that provides the valid range.
		/// </param>
		/// <returns>
		/// Always <b>true</b>.
		/// </returns>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			// Our get standard set is valid
			return true;
		}

		/// <summary>
		/// Retrieves a collection containing a set of standard values
		/// for the data type this validator is designed for.
		/// </summary>
		/// <param name="context">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that provides the valid range.
		/// </param>
		/// <returns>
		/// A
		/// <see cref="T:StandardValuesCollection">StandardValuesCollection</see> containing a
		/// standard set of valid values, or
		/// <B>null</B> if the data type does not support a standard set of values.
		/// </returns>
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Only allow standard value set as valid for our PropertySpec
			TitlePropertySpecEnum propSpec = FindPropertySpecEnum(context);
			if (propSpec != null)
			{
				System.Collections.ArrayList values = new System.Collections.ArrayList();
				for (int i = 0; i < propSpec.Strings.Length; i++)
				{
					values.Add(new TitleEnum(i, propSpec));
				}
				return new StandardValuesCollection(values);
			}
			return base.GetStandardValues(context);
		}

		/// <summary>
		/// Determines if the list of standard values returned from
		/// <see cref="M:System.Drawing.Design.TitlePropertySpecEnumConverter.GetStandardValues">GetStandardValues</see> is an exclusive list.
		/// </summary>
		/// <param name="context">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that provides the valid range.
		/// </param>
		/// <returns>
		/// <b>true</b> if the
		/// <see cref="T:StandardValuesCollection">StandardValuesCollection</see>
		/// returned from
		/// <see cref="M:System.Drawing.Design.TitlePropertySpecEnumConverter.GetStandardValues">GetStandardValues</see> is an exhaustive list of possible values;
		/// <b>false</b> if other values are possible.
		/// </returns>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}
	}

	/// <summary>
	/// Provides a UI type editor for use with a
	/// <see cref="TitlePropertySpecInt32">TitlePropertySpecInt32</see>.
	/// </summary>
	internal class TitleInt32Editor : UITypeEditor
	{
		private IWindowsFormsEditorService _windowsFormsEditorService;
		TitlePropertySpecInt32[] _propSpecs;

		public TitlePropertySpecInt32[] FindPropertySpecInt32(ITypeDescriptorContext context)
		{
			ArrayList propSpecs = new ArrayList();
			TitlePropertySpec propSpec;

			// Try find by direct cast
			ExtendedInterface.Windows.Forms.PropertyBag propBag = context.Instance as ExtendedInterface.Windows.Forms.PropertyBag;
			if (propBag != null)
			{
				// Lets check the Type for it..
				int index = propBag.Properties.IndexOf(context.PropertyDescriptor.Name);
				if (index != -1)
				{
					// Lets find the atribute in PropertySpec
					propSpec = propBag.Properties[index] as TitlePropertySpecInt32;
					if (propSpec != null)
					{
						propSpecs.Add(propSpec);
					}
				}
			}
			else if (context.Instance is Array)
			{
				// At design time in grid the instance is Array..
				foreach (ExtendedInterface.Windows.Forms.PropertyBag propBagTmp in (Array)context.Instance)
				{
					// Lets check the Type for it..
					int index = propBagTmp.Properties.IndexOf(context.PropertyDescriptor.Name);
					if (index != -1)
					{
						// Lets find the atribute in PropertySpec
						propSpec = propBagTmp.Properties[index] as TitlePropertySpecInt32;
						if (propSpec != null)
						{
							propSpecs.Add(propSpec);
						}
					}
				}
			}
			
			return (propSpecs.Count == 0) ? (null) : ((TitlePropertySpecInt32[])propSpecs.ToArray(typeof(TitlePropertySpecInt32)));
		}

		/// <summary>
		/// Edits the specified value using the editor style provided.
		/// </summary>
		/// <param name="context">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that indicates
		/// context information about a particular context.</param>
		/// <param name="provider">An <see cref="T:IServiceProvider">IServiceProvider</see>
		/// that indicates context information about a particular service.</param>
		/// <param name="value">The <see cref="Object">Object</see> to edit.</param>
		/// <returns>
		/// The new value of the <see cref="Object">Object</see>.
		/// </returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context != null && context.Instance != null && provider != null)
			{
				_propSpecs = FindPropertySpecInt32(context);

				_windowsFormsEditorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
				
				if (_windowsFormsEditorService != null && _propSpecs != null && _propSpecs.Length != 0)
				{
					TrackBarExDouble track = new TrackBarExDouble();
					track.BackColor = SystemColors.Control;
					track.BeginInit();
					track.Precision = 0;
					track.Minimum = _propSpecs[0].Min;
					track.Maximum = _propSpecs[0].Max;
					track.EndInit();
					
					if (value != null && value is Int32)
					{
						track.Value = (Int32)value;
					}
					else
					{
						track.Value = (Int32)_propSpecs[0].DefaultValue;
					}
					track.ValueChanged += new EventHandler(track_Scroll);
					
					Control hostControl = (Control)_windowsFormsEditorService;
					Control controlOnFocus = null;
					foreach (Control ctrl in hostControl.Controls)
					{
						if (ctrl.Focused)
						{
							controlOnFocus = ctrl;
							break;
						}
					}
					if (controlOnFocus == null)
					{
						controlOnFocus = hostControl;
					}

					{
						Point pt = new Point(controlOnFocus.Right - track.Width, controlOnFocus.Bottom + 1);
						pt = controlOnFocus.Parent.PointToScreen(pt);
						track.Location = new Point(Math.Max(0, pt.X), Math.Max(0, pt.Y)); // Not to be negative
					}
					
					_windowsFormsEditorService.ShowDialog(track);

					track.ValueChanged -= new EventHandler(track_Scroll);

					track.Dispose();
					_windowsFormsEditorService = null;
					_propSpecs = null;
				}
			}

			return value;
		}

		/// <summary>
		/// Gets the editor style used by the
		/// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)">EditValue</see>
		/// method.
		/// </summary>
		/// <param name="context">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that can be used
		/// to gain additional context information.
		/// </param>
		/// <returns>
		/// A
		/// <see cref="UITypeEditorEditStyle">UITypeEditorEditStyle</see> value that
		/// indicates the style of editor used by
		/// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)">EditValue</see>. If the <see cref="UITypeEditor">UITypeEditor</see>
		/// does not support this method, then
		/// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)">GetEditStyle</see>
		/// will return
		/// <see cref="T:UITypeEditorEditStyle.None">UITypeEditorEditStyle.None</see>.
		/// </returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			if (_windowsFormsEditorService != null)
			{
				_windowsFormsEditorService.CloseDropDown();
			}
		}

		private void track_Scroll(object sender, EventArgs e)
		{
			TrackBarExDouble track = sender as TrackBarExDouble;
			if (track != null)
			{
				object val = (int)track.Value;
				foreach (TitlePropertySpecInt32 propSpec in _propSpecs)
				{
					propSpec.Value = val;
				}
			}
		}
	}

	/// <summary>
	/// Provides a UI type editor for use with a
	/// <see cref="TitlePropertySpecDouble">TitlePropertySpecDouble</see>.
	/// </summary>
	internal class TitleDoubleEditor : UITypeEditor
	{
		private IWindowsFormsEditorService _windowsFormsEditorService;
		TitlePropertySpecDouble[] _propSpecs;
		
		public TitlePropertySpecDouble[] FindPropertySpecDouble(ITypeDescriptorContext context)
		{
			ArrayList propSpecs = new ArrayList();
			TitlePropertySpec propSpec;

			// Try find by direct cast
			ExtendedInterface.Windows.Forms.PropertyBag propBag = context.Instance as ExtendedInterface.Windows.Forms.PropertyBag;
			if (propBag != null)
			{
				// Lets check the Type for it..
				int index = propBag.Properties.IndexOf(context.PropertyDescriptor.Name);
				if (index != -1)
				{
					// Lets find the atribute in PropertySpec
					propSpec = propBag.Properties[index] as TitlePropertySpecDouble;
					if (propSpec != null)
					{
						propSpecs.Add(propSpec);
					}
				}
			}
			else if (context.Instance is Array)
			{
				// At design time in grid the instance is Array..
				foreach (ExtendedInterface.Windows.Forms.PropertyBag propBagTmp in (Array)context.Instance)
				{
					// Lets check the Type for it..
					int index = propBagTmp.Properties.IndexOf(context.PropertyDescriptor.Name);
					if (index != -1)
					{
						// Lets find the atribute in PropertySpec
						propSpec = propBagTmp.Properties[index] as TitlePropertySpecDouble;
						if (propSpec != null)
						{
							propSpecs.Add(propSpec);
						}
					}
				}
			}
			
			return (propSpecs.Count == 0) ? (null) : ((TitlePropertySpecDouble[])propSpecs.ToArray(typeof(TitlePropertySpecDouble)));
		}
		
		/// <summary>
		/// Edits the specified value using the editor style provided.
		/// </summary>
		/// <param name="context">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that indicates
		/// context information about a particular context.</param>
		/// <param name="provider">An <see cref="T:IServiceProvider">IServiceProvider</see>
		/// that indicates context information about a particular service.</param>
		/// <param name="value">The <see cref="Object">Object</see> to edit.</param>
		/// <returns>
		/// The new value of the <see cref="Object">Object</see>.
		/// </returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context != null && context.Instance != null && provider != null)
			{
				_propSpecs = FindPropertySpecDouble(context);
					
				_windowsFormsEditorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

				if (_windowsFormsEditorService != null && _propSpecs != null && _propSpecs.Length != 0)
				{
					TrackBarExDouble track = new TrackBarExDouble();
					track.BackColor = SystemColors.Control;
					track.BeginInit();
					track.Minimum = _propSpecs[0].Min;
					track.Maximum = _propSpecs[0].Max;
					track.Precision = 1;
					track.EndInit();
					
					if (value != null && value is Double)
						track.Value = (Double)value;
					else
						track.Value = (Double)_propSpecs[0].DefaultValue;
					
					track.ValueChanged += new EventHandler(track_Scroll);

					Control hostControl = (Control)_windowsFormsEditorService;
					Control controlOnFocus = null;
					foreach (Control ctrl in hostControl.Controls)
					{
						if (ctrl.Focused)
						{
							controlOnFocus = ctrl;
							break;
						}
					}
					if (controlOnFocus == null)
					{
						controlOnFocus = hostControl;
					}

					{
						Point pt = new Point(controlOnFocus.Right - track.Width, controlOnFocus.Bottom + 1);
						pt = controlOnFocus.Parent.PointToScreen(pt);
						track.Location = new Point(Math.Max(0, pt.X), Math.Max(0, pt.Y)); // Not to be negative
					}

					track.ShowDialog(hostControl.FindForm());

					track.ValueChanged -= new EventHandler(track_Scroll);

					track.Dispose();
					_windowsFormsEditorService = null;
					_propSpecs = null;
				}
			}
			
			return value;
		}
		
		/// <summary>
		/// Gets the editor style used by the
		/// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)">EditValue</see>
		/// method.
		/// </summary>
		/// <param name="context">An
		/// <see cref="ITypeDescriptorContext">ITypeDescriptorContext</see> that can be used
		/// to gain additional context information.
		/// </param>
		/// <returns>
		/// A
		/// <see cref="UITypeEditorEditStyle">UITypeEditorEditStyle</see> value that
		/// indicates the style of editor used by
		/// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)">EditValue</see>. If the <see cref="UITypeEditor">UITypeEditor</see>
		/// does not support this method, then
		/// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)">GetEditStyle</see>
		/// will return
		/// <see cref="T:UITypeEditorEditStyle.None">UITypeEditorEditStyle.None</see>.
		/// </returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}
	
		private void buttonOk_Click(object sender, EventArgs e)
		{
			if(_windowsFormsEditorService != null)
			{
				_windowsFormsEditorService.CloseDropDown();
			}
		}

		private void track_Scroll(object sender, EventArgs e)
		{
			TrackBarExDouble track = sender as TrackBarExDouble;
			if (track != null)
			{
				object val = track.Value;
				foreach(TitlePropertySpecDouble propSpec in _propSpecs)
				{
					propSpec.Value = val;
				}
			}
		}
	}
}
