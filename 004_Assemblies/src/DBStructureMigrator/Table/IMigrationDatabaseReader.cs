using System;

namespace DBStructure
{
    /// <summary>
    /// Reads a source database for migration: its structure and the records of its tables.
    /// </summary>
    public interface IMigrationDatabaseReader
    {
        DatabaseStructure GetDatabaseStructure();
        void OpenDatabase();
        void CloseDatabase();
        IMigrationTableReader OpenTable(string tblName);
    }

    /// <summary>
    /// Reads the records of a source table for migration.
    /// </summary>
    public interface IMigrationTableReader
    {
        void Close();
        /// <returns>The values of the checked columns of the next record, or null after the last one</returns>
        object[] GetRecord(TableStructure tblStructure);
    }
}
