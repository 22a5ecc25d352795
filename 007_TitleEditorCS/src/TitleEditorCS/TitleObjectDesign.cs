/*
 * Adds the editor-side behaviour of a title object: it keeps a tree node in the project tree,
 * exposes a property-grid wrapper, saves and loads templates as XML, and drives script preview and
 * run-time status over its regions. The nested PropertyWrapper forwards grid edits to the owning
 * object, and its attributes, editors and converters decide which script rows show, which are
 * read-only and how the chief element index turns into a name and back. Setters that change the
 * name, visibility, z-order or script notify the parent project so the tree, the grid and the
 * preview stay in step. Script info wrappers are created lazily and cleared whenever the script is
 * replaced, so they are rebuilt from the current certificates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Drawing;
using ExtendedInterface.Localization;
using PritaRo.Scripting;
using System.IO;
using System.ComponentModel;
using System.Xml;
using System.Collections;
using PritaRo;
using PritaRo.TitleProperties;
using DrasaNor;
using SLTitleHelperLib;
using TitleEditorCS.Scripting;
using LogotypeLib;
using System.Globalization;

namespace TitleEditorCS
{
    public partial class TitleObjectDesign : TitleObjectBase
    {
        #region Template support


        internal void CopyScript(TitleObjectDesign to)
        {
            // The cached wrappers are dropped first so the next read builds them from the copied
            // ScriptCodeInfo and not from the old certificates.
            _scriptInfoWrapper = null;
            _developerInfoWrapper = null;

            // The info and code are both taken from the object passed in and written into this
            // one; the code is wrapped in a new ScriptCode before SetupScripting runs.
            ScriptCodeInfo = to.ScriptCodeInfo.Clone();
            SetupScripting(new ScriptCode(to.ScriptCode));
        }

        /// <summary>
        /// Returns the PropDispNameWrapper built in the constructor, typed as object so the
        /// property grid can be given it directly.
        /// </summary>
        public object propertyWrapper
        {
            get { return _propertyWrapper; }
        }

        public bool Hide
        {
            get { return _hide; }
            set
            {
                _hide = value;
            }
        }

        /// <summary>
        /// The object is handed on to SerializeList, which sees that it is a TitleObjectDesign and
        /// writes it through its instance SerializeTemplate.
        /// </summary>
        internal static void SerializeTemplate(FileStream stream, TitleObjectDesign titleObject, RenroNorFullCert fullCert, bool saveScriptProperty)
        {
            SerializeList(stream, titleObject, fullCert, saveScriptProperty);
        }

        /// <summary>
        /// Writes one standalone XML document in UTF-16, indented by four spaces; a
        /// TitleObjectDesign writes itself with the certificate and script flag, and any other
        /// region collection goes through the base serializer, which gets neither.
        /// </summary>
        public static void SerializeList(Stream stream, TitleRegionsCollection regions, RenroNorFullCert fullCert, bool saveScriptProperty)
        {
            XmlTextWriter writer = null;
            try
            {
                writer = new XmlTextWriter(stream, System.Text.Encoding.Unicode);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;

                writer.WriteStartDocument(true);
                TitleObjectDesign titleObject = regions as TitleObjectDesign;
                if (titleObject != null)
                {
                    titleObject.SerializeTemplate(writer, fullCert, saveScriptProperty);
                }
                else
                {
                    TitleObjectBase.Serialize(writer, regions);
                }

                writer.WriteEndDocument();
            }
            finally
            {
                // The shared destination file name is reset even when writing throws, so a later
                // save does not pick up this one's target.
                TitlePropertySpecFileName.DestinationFileName = "";

                // The writer is null only if its constructor failed; otherwise it is flushed and
                // closed, which also ends the output to the stream.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Any failure while loading is swallowed: the half-built object is disposed, which also
        /// removes its tree node from the project, and null is returned, so callers must check for
        /// null instead of catching.
        /// </summary>
        public static TitleObjectDesign DeserializeList(TitleProjectDesign parent, Stream stream)
        {
            TitleObjectDesign retval = new TitleObjectDesign(parent);
            try
            {
                retval.LoadFromStream(stream);
            }
            catch
            {
                retval.Dispose();
                retval = null;
            }
            return retval;
        }
        #endregion

        #region property wrapper
        public new partial class PropertyWrapper
        {
            #region Script converters...

            internal partial class TitleTaskFileNameEditor : UITypeEditor
            {
                /// <summary>
                /// One dialog is created on first use and reused for later edits through this
                /// editor instance, so the last chosen folder carries over.
                /// </summary>
                protected OpenFileDialog openFileDialog = null;

                public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
                {
                    if (context != null && provider != null)
                    {
                        // The grid holds the wrapper inside a PropDispNameWrapper, so the instance
                        // is unwrapped back to the PropertyWrapper before its filter can be read.
                        PropertyWrapper pw = (PropertyWrapper)((PropDispNameWrapper)context.Instance).Unwrap;
                        if (pw != null)
                        {
                            if (openFileDialog == null)
                                openFileDialog = new OpenFileDialog();
                            openFileDialog.Filter = pw.TaskFilter;

                            string taskName = value as string;
                            // The dialog is seeded with the current value only when it is
                            // recognised as a file spec; other task names open the dialog with
                            // whatever it held from the last use.
                            if (!string.IsNullOrEmpty(taskName) && TitlePropertySpecFileName.IsFileSpec(taskName))
                            {
                                openFileDialog.FileName = taskName;
                                openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(taskName);
                            }

                            // On cancel the incoming value is returned unchanged, so the property
                            // setter receives the same task name again.
                            if (openFileDialog.ShowDialog() == DialogResult.OK)
                                value = openFileDialog.FileName;
                        }
                    }
                    return value;
                }

                public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
                {
                    return UITypeEditorEditStyle.Modal;
                }
            }

            /// <summary>
            /// Script rows are read-only when the grid object is not a PropertyWrapper or the owner
            /// has no script code.
            /// </summary>
            internal class ScriptReadOnlyAttribute : CustomReadOnlyWithObjectAttribute
            {
                public override bool GetReadOnly(object obj)
                {
                    PropertyWrapper pw = obj as PropertyWrapper;
                    return pw == null || pw.parent.ScriptCode == null;
                }
            }

            /// <summary>
            /// Script rows are hidden unless the object is a PropertyWrapper whose owner has script
            /// code.
            /// </summary>
            internal class ScriptBrowsableAttribute : CustomBrowsableAttribute
            {
                public override bool GetBrowsable(object obj)
                {
                    PropertyWrapper pw = obj as PropertyWrapper;
                    return (pw != null && pw.parent.ScriptCode != null);
                }
            }

            /// <summary>
            /// Stricter than ScriptBrowsable: the row also needs an encrypted developer
            /// certificate, which is why only DeveloperInfo uses it.
            /// </summary>
            internal class ScriptInfoBrowsableAttribute : CustomBrowsableAttribute
            {
                public override bool GetBrowsable(object obj)
                {
                    PropertyWrapper pw = obj as PropertyWrapper;
                    return (pw != null && pw.parent.ScriptCode != null && pw.parent.ScriptCodeInfo.Cert.IsEncrypted());
                }
            }


            /// <summary>
            /// Lets a script info object appear as an expandable grid row with no text of its own:
            /// ConvertTo gives an empty string for T, and GetProperties supplies the child rows.
            /// </summary>
            public class LocScriptInfoConverter<T> : TypeConverter where T : class
            {
                public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
                {
                    return (destinationType == typeof(string));
                }
                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                {
                    // Values of type T show as an empty string; null and other types fall to the
                    // base converter.
                    if (value is T)
                        return "";
                    return base.ConvertTo(context, culture, value, destinationType);
                }
                /// <summary>
                /// Child rows are read through a fresh PropDispNameWrapper, so they get its
                /// localized names, then sorted with PropertyGridSortComparer before being added.
                /// </summary>
                public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
                {
                    PropDispNameWrapper tw = new PropDispNameWrapper(value);
                    PropertyDescriptorCollection props = ((ICustomTypeDescriptor)tw).GetProperties(attributes);
                    PropertyDescriptorCollection coll = new PropertyDescriptorCollection(null);
                    ArrayList sorted = new ArrayList();
                    foreach (PropertyDescriptor desc in props)
                    {
                        sorted.Add(desc);
                    }
                    sorted.Sort(0, sorted.Count, new PropertyGridSortComparer());
                    for (int i = 0; i < sorted.Count; ++i)
                    {
                        // Each descriptor is wrapped in MyPropDesc bound to the unwrapped object,
                        // so the child rows read and write the info object itself and not the
                        // display wrapper.
                        coll.Add(new MyPropDesc(tw.Unwrap, (PropertyDescriptor)sorted[i]));
                    }
                    return (coll);
                }

                public override bool GetPropertiesSupported(ITypeDescriptorContext context)
                {
                    return (true);
                }
            }


            #endregion

            /// <summary>
            /// The title object every property below reads from and writes to; the wrapper holds no
            /// values of its own.
            /// </summary>
            protected TitleObjectDesign parent;

            public PropertyWrapper(TitleObjectDesign parent)
            {
                this.parent = parent;
            }

            [LocDisplayName("TOName", typeof(PropertyWrapper))]
            [LocCategory("General", typeof(PropertyWrapper))]
            [LocDescription("TONameDescription", typeof(PropertyWrapper))]
            [SortIndex(0)]
            public string Name
            {
                get { return parent.Name; }
                set
                {
                    parent.Name = value;
                }
            }

            [LocCategory("General", typeof(PropertyWrapper))]
            [LocDisplayName("TOZOrderBase", typeof(PropertyWrapper))]
            [LocDescription("TOZOrderBaseDescription", typeof(PropertyWrapper))]
            [MergableProperty(false)]
            [SortIndex(1)]
            public int ZOrderBase
            {
                get { return parent.ZOrderBase; }
                set
                {
                    parent.ZOrderBase = value;
                }
            }

            [LocCategory("General", typeof(PropertyWrapper))]
            [ReadOnly(true)]
            [LocDisplayName("TOZOrderBaseReal", typeof(PropertyWrapper))]
            [LocDescription("TOZOrderBaseRealDescription", typeof(PropertyWrapper))]
            [MergableProperty(false)]
            [SortIndex(2)]
            public int ZOrderBaseReal
            {
                get { return parent.ZOrderBaseReal; }
            }

            [LocDisplayName("TOChiefName", typeof(PropertyWrapper))]
            [LocCategory("General", typeof(PropertyWrapper))]
            [LocDescription("TOChiefNameDescription", typeof(PropertyWrapper))]
            [Editor(typeof(TitleChiefNameEditor), typeof(UITypeEditor))]
            [TypeConverter(typeof(TitleChiefNameConverter))]
            [MergableProperty(false)]
            [SortIndex(3)]
            public int ChiefElement
            {
                // The value stored is an index into parent.Names; TitleChiefNameConverter and
                // TitleChiefNameEditor turn it into a name for display and back.
                get { return parent.ChiefElementIndex; }
                set
                {
                    parent.ChiefElementIndex = value;
                }
            }
            /// <summary>
            /// Used by TitleChiefNameConverter.IsValid as the upper bound for the index.
            /// </summary>
            protected int ChiefNameCount
            {
                get { return parent.Names.Length; }
            }

            protected string[] ChiefNames
            {
                get { return parent.Names; }
            }

            [Browsable(false)]
            public string TaskFilter
            {
                // Not shown in the grid; TitleTaskFileNameEditor reads it as the open-dialog
                // filter, the script's own task filter followed by the all-files entry from
                // resources.
                get
                {
                    string filter = parent.GetScriptTaskFilter();
                    filter += Properties.Resources.AllFilesFilter;
                    return filter;
                }
            }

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
                // Reads and writes go through the overridden ScriptTask, whose setter pauses
                // preview while the task changes.
                get { return parent.ScriptTask; }
                set
                {
                    parent.ScriptTask = value;
                }
            }

            [LocDisplayName("TOScriptEnabled", typeof(PropertyWrapper))]
            [LocCategory("Script", typeof(PropertyWrapper))]
            [LocDescription("TOScriptEnabledDescription", typeof(PropertyWrapper))]
            [ScriptReadOnly]
            [ScriptBrowsable]
            [SortIndex(5)]
            [MergableProperty(false)]
            public bool ScriptEnabled
            {
                get { return parent.ScriptPresent; }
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
            public ScriptPropertyBag ScriptProperties
            {
                // An empty bag is reported as null, so the grid shows no expandable row when the
                // script defines no properties.
                get
                {
                    if (parent.ScriptPropertyBag.Properties.Count != 0)
                        return parent.ScriptPropertyBag;
                    return null;
                }
            }

            [LocDisplayName("TODeveloperInfo", typeof(PropertyWrapper))]
            [LocCategory("Script", typeof(PropertyWrapper))]
            [LocDescription("TODeveloperInfoDescription", typeof(PropertyWrapper))]
            [TypeConverter(typeof(LocScriptInfoConverter<DeveloperInfoWrapper>))]
            [ScriptInfoBrowsable]
            [SortIndex(7)]
            [MergableProperty(false)]
            public DeveloperInfoWrapper DeveloperInfo
            {
                // Both info getters create their wrapper on first read and keep it until the
                // script is replaced.
                get { return parent.DeveloperInfoWrapper; }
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
                get { return parent.ScriptInfoWrapper; }
            }

            public partial class TitleChiefNameEditor : UITypeEditor
            {
                /// <summary>
                /// Shared between EditValue and ListBox_SelectedIndexChanged, so the click handler
                /// can close the drop-down; it is set only for the time the list is open.
                /// </summary>
                private IWindowsFormsEditorService _windowsFormsEditorService;

                public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
                {
                    if (context != null && context.Instance != null && provider != null)
                    {
                        TitleChiefNameConverter cnc = new TitleChiefNameConverter();
                        // A null context or instance skips the whole edit and the value comes back
                        // unchanged.
                        PropertyWrapper pw = cnc.FindPropertyWrapper(context);

                        _windowsFormsEditorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
                        if (_windowsFormsEditorService != null && pw != null)
                        {
                            ListBox listBox = new ListBox();
                            listBox.BorderStyle = BorderStyle.None;
                            listBox.Sorted = false;

                            // The list is sized to its text: the width is the widest name rounded
                            // up and the height is the sum of rounded-up line heights, so two
                            // names 13.2 pixels high give 14 + 14 = 28.
                            Graphics g = listBox.CreateGraphics();
                            int maxWidth = 0;
                            int maxHeight = 0;
                            foreach (string chiefName in pw.ChiefNames)
                            {
                                SizeF stringSize = g.MeasureString(chiefName, listBox.Font);
                                if (stringSize.Width > maxWidth)
                                    maxWidth = (int)Math.Ceiling(stringSize.Width);

                                maxHeight += (int)Math.Ceiling(stringSize.Height);
                            }

                            g.Dispose();
                            listBox.Size = new Size(maxWidth, maxHeight);
                            listBox.Items.AddRange(pw.ChiefNames); ;

                            // The current index is selected before the change handler is attached,
                            // so setting it does not close the drop-down at once.
                            if (value != null && value is int)
                            {
                                listBox.SelectedIndex = (int)value;
                            }

                            // Picking an item raises SelectedIndexChanged, which closes the
                            // drop-down; FontChanged resizes the list if the font changes while it
                            // is shown.
                            listBox.SelectedIndexChanged += new System.EventHandler(this.ListBox_SelectedIndexChanged);
                            listBox.FontChanged += new System.EventHandler(this.listBox_FontChanged);
								
                            // DropDownControl returns only after the drop-down closes, so the
                            // selection is read right after it.
                            _windowsFormsEditorService.DropDownControl(listBox);

                            // With no selection the incoming value is returned unchanged.
                            if (listBox.SelectedIndex != -1)
                                value = listBox.SelectedIndex; ;

                            // The handlers are detached and the list disposed each time, because a
                            // new list box is built for every edit.
                            listBox.SelectedIndexChanged -= new System.EventHandler(this.ListBox_SelectedIndexChanged);
                            listBox.FontChanged -= new System.EventHandler(this.listBox_FontChanged);

                            listBox.Dispose();

                            // Cleared so a late event from another list cannot close a drop-down
                            // that belongs to a later edit.
                            _windowsFormsEditorService = null;
                        }
                    }
                    return value;
                }

                public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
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

                /// <summary>
                /// Only the height is recomputed for the new font, as in EditValue, while the
                /// current width is kept.
                /// </summary>
                private void listBox_FontChanged(object sender, System.EventArgs e)
                {
                    ListBox lb = sender as ListBox;
                    if (lb == null)
                    {
                        return;
                    }

                    Graphics g = lb.CreateGraphics();
                    int newWidth = lb.Width;
                    int maxHeight = 0;
                    foreach (string chiefName in lb.Items)
                    {
                        SizeF stringSize = g.MeasureString(chiefName, lb.Font);
                        maxHeight += (int)Math.Ceiling(stringSize.Height);
                    }
                    g.Dispose();
                    lb.Size = new Size(newWidth, maxHeight);
                }
            }

            /// <summary>
            /// Maps the chief element index to a name for display and back; its standard values are
            /// the indices 0 to n-1 of the owner's names, and the list is exclusive so only those
            /// can be chosen.
            /// </summary>
            public class TitleChiefNameConverter : TypeConverter
            {
                public PropertyWrapper FindPropertyWrapper(ITypeDescriptorContext context)
                {
                    if (context == null)
                    {
                        return null;
                    }
                    // A context whose instance is not a PropDispNameWrapper holding a
                    // PropertyWrapper makes this cast throw instead of returning null.
                    return (PropertyWrapper)((PropDispNameWrapper)context.Instance).Unwrap;
                }

                public override bool IsValid(ITypeDescriptorContext context, object value)
                {
                    PropertyWrapper pw = FindPropertyWrapper(context);
                    // True only for an int below the number of chief names; any other type or a
                    // missing wrapper gives false.
                    if ((pw != null && value is int) && ((int)value < pw.ChiefNameCount))
                    {
                        return true;
                    }
                    return false;
                }

                public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
                {
                    // Strings are accepted only when the wrapper can be found, since the names
                    // come from it.
                    if (sourceType == typeof(string) && FindPropertyWrapper(context) != null)
                    {
                        return true;
                    }
                    return base.CanConvertFrom(context, sourceType);
                }

                public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo info, object value)
                {
                    if (value is string)
                    {
                        try
                        {
                            PropertyWrapper pw = FindPropertyWrapper(context);
                            if (pw != null)
                            {
                                string item = (string)value;
                                // The text is matched exactly against the names and the first
                                // match wins; with names A and B, the text B gives index 1.
                                for (int i = 0; i < pw.ChiefNames.Length; ++i)
                                {
                                    if (pw.ChiefNames[i] == item)
                                    {
                                        return i;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                        // Reached when no name matches, no wrapper is found, or the lookup throws;
                        // the grid then shows the localized invalid-value message.
                        throw new ArgumentException(LocalizationManager.Inst.GetString(typeof(PropertyWrapper), "InvalidValue"));
                    }
                    return base.ConvertFrom(context, info, value);
                }

                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                {
                    PropertyWrapper pw = FindPropertyWrapper(context);
                    // Other value types, destination types or a missing wrapper go to the base
                    // converter.
                    if (pw != null && value is int && destinationType == typeof(string))
                    {
                        int item = (int)value;
                        // An index at or past the end of the names throws instead of showing a
                        // name; the grid reports the exception.
                        if (item >= pw.ChiefNames.Length)
                        {
                            throw new ArgumentOutOfRangeException("ChiefNames", "wrapper.ChiefNames.Length");
                        }
                        return pw.ChiefNames[item];
                    }

                    return base.ConvertTo(context, culture, value, destinationType);
                }

                public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
                {
                    return true;
                }

                public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
                {
                    PropertyWrapper pw = FindPropertyWrapper(context);
                    if (pw != null)
                    {
                        // The standard values are the indices themselves, shown to the user
                        // through ConvertTo as names.
                        ArrayList values = new ArrayList();
                        for (int i = 0; i < pw.ChiefNames.Length; ++i)
                        {
                            values.Add(i);
                        }
                        return new TypeConverter.StandardValuesCollection(values);
                    }
                    return base.GetStandardValues(context);
                }

                public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
                {
                    return true;
                }
            }
            #endregion
        }

        private object _propertyWrapper;
        /// <summary>
        /// Only read and written through the Hide property.
        /// </summary>
        private bool _hide = false;
        /// <summary>
        /// Lazy caches for ScriptInfoWrapper and DeveloperInfoWrapper; setting them to null makes
        /// the next read rebuild them.
        /// </summary>
        TitleEditorCS.Scripting.ScriptInfoWrapper _scriptInfoWrapper = null;
        TitleEditorCS.Scripting.DeveloperInfoWrapper _developerInfoWrapper = null;

        /// <summary>
        /// The node this object owns in the project tree; Dispose removes it and sets it to null.
        /// </summary>
        public TreeNode TreeNode { get; set; }

        #region Constructors
        public TitleObjectDesign(TitleProjectDesign parent)
            : base(parent)
        {
            // The node is tagged with this object and its check box mirrors Visible; it is added
            // under the project's node, so Parent and its TreeNode must already exist.
            TreeNode = new TreeNode();
            TreeNode.Text = Name;
            TreeNode.Tag = this;
            TreeNode.ImageIndex = 1;
            TreeNode.SelectedImageIndex = 1;
            TreeNode.Checked = Visible;
            Parent.TreeNode.Nodes.Add(TreeNode);
            // Wrapped in PropDispNameWrapper because the editors and converters above cast
            // context.Instance to that type and unwrap it to reach the PropertyWrapper.
            _propertyWrapper = new PropDispNameWrapper(new PropertyWrapper(this));
        }
        #endregion

        #region Disposing

        /// <summary>
        /// Removes the tree node and closes any script IDE the project keeps for this object, only
        /// on the first explicit dispose; errors there are swallowed so base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (disposing && Parent != null)
                    {
                        if (Parent != null && Parent.TreeNode != null && Parent.TreeNode.Nodes != null)
                            Parent.TreeNode.Nodes.Remove(this.TreeNode);
                        this.TreeNode = null;
                        Parent.CloseScriptIde(this);
                    }
                }
            }
            catch
            { }
            base.Dispose(disposing);
        }
        #endregion

        #region Instance Properties

        #region Common
        public TitleProjectDesign Parent
        {
            get
            {
                // ParentBase is cast to TitleProjectDesign, so the object must have been created
                // with a project of that type.
                return (TitleProjectDesign)ParentBase;
            }
        }

        public override int ZOrderBase
        {
            get
            {
                return base.ZOrderBase;
            }
            // After the base stores the value, the project refreshes its info so views pick up the
            // new order; ZOrderBaseReal does the same.
            set
            {
                base.ZOrderBase = value;
                this.Parent.RefreshInfo();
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
                this.Parent.RefreshInfo();
            }
        }

        /// <summary>
        /// Each region read from XML is a TitleRegion owned by this object.
        /// </summary>
        protected override TitleRegionBase DeserializeRegion(XmlTextReader reader)
        {
            return new TitleRegion(this, reader);
        }

        public override bool ScriptPresent
        {
            get
            {
                return base.ScriptPresent;
            }

            // Preview is turned off while the script flag changes and restored afterwards, even if
            // the base setter throws.
            set
            {
                bool bModel = Parent.Preview;
                Parent.Preview = false;
                try
                {
                    base.ScriptPresent = value;
                }
                finally
                {
                    Parent.Preview = bModel;
                }
            }
        }


        public override string ScriptTask
        {
            get
            {
                return base.ScriptTask;
            }
            // Same preview pause as ScriptPresent, around changing the script task.
            set
            {
                bool bModel = Parent.Preview;
                Parent.Preview = false;
                try
                {
                    base.ScriptTask = value;
                }
                finally
                {
                    Parent.Preview = bModel;
                }
            }
        }

        public override string Name
        {
            // The node text is set from the Name getter after the base has stored the value, so it
            // shows what the base keeps; the project is then refreshed.
            set
            {
                base.Name = value;
                TreeNode.Text = Name;
                Parent.OnRefreshInfo();

            }
        }

        public TitleRegion CreateRegion(Guid regionGuid, Rectangle rc, int imageIndex)
        {
            // No region is added while the object has a script whose code is encrypted; null is
            // returned instead.
            if (ScriptPresent && ScriptCode.IsEncrypted)
                return null;

            TitleRegion newRegion = new TitleRegion(this, regionGuid, rc, imageIndex);
            // The region is added to Items and the node expanded so the new region shows in the
            // tree.
            Items.Add(newRegion);
            TreeNode.ExpandAll();
            return newRegion;
        }

        public SLTMRunTimeStatus RunTimeStatus
        {
            // With no regions the status is eNone; otherwise the script hook is asked first, and
            // only when it gives no value is the status taken from the regions.
            get
            {
                if (this.Items.Count == 0)
                    return SLTMRunTimeStatus.eNone;

                bool bNoValue = false;
                SLTMRunTimeStatus retval = OnGetStatus(out bNoValue);
                if (bNoValue)
                {
                    return retval;
                }

                // Starts from eRunning and keeps the lowest status over all regions, stopping
                // early once ePreparing is reached; any exception while reading gives eNone.
                retval = SLTMRunTimeStatus.eRunning;
                try
                {
                    foreach (TitleRegion region in Items)
                    {
                        SLTMRunTimeStatus  statusNow = region.RunTimeStatus;
                        if (retval > statusNow)
                            retval = statusNow;
                        if (retval == SLTMRunTimeStatus.ePreparing)
                            break;
                    }
                }
                catch
                {
                    retval = SLTMRunTimeStatus.eNone;
                }
                return retval;
            }
        }

        public override void SetTitlingEngine(object iTitleServerTarget, ISLTitleTarget iTitleTarget, SLTOOLKITLib.ISLResourceHolder iResourceHolder, string initCompletedEventName)
        {
            try
            {
                base.SetTitlingEngine(iTitleServerTarget, iTitleTarget, iResourceHolder, initCompletedEventName);
            }
            catch(ProcessedException)
            {
                // A ProcessedException has already been reported, so it passes through untouched
                // and the user sees one message.
                throw;
            }
            catch(Exception e)
            {
                // The text shown falls back from the exception message to the inner exception's
                // message and then to the full exception text, whichever is first non-empty.
                string message = e.Message;
                if (string.IsNullOrEmpty(message) && e.InnerException != null)
                {
                    message = e.InnerException.Message;
                }
                if (string.IsNullOrEmpty(message))
                {
                    message = e.ToString();
                }
                string text = string.Format(Properties.Resources.SetTargetError, Name, message);
                PritaRo.Error.Show(text, "SetTitlingEngine " + Name);
                // After the error is shown the project is told to compile its scripts, and the
                // exception is wrapped in ProcessedException so callers up the chain do not report
                // it again.
                Parent.ForceCompileScripts();
                throw new ProcessedException(e);
            }
        }

        public void StartPreview()
        {
            // With a script, a visible object lets OnStart run it; if the script handles it, the
            // regions are not started here, and a hidden object starts nothing. Without a script
            // every region starts its own preview.
            bool bNoValue = false;
            try
            {
                if (ScriptPresent)
                {
                    if (this.Visible)
                    {
                        OnStart(0d, 0d, out bNoValue);
                        if (bNoValue)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                foreach (TitleRegion region in Items)
                {
                    region.StartPreview();
                }
            }
            catch(ProcessedException)
            {
                // On any failure the titling engine is disposed before the exception is rethrown,
                // so a failed start leaves no engine half set up.
                DisposeTitlingEngine(true);
                throw;
            }
            catch(Exception)
            {
                DisposeTitlingEngine(true);
                throw;
            }
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            // The tree check box follows the value, regions are invalidated so they redraw, the
            // project is refreshed, and a running preview is restarted or stopped by CheckPreview.
            set
            {
                base.Visible = value;

                if(TreeNode != null)
                    TreeNode.Checked = value;

                foreach(TitleRegion region in Items)
                {
                    region.Invalidate();
                }
                Parent.OnRefreshInfo();

                CheckPreview();
            }
        }

        /// <summary>
        /// Does nothing unless the project is in preview; a visible scripted object aborts and
        /// restarts its script, a hidden one only aborts it, and when the script gives no value the
        /// regions are asked to update their own preview.
        /// </summary>
        public void CheckPreview()
        {
            if (!Parent.Preview)
                return;

            bool bNoValue = false;
            if(ScriptPresent)
            {
                if (this.Visible)
                {
                    OnAbort(0d, out bNoValue);
                    // Reset after the abort so only OnStart's result decides whether the regions
                    // are skipped.
                    bNoValue = false;
                    OnStart(0d, 0d, out bNoValue);
                    if (bNoValue)
                    {
                        return;
                    }
                }
                else
                {
                    OnAbort(0d, out bNoValue);
                    if (bNoValue)
                    {
                        return;
                    }
                }
            }

            foreach (TitleRegion region in Items)
            {
                region.CheckPreview();
            }
        }

        /// <summary>
        /// Passes the object's current screen size to every region.
        /// </summary>
        public void OnScreenSizeChanged()
        {
            foreach (TitleRegion region in Items)
            {
                region.SetScreenSize(ScreenSize);
            }
        }

        public override void CreateScriptIde(IJSVsaScriptingHost scriptHost)
        {
            // Script IDEs are managed by the project, so the request goes to the parent.
            Parent.CreateScriptIde(scriptHost);
        }

        /// <summary>A new script from the script wizard; the tree, the grid and the undo state follow.</summary>
        public override void CreateScript(ScriptCode code)
        {
            // As in CopyScript, the info caches are cleared so the new script's certificates are
            // used.
            _scriptInfoWrapper = null;
            _developerInfoWrapper = null;
            base.CreateScript(code);
            Parent.OnRefreshInfo();
        }


        #endregion

        #region scripts

        /// <summary>
        /// Built on first read from the script certificate of ScriptCodeInfo, not from Cert, which
        /// DeveloperInfoWrapper uses.
        /// </summary>
        internal ScriptInfoWrapper ScriptInfoWrapper
        {
            get
            {
                if (_scriptInfoWrapper == null)
                    _scriptInfoWrapper = new ScriptInfoWrapper(ScriptCodeInfo.ScriptCert);
                return _scriptInfoWrapper;
            }
        }

        internal DeveloperInfoWrapper DeveloperInfoWrapper
        {
            get
            {
                if (_developerInfoWrapper == null)
                    _developerInfoWrapper = new DeveloperInfoWrapper(ScriptCodeInfo.Cert);
                return _developerInfoWrapper;
            }
        }
        #endregion

        #endregion

        #region Events
        /// <summary>
        /// Refresh requests are passed to the project only after initialization has finished
        /// (InitState not above zero), before disposal and while a parent exists.
        /// </summary>
        internal void OnRefreshInfo()
        {
            if (InitState <= 0 && !disposed && Parent != null)
            {
                Parent.OnRefreshInfo();
            }
        }

        #endregion
    }
}
