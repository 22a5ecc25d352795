namespace TitleEditorCS.ExportTemplateWizard
{
	using TitleEditorCS;
	using TitleEditorCS.Properties;

public partial class ExportTemplateWizard : global::ExtendedInterface.Windows.Forms.WizardForm
{
    global::System.ComponentModel.IContainer components;

    protected override void Dispose(global::System.Boolean disposing)
    {
        if (disposing && (((global::System.Object) (this.components)) != null))
            this.components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        global::System.ComponentModel.ComponentResourceManager ComponentResourceManager = new global::System.ComponentModel.ComponentResourceManager(typeof (global::TitleEditorCS.ExportTemplateWizard.ExportTemplateWizard));
        this.SuspendLayout();
        this.m_backButton.AccessibleDescription = null;
        this.m_backButton.AccessibleName = null;
        ComponentResourceManager.ApplyResources(this.m_backButton, "m_backButton");
        this.m_backButton.BackgroundImage = null;
        this.m_backButton.Font = null;
        this.m_nextButton.AccessibleDescription = null;
        this.m_nextButton.AccessibleName = null;
        ComponentResourceManager.ApplyResources(this.m_nextButton, "m_nextButton");
        this.m_nextButton.BackgroundImage = null;
        this.m_nextButton.Font = null;
        this.m_cancelButton.AccessibleDescription = null;
        this.m_cancelButton.AccessibleName = null;
        ComponentResourceManager.ApplyResources(this.m_cancelButton, "m_cancelButton");
        this.m_cancelButton.BackgroundImage = null;
        this.m_cancelButton.Font = null;
        this.m_finishButton.AccessibleDescription = null;
        this.m_finishButton.AccessibleName = null;
        ComponentResourceManager.ApplyResources(this.m_finishButton, "m_finishButton");
        this.m_finishButton.BackgroundImage = null;
        this.m_finishButton.Font = null;
        this.m_separator.AccessibleDescription = null;
        this.m_separator.AccessibleName = null;
        ComponentResourceManager.ApplyResources(this.m_separator, "m_separator");
        this.m_separator.BackgroundImage = null;
        this.m_separator.Font = null;
        this.AccessibleDescription = null;
        this.AccessibleName = null;
        ComponentResourceManager.ApplyResources(this, "$this");
        this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
        this.BackgroundImage = null;
        this.Font = null;
        this.Icon = null;
        this.Name = "ExportTemplateWizard";
        this.ResumeLayout(false);
    }
}
}
