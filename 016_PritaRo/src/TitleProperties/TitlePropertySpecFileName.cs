/*
 * Edits a design property holding a file name and saves it to XML relative to a shared destination
 * directory. The static DestinationFileName setter derives that directory, which Serialize strips
 * from saved paths and ReadTask prepends when reading back, so it should be set before either
 * runs. Values that do not look like paths are flagged with a text attribute. On load, a missing
 * file sends the user through a retry, ignore or abort prompt.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Xml;
using System.IO;
using System.ComponentModel;
using ExtendedInterface.Localization;
using LogotypeLib;


namespace PritaRo.TitleProperties
{
	public class TitlePropertySpecFileName: TitlePropertySpec
	{
		public static string DestinationFileName
		{
			get {return s_destinationFileName;}
			set
			{
				// Null or empty clears both statics, so Serialize and ReadTask then leave values
				// untouched.
				if (string.IsNullOrEmpty(value))
				{
					s_destinationFileName = string.Empty;
					s_destinationDir = string.Empty;
					return;
				}
				
				s_destinationFileName = value;
				string strPathRoot = Path.GetPathRoot(s_destinationFileName);
				s_destinationDir = Path.GetDirectoryName(s_destinationFileName);
				// GetDirectoryName yields null for a bare root such as C:\, so the root without
				// its separator is used instead.
				if (string.IsNullOrEmpty(s_destinationDir) && !string.IsNullOrEmpty(strPathRoot))
				{
					s_destinationDir = strPathRoot.TrimEnd(Path.DirectorySeparatorChar);
				}
				// The trailing separator makes the prefix test in Serialize match whole directory
				// names; e.g. D:\out\show.xml gives D:\out\, which does not match D:\output\a.png.
				s_destinationDir = s_destinationDir + Path.DirectorySeparatorChar;
			}
		}

		public TitlePropertySpecFileName(TitleRegionBase region, SLTMPropertyInfo info)
			: base(region, info)
		{
			// The filter rides on an attribute so TitleFileNameEditor can find it through the
			// property descriptor; CheckFile's dialog reuses it.
			_filter = info.extra as string;

			ArrayList attrs = new ArrayList();
			attrs.Add(new TitleFileNameFilterAttribute(_filter));

			if (Attributes != null)
			{
				attrs.AddRange(Attributes);
			}

			Attributes = attrs.ToArray(typeof(Attribute)) as Attribute[];
		}

		public override object GetEditor(Type editorBaseType)
		{
			if (NoEditor)
			{
				return null;
			}
			if (editorBaseType.Equals(typeof(UITypeEditor)))
			{
				if (_editorObject == null)
				{
					_editorObject = new TitleFileNameEditor();
				}
				return _editorObject;
			}
			return null;
		}

		public override object Value
		{
			get
			{
				return  Region.Design.get_Prop(Index);
			}
			set 
			{
				try
				{
					Region.Design.set_Prop(Index, value);
				}
				catch (System.Runtime.InteropServices.COMException ex)
				{
					// While the _isDeserialization flag is set, the COM error propagates instead
					// of prompting.
					if (_isDeserialization)
					{
						throw;
					}
					// Any answer other than Yes clears the property to an empty string.
					if (DialogResult.Yes != WarningBox.Show(ex, Region.Design.name))
					{
						Region.Design.set_Prop(Index, "");
					}
				}
			}
		}

		public static bool IsFileSpec(string str)
		{
			// A bare name such as logo.png has no root or directory part and counts as text; empty
			// counts as a path.
			return (string.IsNullOrEmpty(str) || !string.IsNullOrEmpty(Path.GetPathRoot(str)) || !string.IsNullOrEmpty(Path.GetDirectoryName(str)));
		}

		public override void Serialize(XmlWriter xmlWr, bool saveTask)
		{
			string str = Value.ToString();
			if (str == null)
			{
				str = string.Empty;
			}

			if (saveTask && !IsTask)
				return;
			// Task saves skip non-task properties; ordinary saves skip empty values.
			if (str == string.Empty && !saveTask)
				return;

			xmlWr.WriteComment(Description);
			xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
			
			// Decided before stripping: with destination D:\out\, D:\out\a.png becomes a.png,
			// which would otherwise be classed as text.
			bool isFileSpec = IsFileSpec(str);
			if (s_destinationDir != string.Empty && str.StartsWith(s_destinationDir))
			{
				str = str.Remove(0, s_destinationDir.Length);
			}
			
			if (!isFileSpec)
			{
				xmlWr.WriteAttributeString(isTextXMLAttrStr, "1");
			}

			xmlWr.WriteAttributeString(valueXMLAttrStr, str);

			xmlWr.WriteEndElement();
		}
		
		public static string ReadTask(XmlTextReader xmlRd, out bool isText)
		{
			string strIsText = xmlRd[isTextXMLAttrStr];
			isText = (string.IsNullOrEmpty(strIsText)) ? (false) : (strIsText == "1");
			
			string value = xmlRd[valueXMLAttrStr];
			if (value == null)
			{
				value = string.Empty;
			}

			// Path.Combine leaves rooted values as they are and resolves relative ones against the
			// destination.
			if (!isText && !string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(s_destinationDir))
			{
				value = Path.Combine(s_destinationDir, value);
			}
			
			return value;
		}

		public override void Deserialize(XmlTextReader xmlRd)
		{
			if (ReadOnly)
			{
				return;
			}

			_isDeserialization = true;
			try
			{
				bool isText;
				string value = ReadTask(xmlRd, out isText);
				if (value != string.Empty && !isText)
				{
					value = CheckFile(value);
				}
				newValue = value;
			}
			finally
			{
				_isDeserialization = false;
			}
		}

		private string CheckFile(string str)
		{
			bool isGood = false;
			// Ends when the file exists, on Ignore (empty result) or on Abort (exception); Retry
			// with a cancelled dialog re-tests the same name.
			while (!isGood)
			{
				if (File.Exists(str))
				{
					return str;
				}
				
				string message = LocalizationManager.Inst.Format(typeof(TitlePropertySpec), "FileNotExistEx", System.Environment.NewLine, str);
				string strCaption = LocalizationManager.Inst.Format(typeof(TitlePropertySpec), "FileNamePropertyCaption", Region.Design.name, this.DisplayName);
				DialogResult result = MessageBox.Show(message, strCaption,
				                                      MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation,
				                                      MessageBoxDefaultButton.Button3, MessageBoxOptions.DefaultDesktopOnly);
				switch (result)
				{
					case DialogResult.Retry:
					using (OpenFileDialog openFileDialog = new OpenFileDialog())
					{
						openFileDialog.CheckFileExists = true;
						openFileDialog.DereferenceLinks = true;
						openFileDialog.FileName = str;
						openFileDialog.Filter = _filter;
						openFileDialog.InitialDirectory = System.IO.Path.GetPathRoot(str);

						if(openFileDialog.ShowDialog() == DialogResult.OK)
						{
							str = openFileDialog.FileName;
						}
					}
						break;
					case DialogResult.Ignore:
						return string.Empty;
					case DialogResult.Abort:
					default:
						throw new ProcessedException(new FileNotFoundException(null, str));
				}
			}
			
			return str;
		}			
	
		private const string isTextXMLAttrStr = "text";

		private string _filter;
		private bool _isDeserialization;
			
		private TitleFileNameEditor _editorObject;

		private static string s_destinationFileName = "";
		private static string s_destinationDir = "";
	}
	
}
