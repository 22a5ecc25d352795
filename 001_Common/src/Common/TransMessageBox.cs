/*
 * Wraps WpfMessageBox.Show with fixed button sets whose labels are TransString fields, passing
 * null for unused button slots.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    public static class TransMessageBox
    {
        public static TransString Ok = "Ok";
        public static TransString Cancel = "Cancel";
        public static TransString Yes = "Yes";
        public static TransString No = "No";

        public static void ShowOk(SystemIcon icon, string content, string title)
        {
            WpfMessageBox.Show(icon, content, title, Ok, null, null);
        }
        public static bool ShowOkCancel(SystemIcon icon, string content, string title)
        {
            // Only a result of 0 counts as Ok; any other result, Cancel included, returns false.
            return WpfMessageBox.Show(icon, content, title, Ok, Cancel, null) == 0;
        }
        public static int ShowYesNoCancel(SystemIcon icon, string content, string title)
        {
            return WpfMessageBox.Show(icon, content, title, Yes, No, Cancel);
        }
    }
}
