/*
 * Summarises the choices gathered by the earlier wizard pages and, on Finish, creates the script
 * from them. MakeFinishMessage reads the shared ScriptWizardForm state into the label text.
 * OnWizardFinish packs the same state into CreateScriptParams and passes the resulting ScriptCode
 * to the title object. OnWizardBack sends the user back to whichever source page matches the
 * stored flags.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ExtendedInterface.Windows.Forms;
using PritaRo.Scripting;

namespace BririNix.ScriptWizard
{
    /// <summary>
    /// Finish page of the wizard.
    /// </summary>
    /// <remarks>
    /// The page informs the user that the wizard has finished collecting the input needed 
    /// to create a new script.
    /// </remarks>
    public class FinishPage : ExteriorWizardPage
    {
        protected ScriptWizardForm wizard = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelFinishText;

        /// <summary>
        /// Initializes a new instance of the FinishPage class.
        /// </summary>
        public FinishPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called just befor the page becomes active.
        /// </summary>
        protected override bool OnSetActive()
        {
            if (!base.OnSetActive()) return false;
            wizard = Wizard as ScriptWizardForm;
            if (wizard == null) return false;
            Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Finish);
            labelFinishText.Text = MakeFinishMessage();
            return true;
        }

        /// <summary>
        /// Builds the text as blocks separated by blank lines: the script type, then either the
        /// template name and description or the source file, then, for file-based scripts, the
        /// destination or the read-only flag.
        /// </summary>
        private string MakeFinishMessage()
        {
            StringBuilder stbResult = new StringBuilder();
            stbResult.AppendLine();
            stbResult.AppendFormat(Properties.Resources.FinishMessageType, wizard.FileBased ? 
                Properties.Resources.FileBased : Properties.Resources.Embedded);
            stbResult.AppendLine();
            stbResult.AppendLine();
            if (wizard.FromTemplate)
            {
                // TemplateIndex selects the entry in Templates.Items whose name and description
                // are shown.
                stbResult.AppendFormat(Properties.Resources.TemplateName,
                    wizard.Templates.Items[wizard.TemplateIndex].Name);
                stbResult.AppendLine();
                stbResult.AppendLine();
                stbResult.AppendFormat(Properties.Resources.TemplateDescription,
                    wizard.Templates.Items[wizard.TemplateIndex].Description);
            }
            else
            {
                stbResult.AppendFormat(Properties.Resources.SourceFile,
                    wizard.SourceFile);
            }
            stbResult.AppendLine();
            stbResult.AppendLine();
            if (wizard.FileBased)
            {
                // When not in place, the destination is shown as directory and name joined, the
                // same path OnWizardFinish passes on; in place, only a read-only note appears, and
                // only if ReadOnly is set.
                if (!wizard.Inplace)
                {
                    stbResult.AppendFormat(Properties.Resources.DestinationFile,
                        System.IO.Path.Combine(wizard.FilePath, wizard.FileName));
                }
                else if (wizard.ReadOnly)
                {
                    stbResult.Append(Properties.Resources.ReadOnlyFlag);
                }
                stbResult.AppendLine();
                stbResult.AppendLine();
            }
            return stbResult.ToString();
        }

        /// <summary>
        /// Called when user clicks on Finish.
        /// </summary>
        protected override bool OnWizardFinish()
        {
            // The destination path is always built from FilePath and FileName, even for in-place
            // or embedded scripts; for example, C:\Scripts and intro.js give C:\Scripts\intro.js.
            CreateScriptParams pars = new CreateScriptParams(wizard.FileBased,
                wizard.FromTemplate, wizard.TemplateIndex, wizard.SourceFile,
                System.IO.Path.Combine(wizard.FilePath, wizard.FileName),
                wizard.ReadOnly, wizard.Inplace);
            ScriptCode code = pars.ProcessTemplate(wizard.Templates);
            // A null result from ProcessTemplate means no script is created and false is returned.
            if (code == null)
                return false;
            wizard.TitleObject.CreateScript(code);
            return true;
        }

        protected override string OnWizardBack()
        {
            // Mirrors the routing of SourcePage, so Back returns to the page that led here.
            if (wizard.FromTemplate)
            {
                return wizard.FileBased ? "FileFromTemplatePage" : "EmbeddedFromTemplatePage";
            }
            else
            {
                return wizard.FileBased ? "FileFromFilePage" : "EmbeddedFromFilePage";
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FinishPage));
            this.labelFinishText = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_watermarkPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // m_titleLabel
            // 
            this.m_titleLabel.AccessibleDescription = null;
            this.m_titleLabel.AccessibleName = null;
            resources.ApplyResources(this.m_titleLabel, "m_titleLabel");
            // 
            // m_watermarkPicture
            // 
            this.m_watermarkPicture.AccessibleDescription = null;
            this.m_watermarkPicture.AccessibleName = null;
            resources.ApplyResources(this.m_watermarkPicture, "m_watermarkPicture");
            this.m_watermarkPicture.BackgroundImage = global::BririNix.Properties.Resources.WizardLeft;
            this.m_watermarkPicture.Font = null;
            this.m_watermarkPicture.ImageLocation = null;
            // 
            // labelFinishText
            // 
            this.labelFinishText.AccessibleDescription = null;
            this.labelFinishText.AccessibleName = null;
            resources.ApplyResources(this.labelFinishText, "labelFinishText");
            this.labelFinishText.Font = null;
            this.labelFinishText.Name = "labelFinishText";
            // 
            // FinishPage
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.labelFinishText);
            this.Font = null;
            this.Name = "FinishPage";
            this.Controls.SetChildIndex(this.m_titleLabel, 0);
            this.Controls.SetChildIndex(this.m_watermarkPicture, 0);
            this.Controls.SetChildIndex(this.labelFinishText, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_watermarkPicture)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
