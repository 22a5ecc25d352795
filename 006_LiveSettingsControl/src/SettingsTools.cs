// SettingsTools for this control: 005's SettingsTools takes 005's LiveSettingsCtrl; LiveSettingsEditor hands it this one.
using System.IO;
using System.Text;

namespace LiveSettingsControl
{
    public class SettingsTools
    {
        public static void WriteLiveSettingsToString(LiveSettingsCtrl control, out string target)
        {
            StringBuilder sb = new StringBuilder(1024);
            StringWriter stream = new StringWriter(sb);
            control.SaveToText(stream);
            target = stream.ToString();
        }
    }
}
