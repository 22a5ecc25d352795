/*
 * Holds the startup command-line arguments as a read-only collection. Through CancelEventArgs it
 * also carries a Cancel flag that a handler can set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Security.Policy;
using System.Windows.Forms;

namespace BelnoTia.ApplicationServices {
	[ComVisible(false), EditorBrowsable(EditorBrowsableState.Advanced)]
	public class StartupEventArgs : CancelEventArgs {

		// Fields
		private ReadOnlyCollection<string> _commandLine;

		// Methods
		public StartupEventArgs(ReadOnlyCollection<string> args) {
			// A null argument list is replaced by an empty collection, so CommandLine never
			// returns null.
			if (args == null) {
				args = new ReadOnlyCollection<string>(new string[0]);
			}
			this._commandLine = args;
		}

		// Properties
		public ReadOnlyCollection<string> CommandLine {
			get {
				return this._commandLine;
			}
		}

	}
}
