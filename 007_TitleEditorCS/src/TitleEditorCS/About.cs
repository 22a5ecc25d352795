using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TitleEditorCS
{
    public class About : Form
    {
        public About()
        {
            InitializeComponent();
        }

        #region IDisposable Members
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Layout only: the white panel with its background image holds the icon and text labels,
        /// while the two links and the OK button sit on the form below it, anchored to the bottom
        /// edge; AutoScaleMode None keeps every position in raw pixels.
        /// </summary>
        private void InitializeComponent()
        {
            this.appIcon = new System.Windows.Forms.PictureBox();
            this.bnOk = new System.Windows.Forms.Button();
            this.linkLabelMail = new System.Windows.Forms.LinkLabel();
            this.linkLabelWeb = new System.Windows.Forms.LinkLabel();
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelName = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelCopyright = new System.Windows.Forms.Label();
            this.labelRegistration = new System.Windows.Forms.Label();
            this.labelProduct = new System.Windows.Forms.Label();
            this.labelRegisteredProduct = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.appIcon)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // appIcon
            // 
            this.appIcon.BackColor = System.Drawing.Color.Transparent;
            this.appIcon.Location = new System.Drawing.Point(28, 77);
            this.appIcon.Name = "appIcon";
            this.appIcon.Size = new System.Drawing.Size(32, 32);
            this.appIcon.TabIndex = 0;
            this.appIcon.TabStop = false;
            // 
            // bnOk
            // 
            this.bnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.bnOk.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.bnOk.Location = new System.Drawing.Point(413, 337);
            this.bnOk.Name = "bnOk";
            this.bnOk.Size = new System.Drawing.Size(75, 24);
            this.bnOk.TabIndex = 1;
            this.bnOk.Text = "Ok";
            this.bnOk.Click += new System.EventHandler(this.bnOk_Click);
            // 
            // linkLabelMail
            // 
            this.linkLabelMail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLabelMail.AutoSize = true;
            this.linkLabelMail.Location = new System.Drawing.Point(12, 331);
            this.linkLabelMail.Name = "linkLabelMail";
            this.linkLabelMail.Size = new System.Drawing.Size(68, 13);
            this.linkLabelMail.TabIndex = 11;
            this.linkLabelMail.TabStop = true;
            this.linkLabelMail.Text = "linkLabelMail";
            this.linkLabelMail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelMail_LinkClicked);
            // 
            // linkLabelWeb
            // 
            this.linkLabelWeb.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLabelWeb.AutoSize = true;
            this.linkLabelWeb.Location = new System.Drawing.Point(12, 347);
            this.linkLabelWeb.Name = "linkLabelWeb";
            this.linkLabelWeb.Size = new System.Drawing.Size(72, 13);
            this.linkLabelWeb.TabIndex = 12;
            this.linkLabelWeb.TabStop = true;
            this.linkLabelWeb.Text = "linkLabelWeb";
            this.linkLabelWeb.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelWeb_LinkClicked);
            // 
            // labelDescription
            // 
            this.labelDescription.BackColor = System.Drawing.Color.Transparent;
            this.labelDescription.Location = new System.Drawing.Point(12, 155);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(476, 29);
            this.labelDescription.TabIndex = 13;
            this.labelDescription.Text = "● Description";
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.BackColor = System.Drawing.Color.Transparent;
            this.labelName.Location = new System.Drawing.Point(81, 72);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(49, 13);
            this.labelName.TabIndex = 14;
            this.labelName.Text = "● Name";
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.BackColor = System.Drawing.Color.Transparent;
            this.labelVersion.Location = new System.Drawing.Point(81, 96);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(59, 13);
            this.labelVersion.TabIndex = 15;
            this.labelVersion.Text = "● Version";
            // 
            // labelCopyright
            // 
            this.labelCopyright.BackColor = System.Drawing.Color.Transparent;
            this.labelCopyright.Location = new System.Drawing.Point(12, 126);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(476, 29);
            this.labelCopyright.TabIndex = 16;
            this.labelCopyright.Text = "● (c) 2012 Vendor. All rights reserved.";
            // 
            // labelRegistration
            // 
            this.labelRegistration.BackColor = System.Drawing.Color.Transparent;
            this.labelRegistration.Location = new System.Drawing.Point(12, 184);
            this.labelRegistration.Name = "labelRegistration";
            this.labelRegistration.Size = new System.Drawing.Size(476, 36);
            this.labelRegistration.TabIndex = 17;
            this.labelRegistration.Text = "● Registration";
            // 
            // labelProduct
            // 
            this.labelProduct.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelProduct.AutoSize = true;
            this.labelProduct.BackColor = System.Drawing.Color.Transparent;
            this.labelProduct.Location = new System.Drawing.Point(12, 305);
            this.labelProduct.Name = "labelProduct";
            this.labelProduct.Size = new System.Drawing.Size(61, 13);
            this.labelProduct.TabIndex = 18;
            this.labelProduct.Text = "● Product";
            // 
            // labelRegisteredProduct
            // 
            this.labelRegisteredProduct.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.labelRegisteredProduct.BackColor = System.Drawing.Color.Transparent;
            this.labelRegisteredProduct.Location = new System.Drawing.Point(12, 220);
            this.labelRegisteredProduct.Name = "labelRegisteredProduct";
            this.labelRegisteredProduct.Size = new System.Drawing.Size(476, 85);
            this.labelRegisteredProduct.TabIndex = 19;
            this.labelRegisteredProduct.Text = "● RegisteredProduct";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BackgroundImage = global::TitleEditorCS.Properties.Resources.About;
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel1.Controls.Add(this.labelCopyright);
            this.panel1.Controls.Add(this.labelRegisteredProduct);
            this.panel1.Controls.Add(this.appIcon);
            this.panel1.Controls.Add(this.labelProduct);
            this.panel1.Controls.Add(this.labelDescription);
            this.panel1.Controls.Add(this.labelRegistration);
            this.panel1.Controls.Add(this.labelName);
            this.panel1.Controls.Add(this.labelVersion);
            this.panel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.panel1.Location = new System.Drawing.Point(0, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(499, 327);
            this.panel1.TabIndex = 20;
            // 
            // About
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(500, 373);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.linkLabelWeb);
            this.Controls.Add(this.linkLabelMail);
            this.Controls.Add(this.bnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.Text = "About";
            this.Load += new System.EventHandler(this.About_Load);
            ((System.ComponentModel.ISupportInitialize)(this.appIcon)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void bnOk_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void About_Load(object sender, EventArgs e)
        {
            // Type.GetType with a bare type name resolves within the calling assembly, so this
            // yields the assembly that contains this dialog, and its attributes supply the text
            // below.
            Assembly assembly = Assembly.GetAssembly(Type.GetType("TitleEditorCS.About"));
            object[] attributes;
            attributes = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true);
            // Only the first attribute found is used; its text replaces the placeholder behind the
            // same bullet prefix the designer text uses.
            if (attributes != null && attributes.Length > 0 && attributes[0] is AssemblyDescriptionAttribute)
            {
                AssemblyDescriptionAttribute description = (AssemblyDescriptionAttribute)attributes[0];
                labelDescription.Text = "● " + description.Description;
            }
            else
            {
                labelDescription.Text = "● FDTitleDesigner";
            }

            // The caption becomes the designer text, a space, then the title or the fallback name;
            // the same name fills labelName.
            this.Text += " ";
            attributes = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
            if (attributes != null && attributes.Length > 0 && attributes[0] is AssemblyTitleAttribute)
            {
                AssemblyTitleAttribute title = (AssemblyTitleAttribute)attributes[0];
                this.Text += title.Title;
                labelName.Text = "● " + title.Title;
            }
            else
            {
                this.Text += "FDTitleDesigner";
                labelName.Text = "● FDTitleDesigner";
            }

            // Application.ProductVersion comes from the entry assembly and is shown after the
            // localized prefix from the resources.
            string version = Application.ProductVersion;
            labelVersion.Text = Properties.Resources.AboutVersion + version;

            attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
            if (attributes != null && attributes.Length > 0 && attributes[0] is AssemblyCopyrightAttribute)
            {
                AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)attributes[0];
                labelCopyright.Text = "● " + copyright.Copyright;
            }
            else
            {
                labelCopyright.Text = "(c) 2012 Vendor. All rights reserved.";
            }

            // Registry.GetValue returns the third argument when the key exists but the value does
            // not; an exception, such as a non-string value failing the cast, switches to the
            // assembly's product attribute instead.
            try
            {
                string setupTitle = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\PrivaDor-NSK\\ForwardTSoftware\\strFTSetup_Params",
                                                           "Setup_Title",
                                                           "ForwardT Software.") ?? "ForwardT Software.";
                string setupVersion = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\PrivaDor-NSK\\ForwardTSoftware\\strFTSetup_Params",
                                                           "Setup_Version",
                                                           "0.0.0.0") ?? "0.0.0.0";
                labelProduct.Text = String.Format("{0} {1}", setupTitle, setupVersion);
            }
            catch
            {
                attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                AssemblyProductAttribute productName = attributes.Length > 0 ? attributes[0] as AssemblyProductAttribute : null;
                if (productName != null)
                {
                    labelProduct.Text = productName.Product;
                }
                else
                {
                    labelProduct.Text = "ForwardT Software.";
                }
            }

            try
            {
                string setupWebLink = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\PrivaDor-NSK\\ForwardTSoftware\\strFTSetup_Params",
                                                           "Setup_WebLink",
                                                           "www.vendor.example/rus/forward/index.html") ?? "www.vendor.example/rus/forward/index.html";
                string setupWebName = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\PrivaDor-NSK\\ForwardTSoftware\\strFTSetup_Params",
                                                           "Setup_WebName",
                                                           "www.vendor.example") ?? "www.vendor.example";
                linkLabelWeb.Text = setupWebName;
                linkLabelWeb.Links[0].LinkData = setupWebLink;

            }
            catch
            {
                linkLabelWeb.Text = "www.vendor.example";
                linkLabelWeb.Links[0].LinkData = @"www.vendor.example/rus/forward/index.html";
            }

            // Same pattern as the web link: the displayed name and the stored address are separate
            // values, and the click handler adds the mail scheme.
            try
            {
                string setupTechSupportLink = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\PrivaDor-NSK\\ForwardTSoftware\\strFTSetup_Params",
                                                           "Setup_TechSupportLink",
                                                           "support@vendor.example");
                string setupTechSupportName = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\PrivaDor-NSK\\ForwardTSoftware\\strFTSetup_Params",
                                                           "Setup_TechSupportName",
                                                           "support@vendor.example");
                linkLabelMail.Text = setupTechSupportName;
                linkLabelMail.Links[0].LinkData = setupTechSupportLink;

            }
            catch
            {
                linkLabelMail.Text = "support@vendor.example";
                linkLabelMail.Links[0].LinkData = "support@vendor.example";
            }

            // The embedded icon is requested at the picture box's 32 by 32 size, copied into a
            // bitmap, and the Icon and stream are disposed once the bitmap exists.
            using (Stream iconStream = assembly.GetManifestResourceStream("TitleEditorCS.App.ico"))
            {
                using (Icon icon = new Icon(iconStream, this.appIcon.Width, this.appIcon.Height))
                {
                    this.appIcon.Image = icon.ToBitmap();
                }
            }

            // Cleared first so that any failure below leaves both labels blank instead of showing
            // designer placeholders.
            this.labelRegistration.Text = string.Empty;
            this.labelRegisteredProduct.Text = string.Empty;
            try
            {
                // OpenSubKey returns null when the key is absent; each helper then fails inside
                // its own try block and returns an empty string.
                RegistryKey registrationKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Brivatro Vision\\SLTM\\FD200Registration");
                this.labelRegistration.Text = GetRegistration(registrationKey);
                this.labelRegisteredProduct.Text = GetRegisteredProducts(registrationKey);
            }
            catch
            { }
        }
 
        /// <summary>
        /// Builds a header line and then one line per licensed product. Value names come from the
        /// Keys subkey, and each one starting with Key is used as a prefix for values read from
        /// registrationKey itself, such as the prefix plus ". Product". Returns an empty string
        /// unless at least one product line was added, so the header never appears alone.
        /// </summary>
        private string GetRegisteredProducts(RegistryKey registrationKey)
        {
            StringBuilder registeredProducts = new StringBuilder();
            int count = 0;
            try
            {
                RegistryKey registrationSection = registrationKey.OpenSubKey("Keys");

                registeredProducts.AppendLine(Properties.Resources.RegisteredProduct);
                string[] regnumbers = registrationSection.GetValueNames();
                foreach (string regnumber in regnumbers)
                {
                    if (!regnumber.StartsWith("Key")) continue;

                    StringBuilder product = new StringBuilder();

                    try
                    {
                        product.AppendFormat("  {0}", (string)registrationKey.GetValue(regnumber + ". Product"));

                        try
                        {
                            string serials = (string)registrationKey.GetValue(regnumber + ". Serials");
                            int indexof1 = serials.IndexOf('#');
                            int indexof2 = serials.IndexOf(' ', indexof1);
                            // Keeps the text from one character before the first '#' up to the
                            // next space after it: for "AB#12 x", '#' is at 2 and the space at 5,
                            // so Substring(1, 4) gives "B#12". A missing or leading '#', or no
                            // space after it, throws, and only the serial part is dropped.
                            serials = serials.Substring(indexof1 - 1, indexof2 - (indexof1 - 1));

                            product.AppendFormat(", {0}", serials);
                        }
                        catch
                        { }

                        try
                        {
                            string expdate = (string)registrationKey.GetValue(regnumber + ". Expiration date (y/m/d)");
                            // A value starting with "none" in any letter case means no expiry.
                            // Otherwise the text must be year, month and day separated by
                            // underscores; a missing value, bad number or invalid date drops only
                            // the expiry part.
                            if (!expdate.StartsWith("none", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string[] parts = expdate.Split('_');
                                DateTime dt = new DateTime(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
                                product.AppendFormat(Properties.Resources.ExpirationDate, dt.ToShortDateString());
                            }
                        }
                        catch
                        { }

                        registeredProducts.AppendLine(product.ToString());
                        // Reached only after the line is appended; a failure reading the product
                        // name skips the whole entry and leaves count unchanged.
                        count++;
                    }
                    catch
                    { }
                }
            }
            catch
            { }

            if (count > 0)
            {
                return registeredProducts.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the header resource followed by the indented Name value, or an empty string if
        /// reading it throws, as it does when registrationKey is null.
        /// </summary>
        private string GetRegistration(RegistryKey registrationKey)
        {
            StringBuilder registration = new StringBuilder();
            registration.AppendLine(Properties.Resources.RegisterTo);
            try
            {
                registration.AppendFormat("  {0}", (string)registrationKey.GetValue("Name"));
            }
            catch
            {
                return string.Empty;
            }
            return registration.ToString();
        }

        private void linkLabelMail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            e.Link.Visited = true;
            string target = e.Link.LinkData as string;
            Process.Start("mailto:" + target);
        }

        private void linkLabelWeb_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            e.Link.Visited = true;
            string target = e.Link.LinkData as string;
            Process.Start(@"http://" + target);
        }

        private PictureBox appIcon;
        private Button bnOk;
        private LinkLabel linkLabelMail;
        private LinkLabel linkLabelWeb;
        private Label labelDescription;
        private Label labelName;
        private Label labelVersion;
        private Label labelCopyright;
        private Label labelRegistration;
        private Label labelProduct;
        private Label labelRegisteredProduct;
        private Panel panel1;
        private System.ComponentModel.Container components;
    }
}
