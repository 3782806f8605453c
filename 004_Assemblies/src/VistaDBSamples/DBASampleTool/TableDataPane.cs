using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Extra;
using VistaDB.DDA;
using VistaDB.Provider;

namespace DBASampleTool
{
    /// <summary>
    /// A table's rows in an editable grid (the current row's BLOB in a MyPictureBox) and the table's data-window settings:
    /// filter, order by an index, a scope of key values on it, a full-text pattern on a column, find, current row and tab.
    /// </summary>
    internal class TableDataPane : UserControl
    {
        private readonly MainForm owner;
        internal readonly TabControl tabs = new TabControl();
        internal readonly DataGridView grid = new DataGridView();
        internal readonly MyPictureBox picture = new MyPictureBox();
        private readonly SplitContainer split = new SplitContainer();
        private readonly TabPage settingsPage = new TabPage("Settings");
        internal readonly CheckBox filterCheck, scopeCheck, ftsCheck;
        internal readonly TextBox filterBox, lowBox, highBox, patternBox, findBox;
        internal readonly ComboBox indexBox, ftsFieldBox;
        internal readonly Button applyButton, findButton;
        internal readonly ToolStripButton newRowButton, deleteRowButton;
        private TableConfigInfo info;
        private VistaDBDataAdapter adapter;
        internal DataTable table;
        internal string tableName;
        private bool loading;

        public TableDataPane(MainForm owner)
        {
            this.owner = owner;
            Name = "TableDataPane";
            grid.Dock = DockStyle.Fill;
            grid.CurrentCellChanged += new EventHandler(grid_CurrentCellChanged);
            split.Dock = DockStyle.Fill;
            split.Orientation = Orientation.Horizontal;
            split.FixedPanel = FixedPanel.Panel2;
            picture.MinimumSize = new System.Drawing.Size(220, 22);
            split.Panel1.Controls.Add(grid);
            split.Panel2.AutoScroll = true;
            split.Panel2.Controls.Add(picture);
            TabPage dataPage = new TabPage("Data");
            // rows are added through the currency manager: Mono's grid fails to add them through its new-row line
            ToolStrip rowTools = new ToolStrip();
            newRowButton = (ToolStripButton)rowTools.Items.Add("New row", null, new EventHandler(newRowButton_Click));
            deleteRowButton = (ToolStripButton)rowTools.Items.Add("Delete row", null, new EventHandler(deleteRowButton_Click));
            dataPage.Controls.AddRange(new Control[] { split, rowTools });

            filterCheck = (CheckBox)Add(new CheckBox(), "Filter:", 10, 10, 90);
            filterBox = (TextBox)Add(new TextBox(), "", 100, 10, 400);
            Add(new Label(), "Order by index:", 10, 40, 90);
            indexBox = new ComboBox();
            indexBox.DropDownStyle = ComboBoxStyle.DropDownList;
            Add(indexBox, "", 100, 40, 200);
            scopeCheck = (CheckBox)Add(new CheckBox(), "Scope:", 10, 70, 90);
            lowBox = (TextBox)Add(new TextBox(), "", 100, 70, 150);
            Add(new Label(), "to:", 260, 70, 30);
            highBox = (TextBox)Add(new TextBox(), "", 290, 70, 150);
            ftsCheck = (CheckBox)Add(new CheckBox(), "Full text in:", 10, 100, 90);
            ftsFieldBox = new ComboBox();
            ftsFieldBox.DropDownStyle = ComboBoxStyle.DropDownList;
            Add(ftsFieldBox, "", 100, 100, 150);
            Add(new Label(), "words:", 260, 100, 50);
            patternBox = (TextBox)Add(new TextBox(), "", 310, 100, 190);
            applyButton = (Button)Add(new Button(), "Apply", 100, 130, 80);
            applyButton.Click += new EventHandler(applyButton_Click);
            Add(new Label(), "Find:", 10, 170, 90);
            findBox = (TextBox)Add(new TextBox(), "", 100, 170, 310);
            findButton = (Button)Add(new Button(), "Find next", 420, 168, 80);
            findButton.Click += new EventHandler(findButton_Click);

            tabs.TabPages.AddRange(new TabPage[] { dataPage, settingsPage });
            tabs.Dock = DockStyle.Fill;
            tabs.SelectedIndexChanged += new EventHandler(tabs_SelectedIndexChanged);
            Controls.Add(tabs);
            VisibleChanged += new EventHandler(TableDataPane_VisibleChanged);
        }

