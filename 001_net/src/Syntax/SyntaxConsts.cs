namespace Veldevik.Syntax
{
    public static class SyntaxConsts
    {
        /// <summary>Where the caret goes in inserted text.</summary>
        public const string DefaultCaretSymbol = "|";
        public const string DefaultBrTag = "<br>";
        public const string DefaultBoldTag = "<b>";
        public const string DefaultBoldEndTag = "</b>";
    }
}
