// Stand-in for VistaDB's own SQL: views with descriptions, sp_rename, procedures and UDFs as text, GetViews(), GetViewColumns(), sp_stored_procedures(), sp_udf().
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using VistaDB.DDA;
using VistaDB.Diagnostic;

namespace VistaDB.Engine
{
    internal sealed partial class Database
    {
        private const string Name = @"(\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*""|[\w$#@]+)";
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex viewDdl = new Regex(@"^\s*(CREATE|ALTER)\s+VIEW\s+" + Name + @"(?:\s+DESCRIPTION\s+\[(.*?)\](?=\s*(?:\(|AS\b)))?\s*(?:\(([^)]*)\))?\s*AS\s+(.*?)[\s;]*$", Options);
        private static readonly Regex viewSql = new Regex(@"^\s*CREATE\s+(?:TEMP\w*\s+)?VIEW\s+(?:IF\s+NOT\s+EXISTS\s+)?" + Name + @"\s*(?:\(([^)]*)\))?\s*AS\s+(.*)$", Options);
        private static readonly Regex routineDdl = new Regex(@"^\s*(CREATE|ALTER)\s+(PROCEDURE|PROC|FUNCTION)\s+" + Name + @"(?:\s+DESCRIPTION\s+'((?:[^']|'')*)')?(.*?)\bAS\b", Options);
        private static readonly Regex dropDdl = new Regex(@"^\s*DROP\s+(VIEW|PROCEDURE|PROC|FUNCTION)\s+" + Name + @"[\s;]*$", Options);
        private static readonly Regex rename = new Regex(@"^\s*EXEC(?:UTE)?\s+sp_rename\s*\(\s*'((?:[^']|'')*)'\s*,\s*'((?:[^']|'')*)'\s*,\s*'VIEW'\s*\)[\s;]*$", Options);
        private static readonly Regex functions = new Regex(@"\b(GetViews|sp_stored_procedures|sp_udf)\s*\(\s*\)|\bGetViewColumns\s*\(\s*'((?:[^']|'')*)'\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex parameter = new Regex(@"^\s*(@[\w$#@]+)\s+(\w+)\s*(?:\([^)]*\))?(.*)$", Options);
        private static readonly Regex output = new Regex(@"\bOUT(PUT)?\b", RegexOptions.IgnoreCase);

        // Runs or answers what SQLite does not know; gives back the SQL for SQLite ("--" when nothing is left to run).
        internal string Translate(string sql)
        {
            Match m;
            if ((m = viewDdl.Match(sql)).Success)
                SaveView(m.Groups[1].Value.ToUpperInvariant() == "ALTER", null, Schema.Unquote(m.Groups[2].Value),
                    m.Groups[3].Success ? m.Groups[3].Value : null, m.Groups[4].Success ? m.Groups[4].Value.Trim() : null, m.Groups[5].Value);
            else if ((m = rename.Match(sql)).Success)
            {
                object[] view = View(m.Groups[1].Value.Replace("''", "'")) ?? throw new VistaDBException(130, "View not found: " + m.Groups[1].Value);
                SaveView(true, (string)view[0], m.Groups[2].Value.Replace("''", "'"), (string)view[1], (string)view[2], (string)view[3]);
            }
            else if ((m = routineDdl.Match(sql)).Success)
            {
                string kind = char.ToUpperInvariant(m.Groups[2].Value[0]) == 'F' ? "udf" : "proc", name = NewName(Schema.Unquote(m.Groups[3].Value));
                Routine(m.Groups[5].Value, out VistaDBType returns);
                bool alter = m.Groups[1].Value.ToUpperInvariant() == "ALTER";
                if (MetaRow("", kind, name) != null != alter)
                    throw new VistaDBException(alter ? 130 : 131, (kind == "udf" ? "Function " : "Procedure ") + name + (alter ? " not found" : " already exists"));
                Atomic(() => MetaPut("", kind, name, m.Groups[4].Success ? m.Groups[4].Value.Replace("''", "'") : null, "CREATE" + sql.Trim().TrimEnd(';').Substring(m.Groups[1].Length)));
            }
            else if ((m = dropDdl.Match(sql)).Success)
            {
                string kind = m.Groups[1].Value.ToUpperInvariant(), name = Schema.Unquote(m.Groups[2].Value);
                if (kind == "VIEW")
                    Atomic(() =>
                    {
                        Exec("DROP VIEW " + Q(name));
                        Exec("DELETE FROM __vdb_meta WHERE owner = '' AND kind = 'view' AND name = @p0", name);
                    });
                else
                    Unregister(kind == "FUNCTION" ? "udf" : "proc", name);
            }
            else
                return functions.Replace(sql, Materialize);
            return "--";
        }

        #region Views

        private void SaveView(bool alter, string oldName, string name, string description, string aliases, string select)
        {
            NewName(name);
            if (oldName == null && View(name) != null != alter)
                throw new VistaDBException(alter ? 130 : 131, "View " + name + (alter ? " not found" : " already exists"));
            Atomic(() =>
            {
                if (alter)
                {
                    Exec("DROP VIEW " + Q(oldName ?? name));
                    Exec("DELETE FROM __vdb_meta WHERE owner = '' AND kind = 'view' AND name = @p0", oldName ?? name);
                }
                Exec("CREATE VIEW " + Q(name) + (string.IsNullOrEmpty(aliases) ? "" : " (" + aliases + ")") + " AS " + select);
                // SQLite takes a view over unknown columns; VistaDB refuses it
                Query("SELECT * FROM " + Q(name) + " LIMIT 0");
                MetaPut("", "view", name, description);
            });
        }

        // name, description, aliases, select statement of a view; null when there is no such view
        private object[] View(string name)
        {
            object[] view = Query("SELECT name, sql FROM sqlite_master WHERE type = 'view' AND name = @p0 COLLATE NOCASE", name).FirstOrDefault();
            if (view == null)
                return null;
            Match m = viewSql.Match((string)view[1]);
            return new[] { view[0], MetaRow("", "view", name)?[1], m.Groups[2].Success ? m.Groups[2].Value.Trim() : null, m.Groups[3].Value };
        }

        #endregion

        #region Stored procedures and UDFs

        // the usual SQL names that VistaDB's SQL takes beside its own type names
        private static readonly Dictionary<string, VistaDBType> sqlTypes = new Dictionary<string, VistaDBType>(StringComparer.OrdinalIgnoreCase)
        {
            { "INTEGER", VistaDBType.Int }, { "NUMERIC", VistaDBType.Decimal }, { "DEC", VistaDBType.Decimal }, { "DOUBLE", VistaDBType.Float },
            { "CHARACTER", VistaDBType.Char }, { "BINARY", VistaDBType.VarBinary }
        };

        internal static VistaDBType TypeOf(string name)
        {
            string word = Regex.Match(name, @"^\s*([A-Za-z]\w*)").Groups[1].Value;
            return sqlTypes.TryGetValue(word, out VistaDBType t) || Enum.TryParse(word, true, out t) ? t : VistaDBType.Unknown;
        }

        // Parameters (name, type, output, default) from the text between a procedure's or function's name and AS.
        private static List<object[]> Routine(string header, out VistaDBType returns)
        {
            returns = VistaDBType.Unknown;
            Match r = Regex.Match(header, @"\bRETURNS\b(.*)$", Options);
            if (r.Success)
            {
                header = header.Substring(0, r.Index);
                string type = r.Groups[1].Value.Trim();
                if (!type.StartsWith("@") && !type.StartsWith("TABLE", StringComparison.OrdinalIgnoreCase))
                    returns = TypeOf(type);
            }
            header = header.Trim();
            if (header.StartsWith("(") && header.EndsWith(")"))
                header = header.Substring(1, header.Length - 2);
            List<object[]> list = new List<object[]>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i <= header.Length; i++)
            {
                char ch = i < header.Length ? header[i] : ',';
                if (ch == '\'')
                    quoted = !quoted;
                else if (!quoted && (ch == '(' || ch == ')'))
                    depth += ch == '(' ? 1 : -1;
                else if (!quoted && depth == 0 && ch == ',')
                {
                    string part = header.Substring(start, i - start);
                    start = i + 1;
                    if (part.Trim().Length == 0)
                        continue;
                    Match p = parameter.Match(part);
                    if (!p.Success)
                        throw new VistaDBException(140, "Invalid parameter definition: " + part.Trim());
                    string rest = p.Groups[3].Value;
                    string value = output.Replace(rest, "").Trim();
                    list.Add(new object[] { p.Groups[1].Value, TypeOf(p.Groups[2].Value), output.IsMatch(rest), value.StartsWith("=") ? value.Substring(1).Trim() : null });
                }
            }
            return list;
        }

        #endregion

        #region System functions

        private string Materialize(Match f)
        {
            string function = f.Groups[1].Success ? f.Groups[1].Value.ToLowerInvariant() : "getviewcolumns", columns;
            List<object[]> rows = new List<object[]>();
            if (function == "getviews")
            {
                columns = "VIEW_NAME NVarChar COLLATE NOCASE, VIEW_DEFINITION NText, SELECT_COMMAND NText, DESCRIPTION NVarChar, COLUMN_NAMES NVarChar, IS_UPDATABLE Bit, IS_CORRECT Bit";
                foreach (object[] name in Query("SELECT name FROM sqlite_master WHERE type = 'view' ORDER BY name"))
                {
                    object[] v = View((string)name[0]);
                    string definition = "CREATE VIEW [" + v[0] + "]" + (v[1] == null ? "" : " DESCRIPTION [" + v[1] + "]") + (string.IsNullOrEmpty((string)v[2]) ? "" : "(" + v[2] + ")") + " AS " + v[3];
                    // views over SQLite are read-only; a view is correct when SQLite can prepare it
                    rows.Add(new object[] { v[0], definition, v[3], v[1], v[2], false, Works("SELECT * FROM " + Q((string)v[0]) + " LIMIT 0") });
                }
            }
            else if (function == "getviewcolumns")
            {
                columns = "COLUMN_NAME NVarChar COLLATE NOCASE, COLUMN_ORDINAL Int, BASE_TABLE_NAME NVarChar, BASE_COLUMN_NAME NVarChar, DATA_TYPE_NAME NVarChar, IS_EXTENDED_TYPE Bit, COLUMN_SIZE Int, CODE_PAGE Int, ENCRYPTED Bit, "
                    + "COLUMN_CAPTION NVarChar, COLUMN_DESCRIPTION NVarChar, IS_UNIQUE Bit, IS_KEY Bit, ALLOW_NULL Bit, IDENTITY_VALUE NVarChar, IDENTITY_STEP NVarChar, IDENTITY_SEED NVarChar, DEFAULT_VALUE NVarChar, USE_DEFVAL_IN_UPDATE Bit";
                string view = f.Groups[2].Value.Replace("''", "'");
                // a view that is not correct (its table or column was dropped) has no columns to describe
                DataTable info = View(view) != null && !Works("SELECT * FROM " + Q(view) + " LIMIT 0") ? new DataTable() : Guard(() =>
                {
                    using (SqliteCommand c = Cmd("SELECT * FROM " + Q(view) + " LIMIT 0"))
                    using (SqliteDataReader r = c.ExecuteReader(CommandBehavior.KeyInfo))
                        return r.GetSchemaTable();
                });
                Dictionary<string, Schema> tables = new Dictionary<string, Schema>(StringComparer.OrdinalIgnoreCase);
                foreach (DataRow i in info.Rows)
                {
                    if (Flag(i["IsHidden"]))
                        continue;
                    string table = i["BaseTableName"] as string, column = i["BaseColumnName"] as string;
                    if (!string.IsNullOrEmpty(table) && !tables.ContainsKey(table) && TableName(table, false) != null)
                        tables[table] = (Schema)TableSchema(table);
                    Schema s = string.IsNullOrEmpty(table) || !tables.ContainsKey(table) ? null : tables[table];
                    Column c = s == null ? null : (Column)s[column];
                    IVistaDBIdentityInformation id = c == null ? null : s.Identities[c.Name];
                    IVistaDBDefaultValueInformation d = c == null ? null : s.DefaultValues[c.Name];
                    Predicate<IVistaDBIndexInformation> on = x => ((Index)x).Keys.Exists(k => k.RowIndex == s.Columns.IndexOf(c));
                    rows.Add(new object[]
                    {
                        i["ColumnName"], rows.Count, table, column, c?.Type.ToString() ?? i["DataTypeName"], c != null && c.ExtendedType, c?.MaxLength ?? Int(i["ColumnSize"]), c?.CodePage ?? 0,
                        c != null && c.Encrypted, c?.Caption, c?.Description, c != null && s.Indexes.Values.Any(x => x.Unique && x.KeyStructure.Length == 1 && on(x)),
                        c != null && s.Indexes.Values.Any(x => x.Primary && on(x)), c?.AllowNull ?? Flag(i["AllowDBNull"]),
                        id == null ? null : Convert.ToString(Scalar("SELECT " + (id.StepExpression.TrimStart().StartsWith("-") ? "MIN" : "MAX") + "(" + Q(c.Name) + ") FROM " + Q(s.Name)) ?? id.SeedValue),
                        id?.StepExpression, id?.SeedValue, d?.Expression, d != null && d.UseInUpdate
                    });
                }
            }
            else
            {
                columns = "PROC_NAME NVarChar COLLATE NOCASE, PROC_DESCRIPTION NVarChar, PROC_SQL NText, RETURN_TYPE Int, PARAM_NAME NVarChar COLLATE NOCASE, PARAM_ORDER Int, PARAM_TYPE Int, PARAM_IS_OUT Bit, PARAM_DEFAULT NVarChar";
                foreach (object[] m in Meta("", function == "sp_udf" ? "udf" : "proc"))
                {
                    List<object[]> parameters = Routine(routineDdl.Match((string)m[2]).Groups[5].Value, out VistaDBType returns);
                    rows.Add(new object[] { m[0], m[1], m[2], (int)returns, null, -1, (int)VistaDBType.Unknown, false, null });
                    for (int i = 0; i < parameters.Count; i++)
                        rows.Add(new object[] { m[0], m[1], m[2], (int)returns, parameters[i][0], i, (int)(VistaDBType)parameters[i][1], parameters[i][2], parameters[i][3] });
                }
            }
            string temp = "temp." + Q("vdb_" + function);
            Exec("DROP TABLE IF EXISTS " + temp + "; CREATE TEMP TABLE " + Q("vdb_" + function) + " (" + columns + ")");
            foreach (object[] row in rows)
                Exec("INSERT INTO " + temp + " VALUES (" + string.Join(", ", Enumerable.Range(0, row.Length).Select(i => "@p" + i)) + ")", row);
            return temp;
        }

        private bool Works(string sql)
        {
            try
            {
                Query(sql);
                return true;
            }
            catch (VistaDBException)
            {
                return false;
            }
        }

        #endregion
    }
}
