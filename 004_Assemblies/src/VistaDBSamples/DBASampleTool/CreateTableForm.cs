/*
 * Table designer bound to a DataTable that holds one row per table column. The constructor defines
 * the DataTable's columns with defaults, adds grid columns for the ones shown and loads a row for
 * each column of the given schema. It then accepts changes, so loaded rows are Unchanged and rows
 * added later are Added; in alter mode that state decides which names can be edited. Apply copies
 * the rows and has MainForm.ConvertToTblStructure build the schema. In alter mode it then re-adds
 * indexes, constraints and foreign keys the grid does not show, and finally calls the alter or
 * create delegate. ColumnEditForm reuses the designer in alter mode, showing one row.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Extra;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Diagnostic;

namespace DBASampleTool
{
    /// <summary>
    /// Table designer: name, description and a grid of the columns, which MainForm.ConvertToTblStructure turns into the schema.
    /// </summary>
    public class CreateTableForm : ChildForm
    {
        internal readonly TextBox nameTextBox = new TextBox(), descriptionTextBox = new TextBox();
        internal readonly DataGridView grid = new DataGridView();
        internal readonly DataTable columns = new DataTable("Columns");
        internal readonly Button newColumnButton = new Button();
        private readonly MainForm mainForm;
        private readonly IVistaDBTableSchema tableSchema;
        private readonly CreateTableDelegate createTable;
        private readonly AlterTableDelegate alterTable;
        /// <summary>
        /// copy is read from MainForm.CopySchemaFlag when the form is built, and Apply writes it
        /// back.
        /// </summary>
        private readonly bool alter, copy;

        public CreateTableForm(CreateTableDelegate createTable, AlterTableDelegate alterTable, CloseChildFormDelegate closeForm,
            IVistaDBDatabase database, IVistaDBTableSchema tableSchema, bool isDbEncrypted, bool alter)
            : base("CreateTableForm", closeForm, 760, 420)
        {
            this.createTable = createTable;
            this.alterTable = alterTable;
            this.tableSchema = tableSchema;
            this.alter = alter;
            // createTable must be bound to a MainForm instance, because its Target is cast to
            // MainForm here.
            mainForm = (MainForm)createTable.Target;
            copy = mainForm.CopySchemaFlag;
            AddRow(0, "Table name:", nameTextBox, 300);
            AddRow(1, "Description:", descriptionTextBox, 635);
            nameTextBox.Text = tableSchema.Name;
            descriptionTextBox.Text = tableSchema.Description;

            // names, types and values are parallel arrays of 19 entries matched by index, so a new
            // designer column needs an entry in all three.
            string[] names = new string[] { "Column Name", "Column Type", "Width", "AllowNull", "Primary", "Identity", "IdentStartFrom",
                "IdentIncrement", "Default Value", "UseDefaultInUpdates", "Caption", "Description", "ReadOnly", "Packed", "Indexed",
                "IndexUnique", "Encrypted", "IndexDescending", "Encoding" };
            Type[] types = new Type[] { typeof(string), typeof(VistaDBType), typeof(int), typeof(bool), typeof(bool), typeof(bool), typeof(string),
                typeof(string), typeof(string), typeof(bool), typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(bool),
                typeof(bool), typeof(bool), typeof(bool), typeof(Encoding) };
            object[] values = new object[] { null, VistaDBType.NVarChar, 50, true, false, false, "1",
                "1", null, false, null, null, false, false, false, false, false, false, null };
            for (int k = 0; k < names.Length; k++)
            {
                string name = names[k];
                Type type = types[k];
                // A null default is stored as DBNull.Value, the DataTable's own null.
                columns.Columns.Add(name, type).DefaultValue = values[k] == null ? DBNull.Value : values[k];
                DataGridViewColumn column = null;
                if (type == typeof(bool))
                    column = new DataGridViewCheckBoxColumn();
                else if (type == typeof(string) || type == typeof(int))
                    column = new DataGridViewTextBoxColumn();
                else if (type == typeof(VistaDBType))
                {
                    DataGridViewComboBoxColumn combo = new DataGridViewComboBoxColumn();
                    combo.DataSource = Enum.GetValues(type);
                    combo.ValueType = type;
                    column = combo;
                }
                // Encoding matches no grid column type and is never shown. IndexDescending is
                // always hidden, and Encrypted is shown only for an encrypted database. These
                // still stay columns of the DataTable, so their values reach
                // ConvertToTblStructure.
                if (column == null || name == "IndexDescending" || (name == "Encrypted" && !isDbEncrypted))
                    continue;
                column.Name = column.DataPropertyName = column.HeaderText = name;
                // A cleared cell is stored as an empty string for string columns and as DBNull for
                // the others.
                column.DefaultCellStyle.DataSourceNullValue = type == typeof(string) ? string.Empty : DBNull.Value;
                grid.Columns.Add(column);
            }

            // The first index with Primary set is taken as the primary key.
            IVistaDBIndexInformation pk = null;
            foreach (IVistaDBIndexInformation i in tableSchema.Indexes.Values)
            {
                if (i.Primary)
                {
                    pk = i;
                    break;
                }
            }
            for (int n = 0; n < tableSchema.ColumnCount; n++)
            {
                IVistaDBColumnAttributes c = tableSchema[n];
                IVistaDBIdentityInformation id = tableSchema.Identities[c.Name];
                IVistaDBDefaultValueInformation d = tableSchema.DefaultValues[c.Name];
                // Indexes are looked up by the column's name, so only an index named exactly after
                // the column counts as that column's index.
                IVistaDBIndexInformation ix = tableSchema.Indexes[c.Name];
                bool indexed = ix != null && !ix.Primary && !ix.FKConstraint;
                bool primary = false;
                if (pk != null)
                {
                    // A column is primary when one of the key's columns has RowIndex equal to its
                    // position n.
                    foreach (IVistaDBKeyColumn k in pk.KeyStructure)
                    {
                        if (k.RowIndex == n)
                        {
                            primary = true;
                            break;
                        }
                    }
                }
                // Without an identity, or with a null seed or step, the seed and step cells show
                // "1". CodePage 0 or less gives a null Encoding, and IndexDescending is always
                // loaded as false.
                columns.Rows.Add(c.Name, c.Type, c.MaxLength, c.AllowNull, primary, id != null,
                    id == null || id.SeedValue == null ? "1" : id.SeedValue, id == null || id.StepExpression == null ? "1" : id.StepExpression,
                    d == null ? null : d.Expression, d != null && d.UseInUpdate, c.Caption, c.Description, c.ReadOnly,
                    c.Packed, indexed, indexed && ix.Unique, c.Encrypted, false, c.CodePage > 0 ? Encoding.GetEncoding(c.CodePage) : null);
            }
            // Marks every loaded row Unchanged. grid_CellBeginEdit and ColumnEditForm's row state
            // filter depend on that.
            columns.AcceptChanges();

            // With automatic columns off, the grid shows only the columns added above.
            grid.AutoGenerateColumns = false;
            grid.AllowUserToAddRows = false;
            grid.DataSource = columns;
            grid.SetBounds(10, 70, 740, 305);
            grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // an existing column keeps its name (its rows go with it); a copy or a new column may take any name
            grid.CellBeginEdit += new DataGridViewCellCancelEventHandler(grid_CellBeginEdit);
            Controls.Add(grid);
            newColumnButton.Text = "New column";
            newColumnButton.SetBounds(10, 385, 90, 25);
            newColumnButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            newColumnButton.Click += new EventHandler(newColumnButton_Click);
            Controls.Add(newColumnButton);
        }

        private void grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            DataRowView row = null;
            // The name cell is locked only in alter mode without copy, and only for a row whose
            // state is Unchanged or Modified. A loaded row whose other cells were edited is
            // Modified and stays locked, while rows from New column are Added and editable.
            if (e.ColumnIndex == 0 && alter && !copy)
                row = grid.Rows[e.RowIndex].DataBoundItem as DataRowView;
            e.Cancel = row != null && (row.Row.RowState & (DataRowState.Unchanged | DataRowState.Modified)) != 0;
        }

        // a column is added as a row of the table, with the defaults of its columns: Mono's grid loses what is typed into its new-row line
        private void newColumnButton_Click(object sender, EventArgs e)
        {
            grid.EndEdit();
            // Rows.Add() with no values takes the column defaults: NVarChar, width 50, nulls
            // allowed, seed and step "1". The loop looks for the grid row bound to that DataRow
            // instead of assuming its position.
            DataRow added = columns.Rows.Add();
            foreach (DataGridViewRow row in grid.Rows)
            {
                DataRowView view = row.DataBoundItem as DataRowView;
                if (view != null && view.Row == added)
                    grid.CurrentCell = row.Cells[0];
            }
            grid.Focus();
        }

        public void SelectColumn(string columnName)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                // If several rows match, the last one becomes current. If none matches, the
                // current cell is unchanged.
                if (columnName.Equals(row.Cells[0].Value))
                    grid.CurrentCell = row.Cells[0];
            }
        }

        protected override bool Apply()
        {
            // Commits the pending cell edit and the current row edit into the DataTable before it
            // is copied.
            grid.EndEdit();
            BindingContext[columns].EndCurrentEdit();
            // Works on a copy, so deleting rows does not touch the grid, and a failed Apply leaves
            // the designer as it was.
            DataTable table = columns.Copy();
            foreach (DataRow row in table.Select("ISNULL([Column Name], '') = ''"))
                row.Delete(); // the grid's new row, left empty
            // Accepting removes the deleted rows, so only named columns reach
            // ConvertToTblStructure.
            table.AcceptChanges();
            DataRow[] primaryRows = table.Select("Primary = true");
            string[] keys = new string[primaryRows.Length];
            for (int n = 0; n < primaryRows.Length; n++)
                keys[n] = (string)primaryRows[n]["Column Name"];
            // Primary key names are joined with "; ". For example, primary rows Id and Code give
            // "Id; Code". A null schema keeps the form open.
            IVistaDBTableSchema schema = mainForm.ConvertToTblStructure(table, tableSchema.Name, string.Join("; ", keys));
            if (schema == null)
                return false;
            schema.Description = descriptionTextBox.Text;
            if (alter)
            {
                // what the grid does not show stays: other indexes, constraints and, unless copying (foreign key names are the database's), foreign keys
                try
                {
                    foreach (IVistaDBIndexInformation i in tableSchema.Indexes.Values)
                    {
                        // Primary, foreign key and column-named indexes are skipped; the last of
                        // these come from the grid's Indexed and IndexUnique cells. The others are
                        // re-added as full-text indexes or as ascending regular indexes.
                        if (i.Primary || i.FKConstraint || tableSchema[i.Name] != null)
                            continue;
                        if (i.FullTextSearch)
                            schema.DefineFullTextIndex(i.Name, i.KeyExpression);
                        else
                            schema.DefineIndex(i.Name, i.KeyExpression, false, i.Unique);
                    }
                    // Every constraint of the old schema is copied unchanged.
                    foreach (IVistaDBConstraintInformation c in tableSchema.Constraints.Values)
                        schema.DefineConstraint(c.Name, c.Expression, c.Description, c.AffectsInsertion, c.AffectsUpdate, c.AffectsDelete);
                    if (!copy)
                    {
                        foreach (IVistaDBRelationshipInformation r in tableSchema.ForeignKeys.Values)
                            schema.DefineForeignKey(r.Name, r.ForeignKey, r.PrimaryTable, r.UpdateIntegrity, r.DeleteIntegrity, r.Description);
                    }
                }
                catch (VistaDBException ex)
                {
                    // A VistaDBException from any definition is shown, and the form stays open.
                    VistaDBErrorBox.Show(ex, Text);
                    return false;
                }
            }
            mainForm.CopySchemaFlag = copy;
            // The name box text goes to the delegate, separately from the schema built under the
            // old table name.
            return alter ? alterTable(schema, nameTextBox.Text) : createTable(schema, nameTextBox.Text);
        }
    }

    /// <summary>
    /// Adds a column to a table (columnName null) or alters one: the table designer showing that column only.
    /// </summary>
    public class ColumnEditForm : CreateTableForm
    {
        /// <summary>
        /// Always opened in alter mode. With a null columnName, a row named "NewColumn" plus the
        /// column count plus one is added; for example, a table of 3 columns gives "NewColumn4".
        /// </summary>
        public ColumnEditForm(MainForm mainForm, IVistaDBTableSchema tableSchema, string columnName)
            : base(mainForm.CreateTable, mainForm.AlterTable, mainForm.CloseChildForm, mainForm.database, tableSchema, mainForm.IsDbEncrypted, true)
        {
            Name = "ColumnEditForm";
            if (columnName == null)
                columns.Rows.Add()["Column Name"] = "NewColumn" + (tableSchema.ColumnCount + 1);
            else
                columns.DefaultView.RowFilter = "[Column Name] = '" + columnName.Replace("'", "''") + "'";
            // Only the Added row is shown for a new column, and only the matching current row for
            // an existing one. The rows that are filtered out remain in the DataTable, so Apply
            // still sends every column.
            columns.DefaultView.RowStateFilter = columnName == null ? DataViewRowState.Added : DataViewRowState.CurrentRows;
            newColumnButton.Visible = false;
            // The New column button is hidden, and the name and description boxes cannot be
            // changed from this form.
            nameTextBox.Enabled = descriptionTextBox.Enabled = false;
        }
    }
}
