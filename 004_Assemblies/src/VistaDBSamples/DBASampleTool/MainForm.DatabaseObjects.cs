/*
 * Implements the database-object operations behind the main form's tree view: creating, altering,
 * testing and dropping views, registering CLR triggers, dropping tables, and handing index,
 * constraint and foreign-key edits to the table objects manager form. It also fills property
 * tables and list views with metadata. DDL text is built as strings and sent through RunDDLSQL,
 * which opens a short-lived VistaDBConnection over the shared database object and returns -1 after
 * showing any error. Callers test for -1 before touching the tree. After a successful change, the
 * affected tree branch is cleared and refilled with FillTreeViewNode, and the object is reselected
 * by its text so the detail list view follows.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Diagnostic;
using VistaDB.Provider;
using Extra;

namespace DBASampleTool
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Turns a TriggerAction flag combination into a comma-separated list of the three After*
        /// names it contains, always in the order insert, update, delete. A flag counts as present
        /// when OR-ing it into eventType leaves the value unchanged. For AfterInsert|AfterDelete
        /// the result is "AfterInsert, AfterDelete"; a value holding none of the three yields an
        /// empty string.
        /// </summary>
        private string ParseTriggerEvent(TriggerAction eventType)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if ((eventType | VistaDB.TriggerAction.AfterInsert) == eventType)
                sb.Append("AfterInsert");

            if ((eventType | VistaDB.TriggerAction.AfterUpdate) == eventType)
            {
                // The separator is added only when a name already precedes it, so the text never
                // starts with a comma.
                if (sb.Length > 0) sb.Append(", ");
                sb.Append("AfterUpdate");
            }

            if ((eventType | VistaDB.TriggerAction.AfterDelete) == eventType)
            {
                if (sb.Length > 0) sb.Append(", ");
                sb.Append("AfterDelete");
            }

            return sb.ToString();
        }


        /// <summary>
        /// Registers a CLR trigger with the database, then refreshes both tree nodes it affects:
        /// the assembly's node, found by name under Nodes[0].Nodes[4].Nodes[0], and the table's
        /// node, found under Nodes[0].Nodes[1]. Returns true on success. A VistaDBException is
        /// shown in the error box and returns false; any other exception fails a debug assertion
        /// and also returns false. Because the lookups use fixed child positions, reordering the
        /// root's children changes which branch is searched.
        /// </summary>
        public bool CreateTrigger(string triggerName, string methodName, string assemblyName, string tableName, TriggerAction type, string description)
        {
            try
            {
                database.RegisterClrTrigger(triggerName, methodName, assemblyName, tableName, type, description);

                TreeNode aNode = this.GetNodeByText(mainTreeView.Nodes[0].Nodes[4].Nodes[0].Nodes, assemblyName, database.Culture);
                // Children are cleared first so the refill starts from an empty node.
                aNode.Nodes.Clear();
                FillTreeViewNode(TypeOfInfo.Assembly, aNode);
                // Reloads the schema of the trigger's table before the table node is rebuilt.
                LoadTableSchema(tableName, true);

                TreeNode tNode = this.GetNodeByText(mainTreeView.Nodes[0].Nodes[1].Nodes, tableName, database.Culture);
                tNode.Nodes.Clear();
                this.FillTreeViewNode(TypeOfInfo.Table, tNode);
                // Replays the selection handler with null event args so the detail view is redrawn
                // for the currently selected node.
                mainTreeView_AfterSelect(mainTreeView, null);

                return true;
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Create Trigger");
                return false;
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception in the RegisterCLRTrigger method");
                return false;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL string literal; for
        /// example, O'Brien becomes O''Brien. Null passes through as null, which string.Format then
        /// renders as an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private bool RenameView(string oldName, string newName)
        {
            // Builds text such as exec sp_rename('Old','New','VIEW'). Success is any result other
            // than -1, since RunDDLSQL reserves -1 for failure.
            string command = string.Format("exec sp_rename('{0}','{1}','VIEW')", EscapeSqlLiteral(oldName), EscapeSqlLiteral(newName));
            return RunDDLSQL(command) > -1;
        }

        /// <summary>
        /// Assembles CREATE VIEW [name] DESCRIPTION [text](aliases) AS query and runs it through
        /// RunDDLSQL. The description and the alias list are emitted only when non-empty. For name
        /// V1, aliases "a,b" and no description, the text is CREATE VIEW [V1](a,b) AS followed by
        /// the query. A -1 result returns false, and any exception fails a debug assertion and
        /// returns false.
        /// </summary>
        internal bool CreateView(string viewName, string aliases, string description, string sqlExpression)
        {
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("CREATE VIEW ");
                sb.Append("[" + viewName + "]");

                if (!string.IsNullOrEmpty(description))
                {
                    sb.Append(" DESCRIPTION ");
                    sb.Append("[" + description + "]");
                }

                if (!string.IsNullOrEmpty(aliases))
                {
                    sb.Append('(');
                    sb.Append(aliases);
                    sb.Append(')');
                }

                sb.Append(" AS ");
                sb.Append(sqlExpression);

                if (this.RunDDLSQL(sb.ToString()) != -1)
                {
                    // The views branch is reached here by the fixed position 2 under the root
                    // node. It is cleared and refilled so the new view appears, and then the view
                    // is selected by name, with the database culture passed to the lookup.
                    TreeNode node = mainTreeView.Nodes[0].Nodes[2];
                    node.Nodes.Clear();
                    FillTreeViewNode(TypeOfInfo.Views, node);
                    mainTreeView.SelectedNode = GetNodeByText(node.Nodes, viewName, database.Culture);
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception raised in the CreateView method");
                return false;
            }
        }

        /// <summary>
        /// Runs the query on a fresh connection and counts rows by reading the whole result.
        /// Returns the count (0 for an empty result), or -1 after showing a VistaDBException. Only
        /// VistaDBException is caught, so other exceptions reach the caller.
        /// </summary>
        internal int TestView(string sqlText)
        {
            try
            {
                using (VistaDBConnection cnn = new VistaDBConnection(database))
                {
                    using (VistaDBCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = sqlText;
                        int rowCount = 0;
                        // Rows are read only to be counted; the reader and the connection are
                        // disposed before the count is returned.
                        using (VistaDBDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read()) rowCount++;
                        }

                        return rowCount;
                    }
                }
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Query execution");
                return -1;
            }
        }

        /// <summary>
        /// Uses the same statement layout as CreateView but starts with ALTER VIEW. On success the
        /// views branch, located through KeyViews rather than a fixed position, is rebuilt and the
        /// altered view is reselected. Returns false when RunDDLSQL reports -1 or when any
        /// exception is caught.
        /// </summary>
        public bool AlterView(string viewName, string aliases, string description, string sqlExpression)
        {
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("ALTER VIEW ");
                sb.Append("[" + viewName + "]");

                if (!string.IsNullOrEmpty(description))
                {
                    sb.Append(" DESCRIPTION ");
                    sb.Append("[" + description + "]");
                }

                if (!string.IsNullOrEmpty(aliases))
                {
                    sb.Append('(');
                    sb.Append(aliases);
                    sb.Append(')');
                }

                sb.Append(" AS ");
                sb.Append(sqlExpression);

                if (this.RunDDLSQL(sb.ToString()) != -1)
                {
                    TreeNode node = mainTreeView.Nodes[0].Nodes[KeyViews];
                    node.Nodes.Clear();
                    FillTreeViewNode(TypeOfInfo.Views, node);
                    mainTreeView.SelectedNode = GetNodeByText(node.Nodes, viewName, database.Culture);
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception raised in the CreateView method");
                return false;
            }
        }

        /// <summary>
        /// Menu handler that drops the selected view after two checks. First, no alter-view child
        /// window may be open under the key made of the cmAlterView text, a space and the view
        /// name. Second, the user must answer Yes. The name is bracket-quoted with each ] doubled,
        /// so a]b becomes [a]]b]. The tree node is removed only when RunDDLSQL does not return -1.
        /// </summary>
        private void DropView(object sender, EventArgs e)
        {
            try
            {
                if (mainTreeView.SelectedNode == null) return;

                string sViewName = mainTreeView.SelectedNode.Text;
                // This key must match the format under which alter-view windows are stored in
                // childForms. DropTable uses " - " as its separator instead of a single space.
                if (childForms[cmAlterView.Text + " " + sViewName] != null)
                {
                    MessageBox.Show("View " + mainTreeView.SelectedNode.Text + " cannot be deleted because it is currently being edited", WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (MessageBox.Show("Do you want to drop view " + sViewName, WindowTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    == DialogResult.No)
                    return;

                string sCommand = "DROP VIEW [" + mainTreeView.SelectedNode.Text.Replace("]", "]]") + "]";

                if (this.RunDDLSQL(sCommand) != -1)
                {
                    mainTreeView.SelectedNode.Remove();
                }
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception raised in the DropView method");
            }
        }

        /// <summary>
        /// Removes the window-menu entry with this key. An unknown key is ignored, because the
        /// string indexer of the item collection yields null.
        /// </summary>
        private void DeleteChildWndFromMainMenu(string key)
        {
            ToolStripItem mi = WndtoolStripMenuItem.DropDownItems[key];
            if (mi != null) WndtoolStripMenuItem.DropDownItems.Remove(mi);
        }

        /// <summary>
        /// Executes a non-query statement on a new connection that is disposed right afterwards,
        /// and returns ExecuteNonQuery's value. Every failure returns -1 after a message: VistaDB
        /// errors appear in the VistaDB error box, and any other exception appears in a plain
        /// message box. Callers in this file treat -1 as failure and any other value as success.
        /// </summary>
        public int RunDDLSQL(string sqlText)
        {
            try
            {
                using (VistaDBConnection cnn = new VistaDBConnection(database))
                {
                    using (VistaDBCommand cmd = new VistaDBCommand(sqlText, cnn))
                    {
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Run Query");
                return -1;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "SQL Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }

        /// <summary>
        /// Builds an unsaved table schema from a grid DataTable in which each row describes one
        /// column through named fields. For each row it adds the column, then its attributes, then
        /// an optional default value, identity and single-column index. If any row is flagged
        /// Primary, one PRIMARY_KEY index is defined afterwards from pkExpression. Returns null
        /// when no database is open, or when any step throws, after showing the message.
        /// </summary>
        internal IVistaDBTableSchema ConvertToTblStructure(DataTable tbl, string tblName, string pkExpression)
        {
            try
            {
                if (database == null) return null;

                IVistaDBTableSchema newTbl = database.NewTable(tblName);
                bool isPk = false;

                foreach (DataRow row in tbl.Rows)
                {
                    // These direct casts need the fields without a DBNull check to be filled in:
                    // name, type, width, the flags, and the identity start and increment. A DBNull
                    // in any of them throws, and the whole conversion returns null.
                    string columnName = (string)row["Column Name"];
                    VistaDBType type = (VistaDBType)row["Column Type"];
                    bool primary = (bool)row["Primary"];
                    int width = (int)row["Width"];
                    bool allowNull = (bool)row["AllowNull"];
                    bool isReadOnly = (bool)row["ReadOnly"];
                    bool isEncrypted = (bool)row["Encrypted"];
                    bool isPacked = (bool)row["Packed"];
                    // The Encoding cell holds a System.Text.Encoding object, and its code page is
                    // passed to AddColumn. A DBNull cell gives code page 0.
                    int encoding = row["Encoding"] is DBNull ? 0 : ((System.Text.Encoding)row["Encoding"]).CodePage;
                    string caption = row["Caption"] is DBNull ? string.Empty : (string)row["Caption"];
                    string description = row["Description"] is DBNull ? string.Empty : (string)row["Description"];

                    string defaultValue = row["Default Value"] is DBNull ? string.Empty : (string)row["Default Value"];
                    bool useDefaultInUpdates = (bool)row["UseDefaultInUpdates"];

                    bool identity = (bool)row["Identity"];
                    string identStartFrom = (string)row["IdentStartFrom"];
                    string identIncrement = (string)row["IdentIncrement"];

                    bool index = (bool)row["Indexed"];
                    bool indDesc = (bool)row["IndexDescending"];
                    bool indUnique = (bool)row["IndexUnique"];

                    if (primary) isPk = true;

                    newTbl.AddColumn(columnName, type, width, encoding);
                    // Empty caption and description strings, including those that came from
                    // DBNull, are passed on as null.
                    newTbl.DefineColumnAttributes(
                        columnName,
                        allowNull,
                        isReadOnly,
                        isEncrypted,
                        isPacked,
                        caption == string.Empty ? null : caption,
                        description == string.Empty ? null : description);

                    // A default made only of whitespace is treated as absent.
                    if (defaultValue.Trim() != string.Empty)
                        newTbl.DefineDefaultValue(columnName, defaultValue, useDefaultInUpdates, "");

                    if (identity)
                        newTbl.DefineIdentity(columnName, identStartFrom, identIncrement);

                    // Each indexed column gets its own non-primary index named after the column. A
                    // descending one uses the key expression "Name DESC", so column Price gets
                    // index Price with key Price DESC.
                    if (index)
                        newTbl.DefineIndex(columnName, indDesc ? columnName + " DESC" : columnName, false, indUnique);
                }
                // isPk only records that some row was marked as primary. The key comes entirely
                // from pkExpression, so that expression must name the primary columns itself.
                if (isPk) newTbl.DefineIndex("PRIMARY_KEY", pkExpression, true, true);

                return newTbl;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Drops the table selected in the tree. It refuses when an alter-table window is open
        /// under the key made of the cmAlterTbl text, " - " and the table name, and it asks for
        /// confirmation first. Returns false when the user declines, when no database is open, or
        /// when VistaDB raises an error, which is shown in the error box. This method does not
        /// update the tree.
        /// </summary>
        public bool DropTable()
        {
            string table = mainTreeView.SelectedNode.Text;

            if (childForms[cmAlterTbl.Text + " - " + table] != null)
            {
                MessageBox.Show("Table " + mainTreeView.SelectedNode.Text + " cannot be deleted because it is currently being edited", WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The database check is evaluated after the question, so with no database open the
            // method returns false whatever the answer.
            if (MessageBox.Show("Drop table " + table + "?", "Deleting table", MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                DialogResult.No ||
                database == null)
                return false;

            try
            {
                this.database.DropTable(mainTreeView.SelectedNode.Text);
                return true;
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Drop Table");
                return false;
            }
        }

        /// <summary>
        /// Returns an empty two-column string table, Parameter and Value, with an empty table name.
        /// This is the shape used for name/value property listings.
        /// </summary>
        public DataTable CreateStandartPropertyTable()
        {
            DataTable table = new DataTable("");
            table.Columns.Add("Parameter", typeof(string));
            table.Columns.Add("Value", typeof(string));
            return table;
        }

        /// <summary>
        /// Walks from the selected node to the enclosing table node until it reaches a node named
        /// KeyTbl, stepping to the previous sibling when there is one and otherwise to the parent.
        /// It then selects that table's KeyIdxs child and asks the table objects manager form to
        /// add an entry. If the walk runs past the root without finding KeyTbl, the null node
        /// throws, and that exception, like any other, fails a debug assertion.
        /// </summary>
        private void CreateIndex()
        {
            try
            {
                TreeNode node = mainTreeView.SelectedNode;
                while (node.Name != KeyTbl) node = node.PrevNode ?? node.Parent;

                TreeNode indxsNode = node.Nodes[KeyIdxs];
                mainTreeView.SelectedNode = indxsNode;

                tableObjectsManagerForm.Add();
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception in CreateIndex method");
            }
        }

        /// <summary>
        /// Passes the current schema's name and the selected node's text to the manager form, with
        /// the Indexes kind. currentTableSchema and a tree selection must both be set.
        /// </summary>
        private void DropIndex()
        {
            this.tableObjectsManagerForm.Delete(
                database,
                currentTableSchema.Name,
                mainTreeView.SelectedNode.Text,
                 TypeOfInfo.Indexes);
        }


        /// <summary>
        /// Performs the same upward walk as CreateIndex but selects the KeyConstrs child. Returns
        /// at once when nothing is selected. There is no try/catch here, so a failed walk throws to
        /// the caller.
        /// </summary>
        private void CreateConstraint()
        {
            TreeNode node = mainTreeView.SelectedNode;
            if (node == null) return;

            while (node.Name != KeyTbl) node = node.PrevNode ?? node.Parent;

            TreeNode constrsNode = node.Nodes[KeyConstrs];
            mainTreeView.SelectedNode = constrsNode;
            tableObjectsManagerForm.Add();
        }

        /// <summary>
        /// Same delegation as DropIndex, with the Constraints kind.
        /// </summary>
        private void DropConstraint()
        {
            this.tableObjectsManagerForm.Delete(
                this.database,
                this.currentTableSchema.Name,
                this.mainTreeView.SelectedNode.Text,
                TypeOfInfo.Constraints);
        }


        /// <summary>
        /// Performs the same upward walk, ending on the KeyFKeys child; exceptions become a debug
        /// assertion, as in CreateIndex.
        /// </summary>
        private void CreateFK()
        {
            try
            {
                TreeNode node = mainTreeView.SelectedNode;
                while (node.Name != KeyTbl) node = node.PrevNode ?? node.Parent;

                TreeNode foreignKeysNode = node.Nodes[KeyFKeys];
                mainTreeView.SelectedNode = foreignKeysNode;

                tableObjectsManagerForm.Add();
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception in CreateFK method");
            }
        }

        private void DropFK()
        {
            // The table name defaults to the current schema's name, or null when no schema is
            // loaded.
            string tableName = currentTableSchema == null ? null : currentTableSchema.Name;
            // In the relationship view, the owning table is read from list view item 1, subitem 1,
            // so that row layout must stay fixed.
            if (currentInfo == TypeOfInfo.Relationship)
                tableName = listViewMain.Items[1].SubItems[1].Text;

            this.tableObjectsManagerForm.Delete(
                 database,
                 tableName,
                 mainTreeView.SelectedNode.Text,
                 TypeOfInfo.ForeignKeys);
        }

        /// <summary>
        /// Clears the given table and refills it for one kind of object. The caller's table must
        /// have enough columns for the case: two for Table, Tables and Column, and at least seven
        /// for Columns. Failures to open a table are reported per table without aborting, so Tables
        /// keeps rows for the tables that did open. Index, and any kind not listed, leaves the
        /// table empty.
        /// </summary>
        private void FillPropertyTable(DataTable table, TypeOfInfo typeOfInfo)
        {
            table.Rows.Clear();
            switch (typeOfInfo)
            {
                case TypeOfInfo.Table:
                    table.Rows.Add(new object[] { "Table Name", currentTableSchema.Name });
                    table.Rows.Add(new object[] { "Table Description", currentTableSchema.Description });
                    try
                    {
                        // The table is opened only to read RowCount; the using block closes it
                        // again.
                        using (IVistaDBTable srcTbl = database.OpenTable(currentTableSchema.Name, true, this.ReadOnly))
                        {
                            table.Rows.Add(new object[] { "Row Count", srcTbl.RowCount.ToString() });
                        }
                    }
                    catch (VistaDBException ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    break;

                case TypeOfInfo.Tables:
                    // The names are copied into a list once, before any table is opened.
                    var tableNames = new System.Collections.Generic.List<string>(database.GetTableNames());
                    foreach (string tblName in tableNames)
                    {
                        try
                        {
                            using (IVistaDBTable srcTbl = database.OpenTable(tblName, true, this.ReadOnly))
                            {
                                table.Rows.Add(new object[] { srcTbl.Name, srcTbl.RowCount.ToString() });
                            }
                        }
                        catch (VistaDBException ex)
                        {
                            VistaDBErrorBox.Show(ex, "Open Table");
                        }
                    }
                    break;

                case TypeOfInfo.Columns:
                    foreach (IVistaDBColumnAttributes attr in currentTableSchema)
                    {
                        // The identity flag is true when the schema's Identities lookup for the
                        // column is non-null.
                        table.Rows.Add(new object[] { attr.Name, attr.Type.ToString(), attr.MaxLength, attr.AllowNull, currentTableSchema.Identities[attr.Name] != null, attr.Caption, attr.Description });
                    }
                    break;

                case TypeOfInfo.Column:
                    try
                    {
                        IVistaDBColumnAttributes attr = currentTableSchema[mainTreeView.SelectedNode.Text];

                        table.Rows.Add(new object[] { "Caption", attr.Caption });
                        table.Rows.Add(new object[] { "Type", attr.Type.ToString() });
                        table.Rows.Add(new object[] { "Width", attr.MaxLength });
                        table.Rows.Add(new object[] { "Code Page", attr.CodePage.ToString() });
                        table.Rows.Add(new object[] { "Default Value", attr.Value });
                        table.Rows.Add(new object[] { "Use Default Value In Update" });
                        table.Rows.Add(new object[] { "Allow Null", attr.AllowNull });
                        table.Rows.Add(new object[] { "Description", attr.Description });
                        table.Rows.Add(new object[] { "Extended type", attr.ExtendedType });
                        table.Rows.Add(new object[] { "Packed", attr.Packed });
                        table.Rows.Add(new object[] { "Read Only", attr.ReadOnly });
                        table.Rows.Add(new object[] { "Encrypted", attr.Encrypted });
                        table.Rows.Add(new object[] { "Hidden", null });
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    break;

                case TypeOfInfo.Index: break;
            }
        }

        /// <summary>
        /// Fills the given list view with a "Data File Information" group holding the path, file
        /// size, locale display name, a fixed "Default" sorting entry, case sensitivity,
        /// description and page size. Does nothing when no database is open. Both columns are then
        /// sized to their content, so the list view needs at least two columns. A VistaDB error is
        /// shown in the error box; any other exception, such as a missing file, fails a debug
        /// assertion.
        /// </summary>
        public void GetDatabaseInfo(ListView listView)
        {
            try
            {
                if (database == null) return;
                listView.Items.Clear();
                ListViewGroup lgFile = listView.Groups.Add("file", "Data File Information");

                ListViewItem file = listView.Items.Add("Database path");
                file.Group = lgFile;
                file.SubItems.Add(fileName);

                FileInfo fi = new FileInfo(fileName);
                ListViewItem size = listView.Items.Add("Database size");
                size.Group = lgFile;
                // The size comes from the file on disk. The N0 format adds group separators, so
                // 1234567 bytes shows as "1,234,567 bytes" under an English culture.
                size.SubItems.Add(fi.Length.ToString("N0") + " bytes");

                ListViewItem localeId = listView.Items.Add("Locale");
                localeId.Group = lgFile;
                localeId.SubItems.Add(database.Culture.DisplayName);

                ListViewItem sortId = listView.Items.Add("Sorting");
                sortId.Group = lgFile;
                sortId.SubItems.Add("Default");

                ListViewItem caseSensitive = listView.Items.Add("Case Sensitive");
                caseSensitive.Group = lgFile;
                caseSensitive.SubItems.Add(database.CaseSensitive.ToString());

                ListViewItem description = listView.Items.Add("Description");
                description.Group = lgFile;
                description.SubItems.Add(database.Description);

                ListViewItem pageSize = listView.Items.Add("Page size");
                pageSize.Group = lgFile;
                pageSize.SubItems.Add(database.PageSize.ToString() + " Kb");

                listView.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                listView.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Load metadata from database");
            }
            catch (System.Exception)
            {
                Debug.Assert(false, "Unhandled exception raised in the GetDatabaseInfo method");
            }
        }

        /// <summary>
        /// Rebuilds the main list view for the current table, putting the name, description and row
        /// count into group 1. The row-count item is added before the table is opened, so if
        /// opening fails the item stays without a value while the error is shown.
        /// </summary>
        public void GetTableProperty()
        {
            try
            {
                this.PrepareListView(TypeOfInfo.Table, false);

                ListViewItem tableCaption = listViewMain.Items.Add("Table Name");
                tableCaption.Group = listViewMain.Groups[1];
                tableCaption.SubItems.Add(currentTableSchema.Name);
                ListViewItem tableDescription = listViewMain.Items.Add("Table Description");
                tableDescription.Group = listViewMain.Groups[1];
                tableDescription.SubItems.Add(currentTableSchema.Description);
                ListViewItem tableRowCount = listViewMain.Items.Add("Row Count");
                tableRowCount.Group = listViewMain.Groups[1];

                using (IVistaDBTable tbl = database.OpenTable(currentTableSchema.Name, true, true))
                {
                    tableRowCount.SubItems.Add(tbl.RowCount.ToString("N0"));
                }
            }
            catch (System.Exception ex)
            {
                VistaDBErrorBox.Show(ex, "Getting table properties");
            }
        }

        /// <summary>
        /// Returns the distinct names of stored procedures, or of user-defined functions when
        /// procedures is false. The names are read from the first column of sp_stored_procedures()
        /// or sp_udf(). Exceptions are not caught here, and an empty result gives an empty list.
        /// </summary>
        private System.Collections.IList EnumStoredCode(bool procedures)
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            using (VistaDBConnection cnn = new VistaDBConnection(this.database))
            {
                using (VistaDBCommand cmd = new VistaDBCommand(
                    string.Format("SELECT DISTINCT PROC_NAME FROM {0}", procedures ? "sp_stored_procedures()" : "sp_udf()"),
                    cnn))
                {
                    using (VistaDBDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) list.Add(reader.GetString(0));
                    }
                }
            }

            return list;
        }

        private System.Collections.IList EnumStoredObjectParams(string storedObjName, bool procedure)
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            using (VistaDBConnection cnn = new VistaDBConnection(this.database))
            {
                using (VistaDBCommand cmd = new VistaDBCommand(
                     string.Format(
                        "SELECT * FROM {0} WHERE PROC_NAME = @procName AND PARAM_ORDER > -1",
                        procedure ? "sp_stored_procedures()" : "sp_udf()"),
                    cnn))
                {
                    cmd.Parameters.AddWithValue("@procName", storedObjName);

                    using (VistaDBDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(reader.GetString(4));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Shows the details of the selected view. It resets the list view and looks in
        /// LoadViewsInformation's table for the row whose first column exactly equals the selected
        /// name. It then adds the name, updatability, syntax validity, alias count, aliases and
        /// description to group 10, and places a read-only text box with the SELECT text below
        /// them. Returns quietly when nothing is selected, when the information table is null or
        /// when no row matches.
        /// </summary>
        public void GetViewInformation()
        {
            this.PrepareListView(TypeOfInfo.View, false);
            if (this.mainTreeView.SelectedNode == null) return;
            string viewName = this.mainTreeView.SelectedNode.Text;

            DataTable tableInfo = this.LoadViewsInformation(null, false);
            if (tableInfo == null) return;

            DataRow viewInfo = null;

            foreach (DataRow row in tableInfo.Rows)
            {
                string name = row[0] as string;

                if (string.IsNullOrEmpty(viewName)) continue;
                else if (name.Equals(viewName))
                {
                    viewInfo = row;
                    break;
                }
            }

            try
            {
                if (viewInfo == null) return;
                string selectText = viewInfo["SELECT_COMMAND"].ToString();
                string viewDescr = viewInfo["DESCRIPTION"].ToString();
                string aliases = viewInfo["COLUMN_NAMES"].ToString();
                bool updateable = Convert.ToBoolean(viewInfo["IS_UPDATABLE"]);
                bool validSyntax = Convert.ToBoolean(viewInfo["IS_CORRECT"]);

                ListViewItem viewName_ = listViewMain.Items.Add("Name");
                viewName_.Group = this.listViewMain.Groups[10];
                viewName_.SubItems.Add(viewName);

                ListViewItem updItem = listViewMain.Items.Add("Updateable?");
                updItem.Group = this.listViewMain.Groups[10];
                updItem.SubItems.Add(updateable ? "Yes" : "No");

                ListViewItem validItem = listViewMain.Items.Add("Syntax valid?");
                validItem.Group = this.listViewMain.Groups[10];
                validItem.SubItems.Add(validSyntax ? "Yes" : "No");

                ListViewItem aliasCount = listViewMain.Items.Add("Column Alias Count");
                aliasCount.Group = this.listViewMain.Groups[10];
                // The alias count is the number of comma-separated pieces: "a,b,c" gives 3, and an
                // empty string gives 0 rather than the 1 that Split would return.
                aliasCount.SubItems.Add(string.IsNullOrEmpty(aliases) ? "0" : aliases.Split(',').Length.ToString());

                ListViewItem aliasItem = listViewMain.Items.Add("Column Aliases");
                aliasItem.Group = this.listViewMain.Groups[10];
                aliasItem.SubItems.Add(aliases);

                ListViewItem descrItem = listViewMain.Items.Add("Description");
                descrItem.Group = this.listViewMain.Groups[10];
                descrItem.SubItems.Add(viewDescr);

                // The description item is the last one added, so the text box is placed beneath
                // it.
                this.PrepareTextBox(selectText, descrItem);
            }
            catch (System.Exception ex)
            {
                VistaDBErrorBox.Show(ex);
            }
        }

        /// <summary>
        /// Creates the SQL text box once, parented to the main list view and anchored to all four
        /// edges. On every call it moves the box just below the given item and sizes it to fill the
        /// rest of the client area, then sets its text. For an item whose bottom is 100 in a 400 by
        /// 300 client area, the box gets top 111, width 378 and height 178.
        /// </summary>
        private void PrepareTextBox(string text, ListViewItem lastItem)
        {
            Rectangle rect = lastItem.SubItems[0].Bounds;

            if (sqlTextBox == null)
            {
                sqlTextBox = new TextBox();
                sqlTextBox.BorderStyle = BorderStyle.FixedSingle;
                sqlTextBox.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) |
                            AnchorStyles.Left) | AnchorStyles.Right);
                sqlTextBox.ReadOnly = true;
                sqlTextBox.BackColor = Color.White;
                sqlTextBox.Multiline = true;

                sqlTextBox.Parent = listViewMain;
            }

            sqlTextBox.Left = rect.Left + 13;
            sqlTextBox.Top = rect.Bottom + 11;

            sqlTextBox.Width = listViewMain.ClientRectangle.Width - 22;
            sqlTextBox.Height = listViewMain.ClientRectangle.Height - rect.Bottom - 22;
            sqlTextBox.ScrollBars = ScrollBars.Both;

            sqlTextBox.Text = text;

            sqlTextBox.BringToFront();
            sqlTextBox.Show();
        }

        /// <summary>
        /// Decodes a UTF-16 byte array in which names are each followed by a null character, and
        /// joins them with ", ". The loop appends the text between the previous start j and the
        /// next null at i, then moves both past that null. For "a\0b\0" it builds "a, b, ", which
        /// is trimmed to "a, b". The loop stops when no further null is found or when a null sits
        /// at index 0, so only names followed by a null are included. A null array gives an empty
        /// string.
        /// </summary>
        private string ParseToAliases(byte[] encodedAliases)
        {
            if (encodedAliases == null)
                return string.Empty;

            string decodedAliases = System.Text.Encoding.Unicode.GetString(encodedAliases, 0, encodedAliases.Length);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int i = 0;
            int j = 0;

            while ((i = decodedAliases.IndexOf('\0', i)) < decodedAliases.Length && i > 0)
            {
                sb.Append(decodedAliases.Substring(j, i - j) + ", ");
                i++;
                j = i;
            }

            // Removes the trailing ", " left by the last append.
            if (sb.Length >= 2)
                sb.Remove(sb.Length - 2, 2);

            return sb.ToString();
        }
    }
}
