/*
 * Picks the template of a new embedded script: the list of the wizard's templates, with the chosen one's
 * description below it. FileFromTemplatePage adds the destination file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ExtendedInterface.Windows.Forms;

namespace BririNix.ScriptWizard
{
    /// <summary>
    /// Shares the chosen template with the wizard through ScriptWizardForm.TemplateIndex:
    /// OnSetActive reads it back into the list and OnWizardNext stores it, so the choice survives
    /// moving between pages.
    /// </summary>
    public class EmbeddedFromTemplatePage : InteriorWizardPage
    {
        /// <summary>
        /// Null until OnSetActive finds the page hosted by a ScriptWizardForm; UpdateUI returns
        /// early while it is null.
        /// </summary>
        protected ScriptWizardForm wizard;
        protected ListBox listBoxTemplates = new ListBox();
        protected Label labelDescription = new Label();

        public EmbeddedFromTemplatePage()
        {
            Name = "EmbeddedFromTemplatePage";
            m_headerPanel.BackgroundImage = Properties.Resources.WizardGradient;
            m_titleLabel.Text = "Script from template";
            m_subtitleLabel.Text = "Please select the template of the script";
            listBoxTemplates.SetBounds(20, 75, 445, 95);
            listBoxTemplates.DisplayMember = "Name";
            listBoxTemplates.SelectedIndexChanged += delegate { UpdateUI(); };
            labelDescription.SetBounds(20, 175, 445, 40);
            Controls.Add(listBoxTemplates);
            Controls.Add(labelDescription);
        }

        protected override bool OnSetActive()
        {
            if (!base.OnSetActive()) return false;
            wizard = Wizard as ScriptWizardForm;
            if (wizard == null) return false;
            // Cleared first so that entering the page again does not add the templates a second
            // time.
            listBoxTemplates.Items.Clear();
            listBoxTemplates.Items.AddRange(wizard.Templates.Items.ToArray());
            if (listBoxTemplates.Items.Count > 0)
                listBoxTemplates.SelectedIndex = Math.Min(wizard.TemplateIndex, listBoxTemplates.Items.Count - 1);
            // Called directly because an empty list selects nothing and raises no
            // SelectedIndexChanged, yet the buttons must still be set.
            UpdateUI();
            return true;
        }

        protected override string OnWizardBack()
        {
            return "SourcePage";
        }

        protected override string OnWizardNext()
        {
            // The list was filled from Templates.Items in order, so this index is also the
            // template's index in that list.
            wizard.TemplateIndex = listBoxTemplates.SelectedIndex;
            return "FinishPage";
        }

        /// <summary>
        /// Virtual so that FileFromTemplatePage can require a file name as well; with nothing
        /// selected only Back is enabled.
        /// </summary>
        protected virtual bool CanGoOn()
        {
            return listBoxTemplates.SelectedIndex >= 0;
        }

        protected void UpdateUI()
        {
            if (wizard == null) return;
            ScriptTemplate template = listBoxTemplates.SelectedItem as ScriptTemplate;
            labelDescription.Text = template != null ? template.Description : "";
            Wizard.SetWizardButtons(CanGoOn() ? WizardButton.Back | WizardButton.Next : WizardButton.Back);
        }
    }
}
