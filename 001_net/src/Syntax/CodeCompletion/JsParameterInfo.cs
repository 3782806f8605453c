namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Encapsulates the list of parameters for a particular method for JavaScript specifically.
    /// </summary>
    public class JsParameterInfo : NetParameterInfo
    {
        /// <summary>
        /// Creates JavaScript specific <see cref="JsListMember"/> object.
        /// </summary>
        /// <returns>Newly created list member object.</returns>
        public override IListMember CreateListMember()
            => new JsListMember(this, false);

        /// <summary>
        /// Gets the text of the subitem in the specified column, where the list member is represented by the index.
        /// </summary>
        /// <param name="index">The index of the list member.</param>
        /// <param name="column">The number of the column.</param>
        /// <returns>Value of the subitem in the specified column for the particular list member.</returns>
        public override string GetColumnText(int index, int column)
        {
            // Column 1 is built the same way as in JsListMembers: the displayed type goes through
            // DataTypeToLower, and the built-in check uses the raw DataType. Change both classes
            // together so members and parameters render alike. The members here come from
            // CreateListMember with false, not true.
            if (column == 1)
                return NetListMemberExtensions.GetDataType(JsListMember.DataTypeToLower(this[index].DataType),
                    IsBuiltInType(this[index].DataType), UseHtmlFormatting);
            else
                return base.GetColumnText(index, column);
        }

        /// <summary>
        /// Determines if the specified type is a built-in type (like int, void, float etc.)
        /// </summary>
        /// <param name="dataType">The name of the type.</param>
        /// <returns><c>true</c> if this is a built-in type; otherwise, <c>false</c>.</returns>
        protected override bool IsBuiltInType(string dataType) => JsListMember.IsBuiltInType(dataType);
    }
}
