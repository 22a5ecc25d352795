using System;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace TitleEditorCS
{
    public class CommandLineHelp : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button bnOk;
		private System.Windows.Forms.Label LabelAvailable;
		private System.Windows.Forms.Label labelCopyright;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.PictureBox appIcon;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label labelCompany;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
        private Label label5;
        private Label label6;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public CommandLineHelp()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommandLineHelp));
            this.bnOk = new System.Windows.Forms.Button();
            this.LabelAvailable = new System.Windows.Forms.Label();
            this.labelCopyright = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelName = new System.Windows.Forms.Label();
            this.appIcon = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelCompany = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.appIcon)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // bnOk
            // 
            resources.ApplyResources(this.bnOk, "bnOk");
            this.bnOk.Name = "bnOk";
            this.bnOk.Click += new System.EventHandler(this.bnOk_Click);
            // 
            // LabelAvailable
            // 
            this.LabelAvailable.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.LabelAvailable, "LabelAvailable");
            this.LabelAvailable.Name = "LabelAvailable";
            // 
            // labelCopyright
            // 
            this.labelCopyright.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelCopyright, "labelCopyright");
            this.labelCopyright.Name = "labelCopyright";
            // 
            // labelVersion
            // 
            this.labelVersion.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelVersion, "labelVersion");
            this.labelVersion.Name = "labelVersion";
            // 
            // labelName
            // 
            this.labelName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelName, "labelName");
            this.labelName.Name = "labelName";
            // 
            // appIcon
            // 
            resources.ApplyResources(this.appIcon, "appIcon");
            this.appIcon.Name = "appIcon";
            this.appIcon.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelCompany);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // labelCompany
            // 
            this.labelCompany.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelCompany, "labelCompany");
            this.labelCompany.Name = "labelCompany";
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            this.label6.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // CommandLineHelp
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelCopyright);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.appIcon);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.LabelAvailable);
            this.Controls.Add(this.bnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CommandLineHelp";
            this.Load += new System.EventHandler(this.CommandLineHelp_Load);
            ((System.ComponentModel.ISupportInitialize)(this.appIcon)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

		/// <summary>
		/// Calls Application.Exit, which closes every open form and ends the message loops, not
		/// only this dialog.
		/// </summary>
		private void bnOk_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void CommandLineHelp_Load(object sender, System.EventArgs e)
		{
			// Version metadata is read from the assembly holding the type named
			// TitleEditorCS.About, looked up by its name, rather than from the calling assembly.
			Assembly executingAssembly = Assembly.GetAssembly(Type.GetType("TitleEditorCS.About"));

			// Fallback used for the caption and for the name label when no title attribute is
			// found.
			string titleText = "FDTitleDesigner";
			object[] attrs = executingAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
			if(attrs != null && attrs.Length > 0 && attrs[0] is AssemblyTitleAttribute)
			{
				AssemblyTitleAttribute assemblyTitle = (AssemblyTitleAttribute)attrs[0];
				titleText = assemblyTitle.Title;
			}

			// The resource string is a format pattern, and the title is inserted as its first
			// argument.
			this.Text = String.Format(Properties.Resources.CommandLineSwitches, titleText);

			attrs = executingAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true);
			if(attrs != null && attrs.Length > 0 && attrs[0] is AssemblyDescriptionAttribute)
			{
				AssemblyDescriptionAttribute assemblyDescription = (AssemblyDescriptionAttribute)attrs[0];
				labelName.Text = assemblyDescription.Description;
			}
			else
			{
				labelName.Text = titleText;
			}

            String ProductVersion = Application.ProductVersion;
            Int32 BuildIdx = ProductVersion.LastIndexOf('.');
            if (BuildIdx > 0 && BuildIdx < ProductVersion.Length)
            {
                ProductVersion = ProductVersion.Remove(BuildIdx, ProductVersion.Length - BuildIdx);
            }

            labelVersion.Text = "Version: " + ProductVersion;

			attrs = executingAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
			if(attrs != null && attrs.Length > 0 && attrs[0] is AssemblyCopyrightAttribute)
			{
				AssemblyCopyrightAttribute assemblyCopyright = (AssemblyCopyrightAttribute)attrs[0];
				labelCopyright.Text = assemblyCopyright.Copyright;
			}
			else
			{
				labelCopyright.Text = "(c) 2003-2009 BelnoTia. All rights reserved.";
			}

			labelCompany.Text = Application.CompanyName;

			// The embedded icon is requested at the picture box's size. ToBitmap makes a separate
			// image, so the icon and the stream can be disposed right after.
			using(System.IO.Stream iconFile = executingAssembly.GetManifestResourceStream("TitleEditorCS.App.ico"))
			{
				using(Icon icon = new Icon(iconFile, appIcon.Width, appIcon.Height))
				{
					appIcon.Image = icon.ToBitmap();
				}
			}
		}
    }
}
