/*
 * Holds one table's columns, indexes, foreign keys and check constraints, and turns the checked
 * ones into a SQL Server script. Convert makes a renamed copy, and Save and Load carry the
 * selection flags through an XML node. GenerateSqlScript writes CREATE TABLE in one of two orders.
 * The default order puts keys, unique indexes and constraints inline and inserts the data last.
 * The data-first order creates only the columns, inserts the rows, then adds indexes, the primary
 * key, constraints and identity changes. The nested collection classes read the parent's arrays on
 * every access, and their checked counts decide where commas go; foreign keys are scripted
 * separately by GenerateFKSqlScript.
 */
using System;
using System.Text;
using System.Xml;
using VistaDB;

namespace DBStructure
{
    /// <summary>
    /// 
    /// </summary>
    public class TableStructure
    {
        #region Members and Constructors

        /// <summary>
        /// 
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="indexes"></param>
        /// <param name="foreignKeys"></param>
        /// <param name="constraints"></param>
        /// <param name="tableName"></param>
        /// <param name="description"></param>
        public TableStructure(
            ColumnStructure[] columns, IndexStructure[] indexes, ForeignKeyStructure[] foreignKeys, ConstraintStructure[] constraints, string tableName, string description)
        {
            // The four arrays are stored by reference, not copied, so the nested collections and
            // the script methods see any later change the caller makes to their elements.
            this.columns = columns;
            this.indexes = indexes;
            this.foreignKeys = foreignKeys;
            this.constraints = constraints;
            // A new table starts selected for migration but without data migration; Load or the
            // Checked and MigrateData setters change these flags afterwards.
            tableChecked = true;
            // Each collection wraps this instance and reads its arrays on every access, so counts
            // are recomputed each time rather than cached.
            columnCollection = new ColumnCollection(this);
            indexCollection = new IndexCollection(this);
            foreignKeyCollection = new ForeignKeyCollection(this);
            constraintCollection = new ConstraintCollection(this);
            this.tableName = tableName;
            this.description = description;
            migrateData = false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="indexes"></param>
        /// <param name="foreignKeys"></param>
        /// <param name="constraints"></param>
        /// <param name="tableName"></param>
        /// <param name="schemaName"></param>
        /// <param name="description"></param>
        public TableStructure(
            ColumnStructure[] columns, IndexStructure[] indexes, ForeignKeyStructure[] foreignKeys, ConstraintStructure[] constraints, string tableName, string schemaName, string description)
            : this(columns, indexes, foreignKeys, constraints, tableName, description)
        {
            // Only this constructor sets the schema; the six-argument one leaves schemaName null,
            // which FullSQLName treats as having no schema.
            this.schemaName = schemaName;
        }

        private ColumnStructure[] columns = null;
        private IndexStructure[] indexes = null;
        /// <summary>
        /// Set only by HasPk, which GenerateSqlScript calls just before reading it; it holds the
        /// first checked primary key index, or null when there is none.
        /// </summary>
        private IndexStructure pkIdx = null;
        private ForeignKeyStructure[] foreignKeys = null;
        private ConstraintStructure[] constraints = null;

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tblName"></param>
        /// <returns></returns>
        public static string ConvertTblName(
            string tblName)
        {
            // Strips a leading "dbo." and otherwise turns every dot into an underscore:
            // "dbo.Orders" gives "Orders" and "sales.Orders" gives "sales_Orders". The Length > 3
            // guard keeps Substring(0, 4) in range, so names of three characters or fewer only get
            // their dots replaced.
            return (tblName.Length > 3 && tblName.Substring(0, 4).CompareTo("dbo.") == 0)
                ? tblName.Substring(4)
                : tblName.Replace('.', '_');
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static string GetFullTableName(
            string schemaName, string tableName)
        {
            // Brackets both parts and drops everything up to the first dot of tableName, so
            // ("dbo", "x.Orders") gives "[dbo].[Orders]".
            StringBuilder result = new StringBuilder();
            result.Append('[');
            result.Append(schemaName);
            result.Append("].[");
            result.Append(GetShortTableName(tableName));
            result.Append(']');
            return result.ToString();
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="idxName"></param>
        /// <returns></returns>
        public static string ValidateObjectName(
            string idxName)
        {
            // Writes exactly one output character per input character, so the length never
            // changes; a character that fails the test is replaced by an underscore, not dropped.
            StringBuilder validIdxName = new StringBuilder();
            // True only for the first character, where digits are refused. For example, "1st
            // idx-A" becomes "_st idx_A": the leading digit and the hyphen fail, while the space
            // and the letters are kept.
            bool letterRequired = true;
            foreach (char c in idxName)
            {
                // Microsoft says: Identifiers must comply with the following rules: 
                // The first character must be one of the following: 
                //  - A letter as defined by the Unicode Standard 3.2. The Unicode definition of letters includes Latin characters from a through z, from A through Z, 
                //      and also letter characters from other languages. 
                //      Note For information about the Unicode Standard, see the Unicode Consortium website. 
                // - The underscore (_), at sign (@), or number sign (#). 
                // 
                // Subsequent characters can include the following: 
                // - Letters as defined in the Unicode Standard 3.2. 
                // - Decimal numbers from either Basic Latin or other national scripts. 
                // - The at sign, dollar sign ($), number sign, or underscore. 
                // 
                // Note Identifiers that start with the at sign always denote a local variable or parameter and cannot be used as the name of any other type of object. 
                // Identifiers that start with a number sign denote a temporary table or procedure. 
                // Identifiers that begin with a double number sign (##) denote a global temporary object. 
                // 
                // An identifier cannot be a Transact-SQL reserved word. SQL Server reserves both the uppercase and lowercase version of reserved words.  
                if (char.IsLetter(c) ||
                    c == '_' ||
                    (!letterRequired && Char.IsNumber(c)) ||
                    Char.IsWhiteSpace(c))
                    validIdxName.Append(c);
                else
                    validIdxName.Append('_');
                // Cleared after the first character whatever it was, so digits are accepted from
                // the second position on even when the first character was replaced.
                letterRequired = false;
            }
            return validIdxName.ToString();
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="tblName"></param>
        /// <returns></returns>
        public static string GetShortTableName(
            string tblName)
        {
            // Cuts at the first dot only: "a.b.c" gives "b.c", and a name without a dot is
            // returned unchanged.
            int i = tblName.IndexOf('.');
            return (i < 0) ? tblName : tblName.Substring(i + 1);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public TableStructure Convert()
        {
            // Null arrays count as empty here, so the converted copy always has non-null arrays;
            // Save, Load and the CheckedCount properties read those arrays directly.
            int colNum = columns == null ? 0 : columns.Length;
            int idxNum = indexes == null ? 0 : indexes.Length;
            int fkNum = foreignKeys == null ? 0 : foreignKeys.Length;
            int constrNum = constraints == null ? 0 : constraints.Length;
            ColumnStructure[] cols = new ColumnStructure[colNum];
            IndexStructure[] idxs = new IndexStructure[idxNum];
            ForeignKeyStructure[] fks = new ForeignKeyStructure[fkNum];
            ConstraintStructure[] constrs = new ConstraintStructure[constrNum];
            int i = 0;
            // Each element converts itself, and the copies keep the same order as the source
            // arrays, so position-based matching in Load still lines up.
            for (i = 0; i < colNum; i++) cols[i] = columns[i].Convert();
            for (i = 0; i < idxNum; i++) idxs[i] = indexes[i].Convert();
            for (i = 0; i < fkNum; i++) fks[i] = foreignKeys[i].Convert();
            for (i = 0; i < constrNum; i++) constrs[i] = constraints[i].Convert();

            // Only the table name is rewritten, via ConvertTblName; schema and description pass
            // through unchanged. The new instance takes the constructor defaults for Checked and
            // MigrateData, not this table's values.
            return new TableStructure(
                cols,
                idxs,
                fks,
                constrs,
                ConvertTblName(tableName),
                schemaName,
                description
            );
        }

        #region IBase Members

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlTable"></param>
        public void Save(XmlDocument xmlDoc, XmlNode xmlTable)
        {
            // Writes the table's own attributes first, then one child element per column, index,
            // foreign key and constraint, in that order; Load later matches those children back by
            // position.
            XmlNode xmlNode;
            XmlAttribute xmlAttr;
            xmlAttr = xmlDoc.CreateAttribute("name");
            xmlAttr.Value = tableName;
            xmlTable.Attributes.SetNamedItem(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("schemaName");
            xmlAttr.Value = schemaName;
            xmlTable.Attributes.SetNamedItem(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("checked");
            xmlAttr.Value = tableChecked.ToString();
            xmlTable.Attributes.SetNamedItem(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("migrateData");
            xmlAttr.Value = migrateData.ToString();
            xmlTable.Attributes.SetNamedItem(xmlAttr);

            // Each element fills the child node created for it before the node is appended, so the
            // children appear in array order.
            for (int i = 0, count = columns.Length; i < count; i++)
            {
                xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, "column", "");
                columns[i].Save(xmlDoc, xmlNode);
                xmlTable.AppendChild(xmlNode);
            }

            for (int i = 0, count = indexes.Length; i < count; i++)
            {
                xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, "index", "");
                indexes[i].Save(xmlDoc, xmlNode);
                xmlTable.AppendChild(xmlNode);
            }

            for (int i = 0, count = foreignKeys.Length; i < count; i++)
            {
                xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, "foreignKey", "");
                foreignKeys[i].Save(xmlDoc, xmlNode);
                xmlTable.AppendChild(xmlNode);
            }

            for (int i = 0, count = constraints.Length; i < count; i++)
            {
                xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, "constraint", "");
                constraints[i].Save(xmlDoc, xmlNode);
                xmlTable.AppendChild(xmlNode);
            }


        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public bool Load(
            XmlNode xmlNode)
        {
            // Only the two flags come from the table node; name and schema stay as given to the
            // constructor. A missing attribute, or text that bool.Parse rejects, makes this throw
            // instead of returning false.
            tableChecked = bool.Parse(xmlNode.Attributes["checked"].Value);
            migrateData = bool.Parse(xmlNode.Attributes["migrateData"].Value);
            // Children are matched to the existing arrays by position, so the saved structure and
            // this one must list their items in the same order; a differing count returns false.
            XmlNodeList nodeList = xmlNode.SelectNodes("column");
            if (nodeList.Count != columns.Length)
                return false;

            for (int i = 0, count = nodeList.Count; i < count; i++)
            {
                // Returning false here leaves the items before this one already loaded, so a
                // failed Load can leave the object partly updated.
                if (!columns[i].Load(nodeList[i]))
                    return false;
            }


            // Indexes, foreign keys and constraints follow the same count check and positional
            // load as the columns.
            nodeList = xmlNode.SelectNodes("index");
            if (nodeList.Count != indexes.Length)
                return false;
            for (int i = 0, count = nodeList.Count; i < count; i++)
            {
                if (!indexes[i].Load(nodeList[i]))
                    return false;
            }

            nodeList = xmlNode.SelectNodes("foreignKey");
            if (nodeList.Count != foreignKeys.Length)
                return false;
            for (int i = 0, count = nodeList.Count; i < count; i++)
            {
                if (!foreignKeys[i].Load(nodeList[i]))
                    return false;
            }

            nodeList = xmlNode.SelectNodes("constraint");
            if (nodeList.Count != constraints.Length)
                return false;
            for (int i = 0, count = nodeList.Count; i < count; i++)
            {
                if (!constraints[i].Load(nodeList[i]))
                    return false;
            }


            return true;

        }

        #endregion


        /// <summary>
        /// Generate constraints SQL script
        /// </summary>
        /// <param name="checkedConstrCount"></param>
        /// <returns></returns>
        private StringBuilder GenerateConstraintsScript(
            int checkedConstrCount)
        {
            // j walks every constraint and k counts the checked ones already written. A comma
            // follows an item only while more checked ones remain, so [A checked, B unchecked, C
            // checked] with a count of 2 gives "A,C".
            int j = 0;
            int k = 0;
            int count = constraints.Length;

            StringBuilder scriptSB = new StringBuilder();
            while (j < count)
            {
                ConstraintStructure constraint = constraints[j++];
                if (!constraint.Checked)
                    continue;

                scriptSB.Append(
                    constraint.GenerateSQLScript(true)
                    );
                k++;

                // no comma after the last row
                if (j != count && k < checkedConstrCount)
                    scriptSB.Append(',');

            } // while(j < count)

            return scriptSB;
        }

        private StringBuilder GenerateIdentityClauses()
        {
            StringBuilder script = new StringBuilder();

            // Counted once up front so the loop can tell when it writes the last identity column
            // and leave off the trailing newline.
            int identCount = columnCollection.CheckedHasIdentity;

            // With no checked identity column the builder stays empty, and GenerateSqlScript
            // appends nothing.
            if (identCount == 0)
                return script;

            script.Append("ALTER");
            script.Append(' ');

            script.Append("TABLE");
            script.Append(' ');

            script.Append('[');
            script.Append(TableName);
            script.Append(']');
            script.Append(Environment.NewLine);


            int counter = 0;
            int length = columns.Length;

            int i = 0;

            while (i < length)
            {
                ColumnStructure column = columns[i];
                // Unchecked and non-identity columns are skipped. Each remaining column gets its
                // own ALTER COLUMN line built from its column script, and the whole block ends
                // with a single semicolon.
                if (!column.Checked || !column.Identity)
                {
                    i++;
                    continue;
                }
                else
                {
                    script.Append("ALTER");
                    script.Append(' ');

                    script.Append("COLUMN");
                    script.Append(' ');

                    script.Append(
                        column.GenerateSQLScript(true)
                    );

                    counter++;

                    if (counter < identCount)
                        script.Append(Environment.NewLine);

                }

                i++;
            }

            script.Append(';');

            return script;
        }

        /// <summary>
        /// Generate INSERT INTO clause that inserts data from the source database into the table.
        /// </summary>
        /// <param name="dbreader">Source database</param>
        /// <param name="cultureInfo">CultureInfo needed for normal converting to string</param>
        /// <returns>Script</returns>
        private StringBuilder GenerateInsertClause(IMigrationDatabaseReader dbreader, System.Globalization.CultureInfo cultureInfo)
        {
            StringBuilder script = new StringBuilder();

            try
            {

                // The reader is opened here and closed in the finally block, so the database is
                // closed even when reading or formatting a row throws.
                dbreader.OpenDatabase();

                IMigrationTableReader tableReader = dbreader.OpenTable(TableName);
                // GetRecord returns one row per call and null once the rows run out; the loop
                // writes one INSERT statement per row.
                object[] record = tableReader.GetRecord(this);

                // Explicit identity values need IDENTITY_INSERT switched on for the table, so the
                // row statements are bracketed by ON here and OFF after the loop.
                if (Columns.CheckedHasIdentity > 0)
                {
                    script.Append("SET IDENTITY_INSERT ");
                    script.Append('[');
                    script.Append(TableName);
                    script.Append(']');
                    script.Append(' ');
                    script.Append("ON");
                    script.Append(';');
                    script.Append(Environment.NewLine);
                }

                while (record != null)
                {
                    script.Append("INSERT");
                    script.Append(' ');
                    script.Append('[');
                    script.Append(TableName);
                    script.Append(']');
                    script.Append(' ');

                    int i = 0;

                    int count = columnCollection.Count;

                    // Recomputed for every row; a table with no checked columns has nothing to
                    // insert, so the method throws instead of writing an empty VALUES list.
                    int checkedCount = columnCollection.CheckedCount;

                    if (checkedCount == 0)
                        throw new InvalidOperationException("Can't generate INSERT script for table with 0 columns");

                    // types holds the type code of each checked column in column order. The value
                    // loop indexes it with h, so each record must carry exactly the checked
                    // columns in that same order.
                    int[] types = new int[checkedCount];

                    int h = 0;
                    foreach (ColumnStructure cs in columns)
                    {
                        if (!cs.Checked)
                        {
                            continue;
                        }

                        types[h++] = cs.Type;
                    }
                    h = 0;


                    // The explicit column list is written only when checked identity columns
                    // exist, as SQL Server requires one under IDENTITY_INSERT. Otherwise the
                    // values must line up with the table's own column order.
                    if (Columns.CheckedHasIdentity > 0)
                    {

                        script.Append('(');

                        while (i < count)
                        {
                            ColumnStructure column = columns[i++];

                            if (!column.Checked)
                                continue;

                            script.Append('[');
                            script.Append(column.ColumnName);
                            script.Append(']');

                            // h counts the names written so far, so no comma follows the last
                            // checked column.
                            h++;
                            if (h < checkedCount)
                                script.Append(',');

                        }
                        script.Append(')');

                    }
                    script.Append(' ');


                    script.Append("VALUES");
                    script.Append(' ');
                    script.Append('(');


                    h = 0;
                    int length = record.Length;

                    for (int j = 0; j < length; j++)
                    {
                        object val = record[j];

                        // Null becomes the NULL keyword. Other values are formatted by their
                        // column's type code, and types not listed in the switch are written with
                        // plain ToString.
                        if (val == null)
                            script.Append("NULL");
                        else
                        {
                            switch (types[h])
                            {
                                case (int)VistaDBType.Char:
                                case (int)VistaDBType.NChar:
                                case (int)VistaDBType.VarChar:
                                case (int)VistaDBType.NVarChar:
                                case (int)VistaDBType.Text:
                                case (int)VistaDBType.NText:
                                    // String types go through ValidateNCharValue; a unique
                                    // identifier is first turned into its string form and then
                                    // handled the same way.
                                    val = SqlExpressions.ValidateNCharValue((string)val);
                                    break;

                                case (int)VistaDBType.Real:
                                case (int)VistaDBType.Float:
                                case (int)VistaDBType.Decimal:
                                case (int)VistaDBType.Money:
                                case (int)VistaDBType.SmallMoney:
                                    // Numeric and date values are formatted with the cultureInfo
                                    // passed in, not the current thread culture.
                                    val = SqlExpressions.ValidateNumericValue(val, cultureInfo);
                                    break;

                                case (int)VistaDBType.Bit:
                                    // Only a boxed true counts as set, giving 1; false or any
                                    // other non-null value gives 0.
                                    val = true.Equals(val) ? 1 : 0;
                                    break;

                                case (int)VistaDBType.DateTime:
                                case (int)VistaDBType.SmallDateTime:
                                    val = SqlExpressions.ValidateDateTimeValue(val, cultureInfo);
                                    break;

                                case (int)VistaDBType.Image:
                                case (int)VistaDBType.VarBinary:
                                    val = SqlExpressions.ValidateBlobValue(val);
                                    break;

                                case (int)VistaDBType.UniqueIdentifier:
                                    val = SqlExpressions.ValidateNCharValue(val.ToString());
                                    break;
                            }

                            script.Append(val.ToString());
                        }

                        // h advances for every value, null or not, which keeps it aligned with
                        // types and puts a comma after every value except the last checked one.
                        if ((++h) < checkedCount)
                            script.Append(',');
                    } // for(int j = 0; j < length; j++)

                    script.Append(')');
                    script.Append(';');
                    script.Append(Environment.NewLine);

                    // Fetch the next row; null ends the loop, which writes IDENTITY_INSERT OFF
                    // when it was switched on.
                    record = tableReader.GetRecord(this);

                } // while(record != null)

                if (Columns.CheckedHasIdentity > 0)
                {
                    script.Append("SET IDENTITY_INSERT ");
                    script.Append('[');
                    script.Append(TableName);
                    script.Append(']');
                    script.Append(' ');
                    script.Append("OFF");
                    script.Append(';');
                    script.Append(Environment.NewLine);

                }

            }
            finally
            {
                dbreader.CloseDatabase();
            }

            return script;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="checkedFKCount"></param>
        /// <returns></returns>
        private StringBuilder GenerateFKScript(
            int checkedFKCount)
        {
            int j = 0;
            // Uses the same comma scheme as GenerateConstraintsScript, but each foreign key also
            // ends its own line, so the comma sits at the end of that line.
            int count = foreignKeys.Length;

            int k = 0;

            StringBuilder scriptSB = new StringBuilder();
            while (j < count)
            {
                ForeignKeyStructure foreignKey = foreignKeys[j++];
                if (!foreignKey.Checked)
                    continue;

                scriptSB.Append(
                    foreignKey.GenerateSQLScript(true)
                    );
                k++;

                // no comma after the last row
                if (j != count && k < checkedFKCount)
                    scriptSB.Append(',');

                scriptSB.Append(Environment.NewLine);

            } // while(j < count)

            return scriptSB;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="checkedFkCount"></param>
        /// <returns></returns>
        internal string GenerateFKSqlScript(
            int checkedFkCount)
        {
            // Produces a standalone ALTER TABLE ... ADD statement listing every checked foreign
            // key, separated by commas and ended by one semicolon.
            StringBuilder scriptSB = new StringBuilder();

            scriptSB.Append("ALTER");
            scriptSB.Append(' ');
            scriptSB.Append("TABLE");
            scriptSB.Append(' ');
            scriptSB.Append('[');
            scriptSB.Append(TableName);
            scriptSB.Append(']');
            scriptSB.Append(Environment.NewLine);

            scriptSB.Append("ADD");
            scriptSB.Append(Environment.NewLine);

            // The comma count passed down is taken from foreignKeyCollection.CheckedCount rather
            // than from the checkedFkCount argument.
            scriptSB.Append(
                GenerateFKScript(this.foreignKeyCollection.CheckedCount)
            );

            scriptSB.Append(';');

            return scriptSB.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="insertDataBeforeTableObjects">Insert before indexes</param>
        /// <param name="dbReader"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public string GenerateSqlScript(bool insertDataBeforeTableObjects, IMigrationDatabaseReader dbReader, System.Globalization.CultureInfo cultureInfo)
        {
            // Only the data-first mode checks the reader up front.
            if (insertDataBeforeTableObjects && (dbReader == null))
                throw new ArgumentNullException("Database Reader can't be null");

            StringBuilder scriptSB = new StringBuilder();


            scriptSB.Append("CREATE");
            scriptSB.Append(' ');
            scriptSB.Append("TABLE");
            scriptSB.Append(' ');
            scriptSB.Append('[');
            scriptSB.Append(TableName);
            scriptSB.Append(']');
            scriptSB.Append(Environment.NewLine);
            scriptSB.Append('(');
            scriptSB.Append(Environment.NewLine);

            int j = 0;
            int count = this.columns.Length;
            // These counts drive comma placement. In the default mode, checked primary key and
            // unique indexes and checked constraints continue inside the same parentheses as the
            // columns.
            int uniqIdxCount = this.indexCollection.UniqueIdxCount;
            int constraintsCount = this.constraintCollection.CheckedCount;
            int checkedColsCount = this.columnCollection.CheckedCount;
            int checkedPKCount = this.indexCollection.CheckedPKCount;

            int k = 0;
            // A comma follows a column while more checked columns remain. After the last checked
            // column, a comma is still written when inline indexes or constraints come next in the
            // default mode. For example, 2 checked columns and 1 unique index give "col1," then
            // "col2," then the index.
            while (j < count)
            {
                ColumnStructure column = columns[j++];
                if (!column.Checked)
                    continue;

                scriptSB.Append(
                    column.GenerateSQLScript(true)
                    );
                k++;

                // no comma after the last column
                if (j != count && k < checkedColsCount)
                {
                    scriptSB.Append(',');
                }
                else if (!insertDataBeforeTableObjects && (constraintsCount + uniqIdxCount) > 0)
                    scriptSB.Append(',');

                scriptSB.Append(Environment.NewLine);


            } // while(j < count)

            // Default mode: keys, unique indexes and constraints are declared inside CREATE TABLE,
            // plain indexes are created afterwards, and data is inserted last.
            if (!insertDataBeforeTableObjects)
            {
                // Add constraints if any
                j = 0;
                k = 0;
                count = indexes.Length;
                while (j < count)
                {
                    IndexStructure idx = indexes[j++];
                    if (!idx.Checked)
                        continue;

                    // Only checked primary key and unique indexes go inside the table definition;
                    // plain indexes are handled by the loop after the closing parenthesis.
                    if (!idx.PrimaryKey && !idx.Unique)
                        continue;

                    scriptSB.Append(
                        idx.GenerateSQLScript(true, TableName)
                        );
                    // After the last inline index, a comma is written only when checked
                    // constraints follow; with none, the index is the last item before the closing
                    // parenthesis.
                    k++;

                    // no comma after the last row
                    if (j != count && k < uniqIdxCount)
                        scriptSB.Append(',');
                    else if (constraintsCount > 0)
                        scriptSB.Append(',');

                    scriptSB.Append(Environment.NewLine);

                } // while(j < count)

                // Constraints come after the inline indexes, then the parenthesis closes the
                // CREATE TABLE statement.
                scriptSB.Append(GenerateConstraintsScript(constraintsCount));
                scriptSB.Append(')');
                scriptSB.Append(';');
                scriptSB.Append(Environment.NewLine);
                scriptSB.Append(Environment.NewLine);
                scriptSB.Append(Environment.NewLine);

                // Add regular indexes if any
                j = 0;
                count = indexes.Length;
                while (j < count)
                {
                    IndexStructure idx = indexes[j++];
                    if (!idx.Checked)
                        continue;

                    // The remaining checked indexes are written as separate blocks, each followed
                    // by blank lines.
                    if (idx.PrimaryKey || idx.Unique)
                        continue;

                    scriptSB.Append(
                        idx.GenerateSQLScript(false, TableName)
                        );

                    scriptSB.Append(Environment.NewLine);
                    scriptSB.Append(Environment.NewLine);
                    scriptSB.Append(Environment.NewLine);

                } // while(j < count)


                // In this mode the rows are inserted after every index already exists.
                if (migrateData)
                    scriptSB.Append(GenerateInsertClause(dbReader, cultureInfo));
            }
            else
            {
                // Data-first mode: the table is created with columns only and filled with data.
                // Indexes, the primary key, constraints and identity changes are added afterwards,
                // so the inserts run before any of those objects exist.
                scriptSB.Append(')');
                scriptSB.Append(';');
                scriptSB.Append(Environment.NewLine);
                scriptSB.Append(Environment.NewLine);
                scriptSB.Append(Environment.NewLine);

                if (migrateData)
                {
                    scriptSB.Append(GenerateInsertClause(dbReader, cultureInfo));
                    scriptSB.Append(Environment.NewLine);
                    scriptSB.Append(Environment.NewLine);
                }

                // Add regular indexes if any
                foreach (IndexStructure idx in this.indexes)
                {
                    if (!idx.Checked)
                        continue;

                    // Only the primary key is skipped here, so in this mode unique indexes are
                    // also written through GenerateSQLScript(false, ...) as separate statements.
                    if (idx.PrimaryKey)
                        continue;

                    scriptSB.Append(
                        idx.GenerateSQLScript(false, TableName)
                        );

                    scriptSB.Append(Environment.NewLine);
                    scriptSB.Append(Environment.NewLine);
                    scriptSB.Append(Environment.NewLine);

                }

                // HasPk runs first in this condition, so pkIdx is refreshed before it is read
                // below. ALTER TABLE ... ADD is written when there is a checked primary key or at
                // least one checked constraint.
                if (HasPk() || (constraintsCount > 0))
                {
                    scriptSB.Append("ALTER");
                    scriptSB.Append(' ');
                    scriptSB.Append("TABLE");
                    scriptSB.Append(' ');
                    scriptSB.Append('[');
                    scriptSB.Append(TableName);
                    scriptSB.Append(']');
                    scriptSB.Append(Environment.NewLine);

                    scriptSB.Append("ADD");
                    scriptSB.Append(Environment.NewLine);

                    j = 0;
                    if (this.pkIdx != null)
                    {
                        scriptSB.Append(
                                this.pkIdx.GenerateSQLScript(true, TableName)
                                );

                        // A comma separates the primary key from the constraints only when
                        // constraints actually follow.
                        if (constraintsCount > 0)
                        {
                            scriptSB.Append(',');
                            scriptSB.Append(Environment.NewLine);
                        }

                    }

                    scriptSB.Append(GenerateConstraintsScript(constraintsCount));
                    scriptSB.Append(';');
                    scriptSB.Append(Environment.NewLine);
                    scriptSB.Append(Environment.NewLine);
                    scriptSB.Append(Environment.NewLine);
                }

                // Identity column changes come last, after the data, indexes and keys are in
                // place.
                scriptSB.Append(GenerateIdentityClauses());

            }



            return scriptSB.ToString();
        }

        /// <summary>
        /// Returns if the table in checked index list has primary key idx
        /// </summary>
        /// <returns></returns>
        bool HasPk()
        {
            // Reset first so a result from an earlier call cannot survive; the first checked
            // primary key found wins, and any later one is ignored.
            pkIdx = null;
            foreach (IndexStructure idx in this.indexes)
            {
                if (!idx.Checked)
                {
                    continue;
                }

                if (idx.PrimaryKey)
                {
                    pkIdx = idx;
                    return true;

                }
            }

            return false;
        }

        #region ITableStructure Members

        private TableStructure.ColumnCollection columnCollection = null;
        private IndexCollection indexCollection = null;
        private ForeignKeyCollection foreignKeyCollection = null;
        private ConstraintCollection constraintCollection = null;

        /// <summary>
        /// 
        /// </summary>
        public ColumnCollection Columns
        {
            get { return columnCollection; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IndexCollection Indexes
        {
            get { return indexCollection; }
        }

        /// <summary>
        /// 
        /// </summary>
        public ForeignKeyCollection ForeignKeys
        {
            get { return foreignKeyCollection; }
        }

        /// <summary>
        /// 
        /// </summary>
        public ConstraintCollection Constraints
        {
            get { return constraintCollection; }
        }

        private bool tableChecked;

        /// <summary>
        /// 
        /// </summary>
        public bool Checked
        {
            get { return this.tableChecked; }
            set { this.tableChecked = value; }
        }

        string tableName;

        /// <summary>
        /// 
        /// </summary>
        public string TableName
        {
            get { return this.tableName; }
        }

        string schemaName;

        /// <summary>
        /// 
        /// </summary>
        public string SchemaName
        {
            get { return this.schemaName; }
        }


        /// <summary>
        /// 
        /// </summary>
        public string FullSQLName
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                if (!string.IsNullOrEmpty(this.schemaName))
                {
                    sb.Append("[" + schemaName + @"].[");
                    // Expects tableName to begin with the schema name plus one separator
                    // character: schema "dbo" with "dbo.Orders" gives "[dbo].[Orders]". Without a
                    // schema the whole name is bracketed.
                    sb.Append(tableName.Substring(schemaName.Length + 1));
                }
                else
                {
                    sb.Append('[');
                    sb.Append(tableName);

                }
                sb.Append(']');
                return sb.ToString();
            }
        }

        bool migrateData;
        /// <summary>
        /// 
        /// </summary>
        public bool MigrateData
        {
            get { return this.migrateData; }
            set { this.migrateData = value; }
        }
        string description;
        /// <summary>
        /// 
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }
        #region ColumnCollection class

        /// <summary>
        /// 
        /// </summary>
        public class ColumnCollection
        {
            private TableStructure parent;
            /// <summary>
            /// 
            /// </summary>
            /// <param name="parent"></param>
            public ColumnCollection(
                TableStructure parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="i"></param>
            /// <returns></returns>
            public ColumnStructure this[int i]
            {
                // Returns the parent's own element, so changes made through it, such as to
                // Checked, affect what the parent scripts.
                get { return this.parent.columns[i]; }
            }

            /// <summary>
            /// 
            /// </summary>
            public int Count
            {
                // Count treats a null array as zero, while CheckedCount and CheckedHasIdentity
                // iterate the array directly and so need it non-null.
                get { return this.parent.columns == null ? 0 : this.parent.columns.Length; }
            }

            /// <summary>
            /// 
            /// </summary>
            public int CheckedCount
            {
                get
                {
                    int result = 0;
                    foreach (ColumnStructure idx in this.parent.columns)
                    {
                        if (idx.Checked)
                            result++;
                    }
                    return result;
                }
            }

            /// <summary>
            /// 
            /// </summary>
            public int CheckedHasIdentity
            {
                get
                {
                    int result = 0;
                    foreach (ColumnStructure idx in this.parent.columns)
                    {
                        // Counts columns that are both checked and identity; this count switches
                        // on IDENTITY_INSERT, the explicit column list and the ALTER COLUMN block.
                        if (idx.Checked && idx.Identity)
                            result++;
                    }
                    return result;
                }
            }

        }

        #endregion ColumnCollection class

        #region IndexCollection class

        /// <summary>
        /// 
        /// </summary>
        public class IndexCollection
        {
            private TableStructure parent;
            /// <summary>
            /// 
            /// </summary>
            /// <param name="parent"></param>
            public IndexCollection(
                TableStructure parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="i"></param>
            /// <returns></returns>
            public IndexStructure this[int i]
            {
                get { return this.parent.indexes[i]; }
            }

            /// <summary>
            /// 
            /// </summary>
            public int Count
            {
                get { return this.parent.indexes == null ? 0 : this.parent.indexes.Length; }
            }

            /// <summary>
            /// 
            /// </summary>
            public int UniqueIdxCount
            {
                get
                {
                    int result = 0;
                    foreach (IndexStructure idx in this.parent.indexes)
                    {
                        if (!idx.Checked)
                        {
                            continue;
                        }

                        // Primary keys count here too, because the default mode writes both
                        // primary key and unique indexes inline and uses this total for comma
                        // placement.
                        if ((idx.PrimaryKey || idx.Unique))
                            result++;

                    }
                    return result;
                }
            }

            /// <summary>
            /// 
            /// </summary>
            public int FKConstraintsCount
            {
                get
                {
                    int result = 0;
                    foreach (IndexStructure idx in this.parent.indexes)
                    {
                        // Counts every index whose FKConstraint flag is set, whether or not it is
                        // checked.
                        if (idx.FKConstraint)
                            result++;
                    }
                    return result;
                }
            }


            /// <summary>
            /// 
            /// </summary>
            public int CheckedPKCount
            {
                get
                {
                    int result = 0;
                    foreach (IndexStructure idx in this.parent.indexes)
                    {
                        if (!idx.Checked)
                        {
                            continue;
                        }

                        // Only checked indexes flagged as primary key are counted.
                        if (idx.PrimaryKey)
                            result++;

                    }
                    return result;
                }
            }
        }

        #endregion IndexCollection class

        #region ForeignKeyCollection class

        /// <summary>
        /// 
        /// </summary>
        public class ForeignKeyCollection
        {
            private TableStructure parent;
            /// <summary>
            /// 
            /// </summary>
            /// <param name="parent"></param>
            public ForeignKeyCollection(
                TableStructure parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="i"></param>
            /// <returns></returns>
            public ForeignKeyStructure this[int i]
            {
                get { return this.parent.foreignKeys[i]; }
            }

            /// <summary>
            /// 
            /// </summary>
            public int Count
            {
                get { return this.parent.foreignKeys == null ? 0 : this.parent.foreignKeys.Length; }
            }

            /// <summary>
            /// 
            /// </summary>
            public int CheckedCount
            {
                get
                {
                    int result = 0;
                    foreach (ForeignKeyStructure idx in this.parent.foreignKeys)
                    {
                        // Only checked foreign keys are counted, matching the ones
                        // GenerateFKScript writes.
                        if (idx.Checked)
                            result++;
                    }
                    return result;
                }
            }

        }

        #endregion ForeignKeyCollection class

        #region ConstraintCollection class

        /// <summary>
        /// 
        /// </summary>
        public class ConstraintCollection
        {
            private TableStructure parent;
            /// <summary>
            /// 
            /// </summary>
            /// <param name="parent"></param>
            public ConstraintCollection(
                TableStructure parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="i"></param>
            /// <returns></returns>
            public ConstraintStructure this[int i]
            {
                get { return this.parent.constraints[i]; }
            }

            /// <summary>
            /// 
            /// </summary>
            public int Count
            {
                get { return this.parent.constraints == null ? 0 : this.parent.constraints.Length; }
            }

            /// <summary>
            /// 
            /// </summary>
            public int CheckedCount
            {
                get
                {
                    int result = 0;
                    foreach (ConstraintStructure idx in this.parent.constraints)
                    {
                        // Only checked constraints are counted, matching the ones
                        // GenerateConstraintsScript writes.
                        if (idx.Checked)
                            result++;
                    }
                    return result;
                }
            }

        }

        #endregion ConstraintCollection class

        #endregion ITableStructure Members
    }
}
