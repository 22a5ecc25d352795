/*
 * The code window of one title object's script, a tab of ScriptIDEsContainer: the source in a plain text box,
 * Compile and Save. The errors of a compile go to ScriptOutputForm, whose double-click brings the IDE to the line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alsing.SourceCode;
using Microsoft.JScript.Vsa;
using PritaRo.Scripting;

namespace TitleEditorCS.Scripting
{
    public class ScriptIDEForm : UserControl
    {
        private readonly ScriptOutputForm _output;
        private IJSVsaScriptingHost _host;
        private readonly TextBox textBoxSource = new TextBox();
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly ToolStripButton buttonCompile = new ToolStripButton("Compile");
        private readonly ToolStripButton buttonSave = new ToolStripButton("Save");
        private readonly ToolStripLabel labelStatus = new ToolStripLabel();

        public ScriptIDEForm(IJSVsaScriptingHost host, ScriptOutputForm output)
        {
            _output = output;
            Dock = DockStyle.Fill;
            textBoxSource.Multiline = true;
            textBoxSource.AcceptsTab = true;
            textBoxSource.WordWrap = false;
            textBoxSource.ScrollBars = ScrollBars.Both;
            textBoxSource.Font = new Font(FontFamily.GenericMonospace, 9F);
            textBoxSource.Dock = DockStyle.Fill;
            buttonCompile.Click += delegate { Compile(); };
            buttonSave.Click += delegate { Save(); };
            toolStrip.Items.AddRange(new ToolStripItem[] { buttonCompile, buttonSave, labelStatus });
            Controls.Add(textBoxSource);
            Controls.Add(toolStrip);
            output.AddIde(this);
            Host = host;
        }

        /// <summary>The script shown; setting another (the same object after undo or reload) shows its source.</summary>
        public IJSVsaScriptingHost Host
        {
            get { return _host; }
            set
            {
                _host = value;
                ScriptCode code = value.ScriptCode;
                textBoxSource.Text = code == null || code.IsEncrypted ? "" : code.Source.Replace("\r\n", "\n").Replace("\n", "\r\n");
                textBoxSource.ReadOnly = code == null || code.ReadOnly || code.IsEncrypted;
                buttonSave.Enabled = code != null && code.FileBased && !textBoxSource.ReadOnly;
                textBoxSource.Modified = false;
                ShowErrors();
            }
        }

        public string Source
        {
            get { return textBoxSource.Text; }
        }

        /// <summary>Compiles the text as the object's script and lists its errors; true when it compiled clean.</summary>
        public bool Compile()
        {
            _output.CompileBegin(this);
            _host.Compile(textBoxSource.Text.Replace("\r\n", "\n"));
            textBoxSource.Modified = false;
            ShowErrors();
            _output.CompileEnd(this);
            return _host.CompileErrors.Length == 0;
        }

        private void ShowErrors()
        {
            _output.ClearErrors(this);
            foreach (IJSVsaError error in _host.CompileErrors)
            {
                int line = Math.Max(error.Line - 1, 0), column = Math.Max(error.StartColumn - 1, 0);
                _output.AddError(this, error, new Word(error.LineText, line, column));
            }
            labelStatus.Text = _host.CompileErrors.Length == 0 ? "" : _host.CompileErrors.Length + " error(s)";
            _output.RefreshIde(this);
        }

        /// <summary>Compiles, and writes a file-based script to its file.</summary>
        public void Save()
        {
            Compile();
            _host.ScriptCode.Save();
        }

        /// <summary>Selects the place of an error (line and columns counted from 1) and shows its description.</summary>
        public void ScrollIntoError(Word word, int line, int startCol, int endCol, string description)
        {
            string[] lines = textBoxSource.Lines;
            int start = textBoxSource.TextLength;
            if (line >= 1 && line <= lines.Length)
                start = textBoxSource.GetFirstCharIndexFromLine(line - 1) + Math.Min(Math.Max(startCol - 1, 0), lines[line - 1].Length);
            textBoxSource.Focus();
            textBoxSource.Select(start, Math.Max(endCol - startCol, 0));
            textBoxSource.ScrollToCaret();
            labelStatus.Text = description;
            Form form = FindForm();
            if (form is WeifenLuo.WinFormsUI.Docking.DockContent)
                ((WeifenLuo.WinFormsUI.Docking.DockContent)form).Activate();
        }

        public override string ToString()
        {
            return _host.Name;
        }
    }
}
