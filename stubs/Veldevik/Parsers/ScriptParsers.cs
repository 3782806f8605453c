// Stand-in for the Veldevik C# and VB parsers that HtmlTemplateParser hands a server script's body to:
// they lex the script (strings and comments whole, so that a "</" inside them is no end) up to its end tag,
// which they meet through the LexHtmlComment hook at each '<'.
using Veldevik.Syntax.Parsers;

namespace Veldevik.Syntax.Parsers.Advanced
{
    public partial class HtmlTemplateParser
    {
        protected abstract class ScriptParser : SyntaxParser
        {
            protected const int CodeState = 1;
            protected const int CommentToken = 2;
            protected const int CodeToken = 3;
            protected const int StringToken = 4;

            protected readonly HtmlTemplateParser owner;

            protected ScriptParser(HtmlTemplateParser owner) => this.owner = owner;

            protected abstract string LineComment { get; }

            private bool CSharp => LineComment == "//";

            protected override void InitLexer()
            {
                RegisterLexerProc(CodeState, new[] { '<' }, LexHtmlComment);
                RegisterLexerProc(CodeState, new[] { '"' }, LexString);
            }

            /// <summary>At a '<': an HTML comment is skipped whole; any other '<' is code.</summary>
            protected virtual int LexHtmlComment()
            {
                if (At("<!--"))
                    return SkipTo("-->", CommentToken);
                currentPos++;
                return CodeToken;
            }

            protected virtual int LexString()
            {
                currentPos++;
                while (currentPos < source.Length && source[currentPos] != '"')
                    currentPos += source[currentPos] == '\\' && CSharp ? 2 : 1;
                currentPos++;
                return StringToken;
            }

            protected override int LexDefault()
            {
                if (At(LineComment))
                    return SkipTo("\n", CommentToken);
                if (At("/*") && CSharp)
                    return SkipTo("*/", CommentToken);
                do
                    currentPos++;
                while (currentPos < source.Length && char.IsLetterOrDigit(source[currentPos]));
                return CodeToken;
            }

            private int SkipTo(string end, int token)
            {
                var i = source.IndexOf(end, currentPos + 1, System.StringComparison.Ordinal);
                currentPos = i < 0 ? source.Length : i + end.Length;
                return token;
            }
        }

        protected class CsHtmlParser : ScriptParser
        {
            public CsHtmlParser(HtmlTemplateParser owner) : base(owner)
            {
            }

            protected override string LineComment => "//";
        }

        protected class VbHtmlParser : ScriptParser
        {
            public VbHtmlParser(HtmlTemplateParser owner) : base(owner)
            {
            }

            protected override string LineComment => "'";
        }
    }
}
