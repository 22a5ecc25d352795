// Stand-in for the maker's ExtendedInterface library, namespace ExtendedInterface.Windows.Forms (not in the repo):
// the wizard framework (a form that shows its pages one at a time with Back, Next, Finish and Cancel, interior and
// exterior page layouts) and CommandLink, a flat button of an image and a text.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ExtendedInterface.Windows.Forms
{
  [Flags]
  public enum WizardButton
  {
    None = 0,
    Back = 1,
    Next = 2,
    Finish = 4
  }

  /// <summary>
  /// A form of wizard pages, added in order to Controls; one page shows at a time. A page's OnWizardNext /
  /// OnWizardBack names the page to go to ("" for the adjacent one, null to stay).
  /// </summary>
  public class WizardForm : Form
  {
    protected Button m_backButton = new Button();
    protected Button m_nextButton = new Button();
    protected Button m_finishButton = new Button();
    protected Button m_cancelButton = new Button();
    protected Label m_separator = new Label();
    private WizardPage _page;

    public WizardForm()
    {
      Text = "Wizard";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(497, 360);
      m_separator.BorderStyle = BorderStyle.Fixed3D;
      m_separator.SetBounds(0, 312, 497, 2);
      m_separator.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
      Button[] buttons = { m_backButton, m_nextButton, m_finishButton, m_cancelButton };
      string[] texts = { "< &Back", "&Next >", "&Finish", "Cancel" };
      for (int i = 0; i < buttons.Length; i++)
      {
        buttons[i].Text = texts[i];
        buttons[i].SetBounds(169 + i * 82, 324, 75, 23);
        buttons[i].Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
      }
      m_backButton.Click += delegate { Move(_page == null ? null : _page.OnWizardBack(), -1); };
      m_nextButton.Click += delegate { Move(_page == null ? null : _page.OnWizardNext(), 1); };
      m_finishButton.Click += delegate
      {
        if (_page == null || _page.OnWizardFinish())
        {
          DialogResult = DialogResult.OK;
          Close();
        }
      };
      m_cancelButton.DialogResult = DialogResult.Cancel;
      CancelButton = m_cancelButton;
      Controls.AddRange(new Control[] { m_separator, m_backButton, m_nextButton, m_finishButton, m_cancelButton });
    }

    protected override void OnControlAdded(ControlEventArgs e)
    {
      base.OnControlAdded(e);
      WizardPage page = e.Control as WizardPage;
      if (page != null)
      {
        page.Visible = false;
        page.SetBounds(0, 0, ClientSize.Width, m_separator.Top);
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      foreach (Control control in Controls)
      {
        if (control is WizardPage && Activate((WizardPage)control))
          break;
      }
    }

    private bool Activate(WizardPage page)
    {
      WizardPage old = _page;
      _page = page;
      bool first = true;
      for (int i = Controls.IndexOf(page) - 1; i >= 0 && first; i--)
        first = !(Controls[i] is WizardPage);
      SetWizardButtons(first ? WizardButton.Next : WizardButton.Back | WizardButton.Next);
      if (!page.OnSetActive())
      {
        _page = old;
        return false;
      }
      if (old != null)
        old.Visible = false;
      // Pages keep their places in Controls (no BringToFront): "" in Move steps to the adjacent page by that order.
      page.Visible = true;
      return true;
    }

    private void Move(string target, int step)
    {
      if (target == null)
        return;
      int index = Controls.IndexOf(_page);
      for (int i = index + step; target.Length == 0 && i >= 0 && i < Controls.Count; i += step)
      {
        if (Controls[i] is WizardPage)
        {
          Activate((WizardPage)Controls[i]);
          return;
        }
      }
      if (target.Length != 0 && Controls[target] is WizardPage)
        Activate((WizardPage)Controls[target]);
    }

    public void SetWizardButtons(WizardButton buttons)
    {
      m_backButton.Enabled = (buttons & WizardButton.Back) != 0;
      m_nextButton.Enabled = (buttons & WizardButton.Next) != 0;
      m_nextButton.Visible = (buttons & WizardButton.Finish) == 0;
      m_finishButton.Visible = m_finishButton.Enabled = (buttons & WizardButton.Finish) != 0;
      AcceptButton = m_finishButton.Visible ? m_finishButton : m_nextButton;
    }

    /// <summary>Goes on as if the user pressed Next.</summary>
    public void ClickNext()
    {
      if (m_nextButton.Enabled)
        m_nextButton.PerformClick();
    }
  }

  /// <summary>A page of a <see cref="WizardForm"/>.</summary>
  public class WizardPage : UserControl
  {
    [Browsable(false)]
    public WizardForm Wizard
    {
      get { return Parent as WizardForm; }
    }

    protected internal virtual bool OnSetActive()
    {
      return true;
    }

    protected internal virtual string OnWizardNext()
    {
      return "";
    }

    protected internal virtual string OnWizardBack()
    {
      return "";
    }

    protected internal virtual bool OnWizardFinish()
    {
      return true;
    }
  }

  /// <summary>A page with a white header of title, subtitle and picture above its controls.</summary>
  public class InteriorWizardPage : WizardPage
  {
    protected Panel m_headerPanel = new Panel();
    protected PictureBox m_headerPicture = new PictureBox();
    protected Label m_titleLabel = new Label();
    protected Label m_subtitleLabel = new Label();
    protected Label m_headerSeparator = new Label();

    public InteriorWizardPage()
    {
      Size = new Size(497, 312);
      m_headerPanel.SetBounds(0, 0, 497, 58);
      m_headerPanel.Dock = DockStyle.Top;
      m_headerPanel.BackColor = SystemColors.Window;
      m_titleLabel.SetBounds(20, 10, 400, 16);
      m_titleLabel.Font = new Font(Font, FontStyle.Bold);
      m_subtitleLabel.SetBounds(40, 28, 380, 28);
      m_headerPicture.SetBounds(440, 5, 48, 48);
      m_headerPicture.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      m_headerPanel.Controls.AddRange(new Control[] { m_titleLabel, m_subtitleLabel, m_headerPicture });
      m_headerSeparator.BorderStyle = BorderStyle.Fixed3D;
      m_headerSeparator.SetBounds(0, 58, 497, 2);
      m_headerSeparator.Dock = DockStyle.Top;
      Controls.AddRange(new Control[] { m_headerSeparator, m_headerPanel });
    }
  }

  /// <summary>A page with a watermark picture on the left and its title beside it (welcome and finish pages).</summary>
  public class ExteriorWizardPage : WizardPage
  {
    protected Label m_titleLabel = new Label();
    protected PictureBox m_watermarkPicture = new PictureBox();

    public ExteriorWizardPage()
    {
      Size = new Size(497, 312);
      BackColor = SystemColors.Window;
      m_watermarkPicture.SetBounds(0, 0, 164, 312);
      m_watermarkPicture.Dock = DockStyle.Left;
      m_watermarkPicture.BackgroundImageLayout = ImageLayout.Stretch;
      m_titleLabel.SetBounds(176, 16, 300, 40);
      m_titleLabel.Font = new Font("Verdana", 12F, FontStyle.Bold);
      Controls.AddRange(new Control[] { m_titleLabel, m_watermarkPicture });
    }
  }

  /// <summary>A flat button: an image beside a text, that raises Click.</summary>
  public class CommandLink : Button
  {
    public enum VerticalAlign
    {
      Top,
      Middle,
      Bottom
    }

    public CommandLink()
    {
      FlatStyle = FlatStyle.Flat;
      FlatAppearance.BorderSize = 0;
      TextAlign = ContentAlignment.MiddleLeft;
      TextImageRelation = TextImageRelation.ImageBeforeText;
      Cursor = Cursors.Hand;
    }

    private VerticalAlign _imageVerticalAlign = VerticalAlign.Middle;

    public VerticalAlign ImageVerticalAlign
    {
      get { return _imageVerticalAlign; }
      set
      {
        _imageVerticalAlign = value;
        ImageAlign = value == VerticalAlign.Top ? ContentAlignment.TopLeft
          : value == VerticalAlign.Bottom ? ContentAlignment.BottomLeft : ContentAlignment.MiddleLeft;
      }
    }
  }
}
