/*
 * Holds the command-line arguments of a later startup together with a BringToForeground flag. The
 * arguments are fixed at construction, and handlers may change the flag.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Security.Policy;
using System.Windows.Forms;

namespace BelnoTia.ApplicationServices {
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class StartupNextInstanceEventArgs : EventArgs {

        // Fields
        private bool _bringToForeground;
        private ReadOnlyCollection<string> _commandLine;

        // Methods
        public StartupNextInstanceEventArgs(ReadOnlyCollection<string> args, bool bringToForeground) {
            // Null arguments become an empty collection, so CommandLine is never null and an empty
            // list needs no special case.
            if (args == null) {
                args = new ReadOnlyCollection<string>(new string[0]);
            }
            this._commandLine = args;
            this._bringToForeground = bringToForeground;
        }

        // Properties
        public bool BringToForeground {
            get {
                return this._bringToForeground;
            }
            set {
                this._bringToForeground = value;
            }
        }

        /// <summary>
        /// There is no setter, so handlers can read the arguments but cannot swap the collection.
        /// </summary>
        public ReadOnlyCollection<string> CommandLine {
            get {
                return this._commandLine;
            }
        }

    }
}
