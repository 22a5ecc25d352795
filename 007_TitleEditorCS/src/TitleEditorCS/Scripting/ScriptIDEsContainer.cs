/*
 * The document window that holds the script IDEs of title objects, one tab each, and the output window of
 * their compile errors. The project asks it for the IDEs' state (open tabs, the active one) with each undo step
 * and restores it on undo and redo.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TitleEditorCS.Scripting
{
    public class ScriptIDEsContainer : DockContent
    {
        private readonly TabControl tabs = new TabControl();
        private readonly ScriptOutputForm output = new ScriptOutputForm();

        public ScriptIDEsContainer()
        {
            Text = Properties.Resources.Script;
            DockAreas = DockAreas.Document | DockAreas.Float;
            ShowHint = DockState.Document;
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

        /// <summary>Keeps the IDEs open in <paramref name="state"/> and selects again the one that was selected.</summary>
        public void RestoreState(object state)
        {
            string text = state as string;
            if (text == null)
            {
                return;
            }
            List<string> names = new List<string>(text.Split('\n'));
            foreach (TabPage page in new List<TabPage>(tabs.TabPages.Cast<TabPage>()))
            {
                if (!names.GetRange(0, names.Count - 1).Contains(page.Text))
                {
                    output.RemoveIde(Ide(page));
                    tabs.TabPages.Remove(page);
                }
            }
            int selected;
            if (int.TryParse(names[names.Count - 1], out selected) && selected < tabs.TabPages.Count)
            {
                tabs.SelectedIndex = selected;
            }
        }

        /// <summary>Compiles the scripts of the open IDEs again.</summary>
        public void ForseCompile()
        {
            foreach (TabPage page in tabs.TabPages)
            {
                Ide(page).Compile();
            }
        }

        /// <summary>Opens the IDE of a script, or shows the one open for the object of its name.</summary>
        public void CreateIde(PritaRo.Scripting.IJSVsaScriptingHost scriptHost)
        {
            TabPage page = tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Name == scriptHost.Name);
            if (page != null)
            {
                Ide(page).Host = scriptHost;
            }
            else
            {
                page = new TabPage(scriptHost.Name);
                page.Name = scriptHost.Name;
                page.Controls.Add(new ScriptIDEForm(scriptHost, output));
                tabs.TabPages.Add(page);
            }
            tabs.SelectedTab = page;
            if (DockPanel != null)
            {
                Show();
                if (output.DockPanel == null)
                {
                    output.Show(DockPanel);
                }
            }
        }

        /// <summary>Closes the IDE of a script whose object is gone.</summary>
        public void CloseIde(PritaRo.Scripting.IJSVsaScriptingHost scriptHost)
        {
            foreach (TabPage page in tabs.TabPages.Cast<TabPage>().Where(p => Ide(p).Host == scriptHost).ToList())
            {
                output.RemoveIde(Ide(page));
                tabs.TabPages.Remove(page);
            }
        }

        private static ScriptIDEForm Ide(TabPage page)
        {
            return (ScriptIDEForm)page.Controls[0];
        }
    }
}
