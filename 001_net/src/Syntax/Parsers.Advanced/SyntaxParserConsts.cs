/*
 * Names of the code completion categories, as compile-time string constants. A const value is
 * copied into every assembly that uses it, so changing one needs those assemblies rebuilt.
 */
namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>Names of the code completion categories.</summary>
    public static class SyntaxParserConsts
    {
        public const string CategoryNamespaces = "namespaces";
        public const string CategoryClasses = "classes";
        public const string CategoryConstants = "constants";
        public const string CategoryDelegates = "delegates";
        public const string CategoryEnums = "enums";
        public const string CategoryFields = "fields";
        public const string CategoryEvents = "events";
        public const string CategoryInterfaces = "interfaces";
        public const string CategoryMethods = "methods";
        public const string CategoryExtensionMethods = "extensionMethods";
        public const string CategoryProperties = "properties";
        public const string CategoryStructs = "structs";
        public const string CategorySnippets = "snippets";
        public const string CategoryKeywords = "keywords";
    }
}
