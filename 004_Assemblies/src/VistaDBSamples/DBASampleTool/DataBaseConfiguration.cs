/*
 * Keeps per-table settings in this hashtable, keyed by upper-cased table name, plus a list of past
 * SQL strings, and saves both as XML with an inline schema through a two-table DataSet. Loading
 * clears the tables, reads the file, then rebuilds the hashtable and history list from the rows.
 * Saving goes the other way: it regenerates the rows from the hashtable and list, then writes the
 * file. Between a load and a save, callers edit the hashtable and list; the DataTables only stage
 * them for reading and writing.
 */
using System;
using System.Collections;
using System.Data;

namespace DBASampleTool
{
	public class DataBaseConfiguration: Hashtable
	{
		#region Constants

		/// <summary>
		/// These strings name the DataTable columns, and so the XML elements in the saved file;
		/// renaming one changes the file format.
		/// </summary>
		private const string TABLE_NAME     = "TableName";
		private const string IS_FILTER      = "IsFilter";
		private const string FILTER         = "Filter";
		private const string IS_SCOPE       = "IsScope";
		private const string SCOPE_LOW      = "ScopeLow";
		private const string SCOPE_HIGH     = "ScopeHigh";
		private const string INDEX_NAME     = "IndexName";
		private const string FIELDS_ORDER   = "FieldsOrder";
		private const string IS_FTS			= "IsFTS";
		private const string FTS_FIELD		= "ftsField";
		private const string FTS_PATTERN	= "ftsPattern";
		private const string REC_NO         = "recNo";
		private const string FIND_EXPRESSION= "findExpression";
		private const string EVAL_TEST      = "evalTest";
		private const string DEFAULT_SETTINGS = "defaultSettings";
		private const string SELECTED_TAB     = "selectedTab";
		private const string QUERY			= "QueryColumn";

		#endregion

		#region Variables

		/// <summary>
		/// Filled from the QueryColumn rows on load and written back one row per entry on save.
		/// </summary>
		private ArrayList		sqlHistory;
		DataTable				tablesConfigTable;
		DataTable				sqlHistoryTable;
		DataSet					dataSet;

		#endregion

		#region Class Construction

		public DataBaseConfiguration()
		{
			sqlHistory = new System.Collections.ArrayList();
			tablesConfigTable = new DataTable();
			tablesConfigTable.Columns.Add(TABLE_NAME);
			tablesConfigTable.Columns.Add(IS_FILTER);
			tablesConfigTable.Columns.Add(FILTER);
			tablesConfigTable.Columns.Add(IS_SCOPE);
			tablesConfigTable.Columns.Add(SCOPE_LOW);
			tablesConfigTable.Columns.Add(SCOPE_HIGH);
			tablesConfigTable.Columns.Add(INDEX_NAME);
			tablesConfigTable.Columns.Add(FIELDS_ORDER);
			tablesConfigTable.Columns.Add(IS_FTS);
			tablesConfigTable.Columns.Add(FTS_FIELD);
			tablesConfigTable.Columns.Add(FTS_PATTERN);
			tablesConfigTable.Columns.Add(REC_NO);
			tablesConfigTable.Columns.Add(FIND_EXPRESSION);
			tablesConfigTable.Columns.Add(EVAL_TEST);
			tablesConfigTable.Columns.Add(DEFAULT_SETTINGS);
			tablesConfigTable.Columns.Add(SELECTED_TAB);

			sqlHistoryTable = new DataTable();
			sqlHistoryTable.Columns.Add(QUERY);
			
			
			dataSet = new DataSet();
			dataSet.Tables.Add(tablesConfigTable);
			dataSet.Tables.Add(sqlHistoryTable);

		}

		#endregion

		#region Methods

