/*
 * Holds one check constraint of a table and renders it as a CONSTRAINT clause. Convert yields a
 * copy whose name has been passed through TableStructure.ValidateObjectName, with every other
 * field unchanged.
 */
using System;
using System.Text;

namespace DBStructure
{
    /// <summary>
    /// A check constraint of a table to migrate.
    /// </summary>
    public class ConstraintStructure : StructureItem
    {
        #region Members and Constructors

        public ConstraintStructure(string constraintName, string expression, string description, bool onUpdate, bool onDelete, bool onInsert)
        {
            this.name = constraintName;
            this.expression = expression;
            this.description = description;
            this.onUpdate = onUpdate;
            this.onDelete = onDelete;
            this.onInsert = onInsert;
        }

        private string expression;
        private string description;
        private bool onUpdate;
        private bool onDelete;
        private bool onInsert;

        #endregion

        public ConstraintStructure Convert()
        {
            return new ConstraintStructure(TableStructure.ValidateObjectName(name), expression, description, onUpdate, onDelete, onInsert);
        }

        /// <summary>
        /// In a table's definition or ADD list: CONSTRAINT [name] CHECK (expression) ON INSERT ON UPDATE ON DELETE [DESCRIPTION '..']
        /// </summary>
        public string GenerateSQLScript(bool inTable)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SqlExpressions.Constraint).Append(SqlExpressions.Space);
            AppendName(sb, name).Append(SqlExpressions.Space);
            sb.Append(SqlExpressions.Check).Append(SqlExpressions.Space);
            // The expression is wrapped in brackets exactly as stored.
            sb.Append(SqlExpressions.OpenBracket).Append(expression).Append(SqlExpressions.CloseBracket);
            // Trigger clauses are always written in the order INSERT, UPDATE, DELETE, whatever the
            // constructor's parameter order; with all three false none is written.
            if (onInsert)
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.OnInsert);
            if (onUpdate)
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.OnUpdate);
            if (onDelete)
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.OnDelete);
            // The description goes through ValidateNCharValue; a null or empty one writes nothing.
            if (!string.IsNullOrEmpty(description))
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.Description).Append(SqlExpressions.Space).Append(SqlExpressions.ValidateNCharValue(description));
            return sb.ToString();
        }
    }
}
