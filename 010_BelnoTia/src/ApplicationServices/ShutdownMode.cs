/*
 * Names two shutdown choices tied to main forms closing; the enum holds no logic.
 */
using System.Security;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Security.Policy;
using System.Windows.Forms;

namespace BelnoTia.ApplicationServices {
    public enum ShutdownMode {
        AfterMainFormCloses,
        AfterAllMainFormsClose,
    }
}
