namespace TitleEditorCS
{
    partial class ScreenForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ScreenControl screenControl1;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.screenControl1 = new ScreenControl();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.AutoScrollMinSize = new System.Drawing.Size(720, 576);
            this.panel1.CausesValidation = false;
            this.panel1.Controls.Add(this.screenControl1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(722, 578);
            this.panel1.TabIndex = 1;
            this.panel1.SizeChanged += new System.EventHandler(this.panel1_SizeChanged);
            this.panel1.Move += new System.EventHandler(this.panel1_Move);
            this.panel1.Resize += new System.EventHandler(this.panel1_Resize);
            // 
            // screenControl1
            // 
            this.screenControl1.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.screenControl1.BackColor = System.Drawing.Color.DarkSlateGray;
            this.screenControl1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.screenControl1.CausesValidation = false;
            this.screenControl1.Location = new System.Drawing.Point(0, 0);
            this.screenControl1.Margin = new System.Windows.Forms.Padding(0);
            this.screenControl1.MinimumSize = new System.Drawing.Size(720, 576);
            this.screenControl1.Name = "screenControl1";
            this.screenControl1.RedrawPicture = false;
            this.screenControl1.Size = new System.Drawing.Size(722, 578);
            this.screenControl1.SoundSampleRate = 48000;
            this.screenControl1.TabIndex = 0;
            this.screenControl1.LocationChanged += new System.EventHandler(this.screenControl1_LocationChanged);
            // 
            // ScreenForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(722, 578);
            this.CloseButton = false;
            this.CloseButtonVisible = false;
            this.Controls.Add(this.panel1);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
            this.HideOnClose = true;
            this.Name = "ScreenForm";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Document;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
