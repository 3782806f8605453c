/*
 * Token kinds of the XML lexer and node kinds of the syntax tree; both are stored as int, so their
 * order fixes their values.
 */
namespace Veldevik.Syntax
{
    public enum XmlLexerToken
    {
        TEXT,
        COMMENT,
        LESS,
        CLOSE,
        GREATER,
        END,
        NAME,
        EQUAL,
        STRING,
        TOKEN_ERROR
    }

    public enum XmlNodeType
    {
        MainNode,
        OpenTag,
        Attribute,
        Value,
        Text,
        Comment,
        Code
    }
}
