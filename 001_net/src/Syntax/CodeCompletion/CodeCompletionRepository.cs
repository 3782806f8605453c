/*
 * Defines what a completion request carries and what a completion repository offers:
 * case-sensitivity, the syntax tree it completes from, optional image lists and code snippets.
 * Snippets are read from XML elements into a list that is itself the snippet provider.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Veldevik.Common;

namespace Veldevik.Syntax.CodeCompletion
{
    public enum CodeCompletionType
    {
        ListMembers,
        OnlyParameterCompletion,
        OnlyElementCompletion
    }

    /// <summary>
    /// Values are single bits so they combine: Instance | Static is 3.
    /// </summary>
    [Flags]
    public enum CodeCompletionScope
    {
        None = 0,
        Instance = 1,
        Static = 2,
        /// <summary>C#'s own: data types under their C# keywords (int, string).</summary>
        CSharpAutos = 4
    }

    public class CodeCompletionArgs : EventArgs
    {
        public CodeCompletionType CompletionType { get; set; }
        public Point StartPosition { get; set; }
        public Point DisplayPosition { get; set; }
        public Point EndPosition { get; set; }
        /// <summary>
        /// Starts at -1, below every valid list index.
        /// </summary>
        public int SelIndex { get; set; } = -1;
        public IListMembers Provider { get; set; }
        public bool NeedShow { get; set; }
    }

    public abstract class CodeCompletionRepository : ICodeCompletionRepository
    {
        protected CodeCompletionRepository(bool caseSensitive, ISyntaxTree syntaxTree)
        {
            CaseSensitive = caseSensitive;
            SyntaxTree = syntaxTree;
        }

        public bool CaseSensitive { get; }
        public ISyntaxTree SyntaxTree { get; }
        public string ImagesResourceNameSuffix { get; set; } = string.Empty;
        /// <summary>
        /// The base has no images; each of these four returns null unless a derived repository
        /// overrides it.
        /// </summary>
        public virtual ImageList Images => null;
        public virtual ImageList ImagesHighDpi => null;
        public virtual AlphaImageList AlphaImages => null;
        public virtual AlphaImageList AlphaImagesHighDpi => null;

        /// <summary>
        /// Ignores language and returns a new, empty list on each call; it holds snippets only
        /// after LoadStream.
        /// </summary>
        public virtual ICodeSnippetsProvider GetCodeSnippets(string language) => new CodeSnippets();
    }

    /// <summary>Base of the repositories completing .NET languages; its assembly holds their images.</summary>
    public class NETRepository : CodeCompletionRepository
    {
        public NETRepository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
        }
    }

    public interface IXmlRepository
    {
        XmlSchema Schema { get; set; }

        void CodeCompletion(string text, Point position, CodeCompletionArgs e, ISyntaxNode node);
    }

    public class CodeSnippet
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
    }

    public interface ICodeSnippetsProvider : IEnumerable<CodeSnippet>
    {
        void LoadStream(TextReader reader);
    }

    /// <summary>Snippets read from XML: &lt;CodeSnippet Name="..." Description="..."&gt;code&lt;/CodeSnippet&gt; elements.</summary>
    public class CodeSnippets : List<CodeSnippet>, ICodeSnippetsProvider
    {
        public void LoadStream(TextReader reader)
        {
            var document = new XmlDocument();
            // Load runs before anything is added, so malformed XML throws with the list unchanged;
            // a valid document appends to what is already there, so loading twice duplicates
            // entries.
            document.Load(reader);
            foreach (XmlElement element in document.GetElementsByTagName("CodeSnippet"))
                Add(new CodeSnippet { Name = element.GetAttribute("Name"), Description = element.GetAttribute("Description"), Code = element.InnerText });
        }
    }
}
