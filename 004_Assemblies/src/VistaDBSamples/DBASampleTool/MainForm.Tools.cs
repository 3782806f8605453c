/*
 * Handles the database description, password and options, XML export and import of whole tables,
 * and printing of the right-hand pane. ExportXml puts each table into a DataSet and stores its
 * description, primary key expression, VistaDB column types, lengths and identities as extended
 * properties. ImportXml reads them back through XmlTableSchema to create any table that is
 * missing, then inserts all rows in one transaction. For printing, the menu click captures
 * PaneTable into printTable, BeginPrint resets printNext, and each PrintPage draws from printNext
 * and stores the row where the next page starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;
using Extra;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Diagnostic;
using VistaDB.Provider;
using Settings = DBASampleTool.Properties.Settings;

namespace DBASampleTool
{
    // Database properties, encryption settings, options, XML import and export, printing.
    public partial class MainForm
    {
        #region Database properties, encryption and options

        private void databasePropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (DatabasePropertiesForm form = new DatabasePropertiesForm(this))
            {
                // The dialog closes without a change when it is cancelled, when the database is
                // read only, or when the text is unchanged. A null description compares as empty,
                // so an empty entry does not write one.
                if (form.ShowDialog(this) != DialogResult.OK || ReadOnly || form.Description == (database.Description == null ? string.Empty : database.Description))
                    return;
                try
                {
                    database.Description = form.Description;
                }
                catch (VistaDBException ex)
                {
                    VistaDBErrorBox.Show(ex, "Database Properties");
                }
            }
            // This runs after the form is disposed, and is reached only when a new description was
            // written or its write failed.
            if (mainTreeView.SelectedNode != null && mainTreeView.SelectedNode.Name == KeyDb)
                ShowDatabaseInfo();
        }

        private void encryptionSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (EncryptionSettingsForm form = new EncryptionSettingsForm(IsDbEncrypted))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    // A null password from the form clears encryption, making IsDbEncrypted false.
                    // The flag is updated only if SetPassword did not throw.
                    database.SetPassword(form.Password);
                    IsDbEncrypted = form.Password != null;
                }
                catch (VistaDBException ex)
                {
                    VistaDBErrorBox.Show(ex, "Encryption Settings");
                }
            }
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OptionsForm form = new OptionsForm(AccessMode, Settings.Default.RecentDatabases))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                AccessMode = form.AccessMode;
                // The recent list is stored before the menu is rebuilt from it, and settings are
                // saved last.
                Settings.Default.RecentDatabases = form.RecentDatabases;
                FillRecentDatabases();
                Settings.Default.Save();
            }
        }

        #endregion

        #region XML import and export

        private void xMLImportAndExportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (XmlImportExportForm form = new XmlImportExportForm(this))
                form.ShowDialog(this);
        }

        /// <summary>
        /// Writes the tables' structure (as the schema) and rows to an XML file.
        /// </summary>
        internal bool ExportXml(string file, IEnumerable<string> tables)
        {
            try
            {
                // The DataSet name becomes the root element of the XML file.
                using (DataSet set = new DataSet("VistaDBTables"))
                using (VistaDBConnection cnn = new VistaDBConnection(database))
                {
                    foreach (string name in tables)
                    {
                        IVistaDBTableSchema schema = database.TableSchema(name);
                        DataTable table = set.Tables.Add(schema.Name);
                        table.ExtendedProperties["Description"] = schema.Description == null ? string.Empty : schema.Description;
                        foreach (IVistaDBIndexInformation index in schema.Indexes.Values)
                        {
                            // Only the first primary index enumerated is recorded. XmlTableSchema
                            // turns it back into a primary index.
                            if (index.Primary && !table.ExtendedProperties.ContainsKey("PrimaryKey"))
                                table.ExtendedProperties["PrimaryKey"] = index.KeyExpression;
                        }
                        foreach (IVistaDBColumnAttributes column in schema)
                        {
                            DataColumn dataColumn = table.Columns.Add(column.Name, column.SystemType);
                            dataColumn.AllowDBNull = column.AllowNull;
                            dataColumn.Caption = column.Caption == null ? column.Name : column.Caption;
                            dataColumn.ExtendedProperties["VistaDBType"] = column.Type.ToString();
                            dataColumn.ExtendedProperties["MaxLength"] = column.MaxLength.ToString();
                            dataColumn.ExtendedProperties["Description"] = column.Description == null ? string.Empty : column.Description;
                            IVistaDBIdentityInformation identity = schema.Identities[column.Name];
                            if (identity != null)
                                dataColumn.ExtendedProperties["Identity"] = identity.SeedValue + ";" + identity.StepExpression;
                        }
                        // Fill appends the rows into the columns that were just defined, matching
                        // them by name. It uses the connection opened for the whole export.
                        using (VistaDBDataAdapter adapter = new VistaDBDataAdapter("SELECT * FROM [" + schema.Name.Replace("]", "]]") + "]", cnn))
                            adapter.Fill(table);
                    }
                    // WriteSchema embeds the schema, extended properties included, which lets
                    // ImportXml read the file with ReadSchema.
                    set.WriteXml(file, XmlWriteMode.WriteSchema);
                }
                return true;
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "XML Export");
            }
            catch (Exception ex)
            {
                // Only file, access and argument errors are reported, after which the method
                // returns false. Any other exception is rethrown.
                if (!(ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is ArgumentException))
                    throw;
                MessageBox.Show(this, ex.Message, "XML Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Reads the tables of an XML file written by ExportXml: creates the missing tables and inserts the rows, all or nothing.
        /// </summary>
        internal int ImportXml(string file)
        {
            DataSet set = new DataSet();
            try
            {
                // A read failure or a file with no tables shows a message and returns -1 before
                // the transaction starts.
                set.ReadXml(file, XmlReadMode.ReadSchema);
                if (set.Tables.Count == 0)
                    throw new System.Xml.XmlException("The file holds no tables.");
            }
            catch (Exception ex)
            {
                if (!(ex is System.Xml.XmlException || ex is System.IO.IOException || ex is UnauthorizedAccessException
                    || ex is ArgumentException || ex is InvalidOperationException || ex is DataException))
                    throw;
                MessageBox.Show(this, file + " is not an XML file of tables:" + Environment.NewLine + ex.Message, "XML Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }

            // Every table and row is handled inside this one transaction, and a VistaDBException
            // rolls the transaction back.
            database.BeginTransaction();
            try
            {
                using (VistaDBConnection cnn = new VistaDBConnection(database))
                {
                    foreach (DataTable table in set.Tables)
                    {
                        bool exists = false;
                        // Names are compared with NameComparison. An existing table keeps its own
                        // structure and only receives the rows.
                        foreach (string name in database.GetTableNames())
                        {
                            if (NameComparison(name, table.TableName) == 0)
                                exists = true;
                        }
                        if (!exists)
                            database.CreateTable(XmlTableSchema(table), false, false).Dispose();
                        StringBuilder names = new StringBuilder(), values = new StringBuilder();
                        foreach (DataColumn column in table.Columns)
                        {
                            // For columns Id and Name of table T, the statement becomes INSERT
                            // INTO [T] ([Id], [Name]) VALUES (@p0, @p1). Parameter names come from
                            // the column ordinals.
                            names.Append(names.Length == 0 ? "" : ", ").Append("[" + column.ColumnName.Replace("]", "]]") + "]");
                            values.Append(values.Length == 0 ? "" : ", ").Append("@p" + column.Ordinal);
                        }
                        string sql = "INSERT INTO [" + table.TableName.Replace("]", "]]") + "] (" + names + ") VALUES (" + values + ")";
                        foreach (DataRow row in table.Rows)
                        {
                            // A new command is built for each row, with the row's values bound as
                            // parameters.
                            using (VistaDBCommand cmd = new VistaDBCommand(sql, cnn))
                            {
                                foreach (DataColumn column in table.Columns)
                                    cmd.Parameters.AddWithValue("@p" + column.Ordinal, row[column]);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                database.CommitTransaction();
            }
            catch (VistaDBException ex)
            {
                database.RollbackTransaction();
                VistaDBErrorBox.Show(ex, "XML Import");
                return -1;
            }

            TreeNode tables = mainTreeView.Nodes[0].Nodes[KeyTbls];
            tables.Nodes.Clear();
            FillTreeViewNode(TypeOfInfo.Tables, tables);
            // Setting SelectedNode to the node that is already selected raises no AfterSelect, so
            // the handler is called directly in that case.
            if (mainTreeView.SelectedNode == tables)
                mainTreeView_AfterSelect(mainTreeView, null);
            else
                mainTreeView.SelectedNode = tables;
            // The result is the number of tables in the file, not the number of rows inserted.
            return set.Tables.Count;
        }

        private IVistaDBTableSchema XmlTableSchema(DataTable table)
        {
            IVistaDBTableSchema schema = database.NewTable(table.TableName);
            schema.Description = table.ExtendedProperties["Description"] as string;
            foreach (DataColumn column in table.Columns)
            {
                VistaDBType type;
                // A missing or unknown type name falls back to NText.
                if (!Enum.TryParse(column.ExtendedProperties["VistaDBType"] as string, out type))
                    type = VistaDBType.NText;
                int maxLength;
                // A missing or unparsable MaxLength leaves maxLength at 0, since TryParse sets its
                // out value to 0 on failure.
                int.TryParse(column.ExtendedProperties["MaxLength"] as string, out maxLength);
                schema.AddColumn(column.ColumnName, type, maxLength, 0);
                schema.DefineColumnAttributes(column.ColumnName, column.AllowDBNull, false, false, false,
                    column.Caption == column.ColumnName ? null : column.Caption, column.ExtendedProperties["Description"] as string);
                // With no Identity property, Convert.ToString gives an empty string, Split returns
                // one element, and no identity is defined.
                string[] identity = Convert.ToString(column.ExtendedProperties["Identity"]).Split(';');
                if (identity.Length == 2)
                    schema.DefineIdentity(column.ColumnName, identity[0], identity[1]);
            }
            string key = table.ExtendedProperties["PrimaryKey"] as string;
            if (key != null)
                schema.DefineIndex("PK_" + table.TableName, key, true, true);
            return schema;
        }

        #endregion

        #region Print

        // the rows being printed and the next one to print
        private DataTable printTable;
        /// <summary>
        /// printTable and printNext are shared by the print event handlers across pages.
        /// </summary>
        private int printNext;

        private void printMainWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = mainTreeView.SelectedNode;
            if (database == null || node == null)
                return;
            // The pane's rows are captured once, before the preview opens.
            printTable = PaneTable();
            using (PrintDocument document = new PrintDocument())
            using (PrintPreviewDialog preview = new PrintPreviewDialog())
            {
                document.DocumentName = node.FullPath;
                document.BeginPrint += new PrintEventHandler(document_BeginPrint);
                document.PrintPage += new PrintPageEventHandler(document_PrintPage);
                preview.Name = "PrintPreviewDialog";
                preview.Text = "Print Preview - " + node.FullPath;
                preview.StartPosition = FormStartPosition.CenterParent;
                preview.Size = new Size(800, 700);
                preview.Document = document;
                preview.ShowDialog(this);
            }
        }

        private void document_BeginPrint(object sender, PrintEventArgs e)
        {
            // The preview renders the document, and printing from the preview renders it again.
            // Resetting here makes each run start at row 0.
            printNext = 0;
        }

        private void document_PrintPage(object sender, PrintPageEventArgs e)
        {
            printNext = PrintTablePage(e, ((PrintDocument)sender).DocumentName, printTable, printNext);
        }

        // the rows of the grid on screen, as the grid shows them
        private static DataTable GridTable(DataGridView grid)
        {
            // Every column is untyped and holds the cell's formatted text, so the printout matches
            // what the grid shows. The new-row placeholder is skipped.
            DataTable table = new DataTable();
            foreach (DataGridViewColumn column in grid.Columns)
                table.Columns.Add(column.HeaderText);
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.IsNewRow)
                    continue;
                object[] values = new object[grid.Columns.Count];
                for (int i = 0; i < values.Length; i++)
                    values[i] = Convert.ToString(row.Cells[i].FormattedValue);
                table.Rows.Add(values);
            }
            return table;
        }

        /// <summary>
        /// What the right-hand pane shows: the rows of the grid on screen, else the properties in the list view, headed as the list heads them.
        /// </summary>
        internal DataTable PaneTable()
        {
            // The first visible grid wins, checked in this order: query pane, data pane, view
            // grid. Only when none is visible are the properties from the list used.
            if (queryPane != null && queryPane.Visible)
                return GridTable(queryPane.grid);
            if (dataPane != null && dataPane.Visible)
                return GridTable(dataPane.grid);
            if (viewDataGrid != null && viewDataGrid.Visible)
                return GridTable(viewDataGrid);
            DataTable table = CreateStandartPropertyTable();
            // For columns, the two standard columns are renamed and five more are added. For
            // tables, the standard columns take the list view's headers.
            if (currentInfo == TypeOfInfo.Columns)
            {
                table.Columns[0].ColumnName = "Name";
                table.Columns[1].ColumnName = "Type";
                foreach (string column in new string[] { "Length", "Allow Null", "Identity", "Caption", "Description" })
                    table.Columns.Add(column);
            }
            else if (currentInfo == TypeOfInfo.Tables)
            {
                table.Columns[0].ColumnName = listViewMain.Columns[0].Text;
                table.Columns[1].ColumnName = listViewMain.Columns[1].Text;
            }
            FillPropertyTable(table, currentInfo);
            // If FillPropertyTable adds no rows, the list view is copied instead. Items with fewer
            // subitems than there are headers leave the remaining cells null.
            if (table.Rows.Count == 0)
            {
                // what FillPropertyTable leaves out is printed as the list shows it
                table = new DataTable();
                foreach (ColumnHeader header in listViewMain.Columns)
                    table.Columns.Add(header.Text);
                foreach (ListViewItem item in listViewMain.Items)
                {
                    object[] values = new object[table.Columns.Count];
                    for (int i = 0; i < values.Length && i < item.SubItems.Count; i++)
                        values[i] = item.SubItems[i].Text;
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        // Draws the title, the column names and the rows from 'first' on that fit the page; returns the next row to print.
        private int PrintTablePage(PrintPageEventArgs e, string title, DataTable table, int first)
        {
            Rectangle bounds = e.MarginBounds;
            using (Font bold = new Font(Font, FontStyle.Bold))
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                format.Trimming = StringTrimming.EllipsisCharacter;
                // Each column gets an equal share of the margin width: for a 650-wide margin and 5
                // columns, each is 130 wide and its text box is 126. Rows are one font height plus
                // 4 apart.
                float height = Font.GetHeight(e.Graphics) + 4, width = (float)bounds.Width / table.Columns.Count, y = bounds.Top;
                e.Graphics.DrawString(title, bold, Brushes.Black, bounds.Left, y);
                // The title is followed by an empty line, then the header row, then a rule drawn
                // just above the first data row.
                y += 2 * height;
                for (int i = 0; i < table.Columns.Count; i++)
                    e.Graphics.DrawString(table.Columns[i].ColumnName, bold, Brushes.Black, new RectangleF(bounds.Left + i * width, y, width - 4, height), format);
                y += height;
                e.Graphics.DrawLine(Pens.Black, bounds.Left, y - 2, bounds.Right, y - 2);
                int row = first;
                // Rows are drawn while the next row still ends at or above the bottom margin.
                for (; row < table.Rows.Count && y + height <= bounds.Bottom; row++, y += height)
                {
                    for (int i = 0; i < table.Columns.Count; i++)
                        e.Graphics.DrawString(table.Rows[row][i].ToString(), Font, Brushes.Black, new RectangleF(bounds.Left + i * width, y, width - 4, height), format);
                }
                // More pages are requested while rows remain. The returned index is where the next
                // page begins.
                e.HasMorePages = row < table.Rows.Count;
                return row;
            }
        }

        #endregion
    }
}
