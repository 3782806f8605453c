/*
 * A form used as a pane of MainForm that lists one table's indexes, constraints or foreign keys
 * and adds, modifies or deletes them. InitializeForm must run first: it sets the kind, database
 * and table that every other method uses, then fills the list. Add and Modify open TableObjectForm
 * with Save as its callback; oldName carries the edited object's name from Edit to Save. Save and
 * Delete change a fresh schema, apply it with AlterTable and then call Changed, which tells
 * MainForm and reloads the list when the changed table is the one shown.
 */
using System;
using System.Windows.Forms;
using Extra;
using VistaDB.DDA;
using VistaDB.Diagnostic;

namespace DBASampleTool
{
    /// <summary>
    /// The indexes, constraints or foreign keys of one table, shown in the main window's right-hand pane:
    /// their list, and Add, Modify and Delete (not in a read-only access mode).
    /// </summary>
    public class TableObjectsManagerForm : Form
    {
        /// <summary>
        /// Column titles by kind: 0 for indexes, 1 for constraints, 2 for foreign keys, the same
        /// order LoadList uses; each has six titles to match the six values per row.
        /// </summary>
        private static readonly string[][] headers =
        {
            new string[] { "Name", "Key", "Primary", "Unique", "Full-text", "Foreign key" },
            new string[] { "Name", "Expression", "On insert", "On update", "On delete", "Description" },
            new string[] { "Name", "Key", "Primary table", "On update", "On delete", "Description" }
        };

        private readonly MainForm mainForm;
        internal readonly ListView objectList = new ListView();
        private readonly Label caption = new Label();
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel();
        private TypeOfInfo type;
        private IVistaDBDatabase database;
        private string tableName;
        private bool readOnly;
        /// <summary>
        /// Name of the object open in the editor, or null while adding a new one.
        /// </summary>
        private string oldName;

        public TableObjectsManagerForm(MainForm mainForm)
        {
            this.mainForm = mainForm;
            Name = "TableObjectsManagerForm";
            objectList.Dock = DockStyle.Fill;
            objectList.View = View.Details;
            objectList.FullRowSelect = true;
            objectList.MultiSelect = objectList.HideSelection = false;
            objectList.DoubleClick += new EventHandler(objectList_DoubleClick);
            caption.Dock = DockStyle.Top;
            caption.Padding = new Padding(4);
            caption.Height = 24;
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 34;
            foreach (string text in new string[] { "Add", "Modify", "Delete" })
            {
                Button button = new Button();
                button.Text = text;
                // The button's Name is what Button_Click switches on.
                button.Name = text;
                button.Click += new EventHandler(Button_Click);
                buttons.Controls.Add(button);
            }
            Controls.AddRange(new Control[] { objectList, buttons, caption });
        }

        internal static string KindName(TypeOfInfo type)
        {
            // Any kind other than Indexes or Constraints is named Foreign Key.
            return type == TypeOfInfo.Indexes ? "Index" : type == TypeOfInfo.Constraints ? "Constraint" : "Foreign Key";
        }

        private static string YesNo(bool value)
        {
            return value ? "Yes" : "No";
        }

        private void objectList_DoubleClick(object sender, EventArgs e)
        {
            // In a read-only mode double-clicking opens no editor, just as the buttons are hidden.
            if (!readOnly)
                Modify();
        }

        private void Button_Click(object sender, EventArgs e)
        {
            string name = objectList.SelectedItems.Count > 0 ? objectList.SelectedItems[0].Text : null;
            switch (((Control)sender).Name)
            {
                case "Add": Add(); break;
                case "Modify": Modify(); break;
                // The Delete button falls here; with no row selected it does nothing.
                default:
                    if (name != null)
                        Delete(database, tableName, name, type);
                    break;
            }
        }

        /// <summary>
        /// Lists the objects of one kind (Indexes, Constraints or ForeignKeys) of a table.
        /// </summary>
        public void InitializeForm(TypeOfInfo type, IVistaDBDatabase database, string tableName, bool alter, bool readOnly)
        {
            this.type = type;
            this.database = database;
            this.tableName = tableName;
            this.readOnly = readOnly;
            // Gives "Indexes", "Constraints" or "Foreign Keys of table ..." for the title and
            // caption.
            Text = caption.Text = (type == TypeOfInfo.Indexes ? "Indexes" : KindName(type) + "s") + " of table " + tableName;
            buttons.Visible = !readOnly;
            LoadList();
        }

