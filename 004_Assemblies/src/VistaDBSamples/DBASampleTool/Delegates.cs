/*
 * Callback signatures that let child forms ask MainForm to create or alter tables and views, test
 * a view query, run stored-procedure SQL and report a closed form.
 */
using VistaDB.DDA;

namespace DBASampleTool
{
    public delegate bool CreateTableDelegate(IVistaDBTableSchema tableSchema, string tableName);

    public delegate bool AlterTableDelegate(IVistaDBTableSchema tableSchema, string newTableName);

    public delegate void CloseChildFormDelegate(string formTitle);

    public delegate bool CreateViewDelegate(string viewName, string aliases, string description, string sqlExpression);

    public delegate bool AlterViewDelefate(string viewName, string aliases, string description, string sqlExpression);

    /// <summary>
    /// Returns a row count; CreateViewForm treats a negative value as failure.
    /// </summary>
    public delegate int TestViewDelegate(string sqlText);

    public delegate bool StoredProcApiDelegate(string sql);
}
