using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BelleVio
{
    public partial class About : Form
    {
        /// <summary>
        /// One row of the installed-products list: a display name plus an optional 16×16 icon,
        /// which may stay null.
        /// </summary>
        class Setup
        {
            public string ProductSetup { get; set; }
            public Icon ProductIcon { get; set; }
        }

        /// <summary>
        /// Key under HKLM whose values can override the link texts and targets, and which supply
        /// the fallback setup title, version and icon path.
        /// </summary>
        const string strFTSetup_ParamsKey = @"SOFTWARE\PrivaDor-NSK\ForwardTSoftware\FTSetup_Params";
        const string defCopyright = "(c) 2010 PrivaDor-Nsk. All rights reserved.";
        const string defProductSetup = "ForwardT Software.";
        const string strSetup_TitleValue = "Setup_Title";
        const string strSetup_VersionValue = "Setup_Version";
        const string strSetup_ProductIconValue = "Setup_ProductIcon";
        /// <summary>
        /// Standard Windows key that lists installed programs; each entry of productSetupList is
        /// looked up as a subkey here.
        /// </summary>
        const string strUninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        const string strCommonIconKey = @"SOFTWARE\PrivaDor-NSK\SLCommon";
        const string strProductDisplayNameValue = "DisplayName";
        const string strProductDisplayIconValue = "DisplayIcon";
        /// <summary>
        /// Uninstall subkey names probed by GetSetups; rows appear in this array's order, and names
        /// that are absent from the registry are skipped.
        /// </summary>
        readonly string[] productSetupList = new string[]
        {
            "ForwardT Plugins_is1",
            "ForwardOffice_is1",
            "ForwardTSClient_is1",
            "ForwardTTitle_is1",
            "ImageUpdater_is1",
            "IPOutOption_is1",
            "MPEGIndexer_is1",
            "ForwardT Software_is1",
            "ForwardTxLite_is1",
            "ForwardTS_is1",
            "ReplayMachineSoftware_is1",
            "FD300Drivers_is1",
            "ForwardReferee_is1",
            "SLMultiView_is1",
            "BelnoTia_VFW_SoftwareCodecs_is1",
            "BelnoTia_VFW_SoftwareCodecsPRO_is1",
            "DVM8xSoftware_is1",
            "SLMPEGCommutator_is1"
        };
        const string strSetup_WebLinkValue = "Setup_WebLink";
        const string defSetup_WebLink = @"www.vendor.example/rus/forward/index.html";
        const string strSetup_WebNameValue = "Setup_WebName";
        const string defSetup_WebName = @"www.vendor.example";
        const string strSetup_TechSupportLinkValue = "Setup_TechSupportLink";
        const string defSetup_TechSupportLink = "forward@vendor.example";
        const string strSetup_TechSupportNameValue = "Setup_TechSupportName";
        const string defSetup_TechSupportName = "forward@vendor.example";

        /// <summary>
        /// Both registration keys are read by FillFields in this order, so lines from the first key
        /// come first in License and ProductsList.
        /// </summary>
        const string strFD200RegistrationKey = @"SOFTWARE\Brivatro Vision\SLTM\FD200Registration";
        const string strFTSRegistrationKey = @"SOFTWARE\PrivaDor-NSK\FTS\Registration";
        const string strRegistrationLicenseValue = "Name";
        const string strRegistrationKeysValue = "Keys";
        /// <summary>
        /// Suffixes appended to each value name found under the "Keys" subkey, forming value names
        /// such as "&lt;name&gt;. Product" that are read from the registration key itself.
        /// </summary>
        const string strRegistrationSubKeysProduct = ". Product";
        const string strRegistrationSubKeysSerials = ". Serials";
        const string strRegistrationSubKeysExpirationDate = ". Expiration date (y/m/d)";

        /// <summary>
        /// Set by the constructors from Assembly.GetCallingAssembly, so the attributes and icon
        /// come from the caller's assembly rather than from this one.
        /// </summary>
        Assembly callingAssembly;
        /// <summary>
        /// Filled once during construction by GetSetups and turned into label rows in About_Load.
        /// </summary>
        List<Setup> SetupsList = new List<Setup>();

        #region Properties

        /// <summary>
        /// Get or set program name
        /// </summary>
        public string ProgramName { get; set; }

        /// <summary>
        /// Holds the text already wrapped by SplitString, so the getter returns the text with line
        /// breaks inserted.
        /// </summary>
        string _programDescription = string.Empty;
        /// <summary>
        /// Get or set program description
        /// </summary>
        public string ProgramDescription
        {
            get
            {
                return _programDescription;
            }
            set
            {
                // Wraps every assigned value, including the one FillFields takes from the assembly
                // attribute, at the first '.' or ' ' found at or after 35 characters.
                _programDescription = SplitString(value, 35);
            }
        }

        string _programCopyright = string.Empty;
        /// <summary>
        /// Get or set program copyright
        /// </summary>
        public string ProgramCopyright
        {
            get
            {
                return _programCopyright;
            }
            set
            {
                _programCopyright = SplitString(value, 30);
            }
        }

        /// <summary>
        /// Get or set program version
        /// </summary>
        public string ProgramVersion { get; set; }

        /// <summary>
        /// Get or set program icon
        /// </summary>
        public Icon ProgramIcon { get; set; }

        /// <summary>
        /// Get or set visible set of product setups
        /// </summary>
        public bool ShowProduct { get; set; }

        /// <summary>
        /// Get or set license
        /// </summary>
        string License { get; set; }

        /// <summary>
        /// Get or set registered products
        /// </summary>
        string ProductsList { get; set; }

        /// <summary>
        /// Link display text and target; FillFields sets the built-in defaults first and then tries
        /// to replace them from the registry.
        /// </summary>
        string ProductWebLink { get; set; }
        string ProductWebName { get; set; }
        string ProductMailLink { get; set; }
        string ProductMailName { get; set; }
        #endregion

        /// <summary>
        /// Inserts '\n' after the first '.' or ' ' found at least minLineLength characters past the
        /// start of each line, keeping the separator at the line end. Example with 5 and "Alpha beta
        /// gamma.": the search from index 5 finds the space, giving "Alpha \n"; the search from 11
        /// finds '.' at 16, giving "beta gamma.\n"; then 17 + 5 ≥ 17 appends the empty tail. Null
        /// or empty input returns an empty string.
        /// </summary>
        private string SplitString(string value, int minLineLength)
        {
            int lineStart = 0;
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            char[] splitChars = new char[] { '.', ' ' };
            while (true)
            {
                // Fewer than minLineLength characters remain, so the rest is appended unbroken and
                // the loop ends.
                if (lineStart + minLineLength >= value.Length)
                {
                    sb.Append(value.Substring(lineStart));
                    break;
                }
                int lineEnd = value.IndexOfAny(splitChars, lineStart + minLineLength);
                // No separator after the minimum length, so the remainder stays on one line even
                // if it is long.
                if (lineEnd == -1)
                {
                    sb.Append(value.Substring(lineStart));
                    break;
                }
                // Moves past the separator so that it ends the current line and the next line
                // starts after it.
                lineEnd++;
                sb.AppendFormat("{0}\n", value.Substring(lineStart, lineEnd - lineStart));
                lineStart = lineEnd;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="About"/>
        /// </summary>
        public About()
        {
            InitializeComponent();
            ShowProduct = false;
            // Must be read here in the constructor: GetCallingAssembly reports the assembly whose
            // code invoked this constructor.
            callingAssembly = Assembly.GetCallingAssembly();
            // Runs after InitializeComponent because FillFields sizes the loaded icon from
            // appIcon's width and height.
            FillFields();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="About"/>
        /// </summary>
        public About(bool showProduct)
        {
            InitializeComponent();
            // Same sequence as the parameterless constructor; the flag only decides whether
            // About_Load shows the License and ProductsList rows.
            ShowProduct = showProduct;
            callingAssembly = Assembly.GetCallingAssembly();
            FillFields();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void bnOk_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void About_Load(object sender, EventArgs e)
        {
            // Turned on before any rows are added, so both panels grow with their contents;
            // ResizeDialog depends on flowLayoutPanel1's resulting height.
            flowLayoutPanel2.AutoSize = true;
            flowLayoutPanel1.AutoSize = true;

            // A missing icon leaves the picture box empty instead of failing.
            appIcon.Image = ProgramIcon == null ? null : ProgramIcon.ToBitmap();
            Text = string.Format(Properties.Resources.AboutStr, ProgramName);
            // The three-argument AddLabel with a null icon gives these rows a "●" bullet, and it
            // silently skips any text that is empty or null.
            AddLabel(flowLayoutPanel2, null, ProgramName);
            AddLabel(flowLayoutPanel2, null, string.Format(Properties.Resources.AboutVersion, ProgramVersion));
            if (!string.IsNullOrEmpty(ProgramDescription))
                AddLabel(flowLayoutPanel1, null, ProgramDescription);
            AddLabel(flowLayoutPanel1, null, ProgramCopyright);
            // License and ProductsList stay null when no registration data was found, and AddLabel
            // then skips them.
            if (ShowProduct)
            {
                AddLabel(flowLayoutPanel1, null, License);
                AddLabel(flowLayoutPanel1, null, ProductsList);
            }
            
            // The two-argument overload adds a bare label containing only a newline, as vertical
            // space before the setup list.
            AddLabel(flowLayoutPanel1, "\n");

            foreach (Setup setup in SetupsList)
            {
                AddLabel(flowLayoutPanel1, setup.ProductIcon, setup.ProductSetup);
            }
            linkLabelWeb.Text = ProductWebName;
            // Targets are kept in the first Link's LinkData and read back by the click handlers,
            // which add the scheme prefix.
            linkLabelWeb.Links[0].LinkData = ProductWebLink;
            linkLabelMail.Text = ProductMailName;
            linkLabelMail.Links[0].LinkData = ProductMailLink;
            // Must run last, after every row has been added, because it measures the grown
            // flowLayoutPanel1.
            ResizeDialog();
        }
        #region product set labels

        /// <summary>
        /// Add new <see cref="Label"/> to the <paramref name="flowPanelParent"/>
        /// </summary>
        /// <param name="flowPanelParent">parent <see cref="FlowLayoutPanel"/></param>
        /// <param name="icon">product icon</param>
        /// <param name="product">product title</param>
        void AddLabel(FlowLayoutPanel flowPanelParent, Icon icon, string product)
        {
            // Empty text drops the whole row, icon included, so optional fields need no checks at
            // the call site.
            if (string.IsNullOrEmpty(product))
                return;
            FlowLayoutPanel newPanel = new FlowLayoutPanel();
            newPanel.AutoSize = true;
            // Icon or bullet first, then the text, on one line inside a row panel that is stacked
            // into the top-down parent.
            newPanel.FlowDirection = FlowDirection.LeftToRight;
            AddIcon(newPanel, icon);
            AddLabel(newPanel, product);
            flowPanelParent.Controls.Add(newPanel);
        }

        /// <summary>
        /// Add new <see cref="Label"/> to the <paramref name="flowPanelParent"/>
        /// </summary>
        /// <param name="flowPanelParent">parent <see cref="FlowLayoutPanel"/></param>
        Label AddLabel(FlowLayoutPanel flowPanelParent, string text)
        {
            // Returns null without adding anything for empty text; AddIcon passes this return
            // value back as its own.
            if (string.IsNullOrEmpty(text))
                return null;
            Label lbl = new Label();
            lbl.BackColor = Color.Transparent;
            lbl.AutoSize = true;
            // The small margins keep rows in the top-down panels close together.
            lbl.Margin = new Padding(0, 3, 1, 5);
            lbl.Text = text;
            flowPanelParent.Controls.Add(lbl);
            return lbl;
        }

        /// <summary>
        /// Add new <see cref="PictureBox"/> to the <paramref name="flowPanelParent"/>
        /// </summary>
        /// <param name="flowPanelParent">parent <see cref="FlowLayoutPanel"/></param>
        /// <param name="icon">product icon</param>
        Control AddIcon(FlowLayoutPanel flowPanelParent, Icon icon)
        {
            // Without an icon a "●" text label stands in, so every row still starts with a marker.
            if (icon == null)
                return AddLabel(flowPanelParent, "●");

            PictureBox pict = new PictureBox();
            pict.BackColor = Color.Transparent;
            pict.AutoSize = false;
            // Fixed 18×18 box with the bitmap stretched over it, so icons of any size line up to
            // the same height.
            pict.Size = new Size(18,18);
            pict.Margin = new Padding(0);
            pict.BackgroundImageLayout = ImageLayout.Stretch;
            pict.BackgroundImage = icon == null ? null : icon.ToBitmap();
            flowPanelParent.Controls.Add(pict);
            return pict;
        }
        #endregion

        /// <summary>
        /// Fill field for this form by elements from the <see cref="callingAssembly"/>
        /// </summary>
        private void FillFields()
        {
            #region Initialize fields values to default value
            // Start from empty values so that properties not found in the assembly attributes
            // never stay null.
            ProgramName = string.Empty;
            ProgramDescription = string.Empty;
            ProgramCopyright = string.Empty;
            ProgramVersion = string.Empty;
            #endregion

            object[] attribs;
            #region fill fields based on calling appliction attributes
            // Get attributes for this application.
            attribs = callingAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);

            // If the Title attribute exists, use it in the form title.
            if (attribs != null && attribs.Length > 0 && attribs[0] is AssemblyTitleAttribute)
            {
                // Get title attribute.
                AssemblyTitleAttribute aTitleAttribute = (AssemblyTitleAttribute)attribs[0];
                // Use title attribute in title bar of form.
                ProgramName = aTitleAttribute.Title;
            }
            // If no Title attribute, use the name of the executable.
            else
            {
                // Without a title attribute the name comes from the main module file, for example
                // "Player.exe" becomes "Player".
                ProgramName = Path.GetFileNameWithoutExtension(callingAssembly.ManifestModule.Name);
            }

            attribs = callingAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true);

            // If the Description attribute exists, use it for the label text.
            if (attribs != null && attribs.Length > 0 && attribs[0] is AssemblyDescriptionAttribute)
            {
                // Get description attribute.
                AssemblyDescriptionAttribute aDescriptionAttribute = (AssemblyDescriptionAttribute)attribs[0];

                // Goes through the property setter, so the description is wrapped at 35 characters
                // here.
                ProgramDescription = aDescriptionAttribute.Description;
            }

            // Get version info of the assembly using Application object.
            ProgramVersion = Application.ProductVersion;

            attribs = callingAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
            // If the Copyright attribute exists, use it for the label text.
            if (attribs != null && attribs.Length > 0 && attribs[0] is AssemblyCopyrightAttribute)
            {
                // Get copyright attribute.
                AssemblyCopyrightAttribute aCopyrightAttribute = (AssemblyCopyrightAttribute)attribs[0];

                ProgramCopyright = aCopyrightAttribute.Copyright;
            }
            else
            {
                ProgramCopyright = defCopyright;
            }
            #endregion

            #region Get Program icon
            // Failures while finding or reading the icon are swallowed, and ProgramIcon then stays
            // null.
            try
            {
                string[] strNames = callingAssembly.GetManifestResourceNames();
                string strResourceName = null;
                foreach (string strName in strNames)
                {
                    // Takes the first manifest resource whose name ends with "App.ico", whatever
                    // namespace prefix comes before it.
                    if (strName.EndsWith("App.ico"))
                    {
                        strResourceName = strName;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(strResourceName))
                {
                    using (Stream iconStream = callingAssembly.GetManifestResourceStream(strResourceName))
                    {
                        // Asks for the icon image closest to appIcon's size, which the designer
                        // sets to 32×32.
                        ProgramIcon = new Icon(iconStream, appIcon.Width, appIcon.Height);
                    }
                }
            }
            catch
            {
            }
            #endregion


            // Defaults are set before the registry is read, so they remain if the key or a value
            // is missing.
            ProductWebName = defSetup_WebName;
            ProductWebLink = defSetup_WebLink;
            ProductMailLink = defSetup_TechSupportLink;
            ProductMailName = defSetup_TechSupportName;

            // Reads installed setups before the link and license values; GetSetups handles its own
            // failures.
            GetSetups(attribs);
            #region Fill key fields from FTSetup_Params registry
            try
            {
                // RegOpenKeyEx returns null on failure; the GetValue calls on a null key then
                // throw, and the catches below restore the defaults.
                RegistryKey regSetupParams = RegOpenKeyEx(strFTSetup_ParamsKey);

                #region Get WebNames and WebLinks
                try
                {
                    // GetValue returns the default when a value is missing; a value that is not a
                    // string makes the cast throw and is also handled by the catch.
                    ProductWebLink = (string)regSetupParams.GetValue(strSetup_WebLinkValue, defSetup_WebLink);
                    ProductWebName = (string)regSetupParams.GetValue(strSetup_WebNameValue, defSetup_WebName);
                }
                catch
                {
                    ProductWebName = defSetup_WebName;
                    ProductWebLink = defSetup_WebLink;
                }
                try
                {
                    ProductMailLink = (string)regSetupParams.GetValue(strSetup_TechSupportLinkValue, defSetup_TechSupportLink);
                    ProductMailName = (string)regSetupParams.GetValue(strSetup_TechSupportNameValue, defSetup_TechSupportName);
                }
                catch
                {
                    ProductMailLink = defSetup_TechSupportLink;
                    ProductMailName = defSetup_TechSupportName;
                }
                #endregion
            }
            catch
            {
            }
            #endregion


            #region Get License info
            try
            {
                // The two registration blocks below share License and ProductsList, so both are
                // reset to null before either block runs.
                RegistryKey regRegistration = null;
                License = null;
                ProductsList = null;

                #region ForwardTS software final Registrtion (SafeNet)
                try
                {
                    // First registration source; when it has data, the header resource line is
                    // written before its license text.
                    regRegistration = RegOpenKeyEx(strFD200RegistrationKey);
                    string regLicense = GetRegistration(regRegistration);
                    if (!string.IsNullOrEmpty(regLicense))
                    {
                        License = Properties.Resources.RegisterTo + Environment.NewLine;
                        License += regLicense;
                    }

                    string licensedProduct = GetRegisteredProducts(regRegistration);
                    if (!string.IsNullOrEmpty(licensedProduct))
                    {
                        ProductsList = Properties.Resources.RegisteredProduct + Environment.NewLine;
                        ProductsList += licensedProduct;
                    }
                }
                catch
                {
                }
                #endregion
                #region MPEG Software final Registrtion (SafeNet)
                try
                {
                    // Second source: the header is added only if the first source produced none,
                    // so both sources end up under one header.
                    regRegistration = RegOpenKeyEx(strFTSRegistrationKey);
                    string regLicense = GetRegistration(regRegistration);
                    if (!string.IsNullOrEmpty(regLicense))
                    {
                        License = License == null ? Properties.Resources.RegisterTo + Environment.NewLine : License;
                        License += regLicense;
                    }

                    string licensedProduct = GetRegisteredProducts(regRegistration);
                    if (!string.IsNullOrEmpty(licensedProduct))
                    {
                        // Same merge rule for products: ProductsList gets one header line, then
                        // the entries from both keys.
                        ProductsList = ProductsList == null ? Properties.Resources.RegisteredProduct + Environment.NewLine : ProductsList;
                        ProductsList += licensedProduct;
                    }
                }
                catch
                {
                }
                #endregion
            }
            catch
            {
            }
            #endregion
        }
        #region Registry helpers for 32/64bit OS
        /// <summary>
        /// Opens an HKLM subkey through RegistryWow64 with the KEY_WOW64_64KEY option and returns
        /// null on any exception, so every caller must handle a null key.
        /// </summary>
        private static RegistryKey RegOpenKeyEx(string subkey)
        {
            RegistryKey registryKey = null;
            try
            {
                if (registryKey == null)
                    registryKey = RegistryWow64.OpenSubKey(Registry.LocalMachine, subkey, false, RegistryWow64.RegWow64Options.KEY_WOW64_64KEY);
            }
            catch
            {
            }
            return registryKey;
        }
        #endregion

        /// <summary>
        /// Fills SetupsList in three levels: known Uninstall entries, then a single row built from
        /// the setup parameters key, then the assembly's product attribute if the registry cannot
        /// be read at all.
        /// </summary>
        private void GetSetups(object[] attribs)
        {
            // Any of these three keys can be null; a null regUninstall makes each entry fail
            // inside its own try, which leaves the list empty.
            RegistryKey regUninstall = RegOpenKeyEx(strUninstallKey);
            RegistryKey regProductIcon = RegOpenKeyEx(strCommonIconKey);
            RegistryKey regSetupParams = RegOpenKeyEx(strFTSetup_ParamsKey);
            try
            {
                #region Get ForwardTS setups info

                foreach (string strProductSetup in productSetupList)
                {
                    try
                    {
                        using (RegistryKey productSetuKey = regUninstall.OpenSubKey(strProductSetup))
                        {
                            // Products that are not installed have no Uninstall subkey and are
                            // skipped.
                            if (productSetuKey == null) continue;
                            Setup setup = new Setup();
                            setup.ProductSetup = productSetuKey.GetValue(strProductDisplayNameValue) as string;
                            // Entries without a DisplayName are skipped, so the row text is never
                            // empty.
                            if (string.IsNullOrEmpty(setup.ProductSetup)) continue;

                            setup.ProductIcon = GetProductIcon(productSetuKey, strProductDisplayIconValue);
                            if (setup.ProductIcon == null)
                                setup.ProductIcon = GetProductIcon(regProductIcon, strProductSetup);
                            SetupsList.Add(setup);
                        }
                    }
                    catch
                    {
                    }
                }
                if (SetupsList.Count == 0)
                {
                    Setup setup = new Setup();
                    setup.ProductSetup = (string)regSetupParams.GetValue(strSetup_TitleValue, defProductSetup);
                    setup.ProductSetup = setup.ProductSetup + " " + (string)regSetupParams.GetValue(strSetup_VersionValue, "1.0.0.0");
                    setup.ProductIcon = GetProductIcon(regSetupParams, strSetup_ProductIconValue);
                    SetupsList.Add(setup);
                }

                #endregion
            }
            catch
            {
                // Get attributes for this application.
                attribs = callingAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                // Reached only when the registry reads above throw; nothing is added unless the
                // calling assembly carries a product attribute.
                if (attribs != null && attribs.Length > 0 && attribs[0] is AssemblyProductAttribute)
                {
                    Setup setup = new Setup();
                    setup.ProductSetup = (attribs[0] as AssemblyProductAttribute).Product;
                    SetupsList.Add(setup);
                }
            }
            finally
            {
                if (regUninstall != null) regUninstall.Close();
                if (regProductIcon != null) regProductIcon.Close();
                if (regSetupParams != null) regSetupParams.Close();
            }
        }

        /// <summary>
        /// Reads a file path from the named value and loads a 16×16 icon from it; a null key, a
        /// missing or empty value, or a load failure all give null.
        /// </summary>
        private Icon GetProductIcon(RegistryKey key, string strValue)
        {
            Icon icon = null;
            if (key != null)
                try
                {
                    string iconn_exe_path = key.GetValue(strValue, "") as string;
                    if (!string.IsNullOrEmpty(iconn_exe_path))
                        icon = new Icon(iconn_exe_path, 16, 16);
                }
                catch
                {
                }
            return icon;
        }

        /// <summary>
        /// Get information from the <see cref="RegistryKey"/> Registration
        /// </summary>
        /// <param name="registrationKey"></param>
        private string GetRegisteredProducts(RegistryKey registrationKey)
        {
            StringBuilder strBuilderProductsList = new StringBuilder();
            int cntRegisteredProducts = 0;
            try
            {
                RegistryKey subkey = registrationKey.OpenSubKey(strRegistrationKeysValue);
                // Only the value names under "Keys" are used; they serve as prefixes for the
                // values read from registrationKey itself.
                foreach (string strName in subkey.GetValueNames())
                {
                    StringBuilder strProduct = new StringBuilder();
                    try
                    {
                        string product = registrationKey.GetValue(strName + strRegistrationSubKeysProduct) as string;
                        // A missing product value jumps to the catch below, which skips only this
                        // entry.
                        if (product == null)
                            throw new NullReferenceException();
                        strProduct.Append(product);

                        try
                        {
                            string serial = registrationKey.GetValue(strName + strRegistrationSubKeysSerials) as string;
                            // The serial is cut from one character before '#' up to the next
                            // space. Example: "ID X#42 extra" has '#' at 4 and a space at 7,
                            // giving Substring(3, 4) = "X#42". Without a later space the whole
                            // value is kept; any failure leaves the serial out of the line.
                            int trIx = serial.IndexOf('#');
                            int space = serial.IndexOf(' ', trIx);
                            if (space != -1)
                            {
                                serial = serial.Substring(trIx - 1, space - (trIx - 1));
                            }
                            strProduct.AppendFormat(", {0}", serial);
                        }
                        catch
                        {
                        }
                        try
                        {
                            string product_expiration_date = registrationKey.GetValue(strName + strRegistrationSubKeysExpirationDate) as string;
                            // Values starting with "none" in any case mean no expiration, and no
                            // date is appended.
                            if (!product_expiration_date.StartsWith("none", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Expects year_month_day parts separated by '_'; a parse or range
                                // failure drops only the date, not the product.
                                string[] dateParts = product_expiration_date.Split('_');
                                System.DateTime date = new DateTime(int.Parse(dateParts[0]), int.Parse(dateParts[1]), int.Parse(dateParts[2]));
                                strProduct.AppendFormat(Properties.Resources.ExpirationDate, date.ToShortDateString());
                            }
                        }
                        catch
                        {
                        }
                        strBuilderProductsList.AppendLine(strProduct.ToString());
                        // Only lines that were completed are counted, which decides between the
                        // built list and an empty string.
                        cntRegisteredProducts++;
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            catch
            {
            }
            if (cntRegisteredProducts > 0)
                return strBuilderProductsList.ToString();
            return string.Empty;
        }
        /// <summary>
        /// Get information from the <see cref="RegistryKey"/> Registration
        /// </summary>
        private string GetRegistration(RegistryKey registrationKey)
        {
            StringBuilder strLicense = new StringBuilder();
            try
            {
                // Reads the "Name" value followed by a newline; a null key or a value that is not
                // a string returns an empty string instead.
                strLicense.AppendLine((string)registrationKey.GetValue(strRegistrationLicenseValue));
            }
            catch
            {
                return string.Empty;
            }
            return strLicense.ToString();
        }

        private void linkLabelMail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Marks the link as visited before launching, so it shows as visited even if the
            // launch fails.
            e.Link.Visited = true;

            // Navigate to a URL.
            string target = e.Link.LinkData as string;
            try
            {
                // Hands the target to the shell with a mail prefix; a launch error is shown in a
                // warning box instead of propagating.
                System.Diagnostics.Process.Start("mailto:" + target);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK,
                                                      MessageBoxIcon.Warning);
            }
        }


        private void linkLabelWeb_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            e.Link.Visited = true;

            // Navigate to a URL.
            string target = e.Link.LinkData as string;
            try
            {
                System.Diagnostics.Process.Start("http://" + target);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK,
                                                      MessageBoxIcon.Warning);
            }

        }

        /// <summary>
        /// Sets the form height so that the panel ends just below flowLayoutPanel1. Example: a form
        /// 400 high with panel1 312 high gives a surplus of 88; if the flow panel at Y 123 has
        /// grown to 200 with a bottom margin of 3, the new height is 123 + 200 + 3 + 88 = 414.
        /// </summary>
        void ResizeDialog()
        {
            int heightSurplus;

            // get differences columns and inner panel height.
            heightSurplus = Size.Height - panel1.Size.Height;

            Size = new Size(Size.Width, flowLayoutPanel1.Location.Y + flowLayoutPanel1.Size.Height + flowLayoutPanel1.Margin.Bottom + heightSurplus);

        }
    }
}
