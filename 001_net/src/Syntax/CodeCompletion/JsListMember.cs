using System;
using Veldevik.Common;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Represents a member for JavaScript specifically.
    /// </summary>
    public class JsListMember : ListMember
    {
        /// <summary>
        /// Gets or sets if full description should be constructed for this member.
        /// </summary>
        private bool fullDescription = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="JsListMember"/> class.
        /// </summary>
        public JsListMember()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsListMember"/> class.
        /// </summary>
        /// <param name="owner">The owner of this member.</param>
        /// <param name="fullDescription">Whether full description should be constructed for this member.</param>
        public JsListMember(IListMembers owner, bool fullDescription)
            : base(owner) => this.fullDescription = fullDescription;

        /// <summary>
        /// Gets the description of this member (used for quick info tooltip for example).
        /// </summary>
        public override string Description
        {
            get
            {
                // With UseParentDescription set, only the inherited description is shown.
                if (!Attributes.HasFlag(CodeCompletionPartAttributes.UseParentDescription))
                {
                    // HTML formatting is used only when there is an owner that asks for it.
                    var member = GetDescription(Owner != null && Owner.UseHtmlFormatting);
                    // In full mode, the member's own text comes first and the inherited
                    // description follows on a new line. Otherwise the own text wins whenever it
                    // is non-empty.
                    if (fullDescription)
                    {
                        // The separator is a <br> tag under HTML formatting and CRLF otherwise.
                        if (base.Description is not "")
                            member += (Owner != null && Owner.UseHtmlFormatting ?
                                SyntaxConsts.DefaultBrTag : "\r\n") + base.Description;
                        return member;
                    }
                    else if (member is not "")
                        return member;
                    return base.Description;
                }
                else
                    return base.Description;
            }
        }

        /// <summary>
        /// Gets the category of this member.
        /// </summary>
        public override CodeCompletionCategory Category
        {
            // The category is computed on first read and stored back into base.Category, so later
            // reads reuse it. Member types without a category all share the one static
            // "Uncategorized" instance.
            get => base.Category is null ?
            (base.Category = GetCategoryInfo(MemberType) ?? uncategorized) : base.Category;
        }

        /// <summary>
        /// Gets the bare minimum description for this member.
        /// </summary>
        protected virtual string Desc
        {
            get
            {
                // In short mode the text starts empty and only parameter or overload parts can
                // fill it.
                string result = fullDescription ? JoinWithSpace(Qualifier, DisplayText)
                    : string.Empty;

                switch (MemberType)
                {
                    case (int)MemberMethods.Methods:
                    case (int)MemberMethods.Properties:
                        // A current parameter with its own description replaces the whole text, so
                        // the tooltip shows just that parameter.
                        if (Parameters is not null && CurrentParamIndex >= 0 &&
                            CurrentParamIndex < Parameters.Count)
                        {
                            string paramDescription = Parameters[CurrentParamIndex].Description;
                            if (paramDescription is not "")
                                return paramDescription;
                        }
                        if (fullDescription)
                            result = JoinWithSpace(result, ParamText);
                        break;
                    default:
                        break;

                }

                // The data type follows as " : type", for example "x : int".
                if (fullDescription && DataType is not "")
                    result += " : " + DataType;

                switch (MemberType)
                {
                    case (int)MemberMethods.Methods:
                    case (int)MemberMethods.Properties:
                        // The overload count is added only for methods and properties, and only
                        // when it is above zero.
                        if (fullDescription && Overloads > 0)
                            result = JoinWithSpace(result, string.Format(
                                Common.StringConsts.MethodOverloads, Overloads));
                        break;

                    default:
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Converts a type name to lowercase if it is a built-in type.
        /// </summary>
        /// <param name="dataType">The name of the type.</param>
        /// <returns>The type name, if the type is not built-in; otherwise, the lowercased type name.</returns>
        public static string DataTypeToLower(string dataType)
        {
            // Only built-in names are lowercased: "Int32" stays as it is, while "String[]" becomes
            // "string[]".
            return IsBuiltInType(dataType) ? dataType.ToLower() : dataType;
        }

        /// <summary>
        /// Determines if the specified type is a built-in type (like int, void, float etc.)
        /// </summary>
        /// <param name="dataType">The name of the type.</param>
        /// <returns><c>true</c> if this is a built-in type; otherwise, <c>false</c>.</returns>
        public static bool IsBuiltInType(string dataType)
        {
            // Any array suffix is cut off at '[' before the lookup. The comparison ignores case,
            // so "INT[]" counts as built-in.
            var types = dataType.Split('[');
            switch (types[0].ToLower())
            {
                case "void":
                case "char":
                case "byte":
                case "short":
                case "int":
                case "long":
                case "float":
                case "double":
                case "single":
                case "unsigned":
                case "boolean":
                case "object":
                case "string":
                case "ubyte":
                case "ushort":
                case "ulong":
                case "uint":
                case "sbyte":
                case "sshort":
                case "slong":
                case "sint":
                case "decimal":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the text of method parameters.
        /// </summary>
        /// <param name="useFormatting">if set to <c>true</c>, then formatting should be applied.</param>
        /// <returns>Text of method parameters.</returns>
        public override string GetParamText(bool useFormatting)
        {
            // The base text wins when it is non-empty. Otherwise the full (non-compact) list is
            // built, with formatting only when there is no owner or the owner uses HTML.
            var default_behavior = base.GetParamText(useFormatting);
            if (default_behavior is null || default_behavior is "")
                return GetParamText(useFormatting && (Owner == null || Owner.UseHtmlFormatting), false);
            return default_behavior;
        }

        /// <summary>
        /// Gets the text of method parameters.
        /// </summary>
        /// <param name="useFormatting">if set to <c>true</c>, then formatting should be applied.</param>
        /// <param name="compact">if set to <c>true</c>, then names of method arguments will be used instead of their DataType</param>
        /// <returns>Text of method parameters.</returns>
        protected virtual string GetParamText(bool useFormatting, bool compact)
        {
            string result = string.Empty;

            if (Parameters is not null)
            {
                for (int i = 0; i < Parameters.Count; i++)
                {
                    var pm = Parameters[i];
                    // Compact mode lists bare names. Otherwise a parameter's own Text is used if
                    // set, else qualifier, type and name joined by spaces.
                    string item = compact ? pm.Name :
                        (pm.Text != string.Empty ? pm.Text : JoinWithSpace(
                        this.GetQualifier(pm.Qualifier, useFormatting),
                        this.GetDataType(DataTypeToLower(pm.DataType),
                        IsBuiltInType(pm.DataType), useFormatting),
                        pm.Name)
                        );

                    // Under formatting, the parameter at CurrentParamIndex is shown in bold.
                    if (useFormatting && i == CurrentParamIndex)
                        item = SyntaxConsts.DefaultBoldTag + item +
                            SyntaxConsts.DefaultBoldEndTag;
                    // Items are joined with ", ", giving for example "int a, string b".
                    result = result != string.Empty ? result + ", " + item : item;
                }
            }

            switch (MemberType)
            {
                case (int)MemberMethods.Properties:
                    // Properties use brackets and give an empty string when there are no
                    // parameters. Every other member type always gets parentheses, so an empty
                    // list gives "()".
                    return result is not "" ? "[" + result + "]" : result;
                default:
                    return "(" + result + ")";
            }
        }

        /// <summary>
        /// Gets the description of this member.
        /// </summary>
        /// <param name="useFormatting">if set to <c>true</c>, then formatting will be applied to the displayed information.</param>
        /// <returns>The description of this member.</returns>
        protected virtual string GetDescription(bool useFormatting)
        {
            // In short mode the text starts empty. In full mode it is the qualifier followed by
            // the display name.
            string result = fullDescription ? JoinWithSpace(this.GetQualifier(Qualifier, useFormatting),
                this.GetQualifiedName(DisplayText, MemberType, IsBuiltInType(DisplayText),
                useFormatting)) : string.Empty;

            switch (MemberType)
            {
                case (int)MemberMethods.Methods:
                case (int)MemberMethods.Properties:
                case (int)MemberMethods.ExtentionMethods:
                    if (Parameters is not null && CurrentParamIndex >= 0 &&
                        CurrentParamIndex < Parameters.Count)
                    {
                        // Under HTML formatting, the parameter's name inside its description is
                        // shown in bold italic with a colon after it.
                        string paramDescription = useFormatting && Parameters[CurrentParamIndex].Description != string.Empty ?
                            Parameters[CurrentParamIndex].Description.Replace(Parameters[CurrentParamIndex].Name, "<b><i>" +
                            Parameters[CurrentParamIndex].Name + ":</i></b>", StringComparison.Ordinal, true) :
                            Parameters[CurrentParamIndex].Description;
                        if (paramDescription is not "")
                            return paramDescription;
                    }
                    // The parameter list is appended with no space, giving "name(a, b)". Desc, by
                    // contrast, joins with a space.
                    if (fullDescription)
                        result += ParamText;
                    break;
                default:
                    break;

            }

            if (fullDescription)
            {
                if (DataType != string.Empty)
                    result += " : " + this.GetDataType(DataTypeToLower(DataType),
                        IsBuiltInType(DataType), useFormatting);

                switch (MemberType)
                {
                    case (int)MemberMethods.Methods:
                    case (int)MemberMethods.Properties:
                    case (int)MemberMethods.ExtentionMethods:
                        if (Parameters is not null && CurrentParamIndex >= 0 &&
                            CurrentParamIndex < Parameters.Count)
                        {
                            string paramDescription = useFormatting && Parameters[CurrentParamIndex].Description != string.Empty ?
                                Parameters[CurrentParamIndex].Description.Replace(Parameters[CurrentParamIndex].Name, "<b><i>" +
                            Parameters[CurrentParamIndex].Name + ":</i></b>", StringComparison.Ordinal, true) :
                            Parameters[CurrentParamIndex].Description;
                            if (paramDescription is not "")
                                return paramDescription;
                        }
                        // The overload count is shown only in full mode, and only when it is above
                        // zero.
                        if (Overloads > 0)
                            result = JoinWithSpace(result, string.Format(
                                Common.StringConsts.MethodOverloads, Overloads));
                        break;

                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the category information for the specified member type.
        /// </summary>
        /// <param name="memberType">Type of the member.</param>
        /// <returns>Category information for the specified member type.</returns>
        private CodeCompletionCategory GetCategoryInfo(int memberType)
        {
            // The category id is the member-type number as text, so each member type maps to its
            // own id.
            CodeCompletionCategory makeCategory(string categoryName, string categoryDisplayName)
                => new(memberType.ToString(), categoryName,
                categoryDisplayName, memberType);

            switch (memberType)
            {
                case (int)MemberMethods.Namespaces:
                    return makeCategory(SyntaxParserConsts.CategoryNamespaces,
                        Common.StringConsts.CategoryNamespaces);
                case (int)MemberMethods.Classes:
                    return makeCategory(SyntaxParserConsts.CategoryClasses,
                        Common.StringConsts.CategoryClasses);
                case (int)MemberMethods.Constants:
                    return makeCategory(SyntaxParserConsts.CategoryConstants,
                        Common.StringConsts.CategoryConstants);
                case (int)MemberMethods.Delegates:
                    return makeCategory(SyntaxParserConsts.CategoryDelegates,
                        Common.StringConsts.CategoryDelegates);
                case (int)MemberMethods.Enums:
                    return makeCategory(SyntaxParserConsts.CategoryEnums,
                        Common.StringConsts.CategoryEnums);
                case (int)MemberMethods.Fields:
                // Variables are listed under the same category as fields.
                case (int)MemberMethods.Variables:
                    return makeCategory(SyntaxParserConsts.CategoryFields,
                        Common.StringConsts.CategoryFields);
                case (int)MemberMethods.Events:
                    return makeCategory(SyntaxParserConsts.CategoryEvents,
                        Common.StringConsts.CategoryEvents);
                case (int)MemberMethods.Interfaces:
                    return makeCategory(SyntaxParserConsts.CategoryInterfaces,
                        Common.StringConsts.CategoryInterfaces);
                case (int)MemberMethods.Methods:
                    return makeCategory(SyntaxParserConsts.CategoryMethods,
                        Common.StringConsts.CategoryMethods);
                case (int)MemberMethods.ExtentionMethods:
                    return makeCategory(SyntaxParserConsts.CategoryExtensionMethods,
                        Common.StringConsts.CategoryExtensionMethods);
                case (int)MemberMethods.Properties:
                    return makeCategory(SyntaxParserConsts.CategoryProperties,
                        Common.StringConsts.CategoryProperties);
                case (int)MemberMethods.Structures:
                    return makeCategory(SyntaxParserConsts.CategoryStructs,
                        Common.StringConsts.CategoryStructs);
                case (int)MemberMethods.Snippets:
                    return makeCategory(SyntaxParserConsts.CategorySnippets,
                        Common.StringConsts.CategorySnippets);
                case (int)MemberMethods.Keywords:
                    return makeCategory(SyntaxParserConsts.CategoryKeywords,
                        Common.StringConsts.CategoryKeywords);
                default:
                    // A null result makes Category fall back to "Uncategorized".
                    return null;
            }
        }

        /// <summary>
        /// Represents an "Uncategorized" category
        /// </summary>
        private static CodeCompletionCategory uncategorized = new("Uncategorized",
            "Uncategorized");
    }
}
