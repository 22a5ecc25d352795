/*
 * Presents a RenroNorCert's Owner, KeyVersion and Root in a property grid, with display names,
 * categories and descriptions looked up by key through Config and a fixed order set by SortIndex.
 * Every read and write goes straight to the parent; the wrapper stores nothing of its own. Owner
 * carries InfoReadOnlyAttribute, whose GetReadOnly reports the parent's IsEncrypted result, so its
 * read-only state can change with the parent. KeyVersion and Root have only getters and are marked
 * ReadOnly(true).
 */
using ExtendedInterface.Windows.Forms;
using ExtendedInterface.Localization;
using DrasaNor;
using System.ComponentModel;
using ProprtyGridCustomizer = ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;

namespace TitleEditorCS.Scripting
{
    public class DeveloperInfoWrapper
    {
        RenroNorCert _parent;
        public DeveloperInfoWrapper(RenroNorCert parent)
        {
            _parent = parent;
        }
        /// <summary>
        /// Browsable(false) keeps this flag out of the grid; it is there only for
        /// InfoReadOnlyAttribute to read.
        /// </summary>
        [Browsable(false)]
        public bool IsReadOnly { get { return _parent.IsEncrypted(); } }

        internal class InfoReadOnlyAttribute : ProprtyGridCustomizer.CustomReadOnlyWithObjectAttribute
        {
            public override bool GetReadOnly(object obj)
            {
                DeveloperInfoWrapper info = obj as DeveloperInfoWrapper;
                // A null or any other object type yields false, so the property stays editable.
                return info != null ? info.IsReadOnly : false;
            }
        }


        #region Свойства соответствующие SLTitleCert
        [LocDisplayName("OwnerName", typeof(Config))]
        [LocCategory("General", typeof(Config))]
        [InfoReadOnly]
        [ProprtyGridCustomizer.SortIndex(0)]
        [LocDescription("OwnerDescription", typeof(Config))]
        public string Owner
        {
            get { return _parent.Owner; }
            set { _parent.Owner = value; }
        }

        [LocDisplayName("KeyVersionName", typeof(Config))]
        [LocCategory("General", typeof(Config))]
        [ReadOnly(true)]
        [ProprtyGridCustomizer.SortIndex(7)]
        [LocDescription("KeyVersionDescription", typeof(Config))]
        public int KeyVersion { get { return _parent.KeyVersion; } }

        [LocDisplayName("RootName", typeof(Config))]
        [LocCategory("General", typeof(Config))]
        [ReadOnly(true)]
        [ProprtyGridCustomizer.SortIndex(8)]
        [LocDescription("RootDescription", typeof(Config))]
        public string Root { get { return _parent.Root; } }
        #endregion
    }

}
