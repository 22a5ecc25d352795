/*
 * Lets the user choose between starting a script from a template or from an existing file. It then
 * routes the wizard to one of four follow-up pages by combining that choice with the wizard's
 * FileBased flag. Each command link stores its choice in _command and then calls ClickNext, so
 * OnWizardNext reads a value set just before. The page title also switches on FileBased.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ExtendedInterface.Windows.Forms;

namespace BririNix.ScriptWizard
{
    /// <summary>
    /// Represents the source of the template.
    /// </summary>
    /// <remarks>
    /// The page allows the user to select whether the new template should be based on
    /// an existing template or to create a new one from scratch.
    /// </remarks>
    public class SourcePage : InteriorWizardPage
    {
        /// <summary>
        /// Command selected by user.
        /// </summary>
        protected enum Command
        {
            /// <summary>
            /// Default value; until a link is clicked, OnWizardNext matches no case and returns
            /// null.
            /// </summary>
            none,
            template,
            file
        }

        /// <summary>
        /// Selected command.
        /// </summary>
        protected Command _command;

        /// <summary>
        /// Set from the hosting wizard in OnSetActive and read by OnWizardNext, so the page relies
        /// on having been activated first.
        /// </summary>
        protected ScriptWizardForm wizard;

        private System.ComponentModel.IContainer components = null;
        private CommandLink commandFromTemplate;
        private CommandLink commandFromFile;

        /// <summary>
        /// Initializes a new instance of the SourcePage class.
        /// </summary>
        public SourcePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called just befor page becomes active.
        /// </summary>
        protected override bool OnSetActive()
        {
            if (!base.OnSetActive()) return false;
            wizard = Wizard as ScriptWizardForm;
            if (wizard == null) return false;
            m_titleLabel.Text = wizard.FileBased ? "Source for File based Script" : "Source for Embedded script";
            return true;
        }

        /// <summary>
        /// Called when user proceeds to the next page.
        /// </summary>
        protected override string OnWizardNext()
        {
            switch (_command)
            {
                case Command.template:
                    wizard.FromTemplate = true;
                    // A template-based script is never edited in place, so any earlier in-place
                    // choice is cleared here.
                    wizard.Inplace = false;
                    return wizard.FileBased ? "FileFromTemplatePage" : "EmbeddedFromTemplatePage";
                case Command.file:
                    wizard.FromTemplate = false;
                    // Inplace is left as it was, so the file page shows whatever the user set
                    // before.
                    return wizard.FileBased ? "FileFromFilePage" : "EmbeddedFromFilePage";
            }
            return null;
        }

        // from template
        private void commandFromTemplate_Click(object sender, EventArgs e)
        {
            // The choice must be stored before ClickNext, because the routing in OnWizardNext
            // depends on it.
            _command = Command.template;
            Wizard.ClickNext();
        }

        private void commandFromFile_Click(object sender, EventArgs e)
        {
            _command = Command.file;
            Wizard.ClickNext();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SourcePage));
            this.commandFromTemplate = new ExtendedInterface.Windows.Forms.CommandLink();
            this.commandFromFile = new ExtendedInterface.Windows.Forms.CommandLink();
            this.m_headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // m_subtitleLabel
            // 
            this.m_subtitleLabel.AccessibleDescription = null;
            this.m_subtitleLabel.AccessibleName = null;
            resources.ApplyResources(this.m_subtitleLabel, "m_subtitleLabel");
            // 
            // m_headerPanel
            // 
            this.m_headerPanel.AccessibleDescription = null;
            this.m_headerPanel.AccessibleName = null;
            resources.ApplyResources(this.m_headerPanel, "m_headerPanel");
            this.m_headerPanel.BackgroundImage = global::BririNix.Properties.Resources.WizardGradient;
            this.m_headerPanel.Font = null;
            // 
            // m_headerPicture
            // 
            this.m_headerPicture.AccessibleDescription = null;
            this.m_headerPicture.AccessibleName = null;
            resources.ApplyResources(this.m_headerPicture, "m_headerPicture");
            this.m_headerPicture.BackgroundImage = null;
            this.m_headerPicture.Font = null;
            this.m_headerPicture.ImageLocation = null;
            // 
            // m_titleLabel
            // 
            this.m_titleLabel.AccessibleDescription = null;
            this.m_titleLabel.AccessibleName = null;
            resources.ApplyResources(this.m_titleLabel, "m_titleLabel");
            // 
            // m_headerSeparator
            // 
            this.m_headerSeparator.AccessibleDescription = null;
            this.m_headerSeparator.AccessibleName = null;
            resources.ApplyResources(this.m_headerSeparator, "m_headerSeparator");
            this.m_headerSeparator.BackgroundImage = null;
            this.m_headerSeparator.Font = null;
            // 
            // commandFromTemplate
            // 
            this.commandFromTemplate.AccessibleDescription = null;
            this.commandFromTemplate.AccessibleName = null;
            resources.ApplyResources(this.commandFromTemplate, "commandFromTemplate");
            this.commandFromTemplate.BackgroundImage = null;
            this.commandFromTemplate.Image = global::BririNix.Properties.Resources.arrow_right_green;
            this.commandFromTemplate.ImageVerticalAlign = ExtendedInterface.Windows.Forms.CommandLink.VerticalAlign.Middle;
            this.commandFromTemplate.Name = "commandFromTemplate";
            this.commandFromTemplate.Click += new System.EventHandler(this.commandFromTemplate_Click);
            // 
            // commandFromFile
            // 
            this.commandFromFile.AccessibleDescription = null;
            this.commandFromFile.AccessibleName = null;
            resources.ApplyResources(this.commandFromFile, "commandFromFile");
            this.commandFromFile.BackgroundImage = null;
            this.commandFromFile.Image = global::BririNix.Properties.Resources.arrow_right_green;
            this.commandFromFile.ImageVerticalAlign = ExtendedInterface.Windows.Forms.CommandLink.VerticalAlign.Middle;
            this.commandFromFile.Name = "commandFromFile";
            this.commandFromFile.Click += new System.EventHandler(this.commandFromFile_Click);
            // 
            // SourcePage
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.commandFromFile);
            this.Controls.Add(this.commandFromTemplate);
            this.Font = null;
            this.Name = "SourcePage";
            this.Controls.SetChildIndex(this.commandFromTemplate, 0);
            this.Controls.SetChildIndex(this.m_headerPanel, 0);
            this.Controls.SetChildIndex(this.m_headerSeparator, 0);
            this.Controls.SetChildIndex(this.commandFromFile, 0);
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerPicture)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
