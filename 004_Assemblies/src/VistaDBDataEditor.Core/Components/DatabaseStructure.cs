using System;
using System.Globalization;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Data.Common;

using VistaDB.Diagnostic;
using VistaDBReader;

namespace DBStructure
{
    /// <summary>
    /// Class with incoming database structure
    /// </summary>
    public class DatabaseStructure
    {
        #region Data

        private TableStructure[]    tables;
        private ViewStructure[]		views;
        private ViewCollection      viewCollection;
        private int                 lcid;
        private bool                caseSensitive;
        private string              description;
        private int                 clusterSize;
        #endregion
        
        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="tables">Table list</param>
        /// <param name="lcid">LCID</param>
        /// <param name="caseSensitive">Case sensetive setting</param>
        /// <param name="description">Database description</param>
        /// <param name="clusterSize">Cluster size in bytes</param>
        public DatabaseStructure(TableStructure[] tables, int lcid, bool caseSensitive, string description, int clusterSize)
        {
            this.tables = tables;
            this.lcid = lcid;
            this.caseSensitive = caseSensitive;
            this.description = description;
            this.clusterSize = clusterSize;
			this.views = new ViewStructure[0];
			this.viewCollection = new ViewCollection(this);
        }
		/// <summary>
		///   Constructor
		/// </summary>
		/// <param name="tables">Table list</param>
		/// <param name="views">ViewStructure list</param>
		/// <param name="lcid">LCID</param>
		/// <param name="caseSensitive">Case sensetive setting</param>
		/// <param name="description">Database description</param>
		/// <param name="clusterSize">Cluster size in bytes</param>
		public DatabaseStructure(TableStructure[] tables, ViewStructure[] views, int lcid, bool caseSensitive, string description, int clusterSize)
			: this(tables, lcid, caseSensitive, description, clusterSize)
		{
			this.views = views;
		}

        /// <summary>
        ///   Retrieving TableStructure by index 
        /// </summary>
        /// <param name="index">Internal index</param>
        /// <returns>TableStructure</returns>
        public TableStructure this[int index]
        {
            get
            {
                return tables[index];
            }
        }

		/// <summary>
		/// Retrieving ViewStructure collection
		/// </summary>
		public ViewCollection Views
		{
			get { return viewCollection; }
		}
		/// <summary>
		/// Retrieving ViewStructure count
		/// </summary>
		public int ViewCount
		{
			get { return views.Length; }
		}
        /// <summary>
        ///   Retrieving tables count
        /// </summary>
        public int TableCount
        {
            get
            {
                return tables.Length;
            }
        }
        /// <summary>
        ///   Retrieving and setting LCID
        /// </summary>
        public int LCID
        {
            get
            {
                return lcid;
            }
            set
            {
                lcid = value;
            }
        }
        /// <summary>
        ///   Retrieving and setting case sensetive flag
        /// </summary>
        public bool CaseSensitive
        {
            get
            {
                return caseSensitive;
            }
            set
            {
                caseSensitive = value;
            }
        }
        /// <summary>
        ///   Retrieving description
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
        }
        /// <summary>
        ///   Retrieving and setting cluster size
        /// </summary>
        public int ClusterSize
        {
            get
            {
                return clusterSize;
            }
            set
            {
                clusterSize = value;
            }
        }

