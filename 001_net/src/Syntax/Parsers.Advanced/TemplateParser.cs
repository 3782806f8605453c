/*
 * Lexes text into tokens by the current lexer state and builds a tree of tags, attributes, text,
 * comments and code as it goes. Parse indexes where each line starts, so offsets become
 * Point(column, line), then calls ParseBody until the text ends. A tag closed by '>' becomes the
 * tree's Current node and later nodes nest in it until a matching close tag moves Current back to
 * the tag's parent; anything left open is ended at the text's end. Server scripts are lexed by a
 * separate script parser reading the same text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using Veldevik.Syntax.Parsers;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Parses XML and HTML into a syntax tree: tags with their attributes and values, text, comments,
    /// and the template blocks and server scripts of a template language.
    /// </summary>
    public partial class HtmlTemplateParser : SyntaxParser
    {
        protected LexerProc lexTagProc;
        protected TemplateLanguage template;
        protected CsHtmlParser csParser;
        protected VbHtmlParser vbParser;
        /// <summary>
        /// Built once and reused: Parse clears it rather than making a new one.
        /// </summary>
        private readonly SyntaxTree syntaxTree = new();
        /// <summary>
        /// Starts as {0} so Pos and GetLine work on the empty text before any Parse.
        /// </summary>
        private int[] lineStarts = { 0 };

        public HtmlTemplateParser()
        {
            // The base constructor has already called InitLexer, so both script parsers are still
            // null while it runs; field initializers ran before that.
            csParser = CreateCsParser();
            vbParser = CreateVbParser();
        }

        public ISyntaxTree SyntaxTree => syntaxTree;

        public TemplateLanguage Template => template;

        public void Parse(string text)
        {
            source = text;
            currentPos = 0;
            State = (int)XmlParserState.Default;
            template = TemplateLanguage.None;
            var starts = new List<int> { 0 };
            // Each line starts just after a '\n': "a\nbc" gives {0, 2}.
            for (var i = text.IndexOf('\n'); i >= 0; i = text.IndexOf('\n', i + 1))
                starts.Add(i + 1);
            lineStarts = starts.ToArray();
            syntaxTree.Clear();
            while (ParseBody())
            {
            }
            // Ends every node still open, from the innermost up to and including the root, at the
            // end of the text.
            for (var node = syntaxTree.Current; node != null; node = node.Parent)
                ((SyntaxNode)node).End(Pos(source.Length));
        }

        /// <summary>The text of a line, without its line break.</summary>
        public string GetLine(int line)
        {
            var end = line + 1 < lineStarts.Length ? lineStarts[line + 1] : source.Length;
            return source.Substring(lineStarts[line], end - lineStarts[line]).TrimEnd('\r', '\n');
        }

        protected override void InitLexer()
        {
            lexTagProc = LexTag;
            // In Default state only '<' goes to LexTag and all else is text for LexDefault; in
            // Value state '/' is not registered, so an unquoted value such as /x stays one string.
            RegisterLexerProc((int)XmlParserState.Default, new[] { '<' }, lexTagProc);
            RegisterLexerProc((int)XmlParserState.Tag, new[] { '<', '>', '/' }, lexTagProc);
            RegisterLexerProc((int)XmlParserState.Value, new[] { '<', '>' }, lexTagProc);
        }

        protected virtual int LexTag()
        {
            if (At("<!") || At("<?"))
            {
                // Comments, declarations, processing instructions and CDATA skip to their own end
                // marker, or to the end of the text if it is missing; CDATA counts as text, the
                // rest as a comment, and the state is kept.
                var end = At("<!--") ? "-->" : At("<![CDATA[") ? "]]>" : ">";
                var i = source.IndexOf(end, currentPos + 2, StringComparison.Ordinal);
                currentPos = i < 0 ? source.Length : i + end.Length;
                return (int)(end == "]]>" ? XmlLexerToken.TEXT : XmlLexerToken.COMMENT);
            }
            char c = source[currentPos];
            if (c == '<')
            {
                var close = At("</");
                State = (int)XmlParserState.Tag;
                currentPos += close ? 2 : 1;
                return (int)(close ? XmlLexerToken.CLOSE : XmlLexerToken.LESS);
            }
            // '>' and "/>" end the tag and return to Default state; a '/' not followed by '>' is
            // an error token that consumes it and keeps the state.
            var token = c == '>' ? XmlLexerToken.GREATER : At("/>") ? XmlLexerToken.END : XmlLexerToken.TOKEN_ERROR;
            currentPos += token == XmlLexerToken.END ? 2 : 1;
            if (token != XmlLexerToken.TOKEN_ERROR)
                State = (int)XmlParserState.Default;
            return (int)token;
        }

        protected override int LexDefault()
        {
            char c = source[currentPos];
            // In Default state text runs up to the next '<'; it is never empty, since '<' itself
            // goes to LexTag.
            if (State == (int)XmlParserState.Default)
            {
                var i = source.IndexOf('<', currentPos);
                currentPos = i < 0 ? source.Length : i;
                return (int)XmlLexerToken.TEXT;
            }
            if (char.IsWhiteSpace(c))
            {
                while (currentPos < source.Length && char.IsWhiteSpace(source[currentPos]))
                    currentPos++;
                // NextToken sets tokenPos again past the whitespace, so Token() leaves it out;
                // whitespace up to the end gives EofToken.
                return NextToken();
            }
            if (c == '=')
            {
                currentPos++;
                State = (int)XmlParserState.Value;
                return (int)XmlLexerToken.EQUAL;
            }
            if (c == '"' || c == '\'')
            {
                // The string keeps its quotes and runs to the same quote character, or to the end
                // if unclosed.
                var i = source.IndexOf(c, currentPos + 1);
                currentPos = i < 0 ? source.Length : i + 1;
                State = (int)XmlParserState.Tag;
                return (int)XmlLexerToken.STRING;
            }
            if (State == (int)XmlParserState.Value)
            {
                // An unquoted value ends at whitespace or '>': in <a b=c d> it is "c".
                while (currentPos < source.Length && !char.IsWhiteSpace(source[currentPos]) && source[currentPos] != '>')
                    currentPos++;
                State = (int)XmlParserState.Tag;
                return (int)XmlLexerToken.STRING;
            }
            var start = currentPos;
            // Names may hold letters, digits and _ : - . as in xml:lang or data-id; any other
            // character becomes a one-character error token so lexing always moves on.
            while (currentPos < source.Length && (char.IsLetterOrDigit(source[currentPos]) || "_:-.".IndexOf(source[currentPos]) >= 0))
                currentPos++;
            if (currentPos > start)
                return (int)XmlLexerToken.NAME;
            currentPos++;
            return (int)XmlLexerToken.TOKEN_ERROR;
        }

        protected virtual bool ParseBody() => ParseToken();

        protected virtual CsHtmlParser CreateCsParser() => new(this);

        protected virtual VbHtmlParser CreateVbParser() => new(this);

        /// <summary>Reads the language of a template's Page directive, the lexer being at its start.</summary>
        protected void CheckTemplate()
        {
            var end = source.IndexOf("%>", currentPos, StringComparison.Ordinal);
            var directive = source.Substring(currentPos, (end < 0 ? source.Length : end) - currentPos);
            // Looks only up to the first "%>": Language="VB" in any case gives Vb, any other value
            // such as "C#" (matched because # is in the class) gives Cs, and no match leaves the
            // language as it was.
            var match = Regex.Match(directive, @"\bLanguage\s*=\s*[""']?([\w#]+)", RegexOptions.IgnoreCase);
            if (match.Success)
                template = match.Groups[1].Value.Equals("VB", StringComparison.OrdinalIgnoreCase) ? TemplateLanguage.Vb : TemplateLanguage.Cs;
        }

        /// <summary>A server script's language is C# unless a Page directive said otherwise.</summary>
        protected void DefineTemplateLanguage()
        {
            // Fills in only an unset language, so a directive's choice is kept.
            if (template == TemplateLanguage.None)
                template = TemplateLanguage.Cs;
        }

        /// <summary>
        /// Hands a server script's body to the script parser up to the script's end tag, the lexer state staying in
        /// [minState, maxState) meanwhile; adds the body as a code node named after its language.
        /// </summary>
        protected bool ParseTemplateBody(ScriptParser parser, int minState, int maxState, string language)
        {
            var start = currentPos;
            parser.source = source;
            parser.currentPos = start;
            // The script parser treats state 0 as the end of the script, so it starts at 1 and
            // runs until it returns to 0 or the text ends.
            parser.State = 1;
            while (parser.State != 0 && parser.currentPos < source.Length)
            {
                var pos = parser.currentPos;
                parser.NextToken();
                if (parser.State != 0)
                {
                    // Mirrors the script's state into this parser's range: minState 10, maxState
                    // 13 and script state 5 give min(15, 12) = 12.
                    State = Math.Min(minState + parser.State, maxState - 1);
                    // Forces one character of progress when a token did not move, so the loop
                    // cannot spin in place.
                    if (parser.currentPos == pos)
                        parser.currentPos++;
                }
            }
            currentPos = parser.currentPos;
            Add(XmlNodeType.Code, language, start).End(Pos(currentPos));
            return ParseToken();
        }

        private bool ParseToken()
        {
            var token = NextToken();
            var start = tokenPos;
            switch (token)
            {
                case EofToken:
                    return false;
                case (int)XmlLexerToken.TEXT:
                    var text = Token();
                    // Text of only whitespace gets no node; other tokens reaching this switch add
                    // nothing and parsing goes on.
                    if (text.Trim().Length > 0)
                        Add(XmlNodeType.Text, text, start).End(Pos(currentPos));
                    break;
                case (int)XmlLexerToken.COMMENT:
                    Add(XmlNodeType.Comment, string.Empty, start).End(Pos(currentPos));
                    break;
                case (int)XmlLexerToken.LESS:
                    ParseTag(start);
                    break;
                case (int)XmlLexerToken.CLOSE:
                    ParseCloseTag();
                    break;
            }
            return true;
        }

        // A LESS longer than '<' (the template's "<%") opens a code block, ended by its GREATER.
        private void ParseTag(int start)
        {
            var code = currentPos - start > 1;
            var node = Add(code ? XmlNodeType.Code : XmlNodeType.OpenTag, string.Empty, start);
            SyntaxNode attributes = null, value = null;
            while (true)
            {
                var token = NextToken();
                switch (token)
                {
                    case (int)XmlLexerToken.NAME:
                        // The first name before any attribute is the tag name; later names are
                        // attribute names, all held as Value children of one Attribute node: in <a
                        // href="x" id=y> both href and id sit under it.
                        if (node.Name.Length == 0 && attributes == null)
                        {
                            node.Name = Token();
                            break;
                        }
                        attributes ??= node.Add(new SyntaxNode((int)XmlNodeType.Attribute, string.Empty, Pos(tokenPos)));
                        value = attributes.Add(new SyntaxNode((int)XmlNodeType.Value, Token(), Pos(tokenPos)));
                        value.End(Pos(currentPos));
                        attributes.End(Pos(currentPos));
                        break;
                    // A string pairs with the last attribute name still waiting for one and is
                    // stored on it as a Value attribute, quotes kept; a string with no waiting
                    // name is dropped.
                    case (int)XmlLexerToken.STRING when value != null:
                        var range = new TextRange(Pos(tokenPos), Pos(currentPos));
                        value.Attributes.Add(new SyntaxAttribute(XmlNodeType.Value.ToString(), Token(), range));
                        value.End(range.EndPoint);
                        attributes.End(range.EndPoint);
                        value = null;
                        break;
                    case (int)XmlLexerToken.GREATER:
                    case (int)XmlLexerToken.END:
                        node.Attributes.Add(new SyntaxAttribute(((XmlLexerToken)token).ToString(), Token(), new TextRange(Pos(tokenPos), Pos(currentPos))));
                        node.End(Pos(currentPos));
                        // Only a non-code tag ended by '>' becomes Current so later nodes nest in
                        // it; "/>" closes the tag at once.
                        if (token == (int)XmlLexerToken.GREATER && !code)
                            syntaxTree.Current = node;
                        return;
                    case EofToken:
                    case (int)XmlLexerToken.LESS:
                    case (int)XmlLexerToken.CLOSE:
                    case (int)XmlLexerToken.COMMENT:
                        // an unended tag: the next token starts anew
                        currentPos = tokenPos;
                        State = (int)XmlParserState.Default;
                        node.End(Pos(currentPos));
                        return;
                }
            }
        }

        private void ParseCloseTag()
        {
            var name = string.Empty;
            int token;
            while ((token = NextToken()) != (int)XmlLexerToken.GREATER && token != EofToken)
            {
                if (token == (int)XmlLexerToken.NAME && name.Length == 0)
                    name = Token();
            }
            State = (int)XmlParserState.Default;
            // Walks up from Current to the nearest open tag of that name, case ignored, so </DIV>
            // closes <div>; it and every tag opened inside it end at the close tag and Current
            // goes to its parent. With no match nothing changes.
            for (var node = syntaxTree.Current; node != syntaxTree.Root; node = node.Parent)
            {
                if (string.Equals(node.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    for (var open = syntaxTree.Current; open != node.Parent; open = open.Parent)
                        ((SyntaxNode)open).End(Pos(currentPos));
                    syntaxTree.Current = node.Parent;
                    return;
                }
            }
        }

        private SyntaxNode Add(XmlNodeType type, string name, int start) =>
            ((SyntaxNode)syntaxTree.Current).Add(new SyntaxNode((int)type, name, Pos(start)));

        private string Token() => source.Substring(tokenPos, currentPos - tokenPos);

        private Point Pos(int offset)
        {
            var line = Array.BinarySearch(lineStarts, offset);
            if (line < 0)
                line = ~line - 1;
            return new Point(offset - lineStarts[line], line);
        }
    }
}
