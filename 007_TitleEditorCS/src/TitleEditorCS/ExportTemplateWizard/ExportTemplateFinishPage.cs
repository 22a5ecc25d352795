/*
 * Builds the closing page of the template export wizard. When the page becomes active it takes the
 * owning ExportTemplateWizard, limits the buttons to Back and Finish, and fills a single label
 * with a summary of the wizard's export method, output file, certificate and script settings.
 * Building that summary also turns a relative output file name into a full path stored on the
 * wizard. Finishing copies the wizard's script details into the title and the shared Config
 * instance when the title has an unencrypted script, and going back picks its target from that
 * same condition.
 */
using ExtendedInterface.Windows.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace TitleEditorCS.ExportTemplateWizard
{
    /// <summary>
    /// Export wizard summary page.  The last page in the wizard.
    /// </summary>
    public class ExportTemplateFinishPage : ExteriorWizardPage
    {
        /// <summary>
        /// Set each time the page becomes active; the finish and back handlers read it without a
        /// null check, so they rely on activation having run first.
        /// </summary>
        protected ExportTemplateWizard wizard;

        /// <summary>
        /// Label for the finish page
        /// </summary>
        private System.Windows.Forms.Label labelFinishText;

        /// <summary>
        /// Constructor for the Finish Page
        /// </summary>
        public ExportTemplateFinishPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the page is loaded.  Allows the page to react to being load.
        /// </summary>
        /// <returns>True if all goes well.</returns>
        protected override bool OnSetActive()
        {
            if (!base.OnSetActive()) return false;

            // A host wizard of any other type makes the cast yield null, and the page then refuses
            // activation.
            wizard = base.Wizard as ExportTemplateWizard;
            if (wizard == null) return false;

            //Make sure we only have Back and Finish
            base.Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Finish);

            //Display the finish text
            labelFinishText.Text = MakeFinishMessage();

            //All Ok
            return true;
        }

        /// <summary>
        /// Changes the display of the finish screen with a summary of the options you
        /// have selected.
        /// </summary>
        /// <returns>The text for the finish text.</returns>
        private string MakeFinishMessage()
        {
            //Build the message
            StringBuilder text = new StringBuilder();
            // The leading blank line and the paired AppendLine calls below keep each summary item
            // as a separate paragraph in the label.
            text.AppendLine();

            //Display the method selected
            text.AppendFormat(Properties.Resources.ExportTmplFinish1, wizard.Encrypted ? Properties.Resources.Encrypted : Properties.Resources.Simple);

            text.AppendLine();
            text.AppendLine();

            //Make sure the file has the path!
            if (!Path.IsPathRooted(wizard.FileName)){
                // This writes back to the wizard, not just to the message, so later readers of
                // FileName get the full path; for example, FileName "out.tmpl" with FilePath
                // "C:\Exports" becomes "C:\Exports\out.tmpl".
                wizard.FileName = Path.Combine(wizard.FilePath, wizard.FileName);
            }

            //Explain what we are exporting to
            //    and with what file password
            text.AppendFormat(Properties.Resources.OutputFileName, wizard.FileName);

            //Only if encrypted
            if (wizard.Encrypted)
            {
                // The certificate line appears only for encrypted export when the title has no
                // script or its script is not already encrypted; an encrypted export of an already
                // encrypted script omits it.
                if (!wizard.TitleObject.ScriptPresent || !wizard.TitleObject.IsEncryptedScript)
                {
                    text.AppendLine();
                    text.AppendLine();

                    text.AppendFormat(Properties.Resources.CertificateFileName, wizard.CertificateFile);
                }
            }

            text.AppendLine();
            text.AppendLine();

            // The script save choice is reported only when the title actually holds a script.
            if (wizard.TitleObject.ScriptPresent)
            {
                if (wizard.SaveScriptProperty)
                {
                    text.Append(Properties.Resources.SaveScriptProperties);
                }
                else
                {
                    text.Append(Properties.Resources.NoSaveScriptProperties);
                }
            }

            //Pull out the string
            return text.ToString();
        }

        /// <summary>
        /// Indicates that the user has gone to the next page.  This will
        /// exit the wizard, taking us to the selected page.  Validation is
        /// performed here, producing errors for the user if they entered
        /// something incorrectly.
        /// </summary>
        /// <returns>True to go next, false to cancel</returns>
        protected override bool OnWizardFinish()
        {
            //Save the script info
            if (wizard.TitleObject.ScriptPresent && !wizard.TitleObject.IsEncryptedScript) {
                // Runs only for a present, unencrypted script, the same condition that decides the
                // back target below.
                wizard.TitleObject.ScriptCodeInfo = wizard.ScriptInfo;

                // The version string passed here is taken from the assembly that defines
                // TitleProjectBase at run time.
                Config.Instance.ScriptInfo = wizard.ScriptInfo.ScriptCert.Copy(typeof(PritaRo.TitleProjectBase).Assembly.GetName().Version.ToString());
                Config.Instance.DeveloperInfo = wizard.ScriptInfo.Cert.Copy();
            }
                

            //Return ok
            return true;
        }

        /// <summary>
        /// Called when the user wants to move onto the previous
        /// screen.  
        /// 
        /// This allows you to nominate where the user will go back to.
        /// </summary>
        /// <returns>The name of the page to go to.</returns>
        protected override string OnWizardBack()
        {
            //previous page is the option page
            if (wizard.TitleObject.ScriptPresent && !wizard.TitleObject.IsEncryptedScript) {
                return "";
            }

            // Reached when the title has no script or an already encrypted one.
            return "ExportTemplateFirstPage";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes all the Windows Forms components for this page
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportTemplateFinishPage));
            this.labelFinishText = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_watermarkPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // m_titleLabel
            // 
            resources.ApplyResources(this.m_titleLabel, "m_titleLabel");
            // 
            // m_watermarkPicture
            // 
            this.m_watermarkPicture.Image = global::TitleEditorCS.Properties.Resources.WizardLeft;
            resources.ApplyResources(this.m_watermarkPicture, "m_watermarkPicture");
            // 
            // labelFinishText
            // 
            resources.ApplyResources(this.labelFinishText, "labelFinishText");
            this.labelFinishText.Name = "labelFinishText";
            // 
            // ExportTemplateFinishPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelFinishText);
            this.Name = "ExportTemplateFinishPage";
            this.Controls.SetChildIndex(this.m_titleLabel, 0);
            this.Controls.SetChildIndex(this.m_watermarkPicture, 0);
            this.Controls.SetChildIndex(this.labelFinishText, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_watermarkPicture)).EndInit();
            this.ResumeLayout(false);
        }


        private IContainer components;
    }
}