        /// <summary>
        ///   Providing corresponding database structure for selected migration type
        /// </summary>
        /// <param name="migrationType">Migration typre</param>
        /// <param name="newLcid">New locale identifier</param>
        /// <returns>Transformed database structure</returns>
        public DatabaseStructure Convert(int migrationType, int newLcid)
        {
            TableStructure[] tblArr = new TableStructure[tables.Length];
			ViewStructure[] vwArr = new ViewStructure[views.Length];

            for (int i = 0, count = tblArr.Length; i < count; i++)
                tblArr[i] = tables[i].Convert();
			for (int i = 0, count = vwArr.Length; i < count; i++)
				vwArr[i] = views[i].Convert(migrationType);
            return new DatabaseStructure(tblArr, vwArr, newLcid, caseSensitive, description, clusterSize);
        }
        /// <summary>
        ///   Generates SQL script from the database structure 
        /// </summary>
        /// <param name="fileName">Target database file name</param>
        /// <param name="password">Target database file password. If it is null or zero-length - no password will be used</param>
        /// <param name="dbReader">IMigrationDatabaseReader. Can't be null if appendBeforeConstraints equals to true</param>
        /// <param name="insertDataBeforeConstraints">Indicating do we need to insert data before checking constraints or not</param>
        /// <returns>Converted database structure in the SQL expressions format</returns>
        public string GenerateSQLScript(string fileName, string password, IMigrationDatabaseReader dbReader, bool insertDataBeforeConstraints)
        {
            // CREATE DATABASE 'test_db.vdb5', PAGE SIZE 1024, LCID 1033, CASE SENSITIVE false, DESCRIPTION 'test_database_description';
            StringBuilder sb = new StringBuilder();
            sb.Append("/* This SQL script was generated by VistaDB Data Editor for AldaVio");
            sb.Append(Application.ProductVersion);
            sb.Append("*/");
            sb.Append(Environment.NewLine);
            // prepare only CREATE datbase info
            sb.Append(SqlExpressions.Create);
            sb.Append(SqlExpressions.Space);
            sb.Append(SqlExpressions.DataBase);
            sb.Append(SqlExpressions.Space);
            sb.Append(SqlExpressions.ValidateNCharValue(fileName));
            if(!string.IsNullOrEmpty(password))
            {
                sb.Append(SqlExpressions.Comma);
                sb.Append(SqlExpressions.Space);
                sb.Append(SqlExpressions.Password);
                sb.Append(SqlExpressions.Space);
				sb.Append(SqlExpressions.ValidateNCharValue(password));
            }
            sb.Append(SqlExpressions.Comma);
            sb.Append(SqlExpressions.Space);
            sb.Append(SqlExpressions.PageSize);
            sb.Append(SqlExpressions.Space);
            sb.Append(clusterSize.ToString());
            sb.Append(SqlExpressions.Comma);
            sb.Append(Environment.NewLine);
            sb.Append(SqlExpressions.LCID);
            sb.Append(SqlExpressions.Space);
            sb.Append(lcid.ToString());
            sb.Append(SqlExpressions.Comma);
            sb.Append(SqlExpressions.Space);
            sb.Append(SqlExpressions.CaseSensitive);
            sb.Append(SqlExpressions.Space);
            sb.Append(caseSensitive?SqlExpressions.True:SqlExpressions.False);
            if(!string.IsNullOrEmpty(description))
            {
                sb.Append(SqlExpressions.Comma);
                sb.Append(SqlExpressions.Space);
                sb.Append(SqlExpressions.Description);
                sb.Append(SqlExpressions.Space);
                sb.Append(SqlExpressions.ValidateNCharValue(description));
            }
            sb.Append(SqlExpressions.Semicolon);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            // prepare all new table structures
            foreach (TableStructure ts in tables)
            {
                // skip unchecked tables
                if (!ts.Checked)
                    continue;

                sb.Append(ts.GenerateSqlScript(insertDataBeforeConstraints, dbReader, CultureInfo.GetCultureInfo(lcid)));
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
            }
            // prepare FK sql structure string, cause we can create them only after PK constraint creation
            // to avoid PK contstraint violation
            foreach (TableStructure ts in tables)
            {
                int FKCount;
                // skip unchecked tables
                if (!ts.Checked)
                    continue;

                FKCount = ts.ForeignKeys.CheckedCount;

                if (FKCount > 0)
                {
                    sb.Append(ts.GenerateFKSqlScript(FKCount));
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
            }
            if (viewCollection.CheckedCount > 0)
            {
                sb.Append(SqlExpressions.SetCheckViewOff);
                sb.Append(SqlExpressions.Semicolon);
            }
            foreach (ViewStructure vw in views)
            {
                if (!vw.Checked)
                    continue;

                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);

                sb.Append(vw.GenerateSqlScript());
            }
            
            return sb.ToString();
        }

