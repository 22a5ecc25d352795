/*
 * Collects an existing script file as the source, plus either a destination name and directory or
 * the in-place option, and writes those choices back to the shared ScriptWizardForm. OnSetActive
 * loads the form's stored values into the controls. Every change that matters goes through
 * UpdateUI, which enables fields and decides whether Next is offered. OnWizardNext builds the
 * destination path, asks before overwriting an existing file and then hands control to FinishPage.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using ExtendedInterface.Windows.Forms;

namespace BririNix.ScriptWizard
{
    /// <summary>
    /// Sets the script from existing file.
    /// </summary>
    public class FileFromFilePage : InteriorWizardPage
    {
        protected ScriptWizardForm wizard = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBoxDirectory;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxFileName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkBoxReadOnly;
        private System.Windows.Forms.TextBox textBoxSourceFile;
        private System.Windows.Forms.Button buttonSourceBrowse;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBoxInplace;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;

        /// <summary>
        /// Initializes a new instance of the FileFromFilePage class.
        /// </summary>
        public FileFromFilePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called just befor page becomes active.
        /// </summary>
        protected override bool OnSetActive()
        {
            if (!base.OnSetActive()) return false;
            // The wizard reference has to be assigned before the controls are filled, because
            // setting their text or check state raises the change handlers, which call UpdateUI
            // and read wizard.
            wizard = Wizard as ScriptWizardForm;
            if (wizard == null) return false;
            textBoxFileName.Text = wizard.FileName;
            textBoxDirectory.Text = wizard.FilePath;
            checkBoxInplace.Checked = wizard.Inplace;
            checkBoxReadOnly.Checked = wizard.ReadOnly;
            UpdateUI();
            return true;
        }

        protected override string OnWizardBack()
        {
            return "SourcePage";
        }

        protected override string OnWizardNext()
        {
            // The file name is stored before the overwrite prompt, so it is kept even when the
            // user answers No; the directory and source file are written only once the user goes
            // on.
            wizard.FileName = textBoxFileName.Text;
            string file = wizard.FileName;
            // With an empty directory the bare name is checked, relative to the process's current
            // directory; for example, directory C:\Scripts and name intro.js give
            // C:\Scripts\intro.js.
            if (!string.IsNullOrEmpty(textBoxDirectory.Text))
            {
                file = Path.Combine(textBoxDirectory.Text, file);
            }
            if (File.Exists(file))
            {
                DialogResult res = MessageBox.Show(string.Format("Destination File: '{0}' exist!\n\nOverride it?", file),
                    "File Exist", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (res == DialogResult.No)
                {
                    // No page name is returned, and focus moves to the directory box so the user
                    // can pick another location.
                    textBoxDirectory.Focus();
                    return null;
                }
            }
            wizard.SourceFile = textBoxSourceFile.Text;
            wizard.FilePath = textBoxDirectory.Text;
            return "FinishPage";
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.SelectedPath = textBoxDirectory.Text;
            if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
                textBoxDirectory.Text = folderBrowserDialog1.SelectedPath;
        }

        private void buttonSourceBrowse_Click(object sender, EventArgs e)
        {
            // An empty source box opens the dialog in the destination directory; otherwise the
            // dialog starts on the current source file.
            if (string.IsNullOrEmpty(textBoxSourceFile.Text))
            {
                openFileDialog1.InitialDirectory = textBoxDirectory.Text;
            }
            else
            {
                openFileDialog1.FileName = textBoxSourceFile.Text;
            }
            openFileDialog1.Filter = "JScript.NET files (*.js)|*.js|AllFiles (*.*)|*.*";
            DialogResult res = openFileDialog1.ShowDialog(this);
            if (res == DialogResult.OK)
            {
                textBoxSourceFile.Text = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Writes straight to the wizard, so the value is still there when the user leaves the page
        /// and comes back.
        /// </summary>
        private void checkBoxReadOnly_CheckedChanged(object sender, EventArgs e)
        {
            wizard.ReadOnly = checkBoxReadOnly.Checked;
            UpdateUI();
        }

        private void UpdateUI()
        {
            // In-place mode needs no destination, so the name and directory inputs are disabled
            // and only the read-only option is offered.
            textBoxFileName.Enabled = wizard.Inplace ? false : true;
            textBoxDirectory.Enabled = wizard.Inplace ? false : true;
            buttonBrowse.Enabled = wizard.Inplace ? false : true;
            checkBoxReadOnly.Enabled = wizard.Inplace;
            WizardButton buttons = WizardButton.Back;
            bool next = true;
            // Next is allowed only when the source file exists on disk and, unless working in
            // place, a file name is given; Back is always offered.
            if (textBoxSourceFile.Text.Length == 0 || !File.Exists(textBoxSourceFile.Text))
            {
                next = false;
            }
            if (textBoxFileName.Text.Length == 0 && !wizard.Inplace)
            {
                next = false;
            }
            if (next) 
                buttons |= WizardButton.Next;
            Wizard.SetWizardButtons(buttons);
        }

        private void checkBoxInplace_CheckedChanged(object sender, EventArgs e)
        {
            wizard.Inplace = checkBoxInplace.Checked;
            UpdateUI();
        }

        private void textBoxSourceFile_TextChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void textBoxFileName_TextChanged(object sender, EventArgs e)
        {
            UpdateUI();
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
            this.textBoxDirectory = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxFileName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxSourceFile = new System.Windows.Forms.TextBox();
            this.buttonSourceBrowse = new System.Windows.Forms.Button();
            this.checkBoxReadOnly = new System.Windows.Forms.CheckBox();
            this.checkBoxInplace = new System.Windows.Forms.CheckBox();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.m_headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // m_subtitleLabel
            // 
            this.m_subtitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_subtitleLabel.Text = "Please select existing source and destination files or check inplace option";
            // 
            // m_headerPanel
            // 
            this.m_headerPanel.BackgroundImage = global::BririNix.Properties.Resources.WizardGradient;
            // 
            // m_titleLabel
            // 
            this.m_titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_titleLabel.Size = new System.Drawing.Size(164, 16);
            this.m_titleLabel.Text = "Script from existing file";
            // 
            // textBoxDirectory
            // 
            this.textBoxDirectory.Location = new System.Drawing.Point(20, 245);
            this.textBoxDirectory.Name = "textBoxDirectory";
            this.textBoxDirectory.Size = new System.Drawing.Size(399, 20);
            this.textBoxDirectory.TabIndex = 16;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(425, 243);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(40, 23);
            this.buttonBrowse.TabIndex = 17;
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(22, 229);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(106, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "Destination directory:";
            // 
            // textBoxFileName
            // 
            this.textBoxFileName.Location = new System.Drawing.Point(20, 206);
            this.textBoxFileName.Name = "textBoxFileName";
            this.textBoxFileName.Size = new System.Drawing.Size(445, 20);
            this.textBoxFileName.TabIndex = 14;
            this.textBoxFileName.TextChanged += new System.EventHandler(this.textBoxFileName_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(22, 190);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(108, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "Destination file name:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 85);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 18;
            this.label1.Text = "Source File:";
            // 
            // textBoxSourceFile
            // 
            this.textBoxSourceFile.Location = new System.Drawing.Point(20, 110);
            this.textBoxSourceFile.Name = "textBoxSourceFile";
            this.textBoxSourceFile.Size = new System.Drawing.Size(381, 20);
            this.textBoxSourceFile.TabIndex = 19;
            this.textBoxSourceFile.TextChanged += new System.EventHandler(this.textBoxSourceFile_TextChanged);
            // 
            // buttonSourceBrowse
            // 
            this.buttonSourceBrowse.Location = new System.Drawing.Point(425, 108);
            this.buttonSourceBrowse.Name = "buttonSourceBrowse";
            this.buttonSourceBrowse.Size = new System.Drawing.Size(40, 23);
            this.buttonSourceBrowse.TabIndex = 20;
            this.buttonSourceBrowse.Text = "...";
            this.buttonSourceBrowse.UseVisualStyleBackColor = true;
            this.buttonSourceBrowse.Click += new System.EventHandler(this.buttonSourceBrowse_Click);
            // 
            // checkBoxReadOnly
            // 
            this.checkBoxReadOnly.AutoSize = true;
            this.checkBoxReadOnly.Location = new System.Drawing.Point(20, 136);
            this.checkBoxReadOnly.Name = "checkBoxReadOnly";
            this.checkBoxReadOnly.Size = new System.Drawing.Size(74, 17);
            this.checkBoxReadOnly.TabIndex = 21;
            this.checkBoxReadOnly.Text = "Read only";
            this.checkBoxReadOnly.UseVisualStyleBackColor = true;
            this.checkBoxReadOnly.CheckedChanged += new System.EventHandler(this.checkBoxReadOnly_CheckedChanged);
            // 
            // checkBoxInplace
            // 
            this.checkBoxInplace.AutoSize = true;
            this.checkBoxInplace.Location = new System.Drawing.Point(20, 159);
            this.checkBoxInplace.Name = "checkBoxInplace";
            this.checkBoxInplace.Size = new System.Drawing.Size(61, 17);
            this.checkBoxInplace.TabIndex = 22;
            this.checkBoxInplace.Text = "Inplace";
            this.checkBoxInplace.UseVisualStyleBackColor = true;
            this.checkBoxInplace.CheckedChanged += new System.EventHandler(this.checkBoxInplace_CheckedChanged);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // FileFromFilePage
            // 
            this.Controls.Add(this.checkBoxInplace);
            this.Controls.Add(this.checkBoxReadOnly);
            this.Controls.Add(this.textBoxSourceFile);
            this.Controls.Add(this.buttonSourceBrowse);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxDirectory);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBoxFileName);
            this.Controls.Add(this.label3);
            this.Name = "FileFromFilePage";
            this.Controls.SetChildIndex(this.m_headerPanel, 0);
            this.Controls.SetChildIndex(this.m_headerSeparator, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.textBoxFileName, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.buttonBrowse, 0);
            this.Controls.SetChildIndex(this.textBoxDirectory, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.buttonSourceBrowse, 0);
            this.Controls.SetChildIndex(this.textBoxSourceFile, 0);
            this.Controls.SetChildIndex(this.checkBoxReadOnly, 0);
            this.Controls.SetChildIndex(this.checkBoxInplace, 0);
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
