using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PritaRo.Scripting;

namespace BririNix.ScriptWizard
{
    /// <summary>What the wizard chose, turned into the script's code.</summary>
    public class CreateScriptParams
    {
        readonly bool _fileBased, _fromTemplate, _readOnly, _inplace;
        readonly int _templateIndex;
        readonly string _sourceFile, _destinationFile;

        public CreateScriptParams(bool fileBased, bool fromTemplate, int templateIndex, string sourceFile,
            string destinationFile, bool readOnly, bool inplace)
        {
            _fileBased = fileBased;
            _fromTemplate = fromTemplate;
            _templateIndex = templateIndex;
            _sourceFile = sourceFile;
            _destinationFile = destinationFile;
            _readOnly = readOnly;
            _inplace = inplace;
        }

        /// <summary>
        /// The code from the template or the source file: embedded, or written to the destination file
        /// (a file in place is used as it is); null, with a message, when a file can't be read or written.
        /// </summary>
        public ScriptCode ProcessTemplate(ScriptTemplates templates)
        {
            try
            {
                string source = _fromTemplate ? templates.Items[_templateIndex].Source : File.ReadAllText(_sourceFile);
                if (!_fileBased)
                    return new ScriptCode(source, "", false, false);
                if (!_fromTemplate && _inplace)
                    return ScriptCode.FromFile(_sourceFile, _readOnly);
                File.WriteAllText(_destinationFile, source, Encoding.UTF8);
                return ScriptCode.FromFile(_destinationFile, false);
            }
            catch (Exception ex)
            {
                if (!(ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException))
                    throw;
                MessageBox.Show(ex.Message, "Script Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
    }
}