        #region saving & loading

        /// <summary>
        ///   Saving database structure as XML file
        /// </summary>
        /// <param name="fileName">Desitation file name</param>
        /// <param name="log">Text of the migration log</param>
        public void Save(string fileName, string log)
        {
            XmlDocument     doc = new XmlDocument();
            XmlNode         dbNode, tblParent, tableNode, viewNode, logNode;
            XmlAttribute    attr;

            doc.PreserveWhitespace = true;
            dbNode = doc.CreateNode(XmlNodeType.Element, "database", "");
            doc.AppendChild(dbNode);

            tblParent = doc.CreateNode(XmlNodeType.Element, "tables", "");

            // Saving all tables
            for (int i = 0, count = tables.Length; i < count; ++i)
            {
                tableNode = doc.CreateNode(XmlNodeType.Element, "table", "");
                tables[i].Save(doc, tableNode);
                tblParent.AppendChild(tableNode);
            }

            dbNode.AppendChild(tblParent);

			tblParent = doc.CreateNode(XmlNodeType.Element, "views", "");
			//  Saving all views
			for (int i = 0, count = views.Length; i < count; ++i)
			{
				viewNode = doc.CreateNode(XmlNodeType.Element, "view", "");
				views[i].Save(doc, viewNode);
				tblParent.AppendChild(viewNode);
			}
			dbNode.AppendChild(tblParent);

			// Saving log info
			if (log != null)
			{
				logNode = doc.CreateNode(XmlNodeType.Element, "log", "");
				attr = doc.CreateAttribute("text");
				attr.Value = log;
				logNode.Attributes.SetNamedItem(attr);
				dbNode.AppendChild(logNode);
			}

			// finally            
			doc.Save(fileName);
        }
        /// <summary>
        ///   Loading database structure as XML file
        /// </summary>
        /// <param name="fileName">Key file name</param>
        /// <returns>True if successful; false if database structure was changed after XML-file creation</returns>
        public bool Load(string fileName)
        {
            if (!File.Exists(fileName))
                return true;

            XmlDocument doc = new XmlDocument();
            XmlNodeList nodes;

            doc.XmlResolver = null;
            doc.Load(fileName);

            nodes = doc.SelectNodes("database/tables/table");
            if (nodes.Count != tables.Length)
                return false;

            for (int i = 0, count = nodes.Count; i < count; ++i)
            {
                if (!tables[i].Load(nodes[i]))
                    return false;
            }

			nodes = doc.SelectNodes("database/views/view");
			if (nodes.Count != views.Length)
				return false;

			for (int i = 0, count = nodes.Count; i < count; ++i)
			{
				if (!views[i].Load(nodes[i]))
					return false;
			}
			return true;
        }
        #endregion
        #region Nested classes

        /// <summary>
        ///   View collection class 
        /// </summary>
        public class ViewCollection
        {
            private DatabaseStructure parent;
            /// <summary>
            ///   Constructor
            /// </summary>
            /// <param name="parent">parent database structure</param>
            public ViewCollection(DatabaseStructure parent)
            {
                this.parent = parent;
            }
            /// <summary>
            ///   Retrieving ViewStructure by index
            /// </summary>
            /// <param name="i">Index</param>
            /// <returns>ViewStructure</returns>
            public ViewStructure this[int i]
            {
                get
                {
                    return parent.views[i];
                }
            }
            /// <summary>
            ///   Retrieving view count
            /// </summary>
            public int Count
            {
                get
                {
					if (parent.views == null)
						return 0;
					return parent.views.Length;
                }
            }

			/// <summary>
			/// Retrieving checked ViewStructure count
			/// </summary>
			public int CheckedCount
			{
				get
				{
					int ret = 0;
					foreach (ViewStructure vs in parent.views)
					{
						if (vs.Checked)
							ret++;
					}
					return ret;
				}
			}
        }
        #endregion
    }
}
