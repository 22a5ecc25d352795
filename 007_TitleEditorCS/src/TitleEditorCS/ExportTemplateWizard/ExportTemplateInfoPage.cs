/*
 * Wizard page showing the developer details from the script certificate in a categorized property
 * grid. Each activation rebinds the grid to the owning wizard's current ScriptInfo, and the grid
 * is disabled once the wizard holds a full certificate.
 */
namespace TitleEditorCS.ExportTemplateWizard
{
	using ExtendedInterface.Windows.Forms;
	using ExtendedInterface.Windows.Forms.ProprtyGridCustomizer;
	using TitleEditorCS;
	using TitleEditorCS.Properties;
	using TitleEditorCS.Scripting;

public partial class ExportTemplateInfoPage : InteriorWizardPage
{
    protected ExportTemplateWizard wizard;

    public ExportTemplateInfoPage()
    {
        InitializeComponent();
    }

    protected override bool OnSetActive()
    {
        if (!base.OnSetActive())
            return false;

        wizard = Wizard as ExportTemplateWizard;
        // Activation is refused under any other wizard type, because the page reads ScriptInfo and
        // FullCertificate from it.
        if (wizard == null)
            return false;

        propertyGridCert.SelectedObject = new PropDispNameWrapper(new DeveloperInfoWrapper(wizard.ScriptInfo.Cert));
        if (wizard.FullCertificate != null)
            propertyGridCert.Enabled = false;
        Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next);

        return true;
    }
}
}
