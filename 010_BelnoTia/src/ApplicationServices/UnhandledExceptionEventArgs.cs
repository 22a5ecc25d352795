/*
 * Extends ThreadExceptionEventArgs, which holds the exception, with an ExitApplication flag. The
 * flag is given at construction and handlers may change it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Security.Policy;
using System.Threading;
using System.Windows.Forms;

namespace BelnoTia.ApplicationServices {
	[EditorBrowsable(EditorBrowsableState.Advanced), ComVisible(false)]
	public class UnhandledExceptionEventArgs : ThreadExceptionEventArgs {

		// Fields
		private bool _exitApplication;

		// Methods
		public UnhandledExceptionEventArgs(bool exitApplication, Exception exception) : base(exception) {
			this._exitApplication = exitApplication;
		}

		// Properties
		public bool ExitApplication {
			get {
				return this._exitApplication;
			}
			// A handler may overwrite this to change the value passed to the constructor.
			set {
				this._exitApplication = value;
			}
		}

	}

}
