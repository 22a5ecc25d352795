// BririNix.Properties.Resources: the strongly typed resource class of the script wizard, in the
// form Visual Studio generates; the images are blank placeholders.
namespace BririNix.Properties
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("BririNix.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap WizardGradient
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("WizardGradient", resourceCulture); }
        }

        internal static System.Drawing.Bitmap WizardLeft
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("WizardLeft", resourceCulture); }
        }

        internal static System.Drawing.Bitmap arrow_right_green
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("arrow_right_green", resourceCulture); }
        }

        /// <summary>The kind of script; {0} is FileBased or Embedded.</summary>
        internal static string FinishMessageType
        {
            get { return ResourceManager.GetString("FinishMessageType", resourceCulture); }
        }

        /// <summary>A script kept in a file of its own.</summary>
        internal static string FileBased
        {
            get { return ResourceManager.GetString("FileBased", resourceCulture); }
        }

        /// <summary>A script kept in the project.</summary>
        internal static string Embedded
        {
            get { return ResourceManager.GetString("Embedded", resourceCulture); }
        }

        /// <summary>{0} is the template's name.</summary>
        internal static string TemplateName
        {
            get { return ResourceManager.GetString("TemplateName", resourceCulture); }
        }

        /// <summary>{0} is the template's description.</summary>
        internal static string TemplateDescription
        {
            get { return ResourceManager.GetString("TemplateDescription", resourceCulture); }
        }

        /// <summary>{0} is the script file the script is made from.</summary>
        internal static string SourceFile
        {
            get { return ResourceManager.GetString("SourceFile", resourceCulture); }
        }

        /// <summary>{0} is the file the script is written to.</summary>
        internal static string DestinationFile
        {
            get { return ResourceManager.GetString("DestinationFile", resourceCulture); }
        }

        /// <summary>Shown for a read-only script in place.</summary>
        internal static string ReadOnlyFlag
        {
            get { return ResourceManager.GetString("ReadOnlyFlag", resourceCulture); }
        }

        /// <summary>Asks whether the new script is file based (Yes) or embedded (No).</summary>
        internal static string FileBasedQuestion
        {
            get { return ResourceManager.GetString("FileBasedQuestion", resourceCulture); }
        }
    }
}