        /// <summary>
        /// Both calls return early while Open is loading, so the half-set controls are neither
        /// shown nor stored.
        /// </summary>
        private void grid_CurrentCellChanged(object sender, EventArgs e)
        {
            ShowBlob();
            Store();
        }

        private void newRowButton_Click(object sender, EventArgs e)
        {
            BindingContext[table].AddNew();
            grid.Focus();
        }

        private void deleteRowButton_Click(object sender, EventArgs e)
        {
            // RemoveAt needs a valid Position, and an empty list has none.
            if (BindingContext[table].Count > 0)
                BindingContext[table].RemoveAt(BindingContext[table].Position);
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            Apply();
        }

        private void findButton_Click(object sender, EventArgs e)
        {
            Find();
        }

        private void tabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            Store();
        }

        private void TableDataPane_VisibleChanged(object sender, EventArgs e)
        {
            // Pending edits are saved when the pane is hidden, before another pane takes over.
            if (!Visible)
                Flush();
        }

        private Control Add(Control control, string text, int x, int y, int width)
        {
            control.Text = text;
            control.SetBounds(x, y, width, 22);
            settingsPage.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Shows a table's rows with the settings the database configuration keeps for it.
        /// </summary>
        internal void Open(string name)
        {
            // The previous table's edits are saved through its own adapter before the new table
            // replaces it.
            Flush();
            IVistaDBTableSchema schema = owner.database.TableSchema(name);
            // Store and ShowBlob do nothing until loading is cleared, so the tab and cell changes
            // below can't overwrite info with half-set values.
            loading = true;
            tableName = name;
            info = owner.Configuration[name].GetValueOrDefault();
            indexBox.Items.Clear();
            // The empty entry means no index, so Fill orders by rowid.
            indexBox.Items.Add("");
            foreach (IVistaDBIndexInformation index in schema.Indexes.Values)
                indexBox.Items.Add(index.Name);
            ftsFieldBox.Items.Clear();
            foreach (IVistaDBColumnAttributes column in schema)
                ftsFieldBox.Items.Add(column.Name);
            filterCheck.Checked = info.IsFilter;
            filterBox.Text = info.Filter;
            // A stored index name the schema no longer has selects the empty entry.
            IVistaDBIndexInformation chosenIndex = schema.Indexes[info.IndexName == null ? "" : info.IndexName];
            indexBox.SelectedItem = chosenIndex == null ? "" : chosenIndex.Name;
            scopeCheck.Checked = info.IsScope;
            lowBox.Text = info.ScopeLow;
            highBox.Text = info.ScopeHigh;
            ftsCheck.Checked = info.IsFts;
            IVistaDBColumnAttributes ftsColumn = schema[info.FtsField == null ? "" : info.FtsField];
            // With no column selected, Fill skips the full-text words even if ftsCheck is set.
            ftsFieldBox.SelectedItem = ftsColumn == null ? null : ftsColumn.Name;
            patternBox.Text = info.FtsPattern;
            findBox.Text = info.FindExpression;
            grid.ReadOnly = owner.ReadOnly;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = newRowButton.Enabled = deleteRowButton.Enabled = !owner.ReadOnly;
            Fill(schema);
            // Row 0 is current anyway; a RecNo past the last row, as after rows were deleted, is
            // ignored.
            if (info.RecNo > 0 && info.RecNo < grid.Rows.Count)
                grid.CurrentCell = FirstVisibleCell(grid.Rows[info.RecNo]);
            // A stored tab is clamped to the existing tabs, e.g. 5 becomes 1 with two tabs.
            tabs.SelectedIndex = Math.Min(Math.Max(info.SelectedTab, 0), tabs.TabCount - 1);
            loading = false;
            // The earlier calls returned while loading, so the current row's BLOB is shown here.
            ShowBlob();
        }

        // SELECT of the table's rows under the filter, scope and full-text settings, in the order of the chosen index
        private void Fill(IVistaDBTableSchema schema)
        {
            // Each Fill opens its own connection; the next Fill disposes it with the adapter.
            VistaDBCommand cmd = new VistaDBCommand(null, new VistaDBConnection(owner.database));
            List<string> where = new List<string>();
            if (filterCheck.Checked && !string.IsNullOrWhiteSpace(filterBox.Text))
                where.Add("(" + filterBox.Text + ")");
            IVistaDBIndexInformation index = schema.Indexes[indexBox.SelectedItem == null ? "" : (string)indexBox.SelectedItem];
            List<string> keys = new List<string>();
            List<string> order = new List<string>();
            if (index != null)
                foreach (IVistaDBKeyColumn key in index.KeyStructure)
                {
                    keys.Add("[" + schema[key.RowIndex].Name + "]");
                    // RowIndex is the key column's ordinal in the schema.
                    order.Add(keys[keys.Count - 1] + (key.Descending ? " DESC" : ""));
                }
            // A scope needs the index's key columns and is ignored without an index.
            if (scopeCheck.Checked && keys.Count > 0)
            {
                Scope(cmd, where, keys, ">=", lowBox.Text);
                Scope(cmd, where, keys, "<=", highBox.Text);
            }
            if (ftsCheck.Checked && ftsFieldBox.SelectedItem != null)
            {
                // A null separator splits on white space, so each word must appear, in any order.
                foreach (string word in patternBox.Text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    where.Add("[" + ftsFieldBox.SelectedItem + "] LIKE @w" + where.Count);
                    cmd.Parameters.AddWithValue("@w" + (where.Count - 1), "%" + word.Replace('*', '%').Replace('?', '_') + "%");
                }
            }
            cmd.CommandText = "SELECT * FROM [" + schema.Name + "]" + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "")
                + " ORDER BY " + (index == null ? "rowid" : string.Join(", ", order));
            if (adapter != null)
            {
                adapter.SelectCommand.Connection.Dispose();
                adapter.SelectCommand.Dispose();
                adapter.Dispose();
            }
            adapter = new VistaDBDataAdapter(cmd);
            // The builder attaches itself to the adapter and supplies the insert, update and
            // delete commands that Save's Update uses.
            new VistaDBCommandBuilder(adapter);
            table = new DataTable(schema.Name);
            try
            {
                // If the SELECT fails, the empty table is still bound so the grid is cleared.
                adapter.Fill(table);
            }
            catch (VistaDB.Diagnostic.VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Table Data");
            }
            // The handlers are attached after Fill, so loading the rows triggers no save.
            table.RowChanged += new DataRowChangeEventHandler(table_RowChanged);
            table.RowDeleted += new DataRowChangeEventHandler(table_RowDeleted);
            grid.DataSource = table;
            split.Panel2Collapsed = BlobColumn() == null;
            // Leaves about 160 pixels for the picture, never less than Panel1's minimum.
            split.SplitterDistance = Math.Max(split.Panel1MinSize, split.Height - 160);
        }

