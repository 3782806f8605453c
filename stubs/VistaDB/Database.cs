// Stand-in for the VistaDB engine: a database is one SQLite file (through Mono.Data.Sqlite).
// The file is NOT encrypted: a password is only kept as a salted hash and checked on opening.
// What SQLite has no place for is kept in the stand-in's own table __vdb_meta in the same file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Mono.Data.Sqlite;
using VistaDB.DDA;
using VistaDB.Diagnostic;

namespace VistaDB.DDA
{
    public static class VistaDBEngine
    {
        public static VistaDBEngineConnections Connections { get; } = new VistaDBEngineConnections();
    }

    public sealed class VistaDBEngineConnections
    {
        public IVistaDBDDA OpenDDA() => new Engine.Dda();
    }
}

namespace VistaDB.Engine
{
    internal sealed class Dda : IVistaDBDDA
    {
        public IVistaDBDatabase CreateDatabase(string fileName, string password, int pageSize, int lcid, bool caseSensitive, string description)
        {
            if (File.Exists(fileName))
                throw new VistaDBException(100, "Database file already exists: " + fileName);
            return new Database(fileName, VistaDBDatabaseOpenMode.NonexclusiveReadWrite, password, pageSize, lcid, caseSensitive, description);
        }

        public IVistaDBDatabase OpenDatabase(string fileName, VistaDBDatabaseOpenMode mode, string password)
        {
            if (!File.Exists(fileName))
                throw new VistaDBException(101, "Database file not found: " + fileName);
            return new Database(fileName, mode, password, 0, 0, false, null);
        }

        public void Dispose() { }
    }

    /// <summary>
    /// GETDATE hands SQLite the local DateTime. Mono.Data.Sqlite stores it in its own text form, so
    /// a column compares and sorts it by that text.
    /// </summary>
    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class GetDateFunction : SqliteFunction { public override object Invoke(object[] args) => DateTime.Now; }

