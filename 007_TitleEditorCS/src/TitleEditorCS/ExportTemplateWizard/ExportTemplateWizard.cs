/*
 * Wizard form that gathers the settings for saving a title object as a template file. It creates
 * its four pages in order and holds the state they share: script and certificate info, the
 * encryption flag and the target file name. Pages reach this state through their Wizard reference.
 * The last-used template and certificate folders are kept in the Config singleton, so they carry
 * over to later wizard instances.
 */
namespace TitleEditorCS.ExportTemplateWizard
{
	using PritaRo;
	using PritaRo.Scripting;
	using DrasaNor;
	using System;
	using System.IO;
	using TitleEditorCS;
	using TitleEditorCS.Properties;

public partial class ExportTemplateWizard : global::ExtendedInterface.Windows.Forms.WizardForm
{
    private global::System.String _fileName;

    /// <summary>
    /// When this is non-null, ExportTemplateInfoPage disables its certificate grid.
    /// </summary>
    public RenroNorFullCert FullCertificate;
    /// <summary>
    /// Must be assigned before either info page activates, because both pages dereference
    /// ScriptInfo and its certificates.
    /// </summary>
    public ScriptCodeInfo ScriptInfo;

	public Boolean SaveScriptProperty {
		get {
			return this._saveScriptProperty;
		}
		set {
			this._saveScriptProperty = value;
		}
	}

    private global::System.Boolean _saveScriptProperty;

    public ExportTemplateWizard()
    {
        _fileName = "";
        InitializeComponent();
        // With a null title object, FileName must be set before it is read, because the getter
        // builds its default from TitleObject.Name.
        SecondInitialize(null);
    }

    public ExportTemplateWizard(TitleObjectBase titleObject)
    {
        _fileName = "";
        InitializeComponent();
        SecondInitialize(titleObject);
    }

    private void SecondInitialize(TitleObjectBase titleObject)
    {
        Encrypted      = false;

	    this.TitleObject = titleObject;

        m_backButton.Text    = Resources.Back;
        m_nextButton.Text    = Resources.Next;
        m_finishButton.Text  = Resources.Finish;
        m_cancelButton.Text  = Resources.Cancel;

        // ExportTemplateInfoUser's back navigation refers to two of these pages by name.
        this.Controls.AddRange(new global::System.Windows.Forms.Control[] { new ExportTemplateFirstPage(),
																            new ExportTemplateInfoPage(),
																            new ExportTemplateInfoUser(),
																            new ExportTemplateFinishPage()});
    }

    /// <summary>
    /// The title object that is exported; the pages read its script state.
    /// </summary>
    public TitleObjectBase TitleObject
    {
        get;
        set;
    }

    public String FilePath
    {
        get
        {
            return Config.Instance.InitialTemplateDirectory;
        }
        set
        {
            Config.Instance.InitialTemplateDirectory = value;
        }
    }

    public String FileName
    {
        // A null or empty backing name is replaced by the title object's name plus the template
        // extension, and the result is cached. This default does not go through the setter, so it
        // is not rooted in the template directory.
        get
        {
            if (String.IsNullOrEmpty(_fileName))
                _fileName = TitleObject.Name + Resources.ObjectTemplateExt;
            return _fileName;
        }
        // The extension is appended unless the name already ends with it, ignoring case. Relative
        // names are then joined to the initial template directory, so 'Logo' becomes that
        // directory joined with 'Logo' plus the extension.
        set
        {
            if (0 != String.Compare(Resources.ObjectTemplateExt, Path.GetExtension(value), StringComparison.OrdinalIgnoreCase))
                value += Resources.ObjectTemplateExt;

            if (!Path.IsPathRooted(value))
                value = Path.Combine(Config.Instance.InitialTemplateDirectory, value);

            _fileName = value;
        }
    }

    public String TemplateFileFilter
    {
        get
        {
            return Resources.ObjectTemplateFiles + Resources.AllFilesFilter;
        }
    }

    public String ExportTemplateTitle
    {
        get
        {
            return Resources.ExportTemplateTitle;
        }
    }

    public Boolean Encrypted
    {
        get;
        set;
    }

    public String CertificateFile
    {
        get;
        set;
    }

    public String CertificateFileFilter
    {
        get
        {
            return Resources.CertificateFileFilter + Resources.AllFilesFilter;
        }
    }

    public String CertificateTitle
    {
        get
        {
            return Resources.OpenCertificateTitle;
        }
    }

    public String CertificatePath
    {
        get
        {
            return Config.Instance.InitialCertificateDirectory;
        }
        set
        {
            Config.Instance.InitialCertificateDirectory = value;
        }
    }
}
}
