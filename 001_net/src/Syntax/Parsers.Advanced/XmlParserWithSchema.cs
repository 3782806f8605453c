using System.Drawing;
using System.Xml.Schema;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Parses XML; its completion repository, an <see cref="XmlRepository"/>, completes it from the schema it is given.
    /// Its resources hold the code snippets of each language, as "CodeSnippets.&lt;language&gt;".
    /// </summary>
    public class XmlParserWithSchema : HtmlTemplateParser
    {
        public XmlParserWithSchema() => CompletionRepository = new XmlRepository(true, SyntaxTree);

        public XmlSchema Schema
        {
            get => ((IXmlRepository)CompletionRepository).Schema;
            set => ((IXmlRepository)CompletionRepository).Schema = value;
        }

        /// <summary>Fills the arguments' list with what may be written at the position in the parsed text.</summary>
        public void CodeCompletion(Point position, CodeCompletionArgs e) =>
            ((IXmlRepository)CompletionRepository).CodeCompletion(GetLine(position.Y), position, e, SyntaxTree.FindNode(position));
    }
}
