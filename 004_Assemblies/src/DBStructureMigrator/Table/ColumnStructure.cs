/*
 * Keeps every property of one table column as given and turns them into a VistaDB SQL column
 * definition. Convert yields an identical copy. GenerateSQLScript appends clauses in a fixed
 * order, each only when its property calls for it, except nullability, which is always written.
 */
using System;
using System.Text;
using VistaDB;

namespace DBStructure
{
    /// <summary>
    /// A column of a table to migrate.
    /// </summary>
    public class ColumnStructure : StructureItem
    {
        #region Members and Constructors

        public ColumnStructure(string columnName, string caption, int type, int maxLength, int codePage,
            bool identity, string identitySeed, string identityStep,
            string defaultValue, string defaultValueDescription, bool useDefaultInUpdate,
            bool allowNull, string description, bool readOnly, bool packed, bool encrypted, bool hidden)
        {
            // name is the base class's field; ColumnName reads it back.
            this.name = columnName;
            this.caption = caption;
            this.type = type;
            this.maxLength = maxLength;
            this.codePage = codePage;
            this.identity = identity;
            this.identitySeed = identitySeed;
            this.identityStep = identityStep;
            this.defaultValue = defaultValue;
            this.defaultValueDescription = defaultValueDescription;
            this.useDefaultInUpdate = useDefaultInUpdate;
            this.allowNull = allowNull;
            this.description = description;
            this.readOnly = readOnly;
            this.packed = packed;
            this.encrypted = encrypted;
            this.hidden = hidden;
        }

        private string caption;
        private int type;
        private int maxLength;
        private int codePage;
        private bool identity;
        private string identitySeed;
        private string identityStep;
        private string defaultValue;
        private string defaultValueDescription;
        private bool useDefaultInUpdate;
        private bool allowNull;
        private string description;
        private bool readOnly;
        private bool packed;
        private bool encrypted;
        private bool hidden;

        #endregion

        public string ColumnName
        {
            get { return this.name; }
        }

        /// <summary>
        /// VistaDBType of the column as int
        /// </summary>
        public int Type
        {
            get { return this.type; }
        }

        public bool Identity
        {
            get { return this.identity; }
        }

        /// <summary>
        /// Copies every field unchanged, name included, so the copy renders the same script.
        /// </summary>
        public ColumnStructure Convert()
        {
            return new ColumnStructure(name, caption, type, maxLength, codePage, identity, identitySeed, identityStep,
                defaultValue, defaultValueDescription, useDefaultInUpdate, allowNull, description, readOnly, packed, encrypted, hidden);
        }

        /// <summary>
        /// Column definition: [name] TYPE(width) CODE PAGE n NOT NULL IDENTITY(seed, step) DEFAULT expr READ ONLY ENCRYPTED PACKED CAPTION 'c' DESCRIPTION 'd'
        /// </summary>
        public string GenerateSQLScript(bool withIdentity)
        {
            StringBuilder sb = AppendName(new StringBuilder(), name);
            // The stored int is cast to VistaDBType, and its member name is written as the SQL
            // type name.
            VistaDBType vistaType = (VistaDBType)type;
            sb.Append(SqlExpressions.Space);
            sb.Append(vistaType.ToString());
            // A bracketed width follows only when maxLength is positive and the type's enum value
            // is at or below NVarChar, or the type is VarBinary; e.g. maxLength 50 on NVarChar
            // gives NVarChar(50), while 0 adds no brackets.
            if (maxLength > 0 && (vistaType <= VistaDBType.NVarChar || vistaType == VistaDBType.VarBinary))
                sb.Append(SqlExpressions.OpenBracket).Append(maxLength).Append(SqlExpressions.CloseBracket);

            // A code page of 0 or less writes nothing.
            if (codePage > 0)
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.CodePage).Append(SqlExpressions.Space).Append(codePage);

            // Nullability is always written, as NULL or NOT NULL.
            sb.Append(SqlExpressions.Space).Append(allowNull ? SqlExpressions.Null : SqlExpressions.NotNull);

            // Both flags must hold, so withIdentity false omits IDENTITY even for an identity
            // column; seed and step strings go in as stored, e.g. "1" and "1" give IDENTITY(1, 1).
            if (withIdentity && identity)
            {
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.Identity).Append(SqlExpressions.OpenBracket);
                sb.Append(identitySeed).Append(SqlExpressions.Comma).Append(SqlExpressions.Space).Append(identityStep).Append(SqlExpressions.CloseBracket);
            }

            // The default is appended as raw text, not passed through ValidateNCharValue, so it
            // must already be a valid expression.
            if (!string.IsNullOrEmpty(defaultValue))
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.Default).Append(SqlExpressions.Space).Append(defaultValue);

            if (readOnly)
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.ReadOnly);
            if (encrypted)
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.Encrypted);
            if (packed)
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.Packed);

            // Caption and description go through SqlExpressions.ValidateNCharValue; a null or
            // empty one writes nothing.
            if (!string.IsNullOrEmpty(caption))
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.Caption).Append(SqlExpressions.Space).Append(SqlExpressions.ValidateNCharValue(caption));
            if (!string.IsNullOrEmpty(description))
                sb.Append(SqlExpressions.Space).Append(SqlExpressions.Description).Append(SqlExpressions.Space).Append(SqlExpressions.ValidateNCharValue(description));

            return sb.ToString();
        }
    }
}
