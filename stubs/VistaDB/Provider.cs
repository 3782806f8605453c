// Stand-in for VistaDB's ADO.NET provider (connection, command, parameters, data reader, data adapter, command builder) over the database's SQLite connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Mono.Data.Sqlite;
using VistaDB.DDA;
using VistaDB.Engine;

namespace VistaDB.Provider
{
    // Shares the database's SQLite connection: a DDA transaction covers its commands; closing it leaves the database open.
    public sealed class VistaDBConnection : DbConnection
    {
        internal readonly Database Db;

        public VistaDBConnection(IVistaDBDatabase database)
        {
            Db = (Database)database;
        }

        public override string ConnectionString
        {
            get => Db.Connection?.ConnectionString;
            // Setting the connection string throws in this stub, unlike an ADO.NET connection,
            // where it can be set while the connection is closed.
            set => throw new NotSupportedException("The connection belongs to its database");
        }

        public override string Database => Db.Connection?.DataSource;
        public override string DataSource => Db.Connection?.DataSource;
        public override string ServerVersion => Db.Connection?.ServerVersion;
        public override ConnectionState State => Db.IsClosed ? ConnectionState.Closed : ConnectionState.Open;
        /// <summary>
        /// Open and Close do nothing in this stub, unlike an ADO.NET connection, where they open
        /// and close it. State here follows only whether the database is closed.
        /// </summary>
        public override void Open() { }
        public override void Close() { }
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException("The connection belongs to its database");
        /// <summary>
        /// BeginTransaction throws in this stub, unlike an ADO.NET connection, which starts and
        /// returns a transaction. Transactions here go through the database object.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException("Use the database's BeginTransaction");
        public new VistaDBCommand CreateCommand() => new VistaDBCommand(null, this);
        protected override DbCommand CreateDbCommand() => CreateCommand();
    }

    public sealed class VistaDBCommand : DbCommand
    {
        private readonly VistaDBParameterCollection parameters = new VistaDBParameterCollection();

        public VistaDBCommand() { }

        public VistaDBCommand(string commandText, VistaDBConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new VistaDBConnection Connection { get; set; }
        public new VistaDBParameterCollection Parameters => parameters;
        protected override DbConnection DbConnection { get => Connection; set => Connection = (VistaDBConnection)value; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }
        public override void Cancel() { }
        public override void Prepare() { }
        /// <summary>
        /// The parameters created here are SqliteParameter objects, and AddWithValue creates the
        /// same type. Any parameter in the list is added unchanged to the SQLite command that Run
        /// builds.
        /// </summary>
        protected override DbParameter CreateDbParameter() => new SqliteParameter();
        public override int ExecuteNonQuery() => Run(c => Math.Max(0, c.ExecuteNonQuery()));
        public override object ExecuteScalar() => Run(c => c.ExecuteScalar());
        public new VistaDBDataReader ExecuteReader() => (VistaDBDataReader)ExecuteDbDataReader(CommandBehavior.Default);
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(c => new VistaDBDataReader(c.ExecuteReader(behavior)));

        private T Run<T>(Func<SqliteCommand, T> run)
        {
            try
            {
                using (SqliteCommand command = Connection.Db.Cmd(Connection.Db.Translate(CommandText)))
                {
                    foreach (DbParameter p in parameters.List)
                        command.Parameters.Add(p);
                    return run(command);
                }
            }
            catch (Exception e) when (e is SqliteException || e is VistaDB.Diagnostic.VistaDBException)
            {
                throw Engine.Database.Error(e);
            }
        }
    }

    public sealed class VistaDBParameterCollection : DbParameterCollection
    {
        internal readonly List<DbParameter> List = new List<DbParameter>();

        public DbParameter AddWithValue(string parameterName, object value)
        {
            DbParameter p = new SqliteParameter(parameterName, value);
            List.Add(p);
            return p;
        }

