/*
 * Models the entries of a completion list and the texts shown for them. A list creates members
 * that know it as owner, sorts them by name and gives each column's text; the .NET list adds a
 * data-type column. A static helper turns data types, qualifiers and names into colored or bold
 * HTML when formatting is on, and returns them as given otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Members' MemberType holds these values cast to int, and GetQualifiedName switches on them,
    /// so their order, Namespaces 0 to Keywords 14, must not change.
    /// </summary>
    public enum MemberMethods
    {
        Namespaces,
        Classes,
        Constants,
        Delegates,
        Enums,
        Fields,
        Variables,
        Events,
        Interfaces,
        Methods,
        ExtentionMethods,
        Properties,
        Structures,
        Snippets,
        Keywords
    }

    [Flags]
    public enum CodeCompletionPartAttributes
    {
        None = 0,
        UseParentDescription = 1
    }

    public class CodeCompletionCategory
    {
        /// <summary>
        /// Uses the name as id too and -1 as member type.
        /// </summary>
        public CodeCompletionCategory(string name, string displayName)
            : this(name, name, displayName, -1)
        {
        }

        public CodeCompletionCategory(string id, string name, string displayName, int memberType)
        {
            Id = id;
            Name = name;
            DisplayName = displayName;
            MemberType = memberType;
        }

        public string Id { get; }
        public string Name { get; }
        public string DisplayName { get; }
        public int MemberType { get; }
    }

    public interface IListMember
    {
        string Name { get; set; }
        string DisplayText { get; set; }
        string InsertText { get; set; }
        string Text { get; set; }
        string Description { get; set; }
        string DataType { get; set; }
        string Qualifier { get; set; }
        int ImageIndex { get; set; }
        int MemberType { get; set; }
        int Overloads { get; set; }
        IListMembers Parameters { get; set; }
        CodeCompletionCategory Category { get; }
    }

    public interface IListMembers : IEnumerable<IListMember>
    {
        int Count { get; }
        IListMember this[int index] { get; }
        bool UseHtmlFormatting { get; set; }
        ImageList Images { get; set; }
        AlphaImageList AlphaImages { get; set; }
        int SelIndex { get; set; }

        IListMember CreateListMember();
        void Add(IListMember member);
        void Sort();
        string GetColumnText(int index, int column);
    }

    public class ListMember : IListMember
    {
        private string displayText;
        private string paramText = string.Empty;

        public ListMember()
        {
        }

        public ListMember(IListMembers owner) => Owner = owner;

        public IListMembers Owner { get; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Reads Name while unset; setting null brings that fallback back.
        /// </summary>
        public string DisplayText { get => displayText ?? Name; set => displayText = value; }
        public string InsertText { get; set; }
        public string Text { get; set; } = string.Empty;
        public virtual string Description { get; set; } = string.Empty;
        public string DataType { get; set; } = string.Empty;
        public string Qualifier { get; set; } = string.Empty;
        public int ImageIndex { get; set; } = -1;
        public int MemberType { get; set; } = -1;
        public int Overloads { get; set; }
        public IListMembers Parameters { get; set; }
        public int CurrentParamIndex { get; set; } = -1;
        public CodeCompletionPartAttributes Attributes { get; set; }
        public virtual CodeCompletionCategory Category { get; set; }

        /// <summary>The parameters' text: as set, or as the member makes it from <see cref="Parameters"/>.</summary>
        public string ParamText { get => GetParamText(true); set => paramText = value; }

        public virtual string GetParamText(bool useFormatting) => paramText;

        /// <summary>
        /// Skips null and empty parts so no double spaces appear: ("public", "", "int") gives
        /// "public int".
        /// </summary>
        protected static string JoinWithSpace(params string[] parts) =>
            string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
    }

    public class ListMembers : List<IListMember>, IListMembers
    {
        public bool UseHtmlFormatting { get; set; }
        public ImageList Images { get; set; }
        public AlphaImageList AlphaImages { get; set; }
        public int SelIndex { get; set; } = -1;

        /// <summary>
        /// Sets this list as owner but does not add the member; Add does that.
        /// </summary>
        public virtual IListMember CreateListMember() => new ListMember(this);

        /// <summary>
        /// Hides List.Sort() rather than overriding it, so this order applies only through a
        /// ListMembers or IListMembers reference; names compare ordinally ignoring case, and
        /// List.Sort is unstable, so "Foo" and "foo" may end in either order.
        /// </summary>
        public new void Sort() => Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Only column 0 has text, the display text; any other column is empty.
        /// </summary>
        public virtual string GetColumnText(int index, int column) => column == 0 ? this[index].DisplayText : string.Empty;
    }

    public class XmlListMembers : ListMembers
    {
    }

    /// <summary>Members of .NET types, their data types in the second column.</summary>
    public class NetListMembers : ListMembers
    {
        /// <summary>
        /// Column 1 shows the data type, colored as a keyword or as a type; other columns go to the
        /// base.
        /// </summary>
        public override string GetColumnText(int index, int column) =>
            column == 1 ? NetListMemberExtensions.GetDataType(this[index].DataType, IsBuiltInType(this[index].DataType), UseHtmlFormatting)
                : base.GetColumnText(index, column);

        /// <summary>
        /// Drops any array suffix before the lookup: "int[]" and "int[,]" test as "int" and count
        /// as built in, while the default empty data type does not.
        /// </summary>
        protected virtual bool IsBuiltInType(string dataType) =>
            Array.IndexOf(new[] { "void", "bool", "byte", "sbyte", "char", "short", "ushort", "int", "uint", "long", "ulong",
                "float", "double", "decimal", "object", "string" }, dataType.Split('[')[0]) >= 0;
    }

    /// <summary>The parameters of a method, one member each.</summary>
    public class NetParameterInfo : NetListMembers
    {
    }

    /// <summary>Texts of a member's parts, in the hint's HTML when formatting.</summary>
    public static class NetListMemberExtensions
    {
        /// <summary>
        /// HTML font colors: built-in types and qualifiers take the first, other types the second.
        /// </summary>
        private const string KeywordColor = "blue";
        private const string TypeColor = "#2b91af";

        /// <summary>
        /// Escapes before wrapping, so List&lt;int&gt; is shown as text inside the font element, as
        /// List&amp;lt;int&amp;gt;; with formatting off the text returns unchanged.
        /// </summary>
        public static string GetDataType(string dataType, bool isBuiltIn, bool useFormatting) =>
            useFormatting ? Colored(dataType.ToHtml(), isBuiltIn ? KeywordColor : TypeColor) : dataType;

        /// <summary>
        /// Ignores member and forwards, so members can call it as an extension.
        /// </summary>
        public static string GetDataType(this IListMember member, string dataType, bool isBuiltIn, bool useFormatting) =>
            GetDataType(dataType, isBuiltIn, useFormatting);

        /// <summary>
        /// An empty qualifier stays empty even when formatting, so no empty font element is
        /// written.
        /// </summary>
        public static string GetQualifier(this IListMember member, string qualifier, bool useFormatting) =>
            useFormatting && qualifier.Length > 0 ? Colored(qualifier.ToHtml(), KeywordColor) : qualifier;

        /// <summary>
        /// With formatting, type kinds are colored like data types and every other kind is bold: a
        /// method named Add gives &lt;b&gt;Add&lt;/b&gt;.
        /// </summary>
        public static string GetQualifiedName(this IListMember member, string name, int memberType, bool isBuiltIn, bool useFormatting)
        {
            if (!useFormatting)
                return name;
            switch (memberType)
            {
                case (int)MemberMethods.Classes:
                case (int)MemberMethods.Structures:
                case (int)MemberMethods.Interfaces:
                case (int)MemberMethods.Enums:
                case (int)MemberMethods.Delegates:
                    return GetDataType(name, isBuiltIn, true);
                default:
                    return SyntaxConsts.DefaultBoldTag + name.ToHtml() + SyntaxConsts.DefaultBoldEndTag;
            }
        }

        private static string Colored(string text, string color) => string.Format("<font color=\"{0}\">{1}</font>", color, text);
    }
}
