/*
 * Serializes a LiveSettingsCtrl's settings to a string by having the control write its text
 * through a StringWriter backed by a StringBuilder.
 */
using System.Text;
using System.IO;
using LiveCustomEditor.Properties;

namespace LiveCustomEditor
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
