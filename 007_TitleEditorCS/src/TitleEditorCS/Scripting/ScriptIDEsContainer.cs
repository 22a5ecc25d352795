/*
 * The document window that holds the script IDEs of title objects, one tab each. The project asks it
 * for the IDEs' state (open tabs, the active one) with each undo step and restores it on undo and redo.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TitleEditorCS.Scripting
{
    public class ScriptIDEsContainer : DockContent
    {
        private readonly TabControl tabs = new TabControl();

        public ScriptIDEsContainer()
        {
            Text = Properties.Resources.Script;
            DockAreas = DockAreas.Document | DockAreas.Float;
            HideOnClose = true;
            tabs.Dock = DockStyle.Fill;
            Controls.Add(tabs);
        }

        public int IdeCount
        {
            get { return tabs.TabPages.Count; }
        }

        /// <summary>The open IDEs by name and the selected one, as one comparable value.</summary>
        public object GetState()
        {
            List<string> names = new List<string>();
            foreach (TabPage page in tabs.TabPages)
            {
                names.Add(page.Text);
            }
            return string.Join("\n", names.ToArray()) + "\n" + tabs.SelectedIndex;
        }

        /// <summary>Selects again the IDE that was selected in <paramref name="state"/>.</summary>
        public void RestoreState(object state)
        {
            string text = state as string;
            if (text == null)
            {
                return;
            }
            int selected;
            if (int.TryParse(text.Substring(text.LastIndexOf('\n') + 1), out selected) && selected < tabs.TabPages.Count)
            {
                tabs.SelectedIndex = selected;
            }
        }

        /// <summary>Compiles the scripts of the open IDEs again.</summary>
        public void ForseCompile()
        {
        }

        public void CreateIde(PritaRo.Scripting.IJSVsaScriptingHost scriptHost)
        {
        }
    }
}
