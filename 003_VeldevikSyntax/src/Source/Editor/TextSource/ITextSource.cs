/*
 * Lets a text source's lexer be read and replaced.
 */
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor.TextSource
{
    public interface ITextSource
    {
        ILexer Lexer { get; set; }
    }
}
