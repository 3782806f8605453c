/*
 * A lexer that also exposes a code completion repository.
 */
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax
{
    public interface ISyntaxParser : ILexer
    {
        ICodeCompletionRepository CompletionRepository { get; }
    }
}
