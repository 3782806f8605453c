/*
 * Fills the main list view with the properties of whichever database object is selected in the
 * tree: tables, views and view columns, table columns, indexes, relationships, assemblies, CLR
 * procedures and stored procedure or UDF parameters. Every Get method first calls PrepareListView,
 * which clears the items and, depending on the info type and the updateColumns flag, rebuilds the
 * column headers; the method then adds rows whose sub-items must follow that header order. Object
 * names come from mainTreeView.SelectedNode, with the owning object read from its Parent or
 * Parent.Parent, so each method relies on the tree shape under the selected node. Data is read
 * from the shared database object, from currentTableSchema, or through SQL queries in
 * LoadViewsInformation. Each row is placed in a listViewMain group chosen by a fixed index, and
 * most failures are reported in a message or error box rather than rethrown.
 */
#region Using directives

using System;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.Resources;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;

using VistaDB;
using VistaDB.Provider;
using VistaDB.Diagnostic;
using VistaDB.DDA;
#endregion

namespace DBASampleTool
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Resets the list view for a new kind of content. Items, check boxes, label editing and
        /// the context menu are reset on every call. Column headers are then rebuilt per type. For
        /// Trigger, Assembly, Column, Constraint, Index, Relationship, Relationships, ViewColumn,
        /// Assemblies, ClrProcs and ClrProc, the headers are rebuilt only when updateColumns is
        /// true; with false the previous headers stay. Tables, Views, Columns, the stored procedure
        /// and UDF types and the other remaining listed types always rebuild. A type with no case
        /// keeps its current headers.
        /// </summary>
        public void PrepareListView(TypeOfInfo infoType, bool updateColumns)
        {
            // These resets come first so that settings from the previous view do not carry over,
            // such as the check boxes turned on for ClrProcs or the column menu attached for
            // Column.
            listViewMain.Items.Clear();
            listViewMain.CheckBoxes = false;
            listViewMain.LabelEdit = false;
            listViewMain.ContextMenuStrip = null;

            switch (infoType)
            {
                case TypeOfInfo.Tables:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Table", 200);
                    // A width of -2 makes WinForms size the column to its header text, and for the
                    // last column it fills the remaining width. That is why each layout ends with
                    // a -2 column.
                    listViewMain.Columns.Add("Row Count", -2);
                    break;
                case TypeOfInfo.Triggers:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Name", 200);
                    listViewMain.Columns.Add("Table", 200);
                    listViewMain.Columns.Add("Action", 100);
                    listViewMain.Columns.Add("Assembly", 100);
                    listViewMain.Columns.Add("Full Hosted Name", 150);
                    listViewMain.Columns.Add("Signature", 150);
                    listViewMain.Columns.Add("Description", -2);
                    break;
                // Trigger and Assembly share the two-column Parameter/Value layout. With
                // updateColumns false the method returns here, keeping the headers already shown.
                case TypeOfInfo.Trigger:
                case TypeOfInfo.Assembly:
                    if (!updateColumns)
                        return;

                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.Table:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.Columns:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Name", 100);
                    listViewMain.Columns.Add("Type", 80);
                    listViewMain.Columns.Add("Max Length", 80);
                    listViewMain.Columns.Add("System Type", 100);
                    listViewMain.Columns.Add("Encoding", 175);
                    listViewMain.Columns.Add("Null", 40);
                    listViewMain.Columns.Add("Identity", 50);
                    listViewMain.Columns.Add("Encrypted", 70);
                    // No width is given, so the Caption column gets the default ListView column
                    // width.
                    listViewMain.Columns.Add("Caption");
                    listViewMain.Columns.Add("Description", -2);
                    break;
                case TypeOfInfo.Column:
                    // The column context menu is attached before the updateColumns check, so the
                    // menu is present even when the existing headers are kept.
                    listViewMain.ContextMenuStrip = contextMenuColProp;
                    if (!updateColumns)
                        return;
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.Constraint:
                    if (!updateColumns)
                        return;
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.Index:
                    if (!updateColumns)
                        return;
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.Relationship:
                    if (!updateColumns)
                        return;
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.Relationships:
                    if (!updateColumns)
                        return;
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Name", 100);
                    listViewMain.Columns.Add("Primary Table", 80);
                    listViewMain.Columns.Add("Foreign Table", 80);
                    listViewMain.Columns.Add("Foreign Key", 80);
                    listViewMain.Columns.Add("Update Integrity", 100);
                    listViewMain.Columns.Add("Delete Integrity", 100);
                    listViewMain.Columns.Add("Description", -2);
                    break;
                case TypeOfInfo.ViewColumn:
                    if (!updateColumns)
                        return;
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.ViewColumns:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Name", 100);
                    listViewMain.Columns.Add("Type", 80);
                    listViewMain.Columns.Add("Width", 50);
                    listViewMain.Columns.Add("System Type", 100);
                    listViewMain.Columns.Add("Code Page", 75);
                    listViewMain.Columns.Add("Null", 40);
                    listViewMain.Columns.Add("Identity", 50);
                    listViewMain.Columns.Add("Encrypted", 70);
                    listViewMain.Columns.Add("Caption");
                    listViewMain.Columns.Add("Description", -2);
                    break;
                case TypeOfInfo.View:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.Views:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Name", 200);
                    listViewMain.Columns.Add("Script", 200);
                    listViewMain.Columns.Add("Description", -2);
                    break;
                case TypeOfInfo.Assemblies:
                    if (!updateColumns)
                        return;

                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Name", 150);
                    listViewMain.Columns.Add("Runtime version", 100);
                    listViewMain.Columns.Add("Full Name", -2);
                    break;
                case TypeOfInfo.ClrProcs:
                    // Check boxes and in-place label editing are enabled only when the form is not
                    // ReadOnly. They are set before the early return so they apply whether or not
                    // the headers are rebuilt.
                    listViewMain.CheckBoxes = !this.ReadOnly;
                    listViewMain.LabelEdit = !this.ReadOnly;

                    if (!updateColumns)
                        return;
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("CLR Name", 180);
                    listViewMain.Columns.Add("Full Hosted Name", 200);
                    listViewMain.Columns.Add("CLR Signature", 400);
                    listViewMain.Columns.Add("Description", -2);
                    break;
                case TypeOfInfo.ClrProc:
                    if (!updateColumns)
                        return;
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.StoredProcs:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Procedure Name", 300);
                    listViewMain.Columns.Add("Description", -2);
                    break;
                case TypeOfInfo.Udfs:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("UDF Function Name", 300);
                    listViewMain.Columns.Add("Description", -2);
                    break;
                case TypeOfInfo.StoredProc:
                case TypeOfInfo.Udf:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
                case TypeOfInfo.StoredProcParams:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Name", 300);
                    listViewMain.Columns.Add("Type", 100);
                    listViewMain.Columns.Add("Direction", 100);
                    listViewMain.Columns.Add("Default Value", -2);
                    break;
                case TypeOfInfo.Programmability:
                    listViewMain.Columns.Clear();
                    // The programmability node shows a single column with an empty header.
                    listViewMain.Columns.Add(string.Empty, -2);
                    break;
                case TypeOfInfo.StoredProcParam:
                    listViewMain.Columns.Clear();
                    listViewMain.Columns.Add("Parameter", 150);
                    listViewMain.Columns.Add("Value", -2);
                    break;
            }
        }

        #region VistaDB Database Information
        /// <summary>
        /// Loads the list of tables in the database into the table
        /// </summary>
        public void GetTablesProperty()
        {
            // Only VistaDBException is caught here, so any other exception type propagates to the
            // caller.
            try
            {
                // The false flag has no effect for Tables, because that case always rebuilds its
                // headers.
                PrepareListView(TypeOfInfo.Tables, false);
                listViewMain.Items.Clear();
                // The table names are copied into a list, and each name is then opened in turn to
                // read its row count.
                ArrayList tables = new ArrayList(new List<string>(database.GetTableNames()));
                foreach (object table in tables)
                {
                    // Each table row uses image index 5 and goes into the group at index 0.
                    ListViewItem item = listViewMain.Items.Add(table.ToString(), 5);
                    item.Group = listViewMain.Groups[0];
                    // Each table is opened only long enough to read RowCount and is disposed by
                    // the using block before the next name. RowCount is formatted with "N0", which
                    // adds group separators and no decimals, for example 12345 shows as "12,345"
                    // under an English culture.
                    using (IVistaDBTable vistaTable = database.OpenTable(table.ToString(), true, true))
                        item.SubItems.Add(vistaTable.RowCount.ToString("N0"));
                }
            }
            catch (VistaDBException e)
            {
                Extra.VistaDBErrorBox.Show(e, MainForm.WindowTitle);
            }
        }

        /// <summary>
        /// Builds one of three queries and fills a new DataTable with the result. A null viewName
        /// lists every view through GetViews(), sorted by VIEW_NAME. A name with loadData true
        /// selects all rows from that view. A name with loadData false lists the view's columns
        /// through GetViewColumns. The table is returned even when the query failed, after the
        /// error has been shown.
        /// </summary>
        private DataTable LoadViewsInformation(string viewName, bool loadData)
        {
            DataTable table = new DataTable();
            try
            {
                string query = string.Empty;
                if (viewName == null)
                    query = "SELECT * FROM GetViews() ORDER BY VIEW_NAME";
                else
                {
                    // The view name is wrapped in square brackets, and any closing bracket is
                    // doubled so it cannot end the identifier early. For example, a]b becomes
                    // [a]]b].
                    if (loadData)
                        query = "SELECT * FROM [" + viewName.Replace("]", "]]") + "]";
                    else
                    {
                        // Single quotes are doubled so that the name stays one string literal. For
                        // example, O'Hara becomes 'O''Hara'.
                        if (viewName.IndexOf('\'') >= 0)
                            viewName = viewName.Replace("'", "''");
                        query = "SELECT * FROM GetViewColumns('" + viewName + "')";
                    }
                }

                // A new connection is opened on the already open database object, and it is
                // disposed together with the command and adapter when the block ends. The
                // adapter's Fill adds one DataRow per result row, with columns named as the query
                // returns them.
                using (VistaDBConnection connecton = new VistaDBConnection(database))
                {
                    connecton.Open();
                    using (VistaDBCommand command = new VistaDBCommand(query, connecton))
                        using (VistaDBDataAdapter adapter = new VistaDBDataAdapter(command))
                            adapter.Fill(table);
                }
            }
            catch (VistaDBException ex)
            {
                Extra.VistaDBErrorBox.Show(ex, "Load View Information");
            }
            return table;
        }

        /// <summary>
        /// Lists every view as a row made of its name, definition script and description, matching
        /// the Views header built by PrepareListView.
        /// </summary>
        public void GetViewsInformation()
        {
            try
            {
                PrepareListView(TypeOfInfo.Views, false);

                DataTable viewsTable = this.LoadViewsInformation(null, false);
                if (viewsTable == null)
                {
                    MessageBox.Show("Can't load views information", MainForm.WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // The values are read with ToString, so a DBNull cell shows as an empty string
                // rather than throwing.
                foreach (DataRow row in viewsTable.Rows)
                {
                    string viewName = row["VIEW_NAME"].ToString();
                    string viewDefinition = row["VIEW_DEFINITION"].ToString();
                    string description = row["DESCRIPTION"].ToString();

                    // View rows use image index 9 and go into the group at index 9.
                    ListViewItem item = listViewMain.Items.Add(viewName, 9);
                    item.Group = listViewMain.Groups[9];
                    item.SubItems.Add(viewDefinition);
                    item.SubItems.Add(description);
                }
            }
            catch (Exception ex)
            {
                // Any exception is caught, including failures while adding rows, and is reported
                // through the error box.
                Extra.VistaDBErrorBox.Show(ex, "Getting views information");
            }
        }

        /// <summary>
        /// Shows the properties of the table column named by the selected tree node, looked up in
        /// currentTableSchema. That schema must already belong to the table owning the node.
        /// Besides filling rows, this method enables or disables the items of the column context
        /// menu from the column's identity, default value and type, so the menu always matches the
        /// displayed column.
        /// </summary>
        public void GetColumnProperty(bool updateColumns)
        {
            try
            {
                PrepareListView(TypeOfInfo.Column, updateColumns);

                string columnName = this.mainTreeView.SelectedNode.Text;
                IVistaDBColumnAttributes column = this.currentTableSchema[columnName];
                if (column == null)
                    throw new NullReferenceException(string.Format("Column {0} doesn't exist", columnName));
                // These lookups give null when the column has no identity or no default value. The
                // branches below use that null to decide which rows and menu items to show.
                IVistaDBIdentityInformation identityInformation = this.currentTableSchema.Identities[columnName];
                IVistaDBDefaultValueInformation defaultValueInformation = this.currentTableSchema.DefaultValues[columnName];

                ListViewItem item = listViewMain.Items.Add("Type");
                item.Group = listViewMain.Groups[3];
                item.SubItems.Add(column.Type.ToString());

                // For extended types, MaxLength is multiplied by the database PageSize; otherwise
                // it is used as is. For example, an extended column with MaxLength 2 and PageSize
                // 8 shows 16. A result of zero or less hides the row.
                int maxLength = column.ExtendedType ? column.MaxLength * this.database.PageSize : column.MaxLength;
                if (maxLength > 0)
                {
                    item = listViewMain.Items.Add("Max Length");
                    item.Group = listViewMain.Groups[3];
                    item.SubItems.Add(maxLength.ToString());
                }

                item = listViewMain.Items.Add("System Type");
                item.Group = listViewMain.Groups[3];
                item.SubItems.Add(column.SystemType.ToString());

                int codePage = column.CodePage;
                // The Encoding row appears only for a positive code page. GetEncoding throws for a
                // code page the runtime does not support, and the catch then reports it, keeping
                // only the rows added so far. Code page 1252, for example, shows "Western European
                // (Windows) (1252)".
                if (codePage > 0)
                {
                    item = listViewMain.Items.Add("Encoding");
                    item.Group = listViewMain.Groups[3];
                    item.SubItems.Add(Encoding.GetEncoding(codePage).EncodingName + " (" + codePage.ToString() + ")");
                }

                item = listViewMain.Items.Add("Allow Null");
                item.Group = listViewMain.Groups[3];
                item.SubItems.Add(column.AllowNull ? "Yes" : "No");

                // When the column has an identity, Drop Identity is enabled and Set Default Value
                // is disabled; without one, the reverse. This way the menu never offers both at
                // once for the same column.
                if (identityInformation != null)
                {
                    this.DropIdentToolStripMenuItem2.Enabled = true;
                    this.setDefaultValueToolStripMenuItem.Enabled = false;
                    item = listViewMain.Items.Add("Identity Seed Value");
                    item.Group = listViewMain.Groups[3];
                    item.SubItems.Add(identityInformation.SeedValue);

                    item = listViewMain.Items.Add("Identity Step Expression");
                    item.Group = listViewMain.Groups[3];
                    item.SubItems.Add(identityInformation.StepExpression);
                }
                else
                {
                    this.DropIdentToolStripMenuItem2.Enabled = false;
                    this.setDefaultValueToolStripMenuItem.Enabled = true;
                }

                // Drop Default Value is enabled only when a default exists, and the expression row
                // and the use-in-update row are shown only then.
                if (defaultValueInformation != null)
                {
                    this.dropDefaultValueToolStripMenuItem.Enabled = true;
                    item = listViewMain.Items.Add("Default Value Expression");
                    item.Group = listViewMain.Groups[3];
                    item.SubItems.Add(defaultValueInformation.Expression.ToString());

                    item = listViewMain.Items.Add("Use Default Value In Update");
                    item.Group = listViewMain.Groups[3];
                    item.SubItems.Add(defaultValueInformation.UseInUpdate.ToString());
                }
                else
                    this.dropDefaultValueToolStripMenuItem.Enabled = false;

                item = listViewMain.Items.Add("Encrypted");
                item.Group = listViewMain.Groups[3];
                item.SubItems.Add(column.Encrypted ? "Yes" : "No");

                item = listViewMain.Items.Add("Caption");
                item.Group = listViewMain.Groups[3];
                item.SubItems.Add(column.Caption);

                item = listViewMain.Items.Add("Description");
                item.Group = listViewMain.Groups[3];
                item.SubItems.Add(column.Description);
                item = listViewMain.Items.Add("Read Only");
                item.Group = listViewMain.Groups[3];
                item.SubItems.Add(column.ReadOnly ? "Yes" : "No");

                // The Packed flag is listed only for Text, NText and Image columns.
                if (column.Type == VistaDBType.Text || column.Type == VistaDBType.NText || column.Type == VistaDBType.Image)
                {
                    item = listViewMain.Items.Add("Packed");
                    item.Group = listViewMain.Groups[3];
                    item.SubItems.Add(column.Packed ? "Yes" : "No");
                }

                // Set Identity is offered only for the integer types SmallInt, Int and BigInt.
                if (column.Type == VistaDBType.SmallInt || column.Type == VistaDBType.Int || column.Type == VistaDBType.BigInt)
                    this.setIdentityToolStripMenuItem.Enabled = true;
                else
                    this.setIdentityToolStripMenuItem.Enabled = false;

                #region VistaDB 4.0 Features

                // The Extended Type row is added for every column, after all the other properties.
                item = listViewMain.Items.Add("Extended Type");
                item.Group = listViewMain.Groups[3];
                item.SubItems.Add(column.ExtendedType ? "Yes" : "No");


                #endregion
            }
            catch (Exception ex)
            {
                Extra.VistaDBErrorBox.Show(ex, "Getting column properties");
            }
        }

        /// <summary>
        /// Shows the properties of a view column. The selected node is the column, and the view is
        /// its grandparent node. When the node has no parent or grandparent, the list is left empty
        /// after PrepareListView. The column is found in the GetViewColumns result by COLUMN_NAME,
        /// and rows are added only when exactly one row matches.
        /// </summary>
        private void GetViewColumnInformation(bool needUpdate)
        {
            try
            {
                PrepareListView(TypeOfInfo.ViewColumn, needUpdate);

                if (this.mainTreeView.SelectedNode != null && this.mainTreeView.SelectedNode.Parent != null && this.mainTreeView.SelectedNode.Parent.Parent != null)
                {
                    string viewName = this.mainTreeView.SelectedNode.Parent.Parent.Text;
                    string columnName = this.mainTreeView.SelectedNode.Text;

                    DataTable viewColumns = this.LoadViewsInformation(viewName, false);
                    // DataTable.Select takes a filter expression, so the quotes in the column name
                    // are doubled to keep it a single string literal.
                    DataRow[] rows = viewColumns.Select("COLUMN_NAME = '" + columnName.Replace("'", "''") + "'");
                    if (rows != null && rows.Length == 1)
                    {
                        DataRow row = rows[0];

                        string baseColumnName = Convert.ToString(row["BASE_COLUMN_NAME"]);
                        string columnTypeName = Convert.ToString(row["DATA_TYPE_NAME"]);
                        // Convert.ToBoolean and Convert.ToInt32 throw on DBNull, while
                        // Convert.ToString returns an empty string. A null in any flag or size
                        // column therefore lands in the bare catch below.
                        bool extended = Convert.ToBoolean(row["IS_EXTENDED_TYPE"]);
                        int columnSize = Convert.ToInt32(row["COLUMN_SIZE"]);
                        int columnCodePage = Convert.ToInt32(row["CODE_PAGE"]);
                        bool encrypted = Convert.ToBoolean(row["ENCRYPTED"]);
                        string columnCaption = Convert.ToString(row["COLUMN_CAPTION"]);
                        string columnDescription = Convert.ToString(row["COLUMN_DESCRIPTION"]);
                        bool columnIsUnique = Convert.ToBoolean(row["IS_UNIQUE"]);
                        bool columnIsKey = Convert.ToBoolean(row["IS_KEY"]);
                        bool columnAllowNull = Convert.ToBoolean(row["ALLOW_NULL"]);
                        string columnIdentityValue = Convert.ToString(row["IDENTITY_VALUE"]);
                        string columnIdentityStep = Convert.ToString(row["IDENTITY_STEP"]);
                        string columnIdentitySeed = Convert.ToString(row["IDENTITY_SEED"]);
                        string columnDefaultValue = Convert.ToString(row["DEFAULT_VALUE"]);
                        bool columnUseDefaultInUpdate = Convert.ToBoolean(row["USE_DEFVAL_IN_UPDATE"]);

                        ListViewItem item = listViewMain.Items.Add("Base Column Name");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(baseColumnName);

                        item = listViewMain.Items.Add("Ordinal");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(Convert.ToString(row["COLUMN_ORDINAL"]));

                        item = listViewMain.Items.Add("Data Type");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(columnTypeName);

                        item = listViewMain.Items.Add("Is Extended");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(extended ? "Yes" : "No");

                        // Width and Code Page rows are added only when the value is nonzero.
                        if (columnSize != 0)
                        {
                            item = listViewMain.Items.Add("Width");
                            item.Group = listViewMain.Groups[3];
                            item.SubItems.Add(columnSize.ToString());
                        }

                        if (columnCodePage != 0)
                        {
                            item = listViewMain.Items.Add("Code Page");
                            item.Group = listViewMain.Groups[3];
                            item.SubItems.Add(columnCodePage.ToString());
                        }

                        item = listViewMain.Items.Add("Encrypted");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(encrypted ? "Yes" : "No");

                        item = listViewMain.Items.Add("Caption");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(columnCaption);

                        item = listViewMain.Items.Add("Description");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(columnDescription);

                        item = listViewMain.Items.Add("Is Unique");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(columnIsUnique ? "Yes" : "No");

                        item = listViewMain.Items.Add("Is Key");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(columnIsKey ? "Yes" : "No");

                        item = listViewMain.Items.Add("Allow Null");
                        item.Group = listViewMain.Groups[3];
                        item.SubItems.Add(columnAllowNull ? "Yes" : "No");

                        // The identity rows are shown only when IDENTITY_VALUE is non-empty, yet
                        // the values listed are the step and the seed, not IDENTITY_VALUE itself.
                        if (!string.IsNullOrEmpty(columnIdentityValue))
                        {
                            item = listViewMain.Items.Add("Identity Step");
                            item.Group = listViewMain.Groups[3];
                            item.SubItems.Add(columnIdentityStep);

                            item = listViewMain.Items.Add("Identity Seed");
                            item.Group = listViewMain.Groups[3];
                            item.SubItems.Add(columnIdentitySeed);
                        }

                        // The default-value rows appear only when DEFAULT_VALUE is non-empty.
                        // Convert.ToString turns DBNull into an empty string, so a null default
                        // also hides them.
                        if (!string.IsNullOrEmpty(columnDefaultValue))
                        {
                            item = listViewMain.Items.Add("Default Value");
                            item.Group = listViewMain.Groups[3];
                            item.SubItems.Add(columnDefaultValue);

                            item = listViewMain.Items.Add("Use Default In Update");
                            item.Group = listViewMain.Groups[3];
                            item.SubItems.Add(columnUseDefaultInUpdate ? "Yes" : "No");
                        }
                    }
                }
            }
            catch (VistaDBException e)
            {
                // VistaDB errors get a plain message box showing only the message text.
                MessageBox.Show(e.Message);
            }
            catch
            {
                // Any other exception only raises Debug.Assert, which is compiled out of builds
                // without the DEBUG symbol, so there the failure is silent.
                Debug.Assert(false, "Unhandled Exception in the GetViewColumnInformation method");
            }
        }

        /// <summary>
        /// Shows the index named by the selected node, taken from currentTableSchema.Indexes. A
        /// full-text index lists only its type and key expression. A standard index adds rows for
        /// primary key, unique and foreign-key constraint between them. All rows go into the group
        /// at index 5.
        /// </summary>
        public void GetIndexProperty(bool updateColumns)
        {
            try
            {
                PrepareListView(TypeOfInfo.Index, updateColumns);

                IVistaDBIndexInformation indexInfo = this.currentTableSchema.Indexes[this.mainTreeView.SelectedNode.Text];
                // Throwing here reaches the catch, which reports the missing index through the
                // error box.
                if (indexInfo == null)
                    throw new Exception("Index information doesn't exist");

                ListViewItem item = listViewMain.Items.Add("Type of index");
                item.Group = listViewMain.Groups[5];

                if (indexInfo.FullTextSearch)
                    item.SubItems.Add("FTS index");
                else
                {
                    item.SubItems.Add("Standard index");

                    ListViewItem item2 = listViewMain.Items.Add("Primary Key");
                    item2.Group = listViewMain.Groups[5];
                    item2.SubItems.Add(indexInfo.Primary ? "Yes" : "No");

                    ListViewItem item3 = listViewMain.Items.Add("Unique");
                    item3.Group = listViewMain.Groups[5];
                    item3.SubItems.Add(indexInfo.Unique ? "Yes" : "No");

                    ListViewItem item4 = listViewMain.Items.Add("Foreign Key Constraint");
                    item4.Group = listViewMain.Groups[5];
                    item4.SubItems.Add(indexInfo.FKConstraint ? "Yes" : "No");
                }

                ListViewItem item5 = listViewMain.Items.Add("Key Expression");
                item5.Group = listViewMain.Groups[5];
                item5.SubItems.Add(indexInfo.KeyExpression);
            }
            catch (Exception e)
            {
                Extra.VistaDBErrorBox.Show(e, "Loading index properties");
            }
        }

        /// <summary>
        /// Lists every relationship in the database as one row. The sub-item order (primary table,
        /// foreign table, foreign key, update integrity, delete integrity, description) must match
        /// the Relationships headers. With updateColumns false those headers are not rebuilt, so
        /// they must already be in place.
        /// </summary>
        public void GetRelationshipsInformation(bool updateColumns)
        {
            try
            {
                PrepareListView(TypeOfInfo.Relationships, updateColumns);

                IVistaDBRelationshipCollection relations = this.database.Relationships;
                foreach (IVistaDBRelationshipInformation relation in relations.Values)
                {
                    // Relationship rows use image index 8 and go into the group at index 8.
                    ListViewItem item = listViewMain.Items.Add(relation.Name, 8);
                    item.Group = listViewMain.Groups[8];
                    item.SubItems.Add(relation.PrimaryTable);
                    item.SubItems.Add(relation.ForeignTable);
                    item.SubItems.Add(relation.ForeignKey);
                    item.SubItems.Add(relation.UpdateIntegrity.ToString());
                    item.SubItems.Add(relation.DeleteIntegrity.ToString());
                    item.SubItems.Add(relation.Description);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Shows one relationship, looked up by the selected node's text. If the lookup gives null,
        /// the first property access throws, and the catch shows the message instead of the rows.
        /// Here delete integrity is listed before update integrity, the reverse of the list view
        /// built by GetRelationshipsInformation.
        /// </summary>
        public void GetRelationshipInformation(bool updateColumns)
        {
            try
            {
                PrepareListView(TypeOfInfo.Relationship, updateColumns);

                IVistaDBRelationshipInformation relationInfo = this.database.Relationships[this.mainTreeView.SelectedNode.Text];
                ListViewItem item = listViewMain.Items.Add("Primary Table");
                item.Group = listViewMain.Groups[7];
                item.SubItems.Add(relationInfo.PrimaryTable);

                ListViewItem item2 = listViewMain.Items.Add("Foreign Table");
                item2.Group = listViewMain.Groups[7];
                item2.SubItems.Add(relationInfo.ForeignTable);

                ListViewItem item3 = listViewMain.Items.Add("Foreign Key");
                item3.Group = listViewMain.Groups[7];
                item3.SubItems.Add(relationInfo.ForeignKey);

                ListViewItem item4 = listViewMain.Items.Add("Delete Integrity");
                item4.Group = listViewMain.Groups[7];
                item4.SubItems.Add(relationInfo.DeleteIntegrity.ToString());

                ListViewItem item5 = listViewMain.Items.Add("Update Integrity");
                item5.Group = listViewMain.Groups[7];
                item5.SubItems.Add(relationInfo.UpdateIntegrity.ToString());

                ListViewItem item7 = listViewMain.Items.Add("Description");
                item7.Group = listViewMain.Groups[7];
                item7.SubItems.Add(relationInfo.Description);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        #endregion

        #region Functions for handling sections in the tree
        #region CLR Conditions
        /// <summary>
        /// Shows the full name, runtime version and description of the assembly named by the
        /// selected node. When the name is not found, the list is left empty. This method has no
        /// try block, so exceptions from GetAssemblies propagate to the caller.
        /// </summary>
        private void GetAssemblyInformation(bool updateColumns)
        {
            PrepareListView(TypeOfInfo.Assembly, updateColumns);

            IVistaDBAssemblyInformation assemblyInfo = this.database.GetAssemblies()[this.mainTreeView.SelectedNode.Text];
            if (assemblyInfo == null)
                return;

            ListViewItem item = listViewMain.Items.Add("Full Name");
            item.Group = listViewMain.Groups[16];
            item.SubItems.Add(assemblyInfo.FullName);

            item = listViewMain.Items.Add("Runtime version");
            item.Group = listViewMain.Groups[16];
            item.SubItems.Add(assemblyInfo.ImageRuntimeVersion);

            item = listViewMain.Items.Add("Description");
            item.Group = listViewMain.Groups[16];
            item.SubItems.Add(assemblyInfo.Description);
        }

        /// <summary>
        /// Lists every assembly in the database with its runtime version and full name, in the
        /// order of the Assemblies headers. Any exception only triggers Debug.Assert.
        /// </summary>
        private void GetAssembliesInformation(bool updateColumns)
        {
            try
            {
                PrepareListView(TypeOfInfo.Assemblies, updateColumns);

                IVistaDBAssemblyCollection assemblies = this.database.GetAssemblies();
                foreach (IVistaDBAssemblyInformation assemblyInfo in assemblies)
                {
                    ListViewItem item = listViewMain.Items.Add(assemblyInfo.Name, 10);
                    item.Group = listViewMain.Groups[11];
                    // Both the image index and the state image index are set to 10 for each
                    // assembly row.
                    item.StateImageIndex = 10;
                    item.SubItems.Add(assemblyInfo.ImageRuntimeVersion);
                    item.SubItems.Add(assemblyInfo.FullName);
                }
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception raised in the GetAssembliesInformation method");
            }
        }

        /// <summary>
        /// Builds a display name from the last two dot-separated parts of a hosted name, joined by
        /// an underscore. For "A.B.C", index is 3, the prefix "A.B" gives ind 1, the middle part is
        /// Substring(2, 1) = "B", and the result is "B_C". A name with fewer than two dots, such as
        /// "Class.Method", returns an empty string.
        /// </summary>
        private string GetCLRFromHostedName(string hostedName)
        {
            StringBuilder str = new StringBuilder();
            int index = hostedName.LastIndexOf('.');
            if (index < 0)
                return string.Empty;
            int ind = hostedName.Substring(0, index).LastIndexOf('.');
            if (ind < 0)
                return string.Empty;
            str.Append(hostedName.Substring(ind + 1, index - ind - 1));
            str.Append('_');
            str.Append(hostedName.Substring(index + 1));
            return str.ToString();
        }

        /// <summary>
        /// Lists the procedures exposed by the assembly named by the selected node's parent.
        /// Procedures already registered in the database are checked and shown under their
        /// registered name. listViewReady is false for the whole fill and is set back in finally
        /// even when loading fails, so any code that checks it can tell the list is being rebuilt.
        /// </summary>
        private void GetCLRProcsInformation(bool updateColumns)
        {
            try
            {
                listViewReady = false;
                PrepareListView(TypeOfInfo.ClrProcs, updateColumns);

                string assemblyName = this.mainTreeView.SelectedNode.Parent.Text;
                // If the parent's name is not a known assembly, assemblyInfo is null and the next
                // line throws. That lands in the bare catch, which only asserts.
                IVistaDBAssemblyInformation assemblyInfo = this.database.GetAssemblies()[assemblyName];
                IVistaDBClrProcedureCollection assemblyProcedures = assemblyInfo.Procedures;

                IVistaDBClrProcedureCollection allClrProc = database.GetClrProcedures();
                Hashtable assProc = new Hashtable();
                // Registered CLR procedures from other assemblies are skipped, because CompareTo
                // returns 0 only for an equal name.
                foreach (IVistaDBClrProcedureInformation info in allClrProc)
                {
                    if (info.AssemblyName.CompareTo(assemblyName) != 0)
                        continue;
                    
                    // The key joins the assembly name and the full hosted name, and the value is
                    // the registered name. For example, assembly "Lib" with hosted name "Ns.C.M"
                    // gives the key "LibNs.C.M". A second registration with the same key
                    // overwrites the first.
                    assProc[info.AssemblyName + info.FullHostedName] = info.Name;
                }

                // Each procedure starts with the name built by GetCLRFromHostedName. When the
                // Hashtable holds its key (the indexer returns null for a missing key), the row is
                // checked and renamed to the registered name. The check state therefore shows
                // which procedures are registered.
                foreach (IVistaDBClrProcedureInformation clrProcInfo in assemblyProcedures)
                {
                    ListViewItem item = listViewMain.Items.Add(GetCLRFromHostedName(clrProcInfo.FullHostedName), 11);
                    item.Group = listViewMain.Groups[12];
                    item.ImageIndex = 11;
                    if (assProc[clrProcInfo.AssemblyName + clrProcInfo.FullHostedName] != null)
                    {
                        item.Checked = true;
                        item.Text = assProc[clrProcInfo.AssemblyName + clrProcInfo.FullHostedName].ToString();
                    }
                    // The sub-items follow the ClrProcs headers: full hosted name, signature,
                    // description.
                    item.SubItems.Add(clrProcInfo.FullHostedName);
                    item.SubItems.Add(clrProcInfo.Signature);
                    item.SubItems.Add(clrProcInfo.Description);
                }

            }
            catch (VistaDBException vde)
            {
                Extra.VistaDBErrorBox.Show(vde, "Load Assembly Information");
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception raised in the GetAssemblyInformation method");
            }
            finally
            {
                listViewReady = true;
            }
        }
        #endregion

        /// <summary>
        /// Shows one stored procedure or UDF parameter. The selected node is the parameter, and its
        /// grandparent is the owning object. The grandparent's Name equal to KeyStoredProc selects
        /// the procedure lookup; any other name selects the UDF lookup. There is no try block, so
        /// failures propagate to the caller. Rows go into the group at index 20.
        /// </summary>
        private void GetStoredProcParam(bool udpateColumns)
        {
            PrepareListView(TypeOfInfo.StoredProcParam, udpateColumns);
            string paramName = this.mainTreeView.SelectedNode.Text;
            string objName = this.mainTreeView.SelectedNode.Parent.Parent.Text;

            VistaDBParameterInformation paramInfo = ReadSPparameterInfo(objName, paramName, this.mainTreeView.SelectedNode.Parent.Parent.Name == KeyStoredProc);

            ListViewItem li = this.listViewMain.Items.Add("Name");
            li.Group = this.listViewMain.Groups[20];
            li.SubItems.Add(paramInfo.Name);
            li = this.listViewMain.Items.Add("Type");
            li.Group = this.listViewMain.Groups[20];
            li.SubItems.Add(paramInfo.Type.ToString());
            li = this.listViewMain.Items.Add("Ordinal");
            li.Group = this.listViewMain.Groups[20];
            li.SubItems.Add(paramInfo.Orninal.ToString());
            li = this.listViewMain.Items.Add("Direction");
            li.Group = this.listViewMain.Groups[20];
            // Direction is shown as "Out" when OutParameter is set and "In" otherwise.
            li.SubItems.Add(paramInfo.OutParameter ? "Out" : "In");
            li = this.listViewMain.Items.Add("Default Value");
            li.Group = this.listViewMain.Groups[20];
            li.SubItems.Add(paramInfo.DefaultValue);

        }

        /// <summary>
        /// Lists the parameters of the stored procedure or UDF named by the selected node's parent.
        /// Each name returned by EnumStoredObjectParams is read again through ReadSPparameterInfo.
        /// Sub-items follow the StoredProcParams headers: type, direction, default value.
        /// </summary>
        private void GetStoredObjParams(bool updateColumns, bool procedure)
        {
            PrepareListView(TypeOfInfo.StoredProcParams, updateColumns);
            string storObjName = this.mainTreeView.SelectedNode.Parent.Text;
            IList colSP = EnumStoredObjectParams(storObjName, procedure);

            // The foreach casts each list element to string, so a non-string element throws
            // InvalidCastException. This method has no catch, so that exception reaches the
            // caller.
            foreach (string varName in colSP)
            {
                VistaDBParameterInformation paramInfo = ReadSPparameterInfo(storObjName, varName, procedure);
                ListViewItem item = this.listViewMain.Items.Add(varName);
                // Parameter rows go into the group at index 19 and use image index 15.
                item.Group = this.listViewMain.Groups[19];
                item.ImageIndex = 15;
                item.SubItems.Add(paramInfo.Type.ToString());
                item.SubItems.Add(paramInfo.OutParameter ? "Out" : "In");
                item.SubItems.Add(paramInfo.DefaultValue);
            }
        }
        #endregion

    }
}