        private void table_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (e.Action == DataRowAction.Add || e.Action == DataRowAction.Change)
                BeginInvoke(new Action(Save));
        }

        private void table_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            BeginInvoke(new Action(Save));
        }

        private DataColumn BlobColumn()
        {
            foreach (DataColumn column in table.Columns)
                if (column.DataType == typeof(byte[]))
                    return column;
            return null;
        }

        /// <summary>
        /// Throws when every column is hidden; a current cell must be a visible one.
        /// </summary>
        private static DataGridViewCell FirstVisibleCell(DataGridViewRow row)
        {
            foreach (DataGridViewCell cell in row.Cells)
                if (cell.Visible)
                    return cell;
            throw new InvalidOperationException("The row has no visible cell.");
        }

        // key values "a; b" on the first key columns of the index: (k1, k2) >= (a, b)
        private static void Scope(VistaDBCommand cmd, List<string> where, List<string> keys, string op, string text)
        {
            string[] values = (text == null ? "" : text).Split(';');
            // Values beyond the index's key count are dropped, e.g. "1;2;3" on two keys compares
            // (k1, k2) with (1, 2).
            if (values.Length > keys.Count)
                Array.Resize(ref values, keys.Count);
            bool empty = true;
            string[] names = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Trim();
                empty = empty && values[i].Length == 0;
                // Names carry where.Count, so the high bound's names differ from the low bound's
                // once that adds a condition.
                names[i] = "@s" + where.Count + "_" + i;
            }
            // An all-blank bound adds no condition, leaving that side open.
            if (empty)
                return;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue(names[i], values[i]);
            where.Add("(" + string.Join(", ", keys.GetRange(0, values.Length)) + ") " + op + " (" + string.Join(", ", names) + ")");
        }

        private void Apply()
        {
            Store();
            Open(tableName);
        }

        /// <summary>
        /// Makes the next row that meets the find expression (DataColumn expression syntax) the current row.
        /// </summary>
        private void Find()
        {
            try
            {
                HashSet<DataRow> found = new HashSet<DataRow>(table.Select(findBox.Text));
                int start = grid.CurrentRow == null ? -1 : grid.CurrentRow.Index;
                // the first row after the current one that meets it, else the first one
                DataGridViewRow row = null;
                foreach (DataGridViewRow r in grid.Rows)
                {
                    DataRowView view = r.DataBoundItem as DataRowView;
                    // The first match is kept until a match after the current row appears, e.g.
                    // current 3 with matches 1, 5, 7 picks 5; matches 1 and 2 only pick 1.
                    if (view != null && found.Contains(view.Row) && (row == null || (r.Index > start && row.Index <= start)))
                        row = r;
                }
                if (row == null)
                {
                    MessageBox.Show(this, "No row meets " + findBox.Text, MainForm.WindowTitle);
                    return;
                }
                // The Data tab is shown so the found row is seen.
                tabs.SelectedIndex = 0;
                grid.CurrentCell = FirstVisibleCell(row);
            }
            catch (EvaluateException ex)
            {
                VistaDBErrorBox.Show(ex, "Find");
            }
            catch (SyntaxErrorException ex)
            {
                VistaDBErrorBox.Show(ex, "Find");
            }
            // Reached after a found row or a caught error, but not after the no-match message.
            Store();
        }

        private void ShowBlob()
        {
            // A collapsed picture panel means the table has no byte[] column.
            if (loading || split.Panel2Collapsed || grid.CurrentRow == null)
                return;
            // the current cell's BLOB column, else the first one
            DataColumn column = grid.CurrentCell == null ? null : table.Columns[grid.Columns[grid.CurrentCell.ColumnIndex].DataPropertyName];
            if (column == null || column.DataType != typeof(byte[]))
                column = BlobColumn();
            DataRowView view = grid.CurrentRow.DataBoundItem as DataRowView;
            picture.ImageFromByteArray = view == null ? null : view.Row[column];
        }

        /// <summary>
        /// Keeps the pane's settings in the database configuration; the fields the pane has no use for stay as loaded.
        /// </summary>
        internal void Store()
        {
            // Nothing is stored before the first Open or while Open fills the controls.
            if (loading || tableName == null)
                return;
            info.IsFilter = filterCheck.Checked;
            info.Filter = filterBox.Text;
            info.IndexName = (string)indexBox.SelectedItem;
            info.IsScope = scopeCheck.Checked;
            info.ScopeLow = lowBox.Text;
            info.ScopeHigh = highBox.Text;
            info.IsFts = ftsCheck.Checked;
            info.FtsField = (string)ftsFieldBox.SelectedItem;
            info.FtsPattern = patternBox.Text;
            info.FindExpression = findBox.Text;
            // RecNo is the grid row index in the current order, not a record number.
            info.RecNo = grid.CurrentRow == null ? 0 : grid.CurrentRow.Index;
            info.SelectedTab = tabs.SelectedIndex;
            // The whole info value is written back, so fields this pane doesn't set keep their
            // loaded values.
            owner.Configuration[tableName] = info;
        }

        /// <summary>
        /// Ends the grid's edit of the current row (drops an untouched new row) and saves the changes.
        /// </summary>
        internal void Flush()
        {
            if (table == null)
                return;
            // Commits the edited cell's value to its row before the row edit is ended.
            grid.EndEdit();
            CurrencyManager rows = (CurrencyManager)BindingContext[table];
            DataRowView row = rows.Count > 0 ? rows.Current as DataRowView : null;
            // A new row whose fields are all DBNull counts as untouched and is cancelled rather
            // than inserted as an empty record.
            bool untouched = row != null && row.IsNew;
            if (untouched)
                foreach (object value in row.Row.ItemArray)
                    untouched = untouched && value is DBNull;
            if (untouched)
                rows.CancelCurrentEdit();
            else
                rows.EndCurrentEdit();
            Save();
        }

        /// <summary>
        /// Saves the grid's inserts, edits and deletes to the table; a change the engine refuses is undone in the grid.
        /// </summary>
        private void Save()
        {
            if (table == null || adapter.SelectCommand.Connection.State != ConnectionState.Open || table.GetChanges() == null)
                return;
            // Checked before Update, since Update accepts the changes and no row stays Added
            // afterwards.
            bool added = table.GetChanges(DataRowState.Added) != null;
            try
            {
                adapter.Update(table);
            }
            catch (VistaDB.Diagnostic.VistaDBException ex)
            {
                // RejectChanges undoes every pending change in the table, not only the refused
                // one.
                table.RejectChanges();
                VistaDBErrorBox.Show(ex, "Save Data");
            }
            catch (DBConcurrencyException ex)
            {
                table.RejectChanges();
                VistaDBErrorBox.Show(ex, "Save Data");
            }
            if (added)
                ((CurrencyManager)BindingContext[table]).Refresh();
        }
    }
}