		public bool LoadConfigurationFromFile(string fileName)
		{
			try
			{
				tablesConfigTable.Rows.Clear();
				sqlHistoryTable.Rows.Clear();
				// The rows were cleared first so that the file's rows replace earlier ones rather
				// than append to them. Any failure returns false, including a conversion error or
				// duplicate key in UpdateConfiguration, and the hashtable may then be partly
				// rebuilt.
				dataSet.ReadXml(fileName, XmlReadMode.ReadSchema);
				UpdateConfiguration();
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void UpdateConfiguration()
		{
			this.Clear();
			this.sqlHistory.Clear();
			// TableConfigInfo is a value type, so each Add stores a boxed copy and reusing this
			// one local across rows does not alias entries.
			TableConfigInfo info;
			foreach(DataRow row in tablesConfigTable.Rows)
			{
				// A cell that does not convert, such as DBNull or non-numeric text, throws here
				// and ends the whole load.
				info.DefaultSettings = Convert.ToInt32(row[DEFAULT_SETTINGS]);
				info.EvalTest = row[EVAL_TEST].ToString();
				info.FieldsOrder = Convert.ToInt32(row[FIELDS_ORDER]);
				info.Filter = row[FILTER].ToString();
				info.FindExpression = row[FIND_EXPRESSION].ToString();
				info.FtsField = row[FTS_FIELD].ToString();
				info.FtsPattern = row[FTS_PATTERN].ToString();
				info.IndexName = row[INDEX_NAME].ToString();
				info.IsFilter = Convert.ToBoolean(row[IS_FILTER]);
				info.IsFts = Convert.ToBoolean(row[IS_FTS]);
				info.IsScope = Convert.ToBoolean(row[IS_SCOPE]);
				info.RecNo = Convert.ToInt32(row[REC_NO]);
				info.ScopeHigh = row[SCOPE_HIGH].ToString();
				info.ScopeLow = row[SCOPE_LOW].ToString();
				info.SelectedTab = Convert.ToInt32(row[SELECTED_TAB]);
				// Goes through the upper-casing Add, so "Orders" and "ORDERS" in one file collide
				// and Hashtable.Add throws.
				this.Add(row[TABLE_NAME].ToString(), info);
			}
			foreach(DataRow row in sqlHistoryTable.Rows)
				sqlHistory.Add(row[QUERY]);
		}

		private void FillDataTables()
		{
			tablesConfigTable.Rows.Clear();
			sqlHistoryTable.Rows.Clear();
			// Hashtable order is unspecified, so saved rows need not follow insertion or load
			// order; names are written upper-cased.
			foreach(DictionaryEntry entry in this)
			{
				DataRow row = tablesConfigTable.NewRow();
				row[TABLE_NAME] = entry.Key.ToString();
				TableConfigInfo info = (TableConfigInfo) entry.Value;
				row[DEFAULT_SETTINGS] = info.DefaultSettings;
				row[EVAL_TEST] = info.EvalTest;
				row[FIELDS_ORDER] = info.FieldsOrder;
				row[FILTER] = info.Filter;
				row[FIND_EXPRESSION] = info.FindExpression;
				row[FTS_FIELD] = info.FtsField;
				row[FTS_PATTERN] = info.FtsPattern;
				row[INDEX_NAME] = info.IndexName;
				row[IS_FILTER] = info.IsFilter;
				row[IS_FTS] = info.IsFts;
				row[IS_SCOPE] = info.IsScope;
				row[REC_NO] = info.RecNo;
				row[SCOPE_HIGH] = info.ScopeHigh;
				row[SCOPE_LOW] = info.ScopeLow;
				row[SELECTED_TAB] = info.SelectedTab;
				tablesConfigTable.Rows.Add(row);
			}
			// Each history entry must be a string or this cast throws, and the save is abandoned.
			foreach(string sql in sqlHistory)
				sqlHistoryTable.Rows.Add(new object[] {sql});
		}

		public void SaveConfigurationToFile(string fileName)
		{
			try
			{
				FillDataTables();
				// Exceptions are discarded, so callers cannot tell whether the file was written.
				dataSet.WriteXml(fileName, XmlWriteMode.WriteSchema);
			}
			catch
			{
			}
		}

		#endregion

		#region Hashtable methods and properties redefinition

		/// <summary>
		/// Hides Hashtable.Add to upper-case keys; a call through a plain Hashtable reference skips
		/// this.
		/// </summary>
		public new void Add(string key, TableConfigInfo tblInfo)
		{
			base.Add(key.ToUpper(), tblInfo);
		}

		public ArrayList SQLHistory { get { return sqlHistory; } }

		/// <summary>
		/// Returns null when the name is absent; lookups ignore case, e.g. "orders" finds an entry
		/// added as "Orders".
		/// </summary>
		public new TableConfigInfo? this[string tableName]
		{
			get
			{
				object info = base[tableName.ToUpper()];
				return info == null ? (TableConfigInfo?) null : (TableConfigInfo) info;
			}
			set
			{
				base[tableName.ToUpper()] = value;
			}
		}
		#endregion

	}
}
