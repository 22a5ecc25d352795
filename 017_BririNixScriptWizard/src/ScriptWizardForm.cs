/*
 * The script wizard: holds what its pages choose (embedded or file-based, from a template or a file, the
 * template, the source and destination files, read-only, in place) and the title object that gets the script.
 * The pages come in the order SourcePage routes between them; FinishPage creates the script.
 */
using System.IO;
using ExtendedInterface.Windows.Forms;
using PritaRo;

namespace BririNix.ScriptWizard
{
    public class ScriptWizardForm : WizardForm
    {
        /// <summary>A wizard for the script of <paramref name="titleObject"/>; fileBased: kept in a file of its own, else embedded in the project.</summary>
        public ScriptWizardForm(TitleObjectBase titleObject, bool fileBased, string folder)
        {
            TitleObject = titleObject;
            FileBased = fileBased;
            FilePath = folder ?? "";
            FileName = titleObject.Name + ".js";
            SourceFile = "";
            Templates = new ScriptTemplates();
            Text = "Script Wizard - " + titleObject.Name;
            Controls.AddRange(new System.Windows.Forms.Control[] { new SourcePage(), new FileFromTemplatePage(),
                new EmbeddedFromTemplatePage(), new FileFromFilePage(), new EmbeddedFromFilePage(), new FinishPage() });
        }

        public TitleObjectBase TitleObject { get; private set; }
        public bool FileBased { get; set; }
        public bool FromTemplate { get; set; }
        public int TemplateIndex { get; set; }
        public ScriptTemplates Templates { get; private set; }
        public string SourceFile { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public bool ReadOnly { get; set; }
        public bool Inplace { get; set; }

        /// <summary>Asks whether a new script is kept in a file of its own (true) or embedded in the project (false); null for Cancel.</summary>
        public static bool? AskFileBased(System.Windows.Forms.IWin32Window owner)
        {
            switch (System.Windows.Forms.MessageBox.Show(owner, Properties.Resources.FileBasedQuestion, "Script Wizard",
                System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question))
            {
                case System.Windows.Forms.DialogResult.Yes: return true;
                case System.Windows.Forms.DialogResult.No: return false;
                default: return null;
            }
        }

        /// <summary>Asks before a destination file is overwritten; false to choose another.</summary>
        internal static bool MayWrite(string file)
        {
            return !File.Exists(file) || System.Windows.Forms.MessageBox.Show(
                string.Format("Destination File: '{0}' exist!\n\nOverride it?", file), "File Exist",
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning)
                == System.Windows.Forms.DialogResult.Yes;
        }
    }
}