    /// <summary>
    /// NEWID gives the text of a new GUID. VistaDB's NEWID gives a uniqueidentifier value instead.
    /// </summary>
    [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class NewIdFunction : SqliteFunction { public override object Invoke(object[] args) => Guid.NewGuid().ToString(); }

    internal sealed partial class Database : IVistaDBDatabase
    {
        private const string TableKinds = "('table','col','ident','default','index','constraint','fk')";
        private static readonly string[] integrity = { "NO ACTION", "CASCADE", "SET NULL", "SET DEFAULT" };
        private SqliteConnection cn;
        private readonly bool readOnly;
        private int level;

        static Database()
        {
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
            SqliteFunction.RegisterFunction(typeof(NewIdFunction));
        }

        internal Database(string fileName, VistaDBDatabaseOpenMode mode, string password, int pageSize, int lcid, bool caseSensitive, string description)
        {
            bool create = !File.Exists(fileName);
            readOnly = mode == VistaDBDatabaseOpenMode.ExclusiveReadOnly || mode == VistaDBDatabaseOpenMode.NonexclusiveReadOnly || mode == VistaDBDatabaseOpenMode.SharedReadOnly;
            cn = new SqliteConnection("Data Source=" + fileName + (readOnly ? ";Read Only=True" : ""));
            Guard(() => { cn.Open(); return 0; });
            try
            {
                if (create)
                    Exec("PRAGMA page_size=" + pageSize * 1024);
                if (!readOnly)
                    Exec("CREATE TABLE IF NOT EXISTS __vdb_meta (owner TEXT COLLATE NOCASE, kind TEXT, name TEXT COLLATE NOCASE, a, b, c, d, e, f, g, h, i)");
                if (create)
                {
                    MetaPut("", "db", "lcid", lcid);
                    MetaPut("", "db", "case", caseSensitive);
                    MetaPut("", "db", "description", description);
                    SetPassword(password);
                }
                object[] pw = MetaRow("", "db", "password");
                if (pw != null && (string)pw[2] != Hash(Convert.FromBase64String((string)pw[1]), password ?? ""))
                    throw new VistaDBException(116, "Invalid or missing password");
                if (mode == VistaDBDatabaseOpenMode.ExclusiveReadWrite || mode == VistaDBDatabaseOpenMode.ExclusiveReadOnly)
                    Exec("PRAGMA locking_mode=EXCLUSIVE");
                Exec("PRAGMA foreign_keys=ON; PRAGMA case_sensitive_like=" + (CaseSensitive ? 1 : 0));
            }
            catch
            {
                cn.Dispose();
                throw;
            }
        }

        private static string Hash(byte[] salt, string password)
        {
            byte[] text = Encoding.UTF8.GetBytes(password);
            byte[] data = new byte[salt.Length + text.Length];
            salt.CopyTo(data, 0);
            text.CopyTo(data, salt.Length);
            return Convert.ToBase64String(SHA256.Create().ComputeHash(data));
        }

        #region SQLite helpers

        internal SqliteConnection Connection => cn;

        internal static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        internal static VistaDBException Error(Exception e)
        {
            if (e is VistaDBException v)
                return v;
            SQLiteErrorCode code = e is SqliteException s ? s.ErrorCode : SQLiteErrorCode.Error;
            return new VistaDBException(code == SQLiteErrorCode.ReadOnly ? 122 : code == SQLiteErrorCode.Constraint ? 150 : 160, e.Message, e);
        }

        internal static T Guard<T>(Func<T> f)
        {
            try
            {
                return f();
            }
            catch (SqliteException e)
            {
                throw Error(e);
            }
        }

        internal SqliteCommand Cmd(string sql, params object[] args)
        {
            if (cn == null)
                throw new VistaDBException(140, "The database is closed");
            SqliteCommand cmd = cn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        internal int Exec(string sql, params object[] args) => Guard(() => { using (SqliteCommand c = Cmd(sql, args)) return c.ExecuteNonQuery(); });

        internal object Scalar(string sql, params object[] args) => Guard(() => { using (SqliteCommand c = Cmd(sql, args)) return c.ExecuteScalar(); });

        internal List<object[]> Query(string sql, params object[] args) => Guard(() =>
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteCommand c = Cmd(sql, args))
            using (SqliteDataReader r = c.ExecuteReader())
                while (r.Read())
                {
                    object[] row = new object[r.FieldCount];
                    r.GetValues(row);
                    rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                }
            return rows;
        });

        private void Writable()
        {
            if (readOnly)
                throw new VistaDBException(122, "The database is opened read-only");
        }

        // VistaDB refuses an empty or blank name for a new or renamed table, view, procedure or function
        internal static string NewName(string name) => string.IsNullOrWhiteSpace(name) ? throw new VistaDBException(140, "A name is required") : name;

        // One change of several statements: all or nothing, inside any open transaction.
        internal void Atomic(Action action)
        {
            Writable();
            Exec("SAVEPOINT vdb_op");
            try
            {
                action();
                Exec("RELEASE vdb_op");
            }
            catch
            {
                Exec("ROLLBACK TO vdb_op; RELEASE vdb_op");
                throw;
            }
        }

        // __vdb_meta rows: owner (table, "" for the database, "asm:" + assembly), kind, name, values a..i
        internal List<object[]> Meta(string owner, string kind) => Query("SELECT name, a, b, c, d, e, f, g, h, i FROM __vdb_meta WHERE owner = @p0 AND kind = @p1 ORDER BY rowid", owner, kind);

        internal object[] MetaRow(string owner, string kind, string name) => Meta(owner, kind).Find(r => string.Equals((string)r[0], name, StringComparison.OrdinalIgnoreCase));

        internal void MetaAdd(string owner, string kind, string name, params object[] values)
        {
            object[] args = new object[12];
            args[0] = owner;
            args[1] = kind;
            args[2] = name;
            values.CopyTo(args, 3);
            Exec("INSERT INTO __vdb_meta VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)", args);
        }

        internal void MetaPut(string owner, string kind, string name, params object[] values)
        {
            Exec("DELETE FROM __vdb_meta WHERE owner = @p0 AND kind = @p1 AND name = @p2", owner, kind, name);
            MetaAdd(owner, kind, name, values);
        }

        internal static bool Flag(object value) => value != null && !(value is DBNull) && Convert.ToBoolean(value);

        internal static string Str(object value) => value as string;

        internal static int Int(object value) => value == null || value is DBNull ? 0 : Convert.ToInt32(value);

        #endregion

        #region Database

        public bool IsClosed => cn == null;

        public CultureInfo Culture => CultureInfo.GetCultureInfo(Int(MetaRow("", "db", "lcid")?[1]) is int lcid && lcid > 0 ? lcid : CultureInfo.CurrentCulture.LCID);

        public bool CaseSensitive => Flag(MetaRow("", "db", "case")?[1]);

        public string Description
        {
            get => Str(MetaRow("", "db", "description")?[1]);
            set
            {
                Writable();
                MetaPut("", "db", "description", value);
            }
        }

        // no password (null or empty) takes the check away: the database opens without one
        public void SetPassword(string password)
        {
            Writable();
            Exec("DELETE FROM __vdb_meta WHERE owner = '' AND kind = 'db' AND name = 'password'");
            if (string.IsNullOrEmpty(password))
                return;
            byte[] salt = new byte[16];
            RandomNumberGenerator.Create().GetBytes(salt);
            MetaAdd("", "db", "password", Convert.ToBase64String(salt), Hash(salt, password));
        }

        public int PageSize => Convert.ToInt32(Scalar("PRAGMA page_size")) / 1024;

        public int TransactionLevel => level;

        public void Close()
        {
            if (cn != null)
                cn.Dispose();
            cn = null;
        }

        public void Dispose() => Close();

        public void BeginTransaction()
        {
            Exec("SAVEPOINT vdb" + (level + 1));
            level++;
        }

        public void CommitTransaction()
        {
            if (level == 0)
                throw new VistaDBException(140, "No transaction is active");
            Exec("RELEASE vdb" + level);
            level--;
        }

        public void RollbackTransaction()
        {
            if (level == 0)
                throw new VistaDBException(140, "No transaction is active");
            Exec("ROLLBACK TO vdb" + level + "; RELEASE vdb" + level);
            level--;
        }

        #endregion

        #region Tables

        public List<string> GetTableNames() => Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name <> '__vdb_meta' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY name")
            .ConvertAll(r => (string)r[0]);

        private string TableName(string name, bool mustExist)
        {
            string found = GetTableNames().Find(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (found == null && mustExist)
                throw new VistaDBException(130, "Table not found: " + name);
            return found;
        }

        public IVistaDBTableSchema NewTable(string tableName) => new Schema(tableName);

        public IVistaDBTableSchema TableSchema(string tableName)
        {
            string name = TableName(tableName, true);
            Schema s = new Schema(name) { Description = Str(MetaRow(name, "table", "")?[1]) };
            List<object[]> metaColumns = Meta(name, "col"), columns = Query("PRAGMA table_info(" + Q(name) + ")");
            foreach (object[] info in columns)
            {
                string type = (string)info[2];
                int paren = type.IndexOf('(');
                Column c = (Column)s.AddColumn((string)info[1], TypeOf(type),
                    paren < 0 ? 0 : Int(type.Substring(paren + 1).TrimEnd(')').Split(',')[0]), 0);
                c.Source = c.Name;
                c.AllowNull = Int(info[3]) == 0;
                object[] m = metaColumns.Find(r => string.Equals((string)r[0], c.Name, StringComparison.OrdinalIgnoreCase));
                if (m != null)
                {
                    c.Type = (VistaDBType)Int(m[1]);
                    c.MaxLength = Int(m[2]);
                    c.CodePage = Int(m[3]);
                    s.DefineColumnAttributes(c.Name, Flag(m[4]), Flag(m[5]), Flag(m[6]), Flag(m[7]), Str(m[8]), Str(m[9]));
                }
                else if (info[4] != null)
                    s.DefineDefaultValue(c.Name, info[4].ToString(), false, null);
            }
            foreach (object[] m in Meta(name, "ident"))
                s.DefineIdentity((string)m[0], Str(m[1]), Str(m[2]));
            foreach (object[] m in Meta(name, "default"))
                s.DefineDefaultValue((string)m[0], Str(m[1]), Flag(m[2]), Str(m[3]));
            List<object[]> metaIndexes = Meta(name, "index");
            List<object[]> indexList = Query("PRAGMA index_list(" + Q(name) + ")");
            indexList.Reverse(); // SQLite lists the newest first
            foreach (object[] info in indexList)
            {
                string indexName = (string)info[1];
                StringBuilder key = new StringBuilder();
                foreach (object[] k in Query("PRAGMA index_xinfo(" + Q(indexName) + ")"))
                    if (Flag(k[5]) && k[2] != null)
                        key.Append(key.Length > 0 ? "; " : "").Append((string)k[2]).Append(Flag(k[3]) ? " DESC" : "");
                if (indexName.StartsWith(name + ".", StringComparison.OrdinalIgnoreCase))
                    indexName = indexName.Substring(name.Length + 1);
                object[] m = metaIndexes.Find(r => string.Equals((string)r[0], indexName, StringComparison.OrdinalIgnoreCase));
                s.SetIndex(indexName, m != null ? (string)m[1] : key.ToString(), m != null ? Flag(m[2]) : (string)info[3] == "pk", Flag(info[2]), m != null && Flag(m[4]))
                    .FullTextSearch = m != null && Flag(m[3]);
            }
            // a PRIMARY KEY declared in SQL on an INTEGER column is SQLite's rowid, which has no index of its own
            List<object[]> pk = columns.FindAll(info => Int(info[5]) > 0);
            if (pk.Count > 0 && !s.Indexes.Values.Any(i => i.Primary))
                s.SetIndex("PK_" + name, string.Join("; ", pk.OrderBy(info => Int(info[5])).Select(info => (string)info[1])), true, true, false);
            foreach (object[] m in Meta(name, "constraint"))
                s.DefineConstraint((string)m[0], Str(m[1]), Str(m[2]), Flag(m[3]), Flag(m[4]), Flag(m[5]));
            foreach (object[] m in Meta(name, "fk"))
                ((Keyed<IVistaDBRelationshipInformation>)s.ForeignKeys).Set(Relation(name, m));
            return s;
        }

        private static Relationship Relation(string table, object[] m) => new Relationship
        {
            Name = (string)m[0], ForeignTable = table, ForeignKey = Str(m[1]), PrimaryTable = Str(m[2]),
            UpdateIntegrity = (VistaDBReferentialIntegrity)Int(m[3]), DeleteIntegrity = (VistaDBReferentialIntegrity)Int(m[4]), Description = Str(m[5])
        };

        public IVistaDBRelationshipCollection Relationships
        {
            get
            {
                RelationshipCollection all = new RelationshipCollection();
                foreach (object[] m in Query("SELECT owner, name, a, b, c, d, e FROM __vdb_meta WHERE kind = 'fk' ORDER BY rowid"))
                    all.Set(Relation((string)m[0], new object[] { m[1], m[2], m[3], m[4], m[5], m[6] }));
                return all;
            }
        }

        private string Ddl(Schema s, string tableName)
        {
            StringBuilder sql = new StringBuilder("CREATE TABLE " + Q(tableName) + " (");
            foreach (Column c in s.Columns)
            {
                if (c.Type == VistaDBType.Unknown)
                    throw new VistaDBException(140, "Unknown type of column " + c.Name);
                // SQLite declared type: the VistaDB type name, so PRAGMA table_info and Mono.Data.Sqlite give it back
                string type = c.Type == VistaDBType.SmallDateTime ? "DateTime" : c.Type == VistaDBType.SmallMoney ? "Money" : c.Type.ToString();
                sql.Append(c == s.Columns[0] ? "" : ", ").Append(Q(c.Name)).Append(' ').Append(type);
                // SQLite keeps the length and the type name in the declared type, but enforces
                // neither beyond the column's affinity. A longer string, or a value that does not
                // convert, is stored as given; VistaDB holds a column to its type and maximum
                // length.
                if (c.MaxLength > 0 && (c.Type <= VistaDBType.NVarChar || c.Type == VistaDBType.VarBinary))
                    sql.Append('(').Append(c.MaxLength).Append(')');
                if (!c.AllowNull && s.Identities[c.Name] == null)
                    sql.Append(" NOT NULL");
                // SQLite's NOCASE folds only ASCII letters. A case-insensitive database here still
                // tells É from é, while VistaDB compares text by the database's culture.
                if (c.IsText && !CaseSensitive)
                    sql.Append(" COLLATE NOCASE");
                IVistaDBDefaultValueInformation d = s.DefaultValues[c.Name];
                if (d != null)
                    sql.Append(" DEFAULT (").Append(d.Expression).Append(')');
            }
            foreach (IVistaDBRelationshipInformation fk in s.ForeignKeys)
            {
                Schema primary = string.Equals(fk.PrimaryTable, s.Name, StringComparison.OrdinalIgnoreCase) ? s : (Schema)TableSchema(fk.PrimaryTable);
                Index pk = (Index)primary.Indexes.Values.FirstOrDefault(i => i.Primary)
                    ?? throw new VistaDBException(140, "Table " + primary.Name + " has no primary key");
                sql.Append(", CONSTRAINT ").Append(Q(fk.Name)).Append(" FOREIGN KEY (").Append(Columns(((Index)s.Indexes[fk.Name]).Keys, false))
                    .Append(") REFERENCES ").Append(Q(primary.Name)).Append(" (").Append(Columns(pk.Keys, false))
                    .Append(") ON UPDATE ").Append(integrity[(int)fk.UpdateIntegrity]).Append(" ON DELETE ").Append(integrity[(int)fk.DeleteIntegrity]);
            }
            return sql.Append(')').ToString();
        }

        private static string Columns(List<KeyColumn> keys, bool order) => string.Join(", ", keys.ConvertAll(k => Q(k.Name) + (order && k.Descending ? " DESC" : "")));

        // Indexes, identity, default-in-update and constraint triggers, and the stand-in's own rows of a table.
        private void Build(Schema s, string name)
        {
            string t = Q(name);
            // A full-text index comes out as an ordinary SQLite index on its key columns, with
            // FullTextSearch kept only in __vdb_meta. VistaDB builds a real full-text index for
            // it.
            foreach (Index i in s.Indexes)
                Exec("CREATE " + (i.Unique ? "UNIQUE " : "") + "INDEX " + Q(name + "." + i.Name) + " ON " + t + " (" + Columns(i.Keys, true) + ")");
            // Each identity value is derived from the other rows, not kept as a counter. With seed
            // 1 and step 1, the first row gets COALESCE(NULL + 1, 1) = 1. With rows 1, 2, 3,
            // deleting 3 and inserting gives MAX(1, 2) + 1 = 3 again, where VistaDB goes on with
            // 4.
            foreach (IVistaDBIdentityInformation i in s.Identities)
                Exec(string.Format("CREATE TRIGGER {0} AFTER INSERT ON {1} FOR EACH ROW WHEN NEW.{2} IS NULL BEGIN UPDATE {1} SET {2} = COALESCE((SELECT {3}({2}) FROM {1} WHERE rowid <> NEW.rowid) + ({4}), ({5})) WHERE rowid = NEW.rowid; END",
                    Q(name + ".identity." + i.ColumnName), t, Q(i.ColumnName), i.StepExpression.TrimStart().StartsWith("-") ? "MIN" : "MAX", i.StepExpression, i.SeedValue));
            foreach (IVistaDBDefaultValueInformation d in s.DefaultValues)
                if (d.UseInUpdate)
                    Exec(string.Format("CREATE TRIGGER {0} AFTER UPDATE ON {1} FOR EACH ROW WHEN NEW.{2} IS NULL BEGIN UPDATE {1} SET {2} = ({3}) WHERE rowid = NEW.rowid; END",
                        Q(name + ".default." + d.ColumnName), t, Q(d.ColumnName), d.Expression));
            foreach (IVistaDBConstraintInformation c in s.Constraints)
            {
                // rows already there must keep a constraint that checks insertions
                if (c.AffectsInsertion && Query("SELECT 1 FROM " + t + " WHERE NOT (" + c.Expression + ") LIMIT 1").Count > 0)
                    throw new VistaDBException(150, "Constraint " + c.Name + " violated by rows of " + name);
                foreach (string action in new[] { c.AffectsInsertion ? "INSERT" : null, c.AffectsUpdate ? "UPDATE" : null, c.AffectsDelete ? "DELETE" : null })
                    if (action != null)
                        Exec(string.Format("CREATE TRIGGER {0} BEFORE {1} ON {2} FOR EACH ROW BEGIN SELECT RAISE(ABORT, '{3}') FROM (SELECT {4}) WHERE NOT ({5}); END",
                            Q(name + ".constraint." + c.Name + "." + action), action, t, ("Constraint " + c.Name + " violated").Replace("'", "''"),
                            string.Join(", ", s.Columns.ConvertAll(col => (action == "DELETE" ? "OLD." : "NEW.") + Q(col.Name) + " AS " + Q(col.Name))), c.Expression));
            }
            Exec("DELETE FROM __vdb_meta WHERE owner = @p0 AND kind IN " + TableKinds, name);
            MetaAdd(name, "table", "", s.Description);
            // Encrypted and Packed are written only into __vdb_meta and change nothing in the
            // SQLite column. Such a column's values are stored plain and uncompressed, where
            // VistaDB encrypts or packs them.
            foreach (Column c in s.Columns)
                MetaAdd(name, "col", c.Name, (int)c.Type, c.MaxLength, c.CodePage, c.AllowNull, c.ReadOnly, c.Encrypted, c.Packed, c.Caption, c.Description);
            foreach (IVistaDBIdentityInformation i in s.Identities)
                MetaAdd(name, "ident", i.ColumnName, i.SeedValue, i.StepExpression);
            foreach (IVistaDBDefaultValueInformation d in s.DefaultValues)
                MetaAdd(name, "default", d.ColumnName, d.Expression, d.UseInUpdate, d.Description);
            foreach (IVistaDBIndexInformation i in s.Indexes)
                MetaAdd(name, "index", i.Name, i.KeyExpression, i.Primary, i.FullTextSearch, i.FKConstraint);
            foreach (IVistaDBConstraintInformation c in s.Constraints)
                MetaAdd(name, "constraint", c.Name, c.Expression, c.Description, c.AffectsInsertion, c.AffectsUpdate, c.AffectsDelete);
            foreach (IVistaDBRelationshipInformation r in s.ForeignKeys)
                MetaAdd(name, "fk", r.Name, r.ForeignKey, r.PrimaryTable, (int)r.UpdateIntegrity, (int)r.DeleteIntegrity, r.Description);
        }

        public IVistaDBTable CreateTable(IVistaDBTableSchema schema, bool exclusive, bool readOnly)
        {
            Writable();
            if (TableName(NewName(schema.Name), false) != null)
                throw new VistaDBException(145, "Table already exists: " + schema.Name);
            Atomic(() =>
            {
                Exec(Ddl((Schema)schema, schema.Name));
                Build((Schema)schema, schema.Name);
            });
            return OpenTable(schema.Name, exclusive, readOnly);
        }

        // Rebuilds the SQLite table and keeps the rows of the columns that stay.
        public void AlterTable(string tableName, IVistaDBTableSchema schema)
        {
            Writable();
            Schema s = (Schema)schema;
            string old = TableName(tableName, true);
            NewName(s.Name);
            bool renamed = !string.Equals(old, s.Name, StringComparison.OrdinalIgnoreCase);
            if (renamed && TableName(s.Name, false) != null)
                throw new VistaDBException(145, "Table already exists: " + s.Name);
            List<string> oldColumns = Query("PRAGMA table_info(" + Q(old) + ")").ConvertAll(r => (string)r[1]);
            List<Column> kept = s.Columns.FindAll(c => oldColumns.Exists(n => string.Equals(n, c.Source ?? c.Name, StringComparison.OrdinalIgnoreCase)));
            bool keys = level == 0;
            if (keys)
                Exec("PRAGMA foreign_keys=OFF");
            try
            {
                Atomic(() =>
                {
                    // a rename first, so that SQLite carries the references of other tables and views over to the new name
                    if (renamed)
                        Exec("ALTER TABLE " + Q(old) + " RENAME TO " + Q(s.Name));
                    Exec("PRAGMA legacy_alter_table=ON");
                    Exec(Ddl(s, "__vdb_new"));
                    if (kept.Count > 0)
                        Exec("INSERT INTO __vdb_new (" + string.Join(", ", kept.ConvertAll(c => Q(c.Name))) + ") SELECT " + string.Join(", ", kept.ConvertAll(c => Q(c.Source ?? c.Name))) + " FROM " + Q(s.Name));
                    Exec("DROP TABLE " + Q(s.Name));
                    Exec("ALTER TABLE __vdb_new RENAME TO " + Q(s.Name));
                    Exec("DELETE FROM __vdb_meta WHERE owner = @p0 AND kind IN " + TableKinds, old);
                    Build(s, s.Name);
                    if (renamed)
                        Exec("UPDATE __vdb_meta SET b = @p1 WHERE kind = 'fk' AND b = @p0 COLLATE NOCASE; UPDATE __vdb_meta SET c = @p1 WHERE kind = 'clrtrigger' AND c = @p0 COLLATE NOCASE", old, s.Name);
                    // the table's foreign keys and those that reference it must hold for the rows kept
                    foreach (object[] r in Query("SELECT DISTINCT owner FROM __vdb_meta WHERE kind = 'fk' AND (owner = @p0 OR b = @p0 COLLATE NOCASE)", s.Name))
                        if (Query("PRAGMA foreign_key_check(" + Q((string)r[0]) + ")").Count > 0)
                            throw new VistaDBException(150, "Foreign key violated by rows of " + r[0]);
                });
            }
            finally
            {
                Exec("PRAGMA legacy_alter_table=OFF" + (keys ? "; PRAGMA foreign_keys=ON" : ""));
            }
            foreach (Column c in s.Columns)
                c.Source = c.Name;
        }

        public void DropTable(string tableName)
        {
            string name = TableName(tableName, true);
            Atomic(() =>
            {
                Exec("DROP TABLE " + Q(name));
                Exec("DELETE FROM __vdb_meta WHERE (owner = @p0 AND kind IN " + TableKinds + ") OR (kind = 'clrtrigger' AND c = @p0 COLLATE NOCASE)", name);
            });
        }

        /// <summary>
        /// The exclusive and readOnly arguments stop here, and Table takes neither, so neither has
        /// any effect. CreateTable passes its own through here too. VistaDB opens the table
        /// exclusively or read-only as asked.
        /// </summary>
        public IVistaDBTable OpenTable(string tableName, bool exclusive, bool readOnly) => new Table(this, TableName(tableName, true));

        #endregion
    }

    // A table opened through DDA: walks the rows in rowid order.
    internal sealed class Table : IVistaDBTable, IVistaDBRow
    {
        private sealed class Field : IVistaDBValue
        {
            public object Value { get; set; }
        }

        private readonly Database db;
        private object[] row;

        internal Table(Database db, string name)
        {
            this.db = db;
            Name = name;
            First();
        }

        public string Name { get; }
        public long RowCount => Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM " + Database.Q(Name)));
        public bool IsClosed { get; private set; }
        public bool EndOfTable => row == null;
        public IVistaDBRow CurrentRow => row == null ? null : this;
        public int Count => row.Length - 1;
        public void First() => Move(long.MinValue);
        public void Next() => Move(row == null ? long.MaxValue : Convert.ToInt64(row[0]));
        public IVistaDBValue Get(int index) => new Field { Value = row[index + 1] };
        public void Close() => IsClosed = true;
        public void Dispose() => Close();

        private void Move(long after)
        {
            List<object[]> rows = db.Query("SELECT rowid, * FROM " + Database.Q(Name) + " WHERE rowid > @p0 ORDER BY rowid LIMIT 1", after);
            row = rows.Count > 0 ? rows[0] : null;
        }
    }
}
