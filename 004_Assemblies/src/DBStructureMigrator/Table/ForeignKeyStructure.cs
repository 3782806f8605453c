/*
 * Describes one foreign key of a migrated table and writes it as a constraint clause. The
 * constraint name lives in the inherited name field, and the clause quotes names through the
 * inherited AppendName. Convert builds a copy with the constraint name passed through
 * TableStructure.ValidateObjectName and both table names through TableStructure.ConvertTblName;
 * columns, description and integrity codes pass unchanged. GenerateSQLScript then builds the
 * clause from those fields.
 */
using System;
using System.Text;

namespace DBStructure
{
    /// <summary>
    /// A foreign key of a table to migrate.
    /// </summary>
    public class ForeignKeyStructure : StructureItem
    {
        // by VistaDBReferentialIntegrity: None, Cascade, SetNull, SetDefault
        private static readonly string[] integrityClauses = { SqlExpressions.NoAction, SqlExpressions.Cascade, SqlExpressions.SetNull, SqlExpressions.SetDefault };

        #region Members and Constructors

        /// <summary>
        /// The column lists are single strings, written verbatim between parentheses.
        /// updateIntegrity and deleteIntegrity are indexes into integrityClauses, so only 0 through
        /// 3 can be rendered.
        /// </summary>
        public ForeignKeyStructure(string fkName, string primaryTable, string foreignTable, string primaryColumns,
            string foreignColumns, string description, int updateIntegrity, int deleteIntegrity)
        {
            this.name = fkName;
            this.primaryTable = primaryTable;
            this.foreignTable = foreignTable;
            this.primaryColumns = primaryColumns;
            this.foreignColumns = foreignColumns;
            this.description = description;
            this.updateIntegrity = updateIntegrity;
            this.deleteIntegrity = deleteIntegrity;
        }

        private string primaryTable;
        private string foreignTable;
        private string primaryColumns;
        private string foreignColumns;
        private string description;
        private int updateIntegrity;
        private int deleteIntegrity;

        #endregion

        /// <summary>
        /// Returns a new object and leaves this one as it is. The copy starts with Checked true,
        /// because the constructor never sets check, whatever this instance held.
        /// </summary>
        public ForeignKeyStructure Convert()
        {
            return new ForeignKeyStructure(TableStructure.ValidateObjectName(name), TableStructure.ConvertTblName(primaryTable),
                TableStructure.ConvertTblName(foreignTable), primaryColumns, foreignColumns, description, updateIntegrity, deleteIntegrity);
        }

        /// <summary>
        /// In a table's ADD list: CONSTRAINT [name] FOREIGN KEY (columns) REFERENCES [table] (columns) ON UPDATE .. ON DELETE .. [DESCRIPTION '..']
        /// </summary>
        public string GenerateSQLScript(bool inTable)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SqlExpressions.Constraint).Append(SqlExpressions.Space);
            AppendName(sb, name).Append(SqlExpressions.Space);
            sb.Append(SqlExpressions.ForeignKey).Append(SqlExpressions.Space);
            // The referencing columns of this table come first, and the referenced side comes
            // after REFERENCES. For example, foreignColumns "CustomerId", primaryTable "Customers"
            // and primaryColumns "Id" give CONSTRAINT [name] FOREIGN KEY (CustomerId) REFERENCES
            // [Customers] (Id) followed by the integrity clauses.
            sb.Append(SqlExpressions.OpenBracket).Append(foreignColumns).Append(SqlExpressions.CloseBracket).Append(SqlExpressions.Space);
            sb.Append(SqlExpressions.References).Append(SqlExpressions.Space);
            AppendName(sb, primaryTable).Append(SqlExpressions.Space);
            sb.Append(SqlExpressions.OpenBracket).Append(primaryColumns).Append(SqlExpressions.CloseBracket);
            // The integrity code picks its clause by array index: 1 selects the Cascade clause,
            // and a code outside 0 to 3 throws IndexOutOfRangeException.
            sb.Append(SqlExpressions.Space).Append(SqlExpressions.OnUpdate).Append(SqlExpressions.Space).Append(integrityClauses[updateIntegrity]);
            sb.Append(SqlExpressions.Space).Append(SqlExpressions.OnDelete).Append(SqlExpressions.Space).Append(integrityClauses[deleteIntegrity]);
            // The DESCRIPTION part is added only for a non-null, non-empty description, and its
            // text goes through ValidateNCharValue first.
            if (!string.IsNullOrEmpty(description))
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.Description).Append(SqlExpressions.Space).Append(SqlExpressions.ValidateNCharValue(description));
            return sb.ToString();
        }
    }
}
