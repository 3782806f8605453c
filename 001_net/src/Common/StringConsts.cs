/*
 * Fixed display texts: a suffix pattern for overloaded methods and the captions of the completion
 * categories. Each is a compile-time constant, so its value is copied into any assembly that reads
 * it.
 */
namespace Veldevik.Common
{
    /// <summary>Texts shown to the user.</summary>
    public static class StringConsts
    {
        /// <summary>
        /// Holds one composite-format placeholder, {0}, so it takes string.Format with a single
        /// argument: 3 gives "(+ 3 overload(s))".
        /// </summary>
        public const string MethodOverloads = "(+ {0} overload(s))";
        public const string CategoryNamespaces = "Namespaces";
        public const string CategoryClasses = "Classes";
        public const string CategoryConstants = "Constants";
        public const string CategoryDelegates = "Delegates";
        public const string CategoryEnums = "Enums";
        public const string CategoryFields = "Fields";
        public const string CategoryEvents = "Events";
        public const string CategoryInterfaces = "Interfaces";
        public const string CategoryMethods = "Methods";
        public const string CategoryExtensionMethods = "Extension Methods";
        public const string CategoryProperties = "Properties";
        public const string CategoryStructs = "Structures";
        public const string CategorySnippets = "Snippets";
        public const string CategoryKeywords = "Keywords";
    }
}
