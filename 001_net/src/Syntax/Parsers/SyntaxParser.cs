/*
 * Drives lexing: each (state, character) pair can map to a procedure, and NextToken marks where a
 * token starts, returns EofToken at the end of the text, and otherwise calls the mapped procedure
 * or LexDefault.
 */
using System.Collections.Generic;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers
{
    public delegate int LexerProc();

    public enum XmlParserState
    {
        Default,
        Tag,
        Value
    }

    public enum TemplateLanguage
    {
        None,
        Cs,
        Vb
    }

    /// <summary>
    /// Lexer base: in each lexer state, the characters a token may start with map to the procedure lexing it.
    /// </summary>
    public abstract class SyntaxParser : ISyntaxParser
    {
        public const int EofToken = -1;

        /// <summary>
        /// Internal access lets another parser set these and run this one over the same text.
        /// </summary>
        protected internal string source = string.Empty;
        protected internal int currentPos;
        protected int tokenPos;
        /// <summary>
        /// Registering the same state and character again replaces the earlier procedure.
        /// </summary>
        private readonly Dictionary<(int, char), LexerProc> lexerProcs = new();

        /// <summary>
        /// Calls InitLexer before any derived constructor body runs.
        /// </summary>
        protected SyntaxParser() => InitLexer();

        public int State { get; set; }
        public ILexScheme Scheme { get; } = new LexScheme();
        public ICodeCompletionRepository CompletionRepository { get; protected set; }

        protected void RegisterLexerProc(int state, char[] chars, LexerProc proc)
        {
            foreach (char c in chars)
                lexerProcs[(state, c)] = proc;
        }

        protected abstract void InitLexer();

        /// <summary>Lexes a token whose first character has no procedure of its own.</summary>
        protected abstract int LexDefault();

        protected internal int NextToken()
        {
            tokenPos = currentPos;
            if (currentPos >= source.Length)
                return EofToken;
            // Every procedure must advance currentPos; one that does not leaves the caller lexing
            // the same token again.
            return lexerProcs.TryGetValue((State, source[currentPos]), out LexerProc proc) ? proc() : LexDefault();
        }

        /// <summary>
        /// Compares at most text.Length characters; near the end a shorter remainder compares
        /// unequal, so At is false.
        /// </summary>
        protected bool At(string text) => string.CompareOrdinal(source, currentPos, text, 0, text.Length) == 0;
    }
}
