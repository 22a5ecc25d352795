// Stand-in for Alsing.SyntaxBox (namespace Alsing.SourceCode), a code editor control library that no registry
// serves: only Word, a piece of text at a row and column of a document, which the script output window keeps with
// each error and hands back to the IDE.
namespace Alsing.SourceCode
{
    public class Word
    {
        public Word(string text, int rowIndex, int column)
        {
        }
    }
}
