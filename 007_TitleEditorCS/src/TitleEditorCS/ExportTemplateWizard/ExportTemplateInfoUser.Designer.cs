namespace TitleEditorCS.ExportTemplateWizard
{
	using TitleEditorCS;
	using TitleEditorCS.Properties;

public partial class ExportTemplateInfoUser : global::ExtendedInterface.Windows.Forms.InteriorWizardPage
{
    global::System.ComponentModel.IContainer components;

    global::System.Windows.Forms.PropertyGrid propertyGridCert;

    protected override void Dispose(global::System.Boolean disposing)
    {
        if (disposing && (((global::System.Object) (this.components)) != null))
            this.components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        global::System.ComponentModel.ComponentResourceManager ComponentResourceManager = new global::System.ComponentModel.ComponentResourceManager(typeof (global::TitleEditorCS.ExportTemplateWizard.ExportTemplateInfoUser));
        this.propertyGridCert = new global::System.Windows.Forms.PropertyGrid();
        this.m_headerPanel.SuspendLayout();
        ((global::System.ComponentModel.ISupportInitialize) (this.m_headerPicture)).BeginInit();
        this.SuspendLayout();
        ComponentResourceManager.ApplyResources(this.m_subtitleLabel, "m_subtitleLabel");
        ComponentResourceManager.ApplyResources(this.m_headerPanel, "m_headerPanel");
        this.m_headerPanel.BackgroundImage = ((global::System.Drawing.Image) (global::TitleEditorCS.Properties.Resources.WizardGradient));
        ComponentResourceManager.ApplyResources(this.m_headerPicture, "m_headerPicture");
        ComponentResourceManager.ApplyResources(this.m_titleLabel, "m_titleLabel");
        ComponentResourceManager.ApplyResources(this.m_headerSeparator, "m_headerSeparator");
        ComponentResourceManager.ApplyResources(this.propertyGridCert, "propertyGridCert");
        this.propertyGridCert.Name = "propertyGridCert";
        this.propertyGridCert.PropertySort = global::System.Windows.Forms.PropertySort.Categorized;
        this.propertyGridCert.ToolbarVisible = false;
        ComponentResourceManager.ApplyResources(this, "$this");
        this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.propertyGridCert);
        this.Name = "ExportTemplateInfoUser";
        this.Controls.SetChildIndex(this.m_headerPanel, 0);
        this.Controls.SetChildIndex(this.propertyGridCert, 0);
        this.Controls.SetChildIndex(this.m_headerSeparator, 0);
        this.m_headerPanel.ResumeLayout(false);
        this.m_headerPanel.PerformLayout();
        ((global::System.ComponentModel.ISupportInitialize) (this.m_headerPicture)).EndInit();
        this.ResumeLayout(false);
    }
}
}
