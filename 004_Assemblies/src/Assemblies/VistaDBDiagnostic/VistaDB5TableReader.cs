using System;
using System.Diagnostics;
using DBStructure;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Diagnostic;

namespace VistaDBReader
{
    /// <summary>
    ///   Class for working with tabele in VistaDB 5.x format
    /// </summary>
    public class VistaDB5TableReader : IMigrationTableReader
    {
        #region Data

        private IVistaDBDatabase    db;
        private IVistaDBTable       tbl;

        #endregion

        #region Constructor
        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tblName"></param>
        public VistaDB5TableReader(IVistaDBDatabase db, string tblName)
        {
            try
            {
                if (db == null || db.IsClosed)
                    throw new ArgumentException("Database can't be null and should be opened");
                if (string.IsNullOrEmpty(tblName))
                    throw new ArgumentNullException("Table name can't be null or empty");

                this.db = db;
                // The table is positioned on its first row right away so GetRecord can read
                // without a seek.
                tbl = db.OpenTable(tblName, true, true);
                tbl.First();
                // An empty table is closed at once, so the first GetRecord call returns null.
                if (tbl.EndOfTable)
                    tbl.Close();
            }
            catch (VistaDBException)
            {
                throw;
            }
            catch (Exception)
            {
                Debug.Assert(false, "Unhandled exception in the VistaDB5TableReader constructor");
                throw;
            }
        }
        #endregion

        #region IMigrationTableReader Members
        /// <summary>
        ///   Provides closing table for migration
        /// </summary>
        public void Close()
        {
            // Closes the whole database given to the constructor. That is the same instance the
            // creating VistaDB5Reader holds, and its open-database checks then reject further
            // calls.
            if (db != null && !db.IsClosed)
                db.Close();
        }
        /// <summary>
        ///   Provides retrieving incoming record from already opened set
        /// </summary>
        /// <param name="tblStructure">Destination table structure</param>
        /// <returns>Compatible values array, or null if table has been closed</returns>
        public object[] GetRecord(TableStructure tblStructure)
        {
            if (tbl.IsClosed)
                return null;

            // Allocates one slot per checked destination column, in source order. With four
            // columns where the first and third are checked, the array holds two values.
            object[] tmpValue = new object[tblStructure.Columns.CheckedCount];
            // Walks source column ordinals, so tblStructure.Columns must list columns in the same
            // order as the table.
            for (int i = 0, j = 0, count = tbl.CurrentRow.Count; i < count; i++)
            {
                if (tblStructure.Columns[i].Checked)
                {
                    IVistaDBValue value = tbl.Get(i);
                    tmpValue[j++] = value.Value;
                }
            }
            // Advances before returning. Once past the last row the table is closed, and the next
            // call returns null.
            tbl.Next();
            if (tbl.EndOfTable)
                tbl.Close();

            return tmpValue;
        }
        #endregion
    }
}
