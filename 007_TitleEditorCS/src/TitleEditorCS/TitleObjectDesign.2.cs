/*
 * Adapts a title object for editing in a property grid and a tree view, and drives its preview. A
 * nested wrapper passes a chosen set of the object's properties through to the grid, with
 * localized names, a fixed sort order, a drop-down and a file editor, and attributes that show or
 * lock the script entries depending on whether script code exists. The outer class links each
 * object to a tree node under its project's node and keeps that node in step with Name and
 * Visible. It also asks the project to refresh after changes and writes the object to indented
 * Unicode XML. Target setup, preview start and preview checks go to the object's script when it
 * handles them; otherwise they fall through to every region in Items.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Text;
using System.ComponentModel;
using System.Xml;
using Microsoft.Vsa;
using System.Collections;
using System.Globalization;
using System.Drawing.Design;
using LogotypeLib;
using DrasaNor;
using PritaRo;
using ExtendedInterface.Localization;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using SLTOOLKITLib;
using SLTitleServerLib;
using SLTitleHelperLib;
using TitleEditorCS.Scripting;


namespace TitleEditorCS
{
	public class TitleObjectDesign : TitleObjectBase
	{
        /// <summary>
        /// Every property getter and setter forwards to the owning TitleObjectDesign. The grid
        /// never sees this class directly: the constructor at the bottom wraps it in a
        /// PropDispNameWrapper, and SortIndex fixes the order of the rows.
        /// </summary>
        public class PropertyWrapper
        {
            /// <summary>
            /// Drop-down editor for ChiefElement. It lists the parent's names and stores the chosen
            /// position as an int index, not the name itself.
            /// </summary>
            public class TitleChiefNameEditor : UITypeEditor
            {
                /// <summary>
                /// Set only while the drop-down is open, so the selection handler can close it.
                /// EditValue clears it again before returning.
                /// </summary>
                private IWindowsFormsEditorService _windowsFormsEditorService;

                public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
                {
                    if (context != null && context.Instance != null && provider != null)
                    {
                        TitleChiefNameConverter converter = new TitleChiefNameConverter();
                        // FindPropertyWrapper unwraps the grid's PropDispNameWrapper. Without a
                        // wrapper or an editor service, the value is returned untouched.
                        PropertyWrapper propertyWrapper = converter.FindPropertyWrapper(context);
                        _windowsFormsEditorService = (provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService);
                        if (_windowsFormsEditorService != null && propertyWrapper != null)
                        {
                            ListBox listBox = new ListBox();
                            listBox.BorderStyle = BorderStyle.None;
                            listBox.Sorted = false;
                            // Sizes the list to fit its text: the width is the widest measured
                            // name and the height is the sum of all rows. For example, three names
                            // 14.2 px tall give 15 + 15 + 15 = 45 px.
                            Graphics gr = listBox.CreateGraphics();
                            int width = 0, height = 0;
                            foreach (string name in propertyWrapper.ChiefNames)
                            {
                                SizeF sizeF = gr.MeasureString(name, listBox.Font);
                                if (sizeF.Width > width)
                                    width = (int)Math.Ceiling(sizeF.Width);
                                height += (int)Math.Ceiling(sizeF.Height);
                            }
                            gr.Dispose();
                            listBox.Size = new Size(width, height);
                            listBox.Items.AddRange(propertyWrapper.ChiefNames);
                            // Preselects the current index before the handler is attached below,
                            // so this assignment does not close the drop-down at once.
                            if (value != null && value is int)
                                listBox.SelectedIndex = (int)value;
                            listBox.SelectedIndexChanged += new System.EventHandler(this.ListBox_SelectedIndexChanged);
                            listBox.FontChanged += new EventHandler(this.listBox_FontChanged);
                            // Blocks until the drop-down closes, either through
                            // ListBox_SelectedIndexChanged or when the user clicks away.
                            _windowsFormsEditorService.DropDownControl(listBox);
                            // With nothing selected, the original value is returned unchanged.
                            if (listBox.SelectedIndex != -1)
                                value = listBox.SelectedIndex;
                            // Removing a fresh delegate works because delegates compare equal by
                            // target and method, so this detaches the one added above.
                            listBox.SelectedIndexChanged -= new System.EventHandler(this.ListBox_SelectedIndexChanged);
                            listBox.FontChanged -= new EventHandler(this.listBox_FontChanged);
                            listBox.Dispose();
                            _windowsFormsEditorService = null;
                        }
                    }
                    return value;
                }

                public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
                {
                    return UITypeEditorEditStyle.DropDown;
                }

                /// <summary>
                /// Any change of selection closes the drop-down, so a single click commits the
                /// choice.
                /// </summary>
                private void ListBox_SelectedIndexChanged(
                    object objSender,
                    System.EventArgs eventArgs)
                {
                    if (null != _windowsFormsEditorService)
                        _windowsFormsEditorService.CloseDropDown();
                }

                /// <summary>
                /// Recomputes only the height after a font change, keeping the current width,
                /// because row heights follow the new font.
                /// </summary>
                private void listBox_FontChanged(object sender, EventArgs e)
                {
                    ListBox listBox = sender as ListBox;
                    if (listBox == null)
                        return;
                    Graphics gr = listBox.CreateGraphics();
                    int width = listBox.Width, height = 0;
                    foreach (string name in listBox.Items)
                    {
                        SizeF sizeF = gr.MeasureString(name, listBox.Font);
                        height += (int)Math.Ceiling(sizeF.Height);
                    }
                    gr.Dispose();
                    listBox.Size = new Size(width, height);
                }
            }


            /// <summary>
            /// Converts between the stored int index and the displayed chief name, and restricts
            /// the grid to valid indices.
            /// </summary>
            public class TitleChiefNameConverter : TypeConverter
            {
                public PropertyWrapper FindPropertyWrapper(ITypeDescriptorContext context)
                {
                    if (context == null)
                        return null;
                    // context.Instance must be a PropDispNameWrapper around a PropertyWrapper; any
                    // other instance makes the cast throw. A null context yields null.
                    PropertyWrapper _propertyWrapper = (PropertyWrapper)((PropDispNameWrapper)context.Instance).Unwrap;
                    return _propertyWrapper;
                }

                public override bool IsValid(ITypeDescriptorContext context, object value)
                {
                    PropertyWrapper propertyWrapper = FindPropertyWrapper(context);
                    // An index is valid only below the name count. With three names, 2 passes and
                    // 3 fails.
                    if (propertyWrapper != null
                        && value is int && (int)value < propertyWrapper.ChiefNameCount)
                        return true;
                    return false;
                }

                public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
                {
                    // Strings are accepted only when a wrapper is reachable, because the
                    // name-to-index mapping needs its name list.
                    if (sourceType == typeof(string) && FindPropertyWrapper(context) != null)
                        return true;
                    return base.CanConvertFrom(context, sourceType);
                }

                public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo info, object value)
                {
                    if (value is string)
                    {
                        try
                        {
                            PropertyWrapper propertyWrapper = FindPropertyWrapper(context);
                            if (null != propertyWrapper)
                            {
                                string selectedValue = value as string;
                                string[] chiefNames = propertyWrapper.ChiefNames;
                                // Linear, case-sensitive search that returns the first match. With
                                // names {"A","B"}, "B" converts to 1; with duplicates, the earlier
                                // index wins.
                                for (int i = 0; i < chiefNames.Length; i++)
                                {
                                    if (chiefNames[i] == selectedValue)
                                        return i;
                                }
                            }
                        }
                        catch
                        {
                        }
                        // Reached when no wrapper exists or no name matches. The grid shows this
                        // localized message as the edit error.
                        throw new ArgumentException(LocalizationManager.Inst.GetString(typeof(PropertyWrapper), "InvalidValue"));
                    }
                    return base.ConvertFrom(context, info, value);
                }

                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                {
                    PropertyWrapper propertyWrapper = FindPropertyWrapper(context);
                    if (propertyWrapper != null && value is int && destinationType == typeof(string))
                    {
                        int index = (int)value;
                        // An index past the end throws. For example, with three names an index of
                        // 3 is out of range.
                        if (index >= propertyWrapper.ChiefNames.Length)
                            throw new ArgumentOutOfRangeException("chiefNames");
                        return propertyWrapper.ChiefNames[index];
                    }
                    return base.ConvertTo(context, culture, value, destinationType);
                }

                public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
                {
                    return true;
                }

                /// <summary>
                /// Standard values are the indices 0..n-1. The grid displays each one through
                /// ConvertTo, so the user sees names.
                /// </summary>
                public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
                {
                    PropertyWrapper propertyWrapper = FindPropertyWrapper(context);
                    if (propertyWrapper != null)
                    {
                        ArrayList index = new ArrayList();
                        for (int i = 0; i < propertyWrapper.ChiefNames.Length; i++)
                            index.Add(i);
                        return new StandardValuesCollection(index);
                    }
                    return base.GetStandardValues(context);
                }

                /// <summary>
                /// Exclusive means the user can pick only from the list and cannot type a free
                /// value.
                /// </summary>
                public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
                {
                    return true;
                }
            }


            /// <summary>
            /// Modal open-file editor for TaskName. The dialog is kept in the field and reused on
            /// later edits, so it keeps its last state.
            /// </summary>
            internal class TitleTaskFileNameEditor : UITypeEditor
            {
                protected OpenFileDialog openFileDialog = null;

                public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
                {
                    if (context != null && provider != null)
                    {
                        PropertyWrapper propertyWrapper = (PropertyWrapper)((PropDispNameWrapper)context.Instance).Unwrap;
                        if (propertyWrapper != null)
                        {
                            if (openFileDialog == null)
                                openFileDialog = new OpenFileDialog();
                            // The filter comes from TaskFilter: the parent's script task filter
                            // followed by the all-files entry.
                            openFileDialog.Filter = propertyWrapper.TaskFilter;
                            string fileName = value as string;
                            // The dialog is seeded with the current path only when it is non-empty
                            // and passes the file-spec check; otherwise it opens as it was left.
                            if (!String.IsNullOrEmpty(fileName) && PritaRo.TitleProperties.TitlePropertySpecFileName.IsFileSpec(fileName))
                            {
                                openFileDialog.FileName = fileName;
                                openFileDialog.InitialDirectory = Path.GetDirectoryName(fileName);
                            }
                            // Cancelling leaves the value unchanged.
                            if (openFileDialog.ShowDialog() == DialogResult.OK)
                                value = openFileDialog.FileName;
                        }
                    }
                    return value;
                }

                public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
                {
                    return UITypeEditorEditStyle.Modal;
                }
            }

            /// <summary>
            /// Makes a property read-only when the object is not a PropertyWrapper or its parent
            /// has no script code.
            /// </summary>
            internal class ScriptReadOnlyAttribute : CustomReadOnlyWithObjectAttribute
            {
                public override bool GetReadOnly(object obj)
                {
                    PropertyWrapper propWrapper = obj as PropertyWrapper;
                    return propWrapper == null || propWrapper.parent.ScriptCode == null;
                }
            }

            /// <summary>
            /// Shows a property only when the parent has script code, so every entry carrying this
            /// attribute disappears for objects without a script.
            /// </summary>
            internal class ScriptBrowsableAttribute : CustomBrowsableAttribute
            {
                public override bool GetBrowsable(object obj)
                {
                    PropertyWrapper propWrapper = obj as PropertyWrapper;
                    return propWrapper != null && propWrapper.parent.ScriptCode != null;
                }
            }

            /// <summary>
            /// Adds one more condition to ScriptBrowsable: the certificate must also report that it
            /// is encrypted.
            /// </summary>
            internal class ScriptInfoBrowsableAttribute : CustomBrowsableAttribute
            {
                public override bool GetBrowsable(object obj)
                {
                    PropertyWrapper propWrapper = obj as PropertyWrapper;
                    return propWrapper != null && propWrapper.parent.ScriptCode != null && propWrapper.parent.ScriptCodeInfo.Cert.IsEncrypted();
                }
            }

            /// <summary>
            /// Shows a value of type T as a row with empty text that expands into its own
            /// properties.
            /// </summary>
            public class LocScriptInfoConverter<T> : TypeConverter
                where T : class
            {
                public LocScriptInfoConverter()
                {
                }

                public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
                {
                    return (destinationType == typeof(string));
                }

                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
                    object value, Type destinationType)
                {
                    if (value is T)
                    {
                        // Empty text keeps the collapsed row blank; the data appears only in the
                        // expanded sub-rows.
                        return "";
                    }
                    return base.ConvertTo(context, culture, value, destinationType);
                }

                public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
                {
                    // The value is wrapped so its sub-properties get localized names. The
                    // descriptors are then sorted with PropertyGridSortComparer, and each one is
                    // rewrapped in MyPropDesc bound to the unwrapped object.
                    PropDispNameWrapper dynProps = new PropDispNameWrapper(value);
                    PropertyDescriptorCollection pdcDynProps = ((ICustomTypeDescriptor)dynProps).GetProperties(attributes);
                    PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
                    ArrayList properties = new ArrayList();
                    foreach (PropertyDescriptor pd in pdcDynProps)
                    {
                        properties.Add(pd);
                    }
                    properties.Sort(0, properties.Count, new PropertyGridSortComparer());
                    for (int i = 0; i < properties.Count; i++)
                    {
                        pdc.Add(new MyPropDesc(dynProps.Unwrap, (PropertyDescriptor)properties[i]));
                    }
                    return pdc;
                }

                public override bool GetPropertiesSupported(ITypeDescriptorContext context)
                {
                    return true;
                }
            }

            /// <summary>
            /// Owning object that every wrapper property reads from and writes to.
            /// </summary>
            protected TitleObjectDesign parent;

            public PropertyWrapper(TitleObjectDesign parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// The setter runs through TitleObjectDesign.Name, which also renames the tree node and
            /// refreshes the project.
            /// </summary>
            [LocDisplayName("TOName", typeof(PropertyWrapper))]
            [LocCategory("General", typeof(PropertyWrapper))]
            [LocDescription("TONameDescription", typeof(PropertyWrapper))]
            [SortIndex(0)]
            public string Name
            {
                get
                {
                    return parent.Name;
                }
                set
                {
                    parent.Name = value;
                }
            }

            /// <summary>
            /// The setter runs through the ZOrderBase override, which also calls
            /// Parent.RefreshInfo.
            /// </summary>
            [LocCategory("General", typeof(PropertyWrapper))]
            [LocDisplayName("TOZOrderBase", typeof(PropertyWrapper))]
            [LocDescription("TOZOrderBaseDescription", typeof(PropertyWrapper))]
            [MergableProperty(false)]
            [SortIndex(1)]
            public int ZOrderBase
            {
                get
                {
                    return parent.ZOrderBase;
                }
                set
                {
                    parent.ZOrderBase = value;
                }
            }

            /// <summary>
            /// Display-only counterpart of ZOrderBase, read from the parent's computed value.
            /// </summary>
            [LocCategory("General", typeof(PropertyWrapper))]
            [ReadOnly(true)]
            [LocDisplayName("TOZOrderBaseReal", typeof(PropertyWrapper))]
            [LocDescription("TOZOrderBaseRealDescription", typeof(PropertyWrapper))]
            [MergableProperty(false)]
            [SortIndex(2)]
            public int ZOrderBaseReal
            {
                get
                {
                    return parent.ZOrderBaseReal;
                }
            }

            /// <summary>
            /// Stored as an index into parent.Names. The editor and converter attached here
            /// translate it to and from the name.
            /// </summary>
            [LocDisplayName("TOChiefName", typeof(PropertyWrapper))]
            [LocCategory("General", typeof(PropertyWrapper))]
            [LocDescription("TOChiefNameDescription", typeof(PropertyWrapper))]
            [Editor(typeof(TitleChiefNameEditor), typeof(UITypeEditor))]
            [TypeConverter(typeof(TitleChiefNameConverter))]
            [MergableProperty(false)]
            [SortIndex(3)]
            public int ChiefElement
            {
                get
                {
                    return parent.ChiefElementIndex;
                }
                set
                {
                    parent.ChiefElementIndex = value;
                }
            }

            /// <summary>
            /// TypeDescriptor reflects public properties only, so these two stay out of the grid.
            /// The nested editor and converter can still read them because nested types see
            /// protected members of the enclosing class.
            /// </summary>
            protected int ChiefNameCount
            {
                get
                {
                    return parent.Names.Length;
                }
            }

            protected string[] ChiefNames
            {
                get
                {
                    return parent.Names;
                }
            }

            /// <summary>
            /// Hidden from the grid; TitleTaskFileNameEditor reads it to build its dialog filter.
            /// </summary>
            [Browsable(false)]
            public string TaskFilter
            {
                get
                {
                    string filter = parent.GetScriptTaskFilter();
                    filter += Properties.Resources.AllFilesFilter;
                    return filter;
                }
            }

            /// <summary>
            /// Shown and editable only when script code exists. The setter goes through the
            /// ScriptTask override, which pauses preview during the change.
            /// </summary>
            [LocDisplayName("TOTaskName", typeof(PropertyWrapper))]
            [LocCategory("Script", typeof(PropertyWrapper))]
            [LocDescription("TOTaskNameDescription", typeof(PropertyWrapper))]
            [Editor(typeof(TitleTaskFileNameEditor), typeof(UITypeEditor))]
            [Browsable(true)]
            [ScriptReadOnly]
            [ScriptBrowsable]
            [SortIndex(4)]
            [MergableProperty(false)]
            public string TaskName
            {
                get
                {
                    return parent.ScriptTask;
                }
                set
                {
                    parent.ScriptTask = value;
                }
            }

            /// <summary>
            /// Under the same script conditions as TaskName. The setter goes through the
            /// ScriptPresent override, which also pauses preview.
            /// </summary>
            [LocDisplayName("TOScriptEnabled", typeof(PropertyWrapper))]
            [LocCategory("Script", typeof(PropertyWrapper))]
            [LocDescription("TOScriptEnabledDescription", typeof(PropertyWrapper))]
            [ScriptReadOnly]
            [ScriptBrowsable]
            [SortIndex(5)]
            [MergableProperty(false)]
            public bool ScriptEnabled
            {
                get
                {
                    return parent.ScriptPresent;
                }
                set
                {
                    parent.ScriptPresent = value;
                }
            }

            [LocDisplayName("TOScriptProperties", typeof(PropertyWrapper))]
            [LocCategory("Script", typeof(PropertyWrapper))]
            [LocDescription("TOScriptPropertiesDescription", typeof(PropertyWrapper))]
            [ScriptBrowsable]
            [SortIndex(6)]
            [MergableProperty(false)]
            public PritaRo.Scripting.ScriptPropertyBag ScriptProperties
            {
                get
                {
                    // Returns null when the bag has no properties, so an empty bag offers nothing
                    // to expand.
                    return (parent.ScriptPropertyBag.Properties.Count > 0) ? parent.ScriptPropertyBag : null;
                }
            }

            /// <summary>
            /// Shown only when script code exists and its certificate reports that it is encrypted;
            /// LocScriptInfoConverter handles the expanded display.
            /// </summary>
            [LocDisplayName("TODeveloperInfo", typeof(PropertyWrapper))]
            [LocCategory("Script", typeof(PropertyWrapper))]
            [LocDescription("TODeveloperInfoDescription", typeof(PropertyWrapper))]
            [TypeConverter(typeof(LocScriptInfoConverter<DeveloperInfoWrapper>))]
            [ScriptInfoBrowsable]
            [SortIndex(7)]
            [MergableProperty(false)]
            public DeveloperInfoWrapper DeveloperInfo
            {
                get
                {
                    return parent.DeveloperInfoWrapper;
                }
            }

            [LocDisplayName("TOScriptInfo", typeof(PropertyWrapper))]
            [LocCategory("Script", typeof(PropertyWrapper))]
            [LocDescription("TOScriptInfoDescription", typeof(PropertyWrapper))]
            [TypeConverter(typeof(LocScriptInfoConverter<ScriptInfoWrapper>))]
            [ScriptBrowsable]
            [SortIndex(8)]
            [MergableProperty(false)]
            public ScriptInfoWrapper ScriptInfo
            {
                get
                {
                    return parent.ScriptInfoWrapper;
                }
            }
        }

        /// <summary>
        /// Object handed to the property grid: a PropDispNameWrapper around this object's
        /// PropertyWrapper, built once in the constructor.
        /// </summary>
        private object _propertyWrapper;

		public object propertyWrapper
		{
			get { return _propertyWrapper; }
		}

        private bool _hide = false;

        public bool Hide
		{
			get { return _hide; }
			set { _hide = value; }
		}

        /// <summary>
        /// Created in the constructor and added under the project's node; Dispose removes it and
        /// sets it to null.
        /// </summary>
        private TreeNode _treeNode = null;

		public TreeNode TreeNode
		{
			get { return _treeNode; }
		}

        /// <summary>
        /// Casts the base parent, so it throws if ParentBase is not a TitleProjectDesign.
        /// </summary>
        public TitleProjectDesign Parent
		{
			get
			{
                return (TitleProjectDesign)ParentBase;
			}
		}

		/// <summary>
		/// base(parent) runs first, so Name and Visible already hold base values here. Tag points
		/// back to this object, and Checked mirrors Visible. The project's TreeNode must already
		/// exist, because the node is added to it straight away.
		/// </summary>
		public TitleObjectDesign(TitleProjectDesign parent) : base(parent)
		{
			_treeNode = new TreeNode();
			TreeNode.Text = Name;
			TreeNode.Tag = this;
			TreeNode.ImageIndex = 1;
			TreeNode.SelectedImageIndex = 1;
			TreeNode.Checked = Visible;
		    Parent.TreeNode.Nodes.Add(TreeNode);
            _propertyWrapper = new PropDispNameWrapper(new PropertyWrapper(this));
		}

		/// <summary>
		/// The node is removed only on an explicit dispose that has not already run. Errors in
		/// removal are swallowed, and the finally block still releases the target and disposes the
		/// base.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposed == false)
				{
                    if (disposing && Parent != null)
                    {
                        Parent.TreeNode.Nodes.Remove(TreeNode);
                        _treeNode = null;
                    }
				}
			}
			catch
			{}
			finally
			{
                ReleaseTarget(disposing);
				base.Dispose(disposing);
			}
		}

        /// <summary>
        /// After storing the value, asks the project to refresh so the change is reflected.
        /// </summary>
        public override int ZOrderBase
        {
            get
            {
                return base.ZOrderBase;
            }
            set
            {
                base.ZOrderBase = value;
                Parent.RefreshInfo();
            }
        }

        public override int ZOrderBaseReal
        {
            get
            {
                return base.ZOrderBaseReal;
            }
            set
            {
                base.ZOrderBaseReal = value;
                Parent.RefreshInfo();
            }
        }

        /// <summary>
        /// Region entries read from XML become TitleRegion instances owned by this object.
        /// </summary>
        protected override PritaRo.TitleRegionBase DeserializeRegion(XmlTextReader reader)
        {
            return new TitleRegion(this, reader);
        }

        /// <summary>
        /// Passes the object as the regions collection, so SerializeList takes its template branch.
        /// </summary>
        internal static void SerializeTemplate(FileStream stream, TitleObjectDesign titleObject, SLTitleFullCert fullCert, bool saveScriptProperty)
        {
            SerializeList(stream, titleObject, fullCert, saveScriptProperty);
        }

        /// <summary>
        /// Writes Unicode XML indented by 4 spaces. A TitleObjectDesign writes its template with
        /// the certificate and script-property choice; any other collection gets the plain region
        /// serialization.
        /// </summary>
        public static void SerializeList(Stream stream, PritaRo.TitleRegionsCollection regions, SLTitleFullCert fullCert, bool saveScriptProperty)
        {
            XmlTextWriter writer = null;
            try
            {
                writer = new XmlTextWriter(stream, System.Text.UnicodeEncoding.Unicode);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                // The true argument writes standalone="yes" in the XML declaration.
                writer.WriteStartDocument(true);
                TitleObjectDesign titleObject = regions as TitleObjectDesign;
                if (titleObject != null)
                    titleObject.SerializeTemplate(writer, fullCert, saveScriptProperty);
                else
                    PritaRo.TitleObjectBase.Serialize(writer, regions);
                writer.WriteEndDocument();
            }
            finally
            {
                // Cleared in finally so the destination name set for this save does not carry over
                // to later writes, whether or not this one succeeded.
                PritaRo.TitleProperties.TitlePropertySpecFileName.DestinationFileName = "";
                if (writer != null)
                {
                    // Closing an XmlTextWriter also closes the stream it wraps, so callers cannot
                    // keep using that stream afterwards.
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// The constructor has already added the new node to the project tree, so a failed load
        /// disposes the object to remove it again. Any load error yields null instead of an
        /// exception.
        /// </summary>
        public static TitleObjectDesign DeserializeList(TitleProjectDesign parent, Stream stream)
        {
            TitleObjectDesign titleObject = new TitleObjectDesign(parent);
            try
            {
                titleObject.LoadFromStream(stream);
            }
            catch
            {
                titleObject.Dispose();
                titleObject = null;
            }
            return titleObject;
        }

        /// <summary>
        /// Preview is switched off while the value changes and restored to its earlier state
        /// afterwards, even if the base setter throws.
        /// </summary>
        public override bool ScriptPresent
        {
            get
            {
                return base.ScriptPresent;
            }
            set
            {
                bool prev = Parent.Preview;
                Parent.Preview = false;
                try
                {
                    base.ScriptPresent = value;
                }
                finally
                {
                    Parent.Preview = prev;
                }
            }
        }

        public override string ScriptTask
        {
            get
            {
                return base.ScriptTask;
            }
            set
            {
                bool prev = Parent.Preview;
                Parent.Preview = false;
                try
                {
                    base.ScriptTask = value;
                }
                finally
                {
                    Parent.Preview = prev;
                }
            }
        }

        /// <summary>
        /// Only the setter is overridden. After the base stores the name, the tree node shows the
        /// stored value and the project refreshes.
        /// </summary>
        public override string Name
        {
            set
            {
                base.Name = value;
				TreeNode.Text = Name;
				Parent.OnRefreshInfo();
            }
        }

        /// <summary>
        /// Returns null without adding anything when the object's script is present and encrypted.
        /// Otherwise the region joins Items and the node expands to show it.
        /// </summary>
        public TitleRegion CreateRegion(Guid regionGuid, Rectangle rc, int imageIndex)
        {
            if (ScriptPresent && ScriptCode.IsEncrypted)
                return null;
            TitleRegion titleRegion = new TitleRegion(this, regionGuid, rc, imageIndex);
			Items.Add(titleRegion);
			TreeNode.ExpandAll();
            return titleRegion;
        }

        /// <summary>
        /// Returns -1 cast to the enum when there are no regions or any region throws. A script
        /// that reports itself present decides the result alone. Otherwise the result starts at
        /// COMPLETED and drops to any smaller region status, stopping early once it equals BUSY.
        /// </summary>
        public SLTMRunTimeStatus RunTimeStatus
        {
            get
            {
                if (Items.Count == 0)
                    return (SLTMRunTimeStatus)(-1);
                bool scriptPresent;
                SLTMRunTimeStatus status = OnGetStatus(out scriptPresent);
                if (scriptPresent)
                    return status;
                status = SLTMRunTimeStatus.SLTM_RT_STATUS_COMPLETED;
                try
                {
                    foreach (TitleRegion region in Items)
                    {
                        SLTMRunTimeStatus regionStatus = region.RunTimeStatus;
                        if (status > regionStatus)
                            status = regionStatus;
                        if (status == SLTMRunTimeStatus.SLTM_RT_STATUS_BUSY)
                            break;
                    }
                }
                catch
                {
                    status = (SLTMRunTimeStatus)(-1);
                }
                return status;
            }
        }

        /// <summary>
        /// Both iTitleTarget and iResourceHolder must be non-null. On any failure the target is
        /// released first. A ProcessedException is rethrown as is; other errors are shown once,
        /// scripts are recompiled, and the error is wrapped in ProcessedException, which the catch
        /// above rethrows without showing again.
        /// </summary>
        public void SetTarget(ISLTitleServerTarget iTitleServerTarget, ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder)
        {
            if (iTitleTarget == null || iResourceHolder == null)
                throw new NullReferenceException();
            try
            {
                InitRegions(iTitleServerTarget, iResourceHolder);
            }
            catch (ProcessedException)
            {
                ReleaseTarget(true);
                throw;
            }
            catch (Exception ex)
            {
                ReleaseTarget(true);

                // Uses the exception's own message, then the inner message, then the full text, so
                // the dialog is never blank.
                string exMessage = ex.Message;
                if (String.IsNullOrEmpty(exMessage) && ex.InnerException != null)
                    exMessage = ex.InnerException.Message;
                if (String.IsNullOrEmpty(exMessage))
                    exMessage = ex.ToString();
                string message = String.Format(Properties.Resources.SetTargetError, Name, exMessage);
                Error.Show(message, "SetTarget " + Name);
                Parent.ForseCompileScripts();
                throw new ProcessedException(ex);
            }
        }

        /// <summary>
        /// A scripted object starts its script only when visible. If the script reports it handled
        /// the start, the regions are skipped. A hidden scripted object starts nothing. Any failure
        /// releases the target before the exception moves on.
        /// </summary>
        public void StartPreview()
        {
            try
            {
                bool scriptPresent;
                if (ScriptPresent)
                {
                    if (Visible)
                    {
                        OnStart(0, 0, out scriptPresent);
                        if (scriptPresent)
                            return;
                    }
                    else
                        return;
                }
                foreach (TitleRegion region in Items)
                {
                    region.StartPreview();
                }
            }
            catch (ProcessedException)
            {
                ReleaseTarget(true);
                throw;
            }
            catch (Exception)
            {
                ReleaseTarget(true);
                throw;
            }
        }

        /// <summary>
        /// Swallows every error so it can run inside catch blocks and Dispose without replacing the
        /// exception already in flight.
        /// </summary>
        public void ReleaseTarget(bool disposing)
        {
            try
            {
                UninitRegions(disposing);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the tree check box, the region drawing, the project info and the running preview
        /// in step with the new value.
        /// </summary>
        public override bool Visible
		{
			set
			{
				base.Visible = value;
				if (TreeNode != null)
					TreeNode.Checked = value;
				foreach (TitleRegion region in Items)
				{
					region.Invalidate();
				}
				Parent.OnRefreshInfo();
                CheckPreview();
            }
            get
            {
                return base.Visible;
            }
		}

        /// <summary>
        /// Does nothing unless the project is previewing. A visible scripted object aborts and
        /// restarts its script, and a hidden one aborts it. If the script reports it handled the
        /// change, the regions are not checked one by one.
        /// </summary>
        public void CheckPreview()
        {
            if (!Parent.Preview)
                return;
            bool scriptPresent;
            if (ScriptPresent)
            {
                if (Visible)
                {
                    OnAbort(0, out scriptPresent);
                    // The result of OnAbort is dropped; only the result of OnStart decides whether
                    // the regions are skipped.
                    scriptPresent = false;
                    OnStart(0, 0, out scriptPresent);
                    if (scriptPresent)
                        return;
                }
                else
                {
                    OnAbort(0, out scriptPresent);
                    if (scriptPresent)
                        return;
                }
            }
            foreach (TitleRegion region in Items)
            {
                region.CheckPreview();
            }
        }

        /// <summary>
        /// Pushes the object's current ScreenSize down to every region.
        /// </summary>
        public void OnScreenSizeChanged()
        {
            foreach (TitleRegion region in Items)
            {
                region.SetScreenSize(ScreenSize);
            }
        }

        public override void CreateScriptIde(PritaRo.Scripting.IJSVsaScriptingHost scriptHost)
        {
            Parent.CreateScriptIde(scriptHost);
        }

        /// <summary>
        /// Built from ScriptCodeInfo.ScriptCert on first read and reused afterwards.
        /// </summary>
        TitleEditorCS.Scripting.ScriptInfoWrapper _scriptInfoWrapper = null;
        internal ScriptInfoWrapper ScriptInfoWrapper
        {
            get
            {
                if (_scriptInfoWrapper == null)
                    _scriptInfoWrapper = new ScriptInfoWrapper(this.ScriptCodeInfo.ScriptCert);
                return _scriptInfoWrapper;
            }

        }

        /// <summary>
        /// Built from ScriptCodeInfo.Cert on first read and reused afterwards.
        /// </summary>
        TitleEditorCS.Scripting.DeveloperInfoWrapper _developerInfoWrapper = null;
        internal DeveloperInfoWrapper DeveloperInfoWrapper
        {
            get
            {
                if (_developerInfoWrapper == null)
                    _developerInfoWrapper = new DeveloperInfoWrapper(this.ScriptCodeInfo.Cert);
                return _developerInfoWrapper;
            }
        }

        /// <summary>
        /// Forwards to the project only when InitState is zero or below, the object is not disposed
        /// and a parent exists.
        /// </summary>
        internal void OnRefreshInfo()
        {
            if (InitState <= 0 && !disposed && Parent != null)
            {
                Parent.OnRefreshInfo();
            }
        }
    }
}
