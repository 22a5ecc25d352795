/*
 * Picks the template of a new file-based script and the file it is written to (name and directory); asks
 * before an existing file is overwritten.
 */
using System.IO;
using System.Windows.Forms;

namespace BririNix.ScriptWizard
{
    public class FileFromTemplatePage : EmbeddedFromTemplatePage
    {
        private TextBox textBoxFileName = new TextBox();
        private TextBox textBoxDirectory = new TextBox();
        private Button buttonBrowse = new Button();
        private FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();

        public FileFromTemplatePage()
        {
            Name = "FileFromTemplatePage";
            m_subtitleLabel.Text = "Please select the template of the script and its destination file";
            Label labelFile = new Label { Text = "Destination file name:", AutoSize = true };
            Label labelDirectory = new Label { Text = "Destination directory:", AutoSize = true };
            labelFile.Location = new System.Drawing.Point(22, 218);
            textBoxFileName.SetBounds(20, 234, 445, 20);
            labelDirectory.Location = new System.Drawing.Point(22, 258);
            textBoxDirectory.SetBounds(20, 274, 399, 20);
            buttonBrowse.SetBounds(425, 272, 40, 23);
            buttonBrowse.Text = "...";
            buttonBrowse.Click += delegate
            {
                // The dialog starts at the directory already typed in, and a cancelled dialog
                // leaves the box unchanged.
                folderBrowserDialog1.SelectedPath = textBoxDirectory.Text;
                if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
                    textBoxDirectory.Text = folderBrowserDialog1.SelectedPath;
            };
            // Only the file name decides whether Next is enabled, so only its changes update the
            // buttons; an empty directory is allowed.
            textBoxFileName.TextChanged += delegate { UpdateUI(); };
            Controls.AddRange(new Control[] { labelFile, textBoxFileName, labelDirectory, textBoxDirectory, buttonBrowse });
        }

        protected override bool OnSetActive()
        {
            // The base fills the list and runs UpdateUI before the name box is filled; setting its
            // Text below raises TextChanged and runs UpdateUI again with the wizard's file name.
            if (!base.OnSetActive()) return false;
            textBoxFileName.Text = wizard.FileName;
            textBoxDirectory.Text = wizard.FilePath;
            return true;
        }

        protected override bool CanGoOn()
        {
            // Example: a template selected but an empty name gives Back only; typing any character
            // enables Next.
            return base.CanGoOn() && textBoxFileName.Text.Length != 0;
        }

        protected override string OnWizardNext()
        {
            // Stored before the overwrite check, so the typed values stay in the wizard even when
            // the user refuses to overwrite.
            wizard.FileName = textBoxFileName.Text;
            wizard.FilePath = textBoxDirectory.Text;
            // MayWrite asks only when the combined path already exists. On No, the page returns
            // null instead of a page name and moves the focus to the directory box.
            if (!ScriptWizardForm.MayWrite(Path.Combine(wizard.FilePath, wizard.FileName)))
            {
                textBoxDirectory.Focus();
                return null;
            }
            // The base stores the template index and routes to FinishPage.
            return base.OnWizardNext();
        }
    }
}
