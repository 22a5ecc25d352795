// BelleVio.Properties.Resources: the strongly typed resource class of About, in the
// form the resource generator writes; the texts are in Resources.resx.
namespace BelleVio.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BelleVio.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap About {
            get {
                object obj = ResourceManager.GetObject("About", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Caption of the About window; {0} is the program name.
        /// </summary>
        internal static string AboutStr {
            get {
                return ResourceManager.GetString("AboutStr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Version line; {0} is the program version.
        /// </summary>
        internal static string AboutVersion {
            get {
                return ResourceManager.GetString("AboutVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Heading of the licence lines.
        /// </summary>
        internal static string RegisterTo {
            get {
                return ResourceManager.GetString("RegisterTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Heading of the registered product lines.
        /// </summary>
        internal static string RegisteredProduct {
            get {
                return ResourceManager.GetString("RegisteredProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Appended to a product line; {0} is the expiration date.
        /// </summary>
        internal static string ExpirationDate {
            get {
                return ResourceManager.GetString("ExpirationDate", resourceCulture);
            }
        }
    }
}