        public override int Count => List.Count;
        public override object SyncRoot => List;
        public override int Add(object value) { List.Add((DbParameter)value); return List.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() => List.Clear();
        public override bool Contains(object value) => List.Contains(value as DbParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)List).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => List.GetEnumerator();
        public override int IndexOf(object value) => List.IndexOf(value as DbParameter);
        public override int IndexOf(string parameterName) => List.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => List.Insert(index, (DbParameter)value);
        public override void Remove(object value) => List.Remove(value as DbParameter);
        public override void RemoveAt(int index) => List.RemoveAt(index);
        public override void RemoveAt(string parameterName) => List.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => List[index];
        protected override DbParameter GetParameter(string parameterName) => List[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => List[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => List[IndexOf(parameterName)] = value;
    }

    public sealed class VistaDBDataReader : DbDataReader
    {
        private readonly DbDataReader r;

        internal VistaDBDataReader(DbDataReader reader) { r = reader; }

        public override object this[int ordinal] => r[ordinal];
        public override object this[string name] => r[name];
        public override int Depth => r.Depth;
        public override int FieldCount => r.FieldCount;
        public override bool HasRows => r.HasRows;
        public override bool IsClosed => r.IsClosed;
        public override int RecordsAffected => r.RecordsAffected;
        public override bool GetBoolean(int ordinal) => r.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => r.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => r.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => r.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => r.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => r.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => r.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => r.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => r.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => r.GetEnumerator();
        public override Type GetFieldType(int ordinal) => r.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => r.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => r.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => r.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => r.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => r.GetInt64(ordinal);
        public override string GetName(int ordinal) => r.GetName(ordinal);
        public override int GetOrdinal(string name) => r.GetOrdinal(name);
        public override string GetString(int ordinal) => r.GetString(ordinal);
        public override object GetValue(int ordinal) => r.GetValue(ordinal);
        public override int GetValues(object[] values) => r.GetValues(values);
        public override bool IsDBNull(int ordinal) => r.IsDBNull(ordinal);
        public override DataTable GetSchemaTable() => r.GetSchemaTable();
        public override void Close() => r.Close();
        public override bool NextResult() => Guard(r.NextResult);
        // a statement that the stand-in ran itself leaves SQLite only a comment, which has no result set to read
        public override bool Read() => r.FieldCount > 0 && Guard(r.Read);

        private static bool Guard(Func<bool> f) => Engine.Database.Guard(f);
    }

    public sealed class VistaDBDataAdapter : DbDataAdapter
    {
        public VistaDBDataAdapter() { }

        public VistaDBDataAdapter(VistaDBCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public VistaDBDataAdapter(string selectCommandText, VistaDBConnection connection) : this(new VistaDBCommand(selectCommandText, connection)) { }

        internal event Action<RowUpdatingEventArgs> Updating;
        protected override void OnRowUpdating(RowUpdatingEventArgs value) => Updating?.Invoke(value);
    }

    // Gives the adapter each changed row's INSERT, UPDATE or DELETE on the one table of its SELECT. A row is found by the
    // original values of the table's primary key (of all its columns when it has none); an inserted or updated row is read
    // back, so that identity and default values come from the database.
    public sealed class VistaDBCommandBuilder
    {
        private readonly VistaDBDataAdapter adapter;
        private string table;

        /// <summary>
        /// Unlike an ADO.NET command builder, which derives from DbCommandBuilder and offers
        /// GetInsertCommand, GetUpdateCommand and GetDeleteCommand, this one only hooks the
        /// adapter's row-updating event and sets each row's command there.
        /// </summary>
        public VistaDBCommandBuilder(VistaDBDataAdapter adapter)
        {
            this.adapter = adapter;
            adapter.Updating += Build;
        }

        private void Build(RowUpdatingEventArgs e)
        {
            VistaDBCommand select = (VistaDBCommand)adapter.SelectCommand;
            Database db = select.Connection.Db;
            if (table == null)
                using (DbDataReader r = select.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                    table = (string)r.GetSchemaTable().Rows[0]["BaseTableName"];
            Schema s = (Schema)db.TableSchema(table);
            DataRow row = e.Row;
            string t = Database.Q(s.Name);
            List<string> columns = s.Columns.ConvertAll(c => c.Name).FindAll(row.Table.Columns.Contains);
            VistaDBCommand cmd = new VistaDBCommand(null, select.Connection) { UpdatedRowSource = UpdateRowSource.FirstReturnedRecord };
            if (e.StatementType == StatementType.Insert)
            {
                columns = columns.FindAll(c => !(row[c] is DBNull));
                cmd.CommandText = "INSERT INTO " + t + (columns.Count == 0 ? " DEFAULT VALUES" : " (" + string.Join(", ", columns.ConvertAll(Database.Q))
                    + ") VALUES (" + string.Join(", ", columns.ConvertAll(c => "@v" + columns.IndexOf(c))) + ")") + "; SELECT * FROM " + t + " WHERE rowid = last_insert_rowid()";
            }
            else
            {
                List<string> keys = ((Index)s.Indexes.Values.FirstOrDefault(i => i.Primary))?.Keys.ConvertAll(k => k.Name).FindAll(row.Table.Columns.Contains);
                keys = keys == null || keys.Count == 0 ? columns : keys;
                // The row is located once, before the statement runs: its rowid is looked up with
                // "IS" against the original key values, so null keys also match. When no row is
                // found, @r is DBNull and the UPDATE or DELETE affects nothing.
                cmd.Parameters.AddWithValue("@r", db.Scalar("SELECT rowid FROM " + t + " WHERE " + string.Join(" AND ", keys.ConvertAll(k => Database.Q(k) + " IS @p" + keys.IndexOf(k)))
                    + " LIMIT 1", keys.ConvertAll(k => row[k, DataRowVersion.Original]).ToArray()) ?? DBNull.Value);
                if (e.StatementType == StatementType.Delete)
                {
                    cmd.CommandText = "DELETE FROM " + t + " WHERE rowid = @r";
                    cmd.UpdatedRowSource = UpdateRowSource.None;
                    columns.Clear();
                }
                else
                    cmd.CommandText = "UPDATE " + t + " SET " + string.Join(", ", columns.ConvertAll(c => Database.Q(c) + " = @v" + columns.IndexOf(c)))
                        + " WHERE rowid = @r; SELECT * FROM " + t + " WHERE rowid = @r";
            }
            for (int i = 0; i < columns.Count; i++)
                cmd.Parameters.AddWithValue("@v" + i, row[columns[i]]);
            e.Command = cmd;
        }
    }
}
