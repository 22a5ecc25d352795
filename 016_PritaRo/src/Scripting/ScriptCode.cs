using System.IO;
using System.Text;

namespace PritaRo.Scripting
{
    /// <summary>
    /// The source of a title object's script: embedded in the project, or kept in a file of its own
    /// (FileName); a read-only script is not edited; an encrypted one holds cipher text that no one reads.
    /// </summary>
    public class ScriptCode
    {
        public ScriptCode(string source, string fileName, bool readOnly, bool isEncrypted)
        {
            Source = source ?? "";
            FileName = fileName ?? "";
            ReadOnly = readOnly;
            IsEncrypted = isEncrypted;
        }

        public ScriptCode(ScriptCode from)
            : this(from.Source, from.FileName, from.ReadOnly, from.IsEncrypted)
        {
        }

        /// <summary>A file-based script: the source is read from the file.</summary>
        public static ScriptCode FromFile(string fileName, bool readOnly)
        {
            return new ScriptCode(File.ReadAllText(fileName), fileName, readOnly, false);
        }

        public string Source { get; set; }

        /// <summary>The script's file; empty for an embedded script.</summary>
        public string FileName { get; private set; }

        public bool FileBased
        {
            get { return FileName.Length != 0; }
        }

        public bool ReadOnly { get; private set; }

        public bool IsEncrypted { get; private set; }

        /// <summary>Writes the source to the script's file (a file-based script that may be edited).</summary>
        public void Save()
        {
            if (FileBased && !ReadOnly && !IsEncrypted)
                File.WriteAllText(FileName, Source, Encoding.UTF8);
        }
    }
}
