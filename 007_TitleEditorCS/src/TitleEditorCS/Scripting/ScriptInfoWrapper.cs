/*
 * Presents the descriptive fields of a DrasaNor.SLTitleScriptCert in a property grid by wrapping
 * it and passing each get and set straight through to the wrapped object, so edits in the grid
 * change that object at once. Localized name, description and category attributes, all looked up
 * through Config, label each row, and SortIndex values order them. Editability is decided per
 * instance: each editable property carries InfoReadOnly, which asks the wrapper's IsReadOnly and
 * so locks those rows whenever the wrapped script reports IsEncrypted. Date and EngineVersion have
 * no setter and are marked ReadOnly(true), so they stay locked whether or not the script is
 * encrypted.
 */
using System;
using ExtendedInterface.Localization;
using ExtendedInterface.Windows.Forms;
using Localization = ExtendedInterface.Localization;
using ProprtyGridCustomizer = ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;

namespace TitleEditorCS.Scripting
{
	public class ScriptInfoWrapper
	{
        /// <summary>
        /// The wrapped script object, set once by the constructor. Every property reads or writes
        /// it directly, so the wrapper holds no copy of any value. It must be non-null, because
        /// every member dereferences it without a check.
        /// </summary>
        private DrasaNor.SLTitleScriptCert _parent;
        public ScriptInfoWrapper(DrasaNor.SLTitleScriptCert parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Browsable(false) hides this from the grid. InfoReadOnlyAttribute reads it to lock the
        /// editable rows while the script is encrypted.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool IsReadOnly
        {
            get { return _parent.IsEncrypted(); }
        }

        /// <summary>
        /// SortIndex 0 puts the name first in the General category. The editable properties use 0
        /// to 10, and the two getter-only ones take the highest indices, 12 and 13.
        /// </summary>
        [Localization.LocDescription("ScriptNameDescription", typeof(Config))]
        [Localization.LocDisplayName("ScriptNameName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(0)]
        [InfoReadOnly()]
        public string ScriptName
        {
            get { return _parent.ScriptName; }
            // The setter has no encryption check of its own. InfoReadOnly only stops editing
            // through the grid, so code that calls this setter directly still changes the wrapped
            // script.
            set { _parent.ScriptName = value; }
        }

        [Localization.LocDescription("VersionDescription", typeof(Config))]
        [Localization.LocDisplayName("VersionName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(1)]
        [InfoReadOnly()]
        public string Version
        {
            get { return _parent.Version; }
            set { _parent.Version = value; }
        }

        [Localization.LocDescription("DeveloperDescription", typeof(Config))]
        [Localization.LocDisplayName("DeveloperName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(2)]
        [InfoReadOnly()]
        public string Developer
        {
            get { return _parent.Developer; }
            set { _parent.Developer = value; }
        }

        [Localization.LocDescription("ProductDescription", typeof(Config))]
        [Localization.LocDisplayName("ProductName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(3)]
        [InfoReadOnly()]
        public string Product
        {
            get { return _parent.Product; }
            set { _parent.Product = value; }
        }

        [Localization.LocDescription("CopyrightDescription", typeof(Config))]
        [Localization.LocDisplayName("CopyrightName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(4)]
        [InfoReadOnly()]
        public string Copyright
        {
            get { return _parent.Copyright; }
            set { _parent.Copyright = value; }
        }

        [Localization.LocDescription("WebSiteDescription", typeof(Config))]
        [Localization.LocDisplayName("WebSiteName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(6)]
        [InfoReadOnly()]
        public string WebSite
        {
            get { return _parent.WebSite; }
            set { _parent.WebSite = value; }
        }

        [Localization.LocDescription("EMailDescription", typeof(Config))]
        [Localization.LocDisplayName("EMailName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(7)]
        [InfoReadOnly()]
        public string EMail
        {
            get { return _parent.EMail; }
            set { _parent.EMail = value; }
        }

        [Localization.LocDescription("PhoneDescription", typeof(Config))]
        [Localization.LocDisplayName("PhoneName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(8)]
        [InfoReadOnly()]
        public string Phone
        {
            get { return _parent.Phone; }
            set { _parent.Phone = value; }
        }

        [Localization.LocDescription("ImAddressDescription", typeof(Config))]
        [Localization.LocDisplayName("ImAddressName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(9)]
        [InfoReadOnly()]
        public string ImAddress
        {
            get { return _parent.ImAddress; }
            set { _parent.ImAddress = value; }
        }

        [Localization.LocDescription("CommentDescription", typeof(Config))]
        [Localization.LocDisplayName("CommentName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(10)]
        [InfoReadOnly()]
        public string Comment
        {
            get { return _parent.Comment; }
            set { _parent.Comment = value; }
        }

        /// <summary>
        /// This property has only a getter, so its ReadOnly(true) is fixed rather than tied to
        /// encryption like the InfoReadOnly rows.
        /// </summary>
        [Localization.LocDescription("DateDescription", typeof(Config))]
        [Localization.LocDisplayName("DateName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(12)]
        [System.ComponentModel.ReadOnly(true)]
        public DateTime Date
        {
            get { return _parent.Date; }
        }
        
        [Localization.LocDescription("EngineVersionDescription", typeof(Config))]
        [Localization.LocDisplayName("EngineVersionName", typeof(Config))]
        [Localization.LocCategory("General", typeof(Config))]
        [ProprtyGridCustomizer.SortIndex(13)]
        [System.ComponentModel.ReadOnly(true)]
        public string EngineVersion
        {
            get { return _parent.EngineVersion; }
        }

        /// <summary>
        /// Gives a per-object read-only rule to the grid customizer. GetReadOnly receives the
        /// object being shown and decides from that object rather than from a fixed flag.
        /// </summary>
        internal class InfoReadOnlyAttribute : ExtendedInterface.Windows.Forms.ProprtyGridCustomizer.CustomReadOnlyWithObjectAttribute
        {
            public override bool GetReadOnly(object obj)
            {
                // The as cast yields null for any object that is not a ScriptInfoWrapper, and the
                // && then returns false, so such objects count as editable. For a wrapper, the
                // result is its IsReadOnly, which is the script's IsEncrypted().
                var scriptInfoWrapper = obj as ScriptInfoWrapper;
                return scriptInfoWrapper != null && scriptInfoWrapper.IsReadOnly;
            }
        }
    }
}
