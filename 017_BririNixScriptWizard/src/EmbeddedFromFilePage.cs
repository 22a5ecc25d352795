/*
 * Routes both typing and browsing through UpdateUI, which recomputes the Back and Next buttons
 * from the current text box contents. OnSetActive must cache the ScriptWizardForm before the
 * browse handler or OnWizardNext run, since both read it.
 */
namespace BririNix.ScriptWizard
{
    using ExtendedInterface.Windows.Forms;
    using BririNix.Properties;
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class EmbeddedFromFilePage : InteriorWizardPage
    {
        protected ScriptWizardForm wizard;
        private IContainer components;
        private TextBox textBoxSourceFile;
        private Button buttonSourceBrowse;
        private Label label1;
        private FolderBrowserDialog folderBrowserDialog1;
        private OpenFileDialog openFileDialog1;

        public EmbeddedFromFilePage()
        {
            this.InitializeComponent();
        }

        protected override bool OnSetActive()
        {
            if (base.OnSetActive())
            {
                // The cast yields null for any other wizard type, and activation is then refused,
                // so the page is not shown without a wizard.
                this.wizard = base.Wizard as ScriptWizardForm;
                if (this.wizard != null)
                {
                    this.UpdateUI();
                    return true;
                }
            }
            return false;
        }

        protected override string OnWizardBack()
        {
            return "SourcePage";
        }

        protected override string OnWizardNext()
        {
            // The path is not rechecked here; UpdateUI enabled Next only if File.Exists held for
            // this text at its last call.
            this.wizard.SourceFile = this.textBoxSourceFile.Text;
            return "FinishPage";
        }

        private void buttonSourceBrowse_Click(object sender, EventArgs e)
        {
            // An empty box opens the dialog in the wizard's FilePath folder; otherwise the current
            // text seeds FileName.
            if (string.IsNullOrEmpty(this.textBoxSourceFile.Text))
            {
                this.openFileDialog1.InitialDirectory = this.wizard.FilePath;
            }
            else
            {
                this.openFileDialog1.FileName = this.textBoxSourceFile.Text;
            }
            this.openFileDialog1.Filter = "JScript.NET files (*.js)|*.js|AllFiles (*.*)|*.*";
            DialogResult result = this.openFileDialog1.ShowDialog(this);
            // Cancelling leaves the text box and buttons unchanged.
            if (result == DialogResult.OK)
            {
                this.textBoxSourceFile.Text = this.openFileDialog1.FileName;
                this.UpdateUI();
            }
        }

        private void textBoxSourceFile_TextChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        private void UpdateUI()
        {
            // Back is always offered. Next is added for a non-empty path naming an existing file,
            // so a folder path fails File.Exists and leaves Next off.
            WizardButton flags = WizardButton.Back;
            if ((this.textBoxSourceFile.Text.Length != 0) && File.Exists(this.textBoxSourceFile.Text))
            {
                flags |= WizardButton.Next;
            }
            else
            {
                // This runs on every change that leaves the path invalid.
                this.textBoxSourceFile.Focus();
            }
            base.Wizard.SetWizardButtons(flags);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EmbeddedFromFilePage));
            this.label1 = new Label();
            this.textBoxSourceFile = new TextBox();
            this.buttonSourceBrowse = new Button();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.openFileDialog1 = new OpenFileDialog();
            this.m_headerPanel.SuspendLayout();
            ((ISupportInitialize)this.m_headerPicture).BeginInit();
            base.SuspendLayout();
            this.m_subtitleLabel.AccessibleDescription = null;
            this.m_subtitleLabel.AccessibleName = null;
            resources.ApplyResources(this.m_subtitleLabel, "m_subtitleLabel");
            this.m_headerPanel.AccessibleDescription = null;
            this.m_headerPanel.AccessibleName = null;
            resources.ApplyResources(this.m_headerPanel, "m_headerPanel");
            this.m_headerPanel.BackgroundImage = Resources.WizardGradient;
            this.m_headerPanel.Font = null;
            this.m_headerPicture.AccessibleDescription = null;
            this.m_headerPicture.AccessibleName = null;
            resources.ApplyResources(this.m_headerPicture, "m_headerPicture");
            this.m_headerPicture.BackgroundImage = null;
            this.m_headerPicture.Font = null;
            this.m_headerPicture.ImageLocation = null;
            this.m_titleLabel.AccessibleDescription = null;
            this.m_titleLabel.AccessibleName = null;
            resources.ApplyResources(this.m_titleLabel, "m_titleLabel");
            this.m_headerSeparator.AccessibleDescription = null;
            this.m_headerSeparator.AccessibleName = null;
            resources.ApplyResources(this.m_headerSeparator, "m_headerSeparator");
            this.m_headerSeparator.BackgroundImage = null;
            this.m_headerSeparator.Font = null;
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            this.textBoxSourceFile.AccessibleDescription = null;
            this.textBoxSourceFile.AccessibleName = null;
            resources.ApplyResources(this.textBoxSourceFile, "textBoxSourceFile");
            this.textBoxSourceFile.BackgroundImage = null;
            this.textBoxSourceFile.Font = null;
            this.textBoxSourceFile.Name = "textBoxSourceFile";
            this.textBoxSourceFile.TextChanged += new EventHandler(this.textBoxSourceFile_TextChanged);
            this.buttonSourceBrowse.AccessibleDescription = null;
            this.buttonSourceBrowse.AccessibleName = null;
            resources.ApplyResources(this.buttonSourceBrowse, "buttonSourceBrowse");
            this.buttonSourceBrowse.BackgroundImage = null;
            this.buttonSourceBrowse.Font = null;
            this.buttonSourceBrowse.Name = "buttonSourceBrowse";
            this.buttonSourceBrowse.UseVisualStyleBackColor = true;
            this.buttonSourceBrowse.Click += new EventHandler(this.buttonSourceBrowse_Click);
            resources.ApplyResources(this.folderBrowserDialog1, "folderBrowserDialog1");
            resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            base.Controls.Add(this.textBoxSourceFile);
            base.Controls.Add(this.buttonSourceBrowse);
            base.Controls.Add(this.label1);
            this.Font = null;
            base.Name = "EmbeddedFromFilePage";
            base.Controls.SetChildIndex(this.m_headerPanel, 0);
            base.Controls.SetChildIndex(this.m_headerSeparator, 0);
            base.Controls.SetChildIndex(this.label1, 0);
            base.Controls.SetChildIndex(this.buttonSourceBrowse, 0);
            base.Controls.SetChildIndex(this.textBoxSourceFile, 0);
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            ((ISupportInitialize)this.m_headerPicture).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
