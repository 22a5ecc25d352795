/*
 * Lets the user choose the template's target file and, for designs with a script, whether to
 * encrypt it with a certificate file and which oldest engine version it must support. Every edit
 * calls UpdateUI, which runs the file and certificate checks silently and turns the Next button on
 * or off. OnWizardNext runs the same checks in commit mode, which can ask before overwriting a
 * file and writes the results into the shared wizard object. CheckSertificate also builds or
 * updates wizard.ScriptInfo, so the chosen certificate and engine version reach the later pages.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using DrasaNor;
using ExtendedInterface.Windows.Forms;
using PritaRo;

namespace TitleEditorCS.ExportTemplateWizard
{
	public class ExportTemplateFirstPage : InteriorWizardPage
	{
		/// <summary>
		/// Set in OnSetActive; the handlers and checks use it and assume the page has been
		/// activated first.
		/// </summary>
		protected ExportTemplateWizard wizard;
		/// <summary>
		/// Starts at the engine assembly version and is replaced from wizard.ScriptInfo on
		/// activation or by the spinners. Next stays disabled while it is above engineVersion.
		/// </summary>
		protected Version compatibleEngineVersion;
		protected readonly Version engineVersion;
		protected readonly int minorEngineVersionMax;
		/// <summary>
		/// True once overwriting an existing target file is accepted, so CheckFileName stops
		/// asking. A new file name or a fresh activation clears it.
		/// </summary>
		protected bool _fileExistNoQwestion;
		/// <summary>
		/// Re-entry guard: setting control values inside UpdateUI fires events that would call
		/// UpdateUI again.
		/// </summary>
		private bool fromUpdateUI;

		private System.ComponentModel.IContainer components;
		private TextBox tbFileName;
		private Button btBrowseFileName;
		private GroupBox groupBox1;
		private GroupBox groupBoxCertificate;
		private CheckBox cbEncrypted;
		private TextBox tbCertificateFile;
		private Button btBrowseCertificate;
		private SaveFileDialog saveFileDialog1;
		private OpenFileDialog openFileDialog1;
		private CheckBox cbSaveScriptProperty;
		private Label label2;
		private GroupBox groupBoxVersion;
		private TextBox tbVersionSubBuild;
		private Label label3;
		private TextBox tbVersionBuild;
		private Label label1;
		private Button bResetVersion;
		private ErrorProvider errorProvider1;
		private TextBox tbCurrentVersion;
		private NumericUpDown udVersionMinor;
		private NumericUpDown udVersionMajor;

		public ExportTemplateFirstPage()
		{
			// Cloned so that the two fields never share one Version instance.
			compatibleEngineVersion = (Version)typeof(TitleProjectBase).Assembly.GetName().Version.Clone();
			engineVersion = (Version)typeof(TitleProjectBase).Assembly.GetName().Version.Clone();
			minorEngineVersionMax = typeof(TitleProjectBase).Assembly.GetName().Version.Minor;
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		protected override bool OnSetActive()
		{
			if (!base.OnSetActive())
				return false;
			wizard = Wizard as ExportTemplateWizard;
			if (wizard == null)
				return false;
			// Re-entering the page asks again about overwriting an existing file.
			_fileExistNoQwestion = false;
			// Coming back to the page restores the engine version chosen earlier, not the assembly
			// default.
			if (wizard.ScriptInfo != null)
				compatibleEngineVersion = new Version(wizard.ScriptInfo.ScriptCert.EngineVersion);
			tbCurrentVersion.Text = string.Format(Properties.Resources.CurrentEngineVersion, engineVersion.ToString());
			UpdateUI(true);
			return true;
		}

		/// <summary>
		/// Returns the name of the next page, or null to stay on this page. The checks run with
		/// next=true, so they can prompt and they store the results in the wizard.
		/// </summary>
		protected override string OnWizardNext()
		{
			// &= evaluates every check even after one fails, so all error icons are shown at once.
			bool ok = CheckSertificate(true);
			ok &= CheckFileName(true);
			ok &= compatibleEngineVersion <= engineVersion;

			// Scripts that are present and not yet encrypted go to an info page chosen by the
			// encryption flag. All other cases jump straight to the finish page.
			if (ok) //continue, we do not need other pages for non script pages
				if (wizard.TitleObject.ScriptPresent && (!wizard.TitleObject.ScriptPresent || !wizard.TitleObject.IsEncryptedScript))
					return wizard.Encrypted ? "ExportTemplateInfoPage" : "ExportTemplateInfoUser";
				else
					return "ExportTemplateFinishPage";
			else
				return null;
		}

		/// <summary>
		/// With next=false it is a silent check: an existing, unconfirmed file shows an error icon
		/// but still returns true. With next=true the user is asked, and answering No blocks the
		/// move.
		/// </summary>
		private bool CheckFileName(bool next) // true if filename is valid and can be override if needed
		{
			try
			{
				// Also rejects a name that is only an extension, such as "C:\out\.tpl", whose name
				// without extension is empty.
				if (string.IsNullOrEmpty(tbFileName.Text) || string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(tbFileName.Text)))
				{
					errorProvider1.SetError(tbFileName, Properties.Resources.FileNameIsEmpty);
					return false;
				}
				// Thrown so that this case and invalid-path exceptions from Path all report
				// through the single catch below.
				if (!Directory.Exists(Path.GetDirectoryName(tbFileName.Text)))
					throw new DirectoryNotFoundException();

				if (File.Exists(tbFileName.Text) && !_fileExistNoQwestion)
				{
					DialogResult res = DialogResult.No;
					if (next)
						res = MessageBox.Show(string.Format(Properties.Resources.OverrideWarning, tbFileName.Text), Properties.Resources.ExportTemplateCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					//if user need new name then return false - need to enter new name in text box
					if (res != System.Windows.Forms.DialogResult.Yes)
					{
						errorProvider1.SetError(tbFileName, string.Format(Properties.Resources.FileExist, tbFileName.Text));
						// For example, on Next with the prompt answered No it returns false. In a
						// silent check the result stays true.
						return !next; //on next page this is error
					}
				}
			}
			catch (Exception ex)
			{
				errorProvider1.SetError(tbFileName, ex.Message);
				return false;
			}

			errorProvider1.SetError(tbFileName, null);
			// The file name is committed to the wizard only on Next.
			if (next)
				wizard.FileName = tbFileName.Text;
			_fileExistNoQwestion = true;
			return true;
		}

		/// <summary>
		/// Runs on every UpdateUI, so a checked encryption box re-reads and re-parses the
		/// certificate file after each edit. On success it leaves wizard.FullCertificate and
		/// wizard.ScriptInfo in line with the controls.
		/// </summary>
		private bool CheckSertificate(bool next)
		{
			errorProvider1.SetError(tbCertificateFile, null);
			try
			{
				if (wizard.TitleObject.ScriptPresent)
				{
					// A script that is already encrypted uses no certificate file.
					if (wizard.TitleObject.IsEncryptedScript)
						wizard.FullCertificate = null;
					else
					{
						// Kept so that swapping certificates can be detected further down.
						RenroNorFullCert cert = wizard.FullCertificate;
						bool certChanged;

						if (cbEncrypted.Checked)
						{
							// Cleared first, so a failed read or parse leaves no certificate
							// behind.
							wizard.FullCertificate = null;
							wizard.CertificateFile = tbCertificateFile.Text;
							if (string.IsNullOrEmpty(wizard.CertificateFile))
							{
								errorProvider1.SetError(tbCertificateFile, Properties.Resources.FileNameIsEmpty);
								return false;
							}
							RSAKey pubKey = RSAKey.CreateSLRootKey();
							using (TextReader rd = new StreamReader(wizard.CertificateFile))
							{
								wizard.FullCertificate = new RenroNorFullCert(rd.ReadToEnd(), pubKey);
								rd.Close();
							}

							// An incomplete certificate is thrown as an XML error, so the catch
							// reports it like a malformed file.
							if ((wizard.FullCertificate.Cert == null) || (wizard.FullCertificate.FullKey == null) || string.IsNullOrEmpty(wizard.FullCertificate.RootName))
								throw new XmlException();
						}
						else
							wizard.FullCertificate = null;
						certChanged = cert != wizard.FullCertificate;

						if (wizard.ScriptInfo == null)
						{
							SLTitleScriptCert scriptCert = null;
							if (wizard.TitleObject.ScriptCodeInfo.ScriptCert != null)
								scriptCert = wizard.TitleObject.ScriptCodeInfo.ScriptCert.Copy(compatibleEngineVersion.ToString());
							else
							{
								scriptCert = Config.Instance.ScriptInfo.Copy(compatibleEngineVersion.ToString());
								scriptCert.Version = "1.0.0.0";
							}
							if (string.IsNullOrEmpty(scriptCert.ScriptName))
								scriptCert.ScriptName = wizard.TitleObject.Name;
							// Uses the loaded certificate when encrypting, otherwise a copy of the
							// title's own certificate.
							wizard.ScriptInfo = new PritaRo.Scripting.ScriptCodeInfo(wizard.FullCertificate != null ? wizard.FullCertificate.Cert : wizard.TitleObject.ScriptCodeInfo.Cert.Copy(), scriptCert);
						}
						else
						{
							// Later passes replace the certificate only when it changed, but
							// always restamp the engine version.
							if (certChanged)
								wizard.ScriptInfo.Cert = wizard.FullCertificate != null ? wizard.FullCertificate.Cert : wizard.TitleObject.ScriptCodeInfo.Cert.Copy();
							wizard.ScriptInfo.ScriptCert.EngineVersion = compatibleEngineVersion.ToString();
						}
					}
				}
			}
			catch (Exception ex)
			{
				wizard.FullCertificate = null;
				errorProvider1.SetError(tbCertificateFile, ex.Message);
				return false;
			}
			// The encryption choice reaches the wizard only on Next.
			if (next)
				wizard.Encrypted = cbEncrypted.Checked;
			return true;
		}

		/// <summary>
		/// Starts in the current file's folder when its path is rooted, otherwise in the last
		/// folder the wizard used.
		/// </summary>
		private void btBrowseFileName_Click(object sender, EventArgs e)
		{
			if (Path.IsPathRooted(tbFileName.Text))
				saveFileDialog1.InitialDirectory = Path.GetDirectoryName(tbFileName.Text);
			else
				saveFileDialog1.InitialDirectory = wizard.FilePath;
			saveFileDialog1.FileName = tbFileName.Text;
			saveFileDialog1.Filter = wizard.TemplateFileFilter;
			saveFileDialog1.Title = wizard.ExportTemplateTitle;
			if (System.Windows.Forms.DialogResult.OK == saveFileDialog1.ShowDialog())
			{
				wizard.FilePath = Path.GetDirectoryName(saveFileDialog1.FileName);
				tbFileName.Text = saveFileDialog1.FileName;
				// Must follow the Text assignment, because TextChanged clears this flag. Choosing
				// a file in the dialog counts as consent to overwrite it.
				_fileExistNoQwestion = true; //this wil be true if after the dialog the next button will be pushed, if this set true then no question on next page
				errorProvider1.SetError(tbFileName, null);
			}
			UpdateUI(false);
		}

		private void btBrowseCertificate_Click(object sender, EventArgs e)
		{
			openFileDialog1.InitialDirectory = wizard.CertificatePath;
			openFileDialog1.FileName = tbCertificateFile.Text;
			openFileDialog1.Filter = wizard.CertificateFileFilter;
			openFileDialog1.Title = wizard.CertificateTitle;
			if (System.Windows.Forms.DialogResult.OK == openFileDialog1.ShowDialog())
			{
				wizard.CertificatePath = Path.GetDirectoryName(openFileDialog1.FileName);
				tbCertificateFile.Text = openFileDialog1.FileName;
				errorProvider1.SetError(tbCertificateFile, null);
			}
			UpdateUI(false);
		}

		/// <summary>
		/// The certificate controls are usable only while encryption is checked.
		/// </summary>
		private void cbEncrypted_CheckedChanged(object sender, EventArgs e)
		{
			tbCertificateFile.Enabled = cbEncrypted.Checked;
			btBrowseCertificate.Enabled = cbEncrypted.Checked;
			UpdateUI(false);
		}

		/// <summary>
		/// activate=true loads the controls from the wizard and hides the script controls when
		/// there is no script. Every call then runs silent validation and sets the Next button.
		/// </summary>
		private void UpdateUI(bool activate)
		{
			if (fromUpdateUI)
				return;
			fromUpdateUI = true;
			try
			{
				if (activate)
				{
					// Setting tbFileName.Text fires TextChanged, which clears the flag, so the
					// flag is saved and restored around it.
					bool state = _fileExistNoQwestion; //keep existing
					// For example, FilePath "C:\T" and FileName "a.tpl" give "C:\T\a.tpl".
					tbFileName.Text = Path.IsPathRooted(wizard.FileName) ? wizard.FileName : Path.Combine(wizard.FilePath, wizard.FileName);
					_fileExistNoQwestion = state;

					if (wizard.TitleObject.ScriptPresent)
					{
						cbSaveScriptProperty.Checked = wizard.SaveScriptProperty;
						tbCertificateFile.Text = wizard.CertificateFile;
						// The spinner handlers return early here because fromUpdateUI is set.
						UpdateVersionText();
						if (wizard.TitleObject.IsEncryptedScript)
						{
							// An encrypted script must stay encrypted, so the choice is locked.
							cbEncrypted.Checked = wizard.Encrypted = true;
							cbEncrypted.Enabled = false;
							groupBoxCertificate.Enabled = false; //no Certificate files for encrypted scripts
							tbCertificateFile.Enabled = false;
							btBrowseCertificate.Enabled = false;
						}
						else
						{
							cbEncrypted.Checked = wizard.Encrypted;
							tbCertificateFile.Enabled = wizard.Encrypted;
							btBrowseCertificate.Enabled = wizard.Encrypted;
						}
					}
					else
					{
						wizard.Encrypted = false; //if script not present then has no meaning, must be false
						tbCertificateFile.Text = string.Empty;
						groupBoxCertificate.Hide();
						tbCertificateFile.Hide();
						btBrowseCertificate.Hide();
						cbEncrypted.Hide();
						cbSaveScriptProperty.Hide();
						groupBoxVersion.Hide();
						tbVersionSubBuild.Hide();
						tbVersionBuild.Hide();
						udVersionMajor.Hide();
						udVersionMinor.Hide();
						label1.Hide();
						label2.Hide();
						label3.Hide();
						bResetVersion.Hide();
					}
				}

				// &= keeps every check running so that each control shows its own error icon.
				bool canNext = CheckFileName(false);
				canNext &= CheckSertificate(false);
				canNext &= compatibleEngineVersion <= engineVersion;
				Wizard.SetWizardButtons(canNext ? WizardButton.Next : WizardButton.None);
			}
			finally
			{
				fromUpdateUI = false;
			}
		}

		private void cbSaveScriptProperty_CheckedChanged(object sender, EventArgs e)
		{
			wizard.SaveScriptProperty = cbSaveScriptProperty.Checked;
			UpdateUI(false);
		}

		private void udVersionMinor_ValueChanged(object sender, EventArgs e)
		{
			// Skips changes that UpdateVersionText makes while UpdateUI runs.
			if (fromUpdateUI) return;

			if (CheckVersion() > 0) UpdateUI(false);
		}

		private void udVersionMajor_ValueChanged(object sender, EventArgs e)
		{
			if (fromUpdateUI) return;

			if (CheckVersion() > 0) UpdateUI(false);
		}

		private int CheckVersion()
		{
			if (udVersionMinor.Value != compatibleEngineVersion.Minor || udVersionMajor.Value != compatibleEngineVersion.Major)
				compatibleEngineVersion = new Version((int)udVersionMajor.Value, (int)udVersionMinor.Value, 0, 0);

			UpdateVersionText();

			return 1;
		}

		/// <summary>
		/// Makes the compatible version equal to the running engine version, which re-enables Next
		/// when only the version blocked it.
		/// </summary>
		private void bResetVersion_Click(object sender, EventArgs e)
		{
			//reset to default referenced file version in project
			compatibleEngineVersion = engineVersion;

			// Guarded so that spinner range changes do not rebuild the version from old values.
			fromUpdateUI = true;
			try
			{
				UpdateVersionText();
			}
			finally
			{
				fromUpdateUI = false;
			}

			UpdateUI(false);
		}

		/// <summary>
		/// Highest minor version allowed for a major version: 6 for major 4, the engine's own minor
		/// for the engine's major (for example 2 for engine 5.2), and 10 for any other major.
		/// </summary>
		private int GetCompatibleMinorVersionLimit(int reqwestedMajorVersion)
		{
			switch (reqwestedMajorVersion)
			{
				case 4:
					return 6;
				default:
					if (reqwestedMajorVersion == engineVersion.Major)
						return engineVersion.Minor; //current assembly version
					return 10;
			}
		}

		/// <summary>
		/// The Minimum and Maximum values are set before Value, because NumericUpDown rejects a
		/// Value outside its range. The minor limit is recomputed from the compatible major each
		/// time.
		/// </summary>
		private void UpdateVersionText()
		{
			tbVersionSubBuild.Text = compatibleEngineVersion.Revision.ToString();
			tbVersionBuild.Text = compatibleEngineVersion.Build.ToString();

			udVersionMajor.Minimum = 4;
			udVersionMajor.Maximum = engineVersion.Major;
			// When only one major version is allowed, the spinner is made read-only.
			udVersionMajor.ReadOnly = (int)udVersionMajor.Maximum == (int)udVersionMajor.Minimum; //if only one version then no need to provide the selection

			udVersionMinor.Minimum = 0;
			udVersionMinor.Maximum = GetCompatibleMinorVersionLimit(compatibleEngineVersion.Major);

			udVersionMajor.Value = compatibleEngineVersion.Major;
			udVersionMinor.Value = compatibleEngineVersion.Minor;
		}

		private void tbFileName_Validated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs the checks again when focus leaves the box.
		/// </summary>
		private void tbFileName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			UpdateUI(false);
		}

		private void tbCertificateFile_Validated(object sender, EventArgs e)
		{
		}

		private void tbCertificateFile_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			UpdateUI(false);
		}

		private void tbFileName_TextChanged(object sender, EventArgs e)
		{
			// A different name cancels any overwrite consent given earlier.
			_fileExistNoQwestion = false;
			UpdateUI(false);
		}

		private void tbCertificateFile_TextChanged(object sender, EventArgs e)
		{
			UpdateUI(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Reads the "&lt;name&gt;.Error", "&lt;name&gt;.IconAlignment" and
		/// "&lt;name&gt;.IconPadding" resources for one control, such as "tbFileName.Error".
		/// </summary>
		private void ApplyErrorResources(System.ComponentModel.ComponentResourceManager resources, Control control, string name)
		{
			errorProvider1.SetError(control, resources.GetString(name + ".Error"));
			errorProvider1.SetIconAlignment(control, (ErrorIconAlignment)resources.GetObject(name + ".IconAlignment"));
			errorProvider1.SetIconPadding(control, (int)resources.GetObject(name + ".IconPadding"));
		}

		/// <summary>
		/// Builds the controls from resources, wires every handler above and sets the spinners'
		/// starting values, which OnSetActive later overwrites.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportTemplateFirstPage));
			tbFileName = new TextBox();
			btBrowseFileName = new Button();
			groupBox1 = new GroupBox();
			groupBoxCertificate = new GroupBox();
			btBrowseCertificate = new Button();
			tbCertificateFile = new TextBox();
			cbEncrypted = new CheckBox();
			saveFileDialog1 = new SaveFileDialog();
			openFileDialog1 = new OpenFileDialog();
			cbSaveScriptProperty = new CheckBox();
			label2 = new Label();
			groupBoxVersion = new GroupBox();
			tbCurrentVersion = new TextBox();
			bResetVersion = new Button();
			tbVersionSubBuild = new TextBox();
			label3 = new Label();
			label1 = new Label();
			udVersionMajor = new NumericUpDown();
			udVersionMinor = new NumericUpDown();
			tbVersionBuild = new TextBox();
			errorProvider1 = new ErrorProvider(components);
			m_headerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)m_headerPicture).BeginInit();
			groupBox1.SuspendLayout();
			groupBoxCertificate.SuspendLayout();
			groupBoxVersion.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)udVersionMajor).BeginInit();
			((System.ComponentModel.ISupportInitialize)udVersionMinor).BeginInit();
			((System.ComponentModel.ISupportInitialize)errorProvider1).BeginInit();
			SuspendLayout();
			// 
			// m_subtitleLabel
			// 
			resources.ApplyResources(m_subtitleLabel, "m_subtitleLabel");
			ApplyErrorResources(resources, m_subtitleLabel, "m_subtitleLabel");
			// 
			// m_headerPanel
			// 
			resources.ApplyResources(m_headerPanel, "m_headerPanel");
			m_headerPanel.BackgroundImage = Properties.Resources.WizardGradient;
			ApplyErrorResources(resources, m_headerPanel, "m_headerPanel");
			// 
			// m_headerPicture
			// 
			resources.ApplyResources(m_headerPicture, "m_headerPicture");
			ApplyErrorResources(resources, m_headerPicture, "m_headerPicture");
			// 
			// m_titleLabel
			// 
			resources.ApplyResources(m_titleLabel, "m_titleLabel");
			ApplyErrorResources(resources, m_titleLabel, "m_titleLabel");
			// 
			// m_headerSeparator
			// 
			resources.ApplyResources(m_headerSeparator, "m_headerSeparator");
			ApplyErrorResources(resources, m_headerSeparator, "m_headerSeparator");
			// 
			// tbFileName
			// 
			resources.ApplyResources(tbFileName, "tbFileName");
			ApplyErrorResources(resources, tbFileName, "tbFileName");
			tbFileName.Name = "tbFileName";
			tbFileName.TextChanged += new EventHandler(tbFileName_TextChanged);
			tbFileName.Validating += new System.ComponentModel.CancelEventHandler(tbFileName_Validating);
			tbFileName.Validated += new EventHandler(tbFileName_Validated);
			// 
			// btBrowseFileName
			// 
			resources.ApplyResources(btBrowseFileName, "btBrowseFileName");
			ApplyErrorResources(resources, btBrowseFileName, "btBrowseFileName");
			btBrowseFileName.Name = "btBrowseFileName";
			btBrowseFileName.UseVisualStyleBackColor = true;
			btBrowseFileName.Click += new EventHandler(btBrowseFileName_Click);
			// 
			// groupBox1
			// 
			resources.ApplyResources(groupBox1, "groupBox1");
			groupBox1.Controls.Add(tbFileName);
			groupBox1.Controls.Add(btBrowseFileName);
			ApplyErrorResources(resources, groupBox1, "groupBox1");
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// 
			// groupBoxCertificate
			// 
			resources.ApplyResources(groupBoxCertificate, "groupBoxCertificate");
			groupBoxCertificate.Controls.Add(btBrowseCertificate);
			groupBoxCertificate.Controls.Add(tbCertificateFile);
			groupBoxCertificate.Controls.Add(cbEncrypted);
			ApplyErrorResources(resources, groupBoxCertificate, "groupBoxCertificate");
			groupBoxCertificate.Name = "groupBoxCertificate";
			groupBoxCertificate.TabStop = false;
			// 
			// btBrowseCertificate
			// 
			resources.ApplyResources(btBrowseCertificate, "btBrowseCertificate");
			ApplyErrorResources(resources, btBrowseCertificate, "btBrowseCertificate");
			btBrowseCertificate.Name = "btBrowseCertificate";
			btBrowseCertificate.UseVisualStyleBackColor = true;
			btBrowseCertificate.Click += new EventHandler(btBrowseCertificate_Click);
			// 
			// tbCertificateFile
			// 
			resources.ApplyResources(tbCertificateFile, "tbCertificateFile");
			ApplyErrorResources(resources, tbCertificateFile, "tbCertificateFile");
			tbCertificateFile.Name = "tbCertificateFile";
			tbCertificateFile.TextChanged += new EventHandler(tbCertificateFile_TextChanged);
			tbCertificateFile.Validating += new System.ComponentModel.CancelEventHandler(tbCertificateFile_Validating);
			tbCertificateFile.Validated += new EventHandler(tbCertificateFile_Validated);
			// 
			// cbEncrypted
			// 
			resources.ApplyResources(cbEncrypted, "cbEncrypted");
			ApplyErrorResources(resources, cbEncrypted, "cbEncrypted");
			cbEncrypted.Name = "cbEncrypted";
			cbEncrypted.UseVisualStyleBackColor = true;
			cbEncrypted.CheckedChanged += new EventHandler(cbEncrypted_CheckedChanged);
			// 
			// saveFileDialog1
			// 
			resources.ApplyResources(saveFileDialog1, "saveFileDialog1");
			// 
			// openFileDialog1
			// 
			openFileDialog1.FileName = "openFileDialog1";
			resources.ApplyResources(openFileDialog1, "openFileDialog1");
			// 
			// cbSaveScriptProperty
			// 
			resources.ApplyResources(cbSaveScriptProperty, "cbSaveScriptProperty");
			ApplyErrorResources(resources, cbSaveScriptProperty, "cbSaveScriptProperty");
			cbSaveScriptProperty.Name = "cbSaveScriptProperty";
			cbSaveScriptProperty.UseVisualStyleBackColor = true;
			cbSaveScriptProperty.CheckedChanged += new EventHandler(cbSaveScriptProperty_CheckedChanged);
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			ApplyErrorResources(resources, label2, "label2");
			label2.Name = "label2";
			// 
			// groupBoxVersion
			// 
			resources.ApplyResources(groupBoxVersion, "groupBoxVersion");
			groupBoxVersion.Controls.Add(tbCurrentVersion);
			groupBoxVersion.Controls.Add(bResetVersion);
			groupBoxVersion.Controls.Add(tbVersionSubBuild);
			groupBoxVersion.Controls.Add(label3);
			groupBoxVersion.Controls.Add(label1);
			groupBoxVersion.Controls.Add(label2);
			groupBoxVersion.Controls.Add(udVersionMajor);
			groupBoxVersion.Controls.Add(udVersionMinor);
			groupBoxVersion.Controls.Add(tbVersionBuild);
			ApplyErrorResources(resources, groupBoxVersion, "groupBoxVersion");
			groupBoxVersion.Name = "groupBoxVersion";
			groupBoxVersion.TabStop = false;
			// 
			// tbCurrentVersion
			// 
			resources.ApplyResources(tbCurrentVersion, "tbCurrentVersion");
			tbCurrentVersion.BorderStyle = BorderStyle.None;
			ApplyErrorResources(resources, tbCurrentVersion, "tbCurrentVersion");
			tbCurrentVersion.Name = "tbCurrentVersion";
			tbCurrentVersion.ReadOnly = true;
			// 
			// bResetVersion
			// 
			resources.ApplyResources(bResetVersion, "bResetVersion");
			ApplyErrorResources(resources, bResetVersion, "bResetVersion");
			bResetVersion.Name = "bResetVersion";
			bResetVersion.UseVisualStyleBackColor = true;
			bResetVersion.Click += new EventHandler(bResetVersion_Click);
			// 
			// tbVersionSubBuild
			// 
			resources.ApplyResources(tbVersionSubBuild, "tbVersionSubBuild");
			ApplyErrorResources(resources, tbVersionSubBuild, "tbVersionSubBuild");
			tbVersionSubBuild.Name = "tbVersionSubBuild";
			tbVersionSubBuild.ReadOnly = true;
			// 
			// label3
			// 
			resources.ApplyResources(label3, "label3");
			ApplyErrorResources(resources, label3, "label3");
			label3.Name = "label3";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			ApplyErrorResources(resources, label1, "label1");
			label1.Name = "label1";
			// 
			// udVersionMajor
			// 
			resources.ApplyResources(udVersionMajor, "udVersionMajor");
			ApplyErrorResources(resources, udVersionMajor, "udVersionMajor");
			udVersionMajor.Name = "udVersionMajor";
			udVersionMajor.Value = new decimal(new int[] { 4, 0, 0, 0 });
			udVersionMajor.ValueChanged += new EventHandler(udVersionMajor_ValueChanged);
			// 
			// udVersionMinor
			// 
			resources.ApplyResources(udVersionMinor, "udVersionMinor");
			ApplyErrorResources(resources, udVersionMinor, "udVersionMinor");
			udVersionMinor.Name = "udVersionMinor";
			udVersionMinor.Value = new decimal(new int[] { 5, 0, 0, 0 });
			udVersionMinor.ValueChanged += new EventHandler(udVersionMinor_ValueChanged);
			// 
			// tbVersionBuild
			// 
			resources.ApplyResources(tbVersionBuild, "tbVersionBuild");
			ApplyErrorResources(resources, tbVersionBuild, "tbVersionBuild");
			tbVersionBuild.Name = "tbVersionBuild";
			tbVersionBuild.ReadOnly = true;
			// 
			// errorProvider1
			// 
			errorProvider1.ContainerControl = this;
			resources.ApplyResources(errorProvider1, "errorProvider1");
			// 
			// ExportTemplateFirstPage
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(groupBoxVersion);
			Controls.Add(cbSaveScriptProperty);
			Controls.Add(groupBox1);
			Controls.Add(groupBoxCertificate);
			ApplyErrorResources(resources, this, "$this");
			Name = "ExportTemplateFirstPage";
			Controls.SetChildIndex(groupBoxCertificate, 0);
			Controls.SetChildIndex(groupBox1, 0);
			Controls.SetChildIndex(m_headerPanel, 0);
			Controls.SetChildIndex(m_headerSeparator, 0);
			Controls.SetChildIndex(cbSaveScriptProperty, 0);
			Controls.SetChildIndex(groupBoxVersion, 0);
			m_headerPanel.ResumeLayout(false);
			m_headerPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)m_headerPicture).EndInit();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			groupBoxCertificate.ResumeLayout(false);
			groupBoxCertificate.PerformLayout();
			groupBoxVersion.ResumeLayout(false);
			groupBoxVersion.PerformLayout();
			((System.ComponentModel.ISupportInitialize)udVersionMajor).EndInit();
			((System.ComponentModel.ISupportInitialize)udVersionMinor).EndInit();
			((System.ComponentModel.ISupportInitialize)errorProvider1).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
