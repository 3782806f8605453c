/*
 * Reads the schema of an open VistaDB 5 database into a DatabaseStructure and hands out per-table
 * row readers for migration. GetDatabaseStructure captures database-level settings, builds one
 * TableStructure per table through GetTableSchema, then reads view definitions through an ADO.NET
 * query. GetTableSchema combines column, index, constraint and foreign-key data, delegating each
 * item to a small Get…Structure helper. Every public entry point requires the shared db field to
 * be non-null and open. OpenTable returns a VistaDB5TableReader over that same database object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using DBStructure;
using VistaDB.DDA;
using VistaDB.Diagnostic;
using VistaDB.Provider;
using VistaDB;

namespace VistaDBReader
{
    /// <summary>
    /// Summary description for VistaDB5Reader
    /// </summary>
    public class VistaDB5Reader : IMigrationDatabaseReader
    {
        #region Data

        /// <summary>
        /// Database handle supplied by the caller and shared by every method and by each table
        /// reader created in OpenTable.
        /// </summary>
        private IVistaDBDatabase    db;

        #endregion

        #region Constructor
        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="db">Database</param>
        public VistaDB5Reader(IVistaDBDatabase db)
        {
            // A closed database is rejected with the same ArgumentNullException as a null one, so
            // callers must open it before constructing the reader.
            if (db == null || db.IsClosed)
                throw new ArgumentNullException("Database can't be null and should be opened");

            this.db = db;
        }
        #endregion

        #region IMigrationDatabaseReader Members
        /// <summary>
        ///   Provides retrieving database structure
        /// </summary>
        /// <returns>Database structure</returns>
        public DatabaseStructure GetDatabaseStructure()
        {
			try
			{
				// The check is repeated here because the shared database can be closed after
				// construction.
				if (db == null || db.IsClosed)
					throw new ArgumentNullException("Database can't be null reference and should be opened");

				ArrayList m_Tables = new ArrayList();
				TableStructure[] m_mtArr = null;
				ViewStructure[] m_mvArr = null;

				// Database-level settings are captured first and passed unchanged to the
				// DatabaseStructure constructor, where the page size becomes its cluster size.
				int lcid = db.Culture.LCID;
				bool caseSensitive = db.CaseSensitive;
				string description = db.Description;
				int pageSize = db.PageSize;
				// Table names are copied into an ArrayList, and each entry is turned back into a
				// string when its schema is read.
				m_Tables = new ArrayList(new List<string>(db.GetTableNames()));
				m_mtArr = new TableStructure[m_Tables.Count];

				// The i-th TableStructure matches the i-th name returned by GetTableNames, so
				// table order follows the engine's order.
				for (int i = 0, count = m_Tables.Count; i < count; i++)
					m_mtArr[i] = GetTableSchema(m_Tables[i].ToString());

				// CloseDatabase has an empty body in this class, so the database stays open for
				// the view query that follows.
				CloseDatabase();
				m_mvArr = GetViewStructure();

				return new DatabaseStructure(m_mtArr, m_mvArr, lcid, caseSensitive, description, pageSize);
			}
			catch (VistaDBException ex)
			{
				throw ex;
			}
		}
		
		/// <summary>
 	 	///   Preparing database for migration
        /// </summary>
        public void OpenDatabase()
        {
        }
        /// <summary>
        ///   Closing database after migration
        /// </summary>
        public void CloseDatabase()
        {
        }
        /// <summary>
        ///   Providing table for migration
        /// </summary>
        /// <param name="tblName">Table name</param>
        /// <returns>Instance of Migration TableReader</returns>
        public IMigrationTableReader OpenTable(string tblName)
        {
            try
            {
				if (db == null || db.IsClosed)
					throw new ArgumentNullException("Database can't be null reference and should be opened");

				// Each call opens a separate table reader on the shared database; its constructor
				// opens the table and positions it on the first row.
				return new VistaDB5TableReader(db, tblName);
            }
            catch (VistaDBException ex)
            {
				throw ex;
			}
			catch
			{
				// Debug.Assert only fires in debug builds; the bare throw then rethrows the
				// original exception with its stack intact.
				Debug.Assert(false, "Unhandled exception in the OpenTable method");
				throw;
			}
        }
        #endregion

        #region Auxilary methods
        private ViewStructure[] GetViewStructure()
        {
            ViewStructure[] vStruct = null;

            // Wraps the already-open database object in an ADO.NET connection so views can be read
            // with a SQL query instead of through DDA.
            using (VistaDBConnection con = new VistaDBConnection(db))
            {
                using (VistaDBDataAdapter da = new VistaDBDataAdapter("SELECT * FROM GetViews()", con))
                {
                    using (System.Data.DataTable dataTable = new System.Data.DataTable())
                    {
                        da.Fill(dataTable);
                        vStruct = new ViewStructure[dataTable.Rows.Count];
                        int i = 0;
                        foreach (System.Data.DataRow dr in dataTable.Rows)
                        {
                            // Only the first two columns of each GetViews() row are used; the
                            // third ViewStructure argument is always an empty string.
                            vStruct[i] = new ViewStructure(dr[0].ToString(), dr[1].ToString(), string.Empty);
                            i++;
                        }
                    }
                }
            }

            return vStruct;
        }
        /// <summary>
        /// Retrieving total row count for table
        /// </summary>
        /// <param name="tblName">Table name</param>
        /// <returns>Row count</returns>
        public long GetTableRowCount(string tblName)
        {
            // The table is opened only long enough to read RowCount; the using block disposes it
            // afterwards.
            using (IVistaDBTable table = db.OpenTable(tblName, true, true))
			{
				return table.RowCount;
			}
        }
        // retrieving TableStructure from VistaDB 5.x
        private TableStructure GetTableSchema(string tblName)
        {
            IVistaDBTableSchema tblSchema=null;
            try
            {
                tblSchema = db.TableSchema(tblName);

                ColumnStructure[]       colArr;
                IndexStructure[]        indArr;
                ForeignKeyStructure[]   fkArr;
                ConstraintStructure[]   cArr;
                int                     i;
	            int                     colCount = tblSchema.ColumnCount;
                colArr = new ColumnStructure[colCount];
                ArrayList columns = new ArrayList();

                // retrieving all columns
                for (i = 0; i < colCount; i++)
                {
                    string              colName = tblSchema[i].Name;
                    columns.Add(colName);
                    // GetColumnStructure treats a null identity or default-value entry as absent.
                    IVistaDBIdentityInformation     identInfo = tblSchema.Identities[colName];
                    IVistaDBDefaultValueInformation defaultInfo = tblSchema.DefaultValues[colName];
                    colArr[i] = GetColumnStructure(tblSchema[i], identInfo, defaultInfo);
                }
                // primary, unique and indices count
                int k = 0;
                foreach (IVistaDBIndexInformation iInfo in tblSchema.Indexes)
                {
                    if (iInfo.FKConstraint)
                        k++;
                }
                // The index array excludes FK-constraint indexes, so the second loop, which skips
                // the same indexes, fills it exactly.
                indArr = new IndexStructure[tblSchema.Indexes.Count-k];
                // retrieving all indexes
                i = 0;
                foreach (IVistaDBIndexInformation iInfo in tblSchema.Indexes.Values)
                {
                    if (iInfo.FKConstraint) /// Skip FK index. It will be generated by the engine
                        continue;               // auto-magically
                    indArr[i] = GetIndexStructure(iInfo, columns);
                    i++;
                }
                // retrieving all constraints
                cArr = new ConstraintStructure[tblSchema.Constraints.Count];
                i = 0;
                foreach (IVistaDBConstraintInformation cInfo in tblSchema.Constraints.Values)
                {
                    cArr[i] = GetConstrintStructure(cInfo);
                    i++;
                }
                // retrieving all foreignkeys
                fkArr = new ForeignKeyStructure[tblSchema.ForeignKeys.Count];
                i = 0;
                foreach (IVistaDBRelationshipInformation fkInfo in tblSchema.ForeignKeys.Values)
                {
                    IVistaDBIndexInformation    pkInfo = null;
                    // For each foreign key, the referenced table's schema is loaded to find its
                    // first index flagged Primary. Its key columns become the referenced-column
                    // list, for example "[Id],[Code]" for a primary key on Id and Code.
                    IVistaDBTableSchema primSchema = db.TableSchema(fkInfo.PrimaryTable);
                    StringBuilder                       sb = new StringBuilder();

                    foreach (IVistaDBIndexInformation index in primSchema.Indexes)
                    {
                        if (!index.Primary)
                            continue;

                        pkInfo = index;
                        break;
                    }
                    foreach (IVistaDBKeyColumn kc in pkInfo.KeyStructure)
                    {
                        sb.Append('[');
                        // RowIndex is a column position within the referenced table's schema, so
                        // the name is looked up there and not in the local columns list.
                        sb.Append(primSchema[kc.RowIndex].Name);
                        sb.Append(']');
                        sb.Append(',');
                    }
                    // Drops the trailing comma that the loop appends after the last column.
                    sb.Remove(sb.Length-1,1);

                    fkArr[i] = GetFKStructure(fkInfo, sb.ToString());
                    i++;
                }

                return new TableStructure(colArr, indArr, fkArr, cArr, tblName, tblSchema.Description);

            }
            finally
            {
            }
        }
        // retrieving FK information from the TableStructure
        private ForeignKeyStructure GetFKStructure(IVistaDBRelationshipInformation fkInfo, string pTblColumns)
        {
            // ForeignKey holds the local column names separated by semicolons; "CustId;Code"
            // becomes "[CustId],[Code]".
            string foreignColumns = fkInfo.ForeignKey;
            string[] columnNames = foreignColumns.Split(';');
            StringBuilder sb = new StringBuilder();
            foreach (string columnName in columnNames)
            {
                sb.Append('[');
                sb.Append(columnName);
                sb.Append(']');
                sb.Append(',');
            }
            // Removes the trailing comma; for a single name "A" the text "[A]," becomes "[A]".
            if (sb.Length > 2)
                sb.Remove(sb.Length-1, 1);

            foreignColumns = sb.ToString();

            // Update and delete integrity enums are passed on as their integer values.
            return new ForeignKeyStructure(fkInfo.Name, fkInfo.PrimaryTable, fkInfo.ForeignTable, pTblColumns,
                foreignColumns, fkInfo.Description, (int)fkInfo.UpdateIntegrity, (int)fkInfo.DeleteIntegrity);
        }
        // retrieving Constraint information from the TableStructure
        private ConstraintStructure GetConstrintStructure(IVistaDBConstraintInformation constrInfo)
        {
            return new ConstraintStructure(constrInfo.Name, constrInfo.Expression,
                constrInfo.Description, constrInfo.AffectsUpdate, constrInfo.AffectsDelete, constrInfo.AffectsInsertion);
        }

        // retrieving table structure information from index
        private IndexStructure GetIndexStructure(IVistaDBIndexInformation idxInfo, ArrayList columns)
        {
            // Builds the bracketed key-column list with optional DESC. For keys Name descending
            // then Id, the loop produces "[Name] DESC ,[Id] ," and the two-character trim leaves
            // "[Name] DESC ,[Id]".
            StringBuilder sb = new StringBuilder();

            IVistaDBKeyColumn[] colArr = idxInfo.KeyStructure;
            foreach (IVistaDBKeyColumn kc in colArr)
            {
                sb.Append('[');
                // The columns list holds the names in schema column order, so a key column's
                // RowIndex indexes it directly.
                sb.Append(columns[kc.RowIndex].ToString());
                sb.Append(']');
                sb.Append(' ');
                if(kc.Descending)
                {
                    sb.Append("DESC");
                    sb.Append(' ');
                }
                sb.Append(',');
            }
            sb.Remove(sb.Length-2, 2);
            return new IndexStructure(idxInfo.Name, idxInfo.KeyExpression, sb.ToString(), idxInfo.Unique, idxInfo.Primary,
                false, idxInfo.FullTextSearch, idxInfo.FKConstraint);
        }
        // retrieving table structure information from column attributes
        private ColumnStructure GetColumnStructure(IVistaDBColumnAttributes colInfo,
                IVistaDBIdentityInformation identInfo, IVistaDBDefaultValueInformation defaultInfo)
        {
            bool        useIdent = false;
            string      defaultExpression = null;
            string      defaultExpressionDescription = null;
            bool        defaultExpressionUseUpdate = false;
            string      idSeed = null;
            string      idIncrement = null;

            // Identity takes precedence: when a column has identity information, its default value
            // is not recorded at all.
            if (identInfo != null)
            {
                useIdent = true;
                idIncrement = identInfo.StepExpression;
                idSeed = identInfo.SeedValue;
            }
            // there's no AutoInc column if default expression is present
            else if (defaultInfo != null)
            {
                defaultExpression = defaultInfo.Expression;
                defaultExpressionDescription = defaultInfo.Description;
                defaultExpressionUseUpdate = defaultInfo.UseInUpdate;
            }

            // The column type enum is passed as its integer value.
            return new ColumnStructure(colInfo.Name,
                colInfo.Caption, 
                (int)colInfo.Type,
                colInfo.MaxLength,
                colInfo.CodePage,
                useIdent,
                idSeed,
                idIncrement,
                defaultExpression,
                defaultExpressionDescription,
                defaultExpressionUseUpdate,
                colInfo.AllowNull, 
                colInfo.Description,
                colInfo.ReadOnly,
                false,
                colInfo.Encrypted,
				false);
        }
        #endregion
    }
}
