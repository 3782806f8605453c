using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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
            grid.CurrentCellChanged += (sender, e) => { ShowBlob(); Store(); };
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
            newRowButton = (ToolStripButton)rowTools.Items.Add("New row", null, (sender, e) => { BindingContext[table].AddNew(); grid.Focus(); });
            deleteRowButton = (ToolStripButton)rowTools.Items.Add("Delete row", null, (sender, e) =>
            {
                if (BindingContext[table].Count > 0)
                    BindingContext[table].RemoveAt(BindingContext[table].Position);
            });
            dataPage.Controls.AddRange(new Control[] { split, rowTools });

            filterCheck = Add(new CheckBox(), "Filter:", 10, 10, 90);
            filterBox = Add(new TextBox(), "", 100, 10, 400);
            Add(new Label(), "Order by index:", 10, 40, 90);
            indexBox = Add(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "", 100, 40, 200);
            scopeCheck = Add(new CheckBox(), "Scope:", 10, 70, 90);
            lowBox = Add(new TextBox(), "", 100, 70, 150);
            Add(new Label(), "to:", 260, 70, 30);
            highBox = Add(new TextBox(), "", 290, 70, 150);
            ftsCheck = Add(new CheckBox(), "Full text in:", 10, 100, 90);
            ftsFieldBox = Add(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "", 100, 100, 150);
            Add(new Label(), "words:", 260, 100, 50);
            patternBox = Add(new TextBox(), "", 310, 100, 190);
            applyButton = Add(new Button(), "Apply", 100, 130, 80);
            applyButton.Click += (sender, e) => Apply();
            Add(new Label(), "Find:", 10, 170, 90);
            findBox = Add(new TextBox(), "", 100, 170, 310);
            findButton = Add(new Button(), "Find next", 420, 168, 80);
            findButton.Click += (sender, e) => Find();

            tabs.TabPages.AddRange(new[] { dataPage, settingsPage });
            tabs.Dock = DockStyle.Fill;
            tabs.SelectedIndexChanged += (sender, e) => Store();
            Controls.Add(tabs);
            VisibleChanged += (sender, e) => { if (!Visible) Flush(); };
        }

        private T Add<T>(T control, string text, int x, int y, int width) where T : Control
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
            Flush();
            IVistaDBTableSchema schema = owner.database.TableSchema(name);
            loading = true;
            tableName = name;
            info = owner.Configuration[name] ?? new TableConfigInfo();
            indexBox.Items.Clear();
            indexBox.Items.Add("");
            indexBox.Items.AddRange(schema.Indexes.Values.Select(i => (object)i.Name).ToArray());
            ftsFieldBox.Items.Clear();
            ftsFieldBox.Items.AddRange(schema.Select(c => (object)c.Name).ToArray());
            filterCheck.Checked = info.IsFilter;
            filterBox.Text = info.Filter;
            indexBox.SelectedItem = schema.Indexes[info.IndexName ?? ""]?.Name ?? "";
            scopeCheck.Checked = info.IsScope;
            lowBox.Text = info.ScopeLow;
            highBox.Text = info.ScopeHigh;
            ftsCheck.Checked = info.IsFts;
            ftsFieldBox.SelectedItem = schema[info.FtsField ?? ""]?.Name;
            patternBox.Text = info.FtsPattern;
            findBox.Text = info.FindExpression;
            grid.ReadOnly = owner.ReadOnly;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = newRowButton.Enabled = deleteRowButton.Enabled = !owner.ReadOnly;
            Fill(schema);
            if (info.RecNo > 0 && info.RecNo < grid.Rows.Count)
                grid.CurrentCell = grid.Rows[info.RecNo].Cells.Cast<DataGridViewCell>().First(c => c.Visible);
            tabs.SelectedIndex = Math.Min(Math.Max(info.SelectedTab, 0), tabs.TabCount - 1);
            loading = false;
            ShowBlob();
        }

        // SELECT of the table's rows under the filter, scope and full-text settings, in the order of the chosen index
        private void Fill(IVistaDBTableSchema schema)
        {
            VistaDBCommand cmd = new VistaDBCommand(null, new VistaDBConnection(owner.database));
            List<string> where = new List<string>();
            if (filterCheck.Checked && !string.IsNullOrWhiteSpace(filterBox.Text))
                where.Add("(" + filterBox.Text + ")");
            IVistaDBIndexInformation index = schema.Indexes[(string)indexBox.SelectedItem ?? ""];
            List<string> keys = index == null ? new List<string>() : index.KeyStructure.Select(k => "[" + schema[k.RowIndex].Name + "]").ToList();
            if (scopeCheck.Checked && keys.Count > 0)
            {
                Scope(cmd, where, keys, ">=", lowBox.Text);
                Scope(cmd, where, keys, "<=", highBox.Text);
            }
            if (ftsCheck.Checked && ftsFieldBox.SelectedItem != null)
            {
                foreach (string word in patternBox.Text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    where.Add("[" + ftsFieldBox.SelectedItem + "] LIKE @w" + where.Count);
                    cmd.Parameters.AddWithValue("@w" + (where.Count - 1), "%" + word.Replace('*', '%').Replace('?', '_') + "%");
                }
            }
            cmd.CommandText = "SELECT * FROM [" + schema.Name + "]" + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "")
                + " ORDER BY " + (index == null ? "rowid" : string.Join(", ", index.KeyStructure.Select((k, i) => keys[i] + (k.Descending ? " DESC" : ""))));
            adapter = new VistaDBDataAdapter(cmd);
            new VistaDBCommandBuilder(adapter);
            table = new DataTable(schema.Name);
            try
            {
                adapter.Fill(table);
            }
            catch (VistaDB.Diagnostic.VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Table Data");
            }
            table.RowChanged += (sender, e) => { if (e.Action == DataRowAction.Add || e.Action == DataRowAction.Change) BeginInvoke((Action)Save); };
            table.RowDeleted += (sender, e) => BeginInvoke((Action)Save);
            grid.DataSource = table;
            split.Panel2Collapsed = !table.Columns.Cast<DataColumn>().Any(c => c.DataType == typeof(byte[]));
            split.SplitterDistance = Math.Max(split.Panel1MinSize, split.Height - 160);
        }

        // key values "a; b" on the first key columns of the index: (k1, k2) >= (a, b)
        private static void Scope(VistaDBCommand cmd, List<string> where, List<string> keys, string op, string text)
        {
            string[] values = (text ?? "").Split(';').Select(v => v.Trim()).Take(keys.Count).ToArray();
            if (values.All(v => v.Length == 0))
                return;
            string names = string.Join(", ", values.Select((v, i) => "@s" + where.Count + "_" + i));
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@s" + where.Count + "_" + i, values[i]);
            where.Add("(" + string.Join(", ", keys.Take(values.Length)) + ") " + op + " (" + names + ")");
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
                DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Where(r => r.DataBoundItem is DataRowView v && found.Contains(v.Row))
                    .OrderBy(r => r.Index <= start).FirstOrDefault();
                if (row == null)
                {
                    MessageBox.Show(this, "No row meets " + findBox.Text, MainForm.WindowTitle);
                    return;
                }
                tabs.SelectedIndex = 0;
                grid.CurrentCell = row.Cells.Cast<DataGridViewCell>().First(c => c.Visible);
            }
            catch (Exception ex) when (ex is EvaluateException || ex is SyntaxErrorException)
            {
                VistaDBErrorBox.Show(ex, "Find");
            }
            Store();
        }

        private void ShowBlob()
        {
            if (loading || split.Panel2Collapsed || grid.CurrentRow == null)
                return;
            // the current cell's BLOB column, else the first one
            DataColumn column = grid.CurrentCell == null ? null : table.Columns[grid.Columns[grid.CurrentCell.ColumnIndex].DataPropertyName];
            if (column == null || column.DataType != typeof(byte[]))
                column = table.Columns.Cast<DataColumn>().First(c => c.DataType == typeof(byte[]));
            picture.ImageFromByteArray = grid.CurrentRow.DataBoundItem is DataRowView view ? view.Row[column] : null;
        }

        /// <summary>
        /// Keeps the pane's settings in the database configuration; the fields the pane has no use for stay as loaded.
        /// </summary>
        internal void Store()
        {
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
            info.RecNo = grid.CurrentRow == null ? 0 : grid.CurrentRow.Index;
            info.SelectedTab = tabs.SelectedIndex;
            owner.Configuration[tableName] = info;
        }

        /// <summary>
        /// Ends the grid's edit of the current row (drops an untouched new row) and saves the changes.
        /// </summary>
        internal void Flush()
        {
            if (table == null)
                return;
            grid.EndEdit();
            CurrencyManager rows = (CurrencyManager)BindingContext[table];
            if (rows.Count > 0 && rows.Current is DataRowView row && row.IsNew && row.Row.ItemArray.All(value => value is DBNull))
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
            bool added = table.GetChanges(DataRowState.Added) != null;
            try
            {
                adapter.Update(table);
            }
            catch (Exception ex) when (ex is VistaDB.Diagnostic.VistaDBException || ex is DBConcurrencyException)
            {
                table.RejectChanges();
                VistaDBErrorBox.Show(ex, "Save Data");
            }
            if (added)
                ((CurrencyManager)BindingContext[table]).Refresh();
        }
    }
}
