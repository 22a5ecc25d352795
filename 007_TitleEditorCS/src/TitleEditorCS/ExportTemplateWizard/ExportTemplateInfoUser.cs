/*
 * Wizard page showing the script certificate of the exported script in a property grid, rebuilt
 * from the owning wizard's ScriptInfo on every activation. Going back skips the developer-info
 * page unless the export is encrypted.
 */
namespace TitleEditorCS.ExportTemplateWizard
{
	using ExtendedInterface.Windows.Forms;
	using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
	using TitleEditorCS;
	using TitleEditorCS.Properties;
	using TitleEditorCS.Scripting;

public partial class ExportTemplateInfoUser : InteriorWizardPage
{
    protected ExportTemplateWizard wizard;

    public ExportTemplateInfoUser()
    {
        InitializeComponent();
    }

    protected override bool OnSetActive()
    {
        if (!base.OnSetActive())
            return false;

        wizard = Wizard as ExportTemplateWizard;
        if (wizard == null)
            return false;

        propertyGridCert.SelectedObject = new PropDispNameWrapper(new ScriptInfoWrapper(wizard.ScriptInfo.ScriptCert));
        Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next);

        return true;
    }

    /// <summary>
    /// Returns a page name: ExportTemplateFirstPage when Encrypted is false, otherwise
    /// ExportTemplateInfoPage. It reads the field set in OnSetActive, so the page must have been
    /// activated first.
    /// </summary>
    protected override string OnWizardBack()
    {
        if (!wizard.Encrypted)
            return "ExportTemplateFirstPage";
        else
            return "ExportTemplateInfoPage";
    }
}
}