        private void LoadList()
        {
            // Redrawing is held off while the list is rebuilt; finally ends it even when reading
            // the schema throws.
            objectList.BeginUpdate();
            try
            {
                objectList.Items.Clear();
                // Columns are rebuilt because the kind can change from one InitializeForm call to
                // the next.
                objectList.Columns.Clear();
                foreach (string header in headers[type == TypeOfInfo.Indexes ? 0 : type == TypeOfInfo.Constraints ? 1 : 2])
                    objectList.Columns.Add(header, 110);
                IVistaDBTableSchema schema = database.TableSchema(tableName);
                if (type == TypeOfInfo.Indexes)
                    foreach (IVistaDBIndexInformation i in schema.Indexes)
                        objectList.Items.Add(new ListViewItem(new string[] { i.Name, i.KeyExpression, YesNo(i.Primary), YesNo(i.Unique), YesNo(i.FullTextSearch), YesNo(i.FKConstraint) }));
                else if (type == TypeOfInfo.Constraints)
                    foreach (IVistaDBConstraintInformation c in schema.Constraints)
                        objectList.Items.Add(new ListViewItem(new string[] { c.Name, c.Expression, YesNo(c.AffectsInsertion), YesNo(c.AffectsUpdate), YesNo(c.AffectsDelete), c.Description }));
                else
                    foreach (IVistaDBRelationshipInformation r in schema.ForeignKeys)
                        objectList.Items.Add(new ListViewItem(new string[] { r.Name, r.ForeignKey, r.PrimaryTable, r.UpdateIntegrity.ToString(), r.DeleteIntegrity.ToString(), r.Description }));
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, Text);
            }
            finally
            {
                objectList.EndUpdate();
            }
        }

        public void SelectCurrentObject(string name)
        {
            foreach (ListViewItem item in objectList.Items)
                item.Selected = mainForm.NameComparison(item.Text, name) == 0;
        }

        public void Add()
        {
            Edit(null);
        }

        public void Modify()
        {
            if (objectList.SelectedItems.Count > 0)
                Edit(objectList.SelectedItems[0].Text);
        }

        private void Edit(string name)
        {
            // Set before the dialog opens, because Save reads it to tell a rename from an
            // unchanged name.
            oldName = name;
            try
            {
                // The editor gets its own schema copy to fill from and the database's table names
                // for the primary-table list.
                using (TableObjectForm form = new TableObjectForm(type, database.TableSchema(tableName), database.GetTableNames(), name, new Func<TableObjectForm, bool>(Save)))
                    form.ShowDialog(mainForm);
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, Text);
            }
        }

        // drops the old object (when modified), defines the new one and alters the table
        private bool Save(TableObjectForm form)
        {
            string name = form.NameBox.Text.Trim();
            try
            {
                IVistaDBTableSchema schema = database.TableSchema(tableName);
                // Indexes and foreign keys are checked against both lists, constraints only
                // against constraints; a new index named like an existing foreign key counts as
                // taken.
                bool taken = type == TypeOfInfo.Constraints ? schema.Constraints[name] != null : schema.Indexes[name] != null || schema.ForeignKeys[name] != null;
                // A taken name is accepted when it is the edited object's own name, so an object
                // can be saved without renaming it.
                if (name.Length == 0 || (taken && mainForm.NameComparison(name, oldName) != 0))
                {
                    MessageBox.Show(form, name.Length == 0 ? "Enter a name." : "The name " + name + " is already used.", form.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // The old object is dropped and the new one defined on the same schema, and
                // AlterTable applies both in one call; if anything throws, false keeps the editor
                // open.
                if (oldName != null)
                    Drop(schema, type, oldName);
                form.Define(schema, name);
                database.AlterTable(tableName, schema);
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, form.Text);
                return false;
            }
            // MainForm is told only after the table was altered.
            Changed(database, tableName, name);
            return true;
        }

        private static void Drop(IVistaDBTableSchema schema, TypeOfInfo type, string name)
        {
            if (type == TypeOfInfo.Indexes)
                schema.DropIndex(name);
            else if (type == TypeOfInfo.Constraints)
                schema.DropConstraint(name);
            else
                schema.DropForeignKey(name);
        }

        /// <summary>
        /// Drops an index, a constraint or a foreign key of a table, when the user confirms it.
        /// </summary>
        public void Delete(IVistaDBDatabase database, string tableName, string name, TypeOfInfo type)
        {
            string title = "Drop " + KindName(type);
            // Anything but Yes leaves the table unchanged.
            if (MessageBox.Show(mainForm, title + " " + name + " of table " + tableName + "?", title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            try
            {
                IVistaDBTableSchema schema = database.TableSchema(tableName);
                Drop(schema, type, name);
                database.AlterTable(tableName, schema);
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, title);
                return;
            }
            // No name is passed, so after the reload no row is selected.
            Changed(database, tableName, null);
        }

        private void Changed(IVistaDBDatabase database, string tableName, string name)
        {
            mainForm.TableObjectsChanged(tableName, name);
            // The list is reloaded only for the same database instance and the same table that
            // this pane shows.
            if (database == this.database && mainForm.NameComparison(tableName, this.tableName) == 0)
            {
                LoadList();
                SelectCurrentObject(name);
            }
        }
    }
}
