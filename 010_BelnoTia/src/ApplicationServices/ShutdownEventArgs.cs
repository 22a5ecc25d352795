/*
 * Carries the exit code of a shutdown as event data, and handlers can read it or overwrite it
 * through ExitCode.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Security.Policy;
using System.Windows.Forms;

namespace BelnoTia.ApplicationServices {
    public sealed class ShutdownEventArgs : EventArgs {

		// Fields
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _exitCode;

		// Methods
		public ShutdownEventArgs(int exitCode) {
			this._exitCode = exitCode;
		}

		// Properties
		public int ExitCode {
			get {
				return this._exitCode;
			}
			// The setter lets a handler replace the code that was passed to the constructor.
			set {
				this._exitCode = value;
			}
		}

	}
}
