namespace SLTMTitleRunTime.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SLTMTitleRunTime.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to The title object must be stopped.
        /// </summary>
        internal static string MustBeStopped {
            get { return ResourceManager.GetString("MustBeStopped", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The title object must be running.
        /// </summary>
        internal static string MustBeRunning {
            get { return ResourceManager.GetString("MustBeRunning", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown board
        /// </summary>
        internal static string UnknownBoard {
            get { return ResourceManager.GetString("UnknownBoard", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot connect to {0}: {1}
        /// </summary>
        internal static string TargetConnectErrorName {
            get { return ResourceManager.GetString("TargetConnectErrorName", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loading {0} for board {1} ({2}), z-order base {3}
        /// </summary>
        internal static string LogBeginLoadFile {
            get { return ResourceManager.GetString("LogBeginLoadFile", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loading {0} for a title target, z-order base {1}
        /// </summary>
        internal static string LogBeginLoadFile1 {
            get { return ResourceManager.GetString("LogBeginLoadFile1", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loading {0} failed
        /// </summary>
        internal static string LogLoadFileFailed {
            get { return ResourceManager.GetString("LogLoadFileFailed", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loaded {0}
        /// </summary>
        internal static string LogEndLoadFile {
            get { return ResourceManager.GetString("LogEndLoadFile", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to FD300 board
        /// </summary>
        internal static string FD300Board {
            get { return ResourceManager.GetString("FD300Board", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Video processor
        /// </summary>
        internal static string Videoprocessor {
            get { return ResourceManager.GetString("Videoprocessor", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to DVM board
        /// </summary>
        internal static string DVMBoard {
            get { return ResourceManager.GetString("DVMBoard", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to FDExt board
        /// </summary>
        internal static string FDExtBoard {
            get { return ResourceManager.GetString("FDExtBoard", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to {1} = {4} is out of range.{0}It must be between {2} and {3}.
        /// </summary>
        internal static string InvalidRange {
            get { return ResourceManager.GetString("InvalidRange", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} - properties
        /// </summary>
        internal static string PropertiesTitle {
            get { return ResourceManager.GetString("PropertiesTitle", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK
        /// </summary>
        internal static string OK {
            get { return ResourceManager.GetString("OK", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel
        /// </summary>
        internal static string Cancel {
            get { return ResourceManager.GetString("Cancel", resourceCulture); }
        }
    }
}
