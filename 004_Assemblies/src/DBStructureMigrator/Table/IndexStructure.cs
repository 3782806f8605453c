/*
 * Describes one index of a migrated table and writes it as SQL. Convert copies it with the name
 * passed through TableStructure.ValidateObjectName. The table name is not stored here and is given
 * to GenerateSQLScript instead. That method builds either a PRIMARY KEY or UNIQUE constraint
 * clause for a table statement, or a standalone CREATE INDEX statement ending in a semicolon. The
 * PrimaryKey, Unique and FKConstraint properties expose the flags that callers test.
 */
using System;
using System.Text;

namespace DBStructure
{
    /// <summary>
    /// An index of a table to migrate: primary key, unique, full-text or regular index.
    /// </summary>
    public class IndexStructure : StructureItem
    {
        #region Members and Constructors

        /// <summary>
        /// columns is written verbatim inside the parentheses. keyExpression is kept and carried
        /// over by Convert, but the script does not use it.
        /// </summary>
        public IndexStructure(string indexName, string keyExpression, string columns, bool unique, bool primaryKey,
            bool clustered, bool fullText, bool fkConstraint)
        {
            this.name = indexName;
            this.keyExpression = keyExpression;
            this.columns = columns;
            this.unique = unique;
            this.primaryKey = primaryKey;
            this.clustered = clustered;
            this.fullText = fullText;
            this.fkConstraint = fkConstraint;
        }

        private string keyExpression;
        private string columns;
        private bool unique;
        private bool primaryKey;
        private bool clustered;
        private bool fullText;
        private bool fkConstraint;

        #endregion

        public bool PrimaryKey
        {
            get { return this.primaryKey; }
        }

        public bool Unique
        {
            get { return this.unique; }
        }

        public bool FKConstraint
        {
            get { return this.fkConstraint; }
        }

        /// <summary>
        /// The copy starts with Checked true, whatever this instance held.
        /// </summary>
        public IndexStructure Convert()
        {
            return new IndexStructure(TableStructure.ValidateObjectName(name), keyExpression, columns, unique, primaryKey, clustered, fullText, fkConstraint);
        }

        /// <summary>
        /// inTable: CONSTRAINT [name] PRIMARY KEY|UNIQUE (columns) for a CREATE/ALTER TABLE;
        /// otherwise the statement CREATE [UNIQUE|FULLTEXT] INDEX [name] ON [table] (columns);
        /// </summary>
        public string GenerateSQLScript(bool inTable, string tableName)
        {
            StringBuilder sb = new StringBuilder();
            // In the clause form, any index that is not a primary key is written as UNIQUE,
            // whatever the unique flag holds, and fullText is ignored.
            if (inTable)
            {
                sb.Append(SqlExpressions.Constraint).Append(SqlExpressions.Space);
                AppendName(sb, name).Append(SqlExpressions.Space);
                sb.Append(primaryKey ? SqlExpressions.PrimaryKey : SqlExpressions.Unique);
                if (clustered)
                    sb.Append(SqlExpressions.Space).Append(SqlExpressions.Clustered);
            }
            else
            {
                sb.Append(SqlExpressions.Create).Append(SqlExpressions.Space);
                // fullText wins over unique. A primary key written as a standalone statement also
                // gets UNIQUE: primaryKey true with inTable false gives CREATE UNIQUE INDEX [name]
                // ON [table] (columns);
                if (fullText)
                    sb.Append(SqlExpressions.FTS).Append(SqlExpressions.Space);
                else if (unique || primaryKey)
                    sb.Append(SqlExpressions.Unique).Append(SqlExpressions.Space);
                sb.Append(SqlExpressions.Index).Append(SqlExpressions.Space);
                AppendName(sb, name).Append(SqlExpressions.Space).Append(SqlExpressions.On).Append(SqlExpressions.Space);
                AppendName(sb, tableName);
            }
            sb.Append(SqlExpressions.Space).Append(SqlExpressions.OpenBracket).Append(columns).Append(SqlExpressions.CloseBracket);
            // Only the standalone statement gets a semicolon, because the clause is placed into a
            // table statement's list.
            if (!inTable)
                sb.Append(SqlExpressions.Semicolon);
            return sb.ToString();
        }
    }
}
