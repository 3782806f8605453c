/*
 * A dialog built entirely in code that edits one table object, whose controls depend on the kind
 * passed in: expression, description and Insert/Update/Delete checks for a constraint; a
 * checkable, orderable list of key columns for an index or foreign key; Primary, Unique and
 * Full-text for an index; and primary table and integrity rules for a foreign key. Rows are
 * stacked top to bottom by the Row helpers, which advance a shared y, and the final y sets the
 * form's height. When a name is given, the controls start from that object's current values. OK
 * passes the form to the save callback, which reads the controls, calls Define and builds the key
 * through KeyExpression.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VistaDB;
using VistaDB.DDA;

namespace DBASampleTool
{
    /// <summary>
    /// Edits one index, constraint or foreign key of a table; OK keeps the dialog open while saving fails.
    /// </summary>
    public class TableObjectForm : Form
    {
        /// <summary>
        /// Internal so that the save callback can read the entered values.
        /// </summary>
        internal readonly TextBox NameBox = new TextBox(), ExpressionBox = new TextBox(), DescriptionBox = new TextBox();
        internal readonly ListView KeyList = new ListView();
        internal readonly CheckBox Primary = Check("Primary"), Unique = Check("Unique"), FullText = Check("Full-text"),
            OnInsert = Check("Insert"), OnUpdate = Check("Update"), OnDelete = Check("Delete");
        internal readonly ComboBox PrimaryTable = Combo(), UpdateIntegrity = Combo(), DeleteIntegrity = Combo();
        private readonly TypeOfInfo type;
        private readonly Func<TableObjectForm, bool> save;
        /// <summary>
        /// Next free vertical position; each Row call adds the row's height plus an 8-pixel gap.
        /// </summary>
        private int y = 10;

        public TableObjectForm(TypeOfInfo type, IVistaDBTableSchema schema, List<string> tables, string name, Func<TableObjectForm, bool> save)
        {
            this.type = type;
            this.save = save;
            string kind = TableObjectsManagerForm.KindName(type);
            // A null name means a new object; a given name is looked up in the schema to fill the
            // controls.
            Text = (name == null ? "New " : "Modify ") + kind + " of " + schema.Name;
            Name = "TableObjectForm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            Row("Name:", NameBox, 22);
            NameBox.Text = name;
            if (type == TypeOfInfo.Constraints)
            {
                IVistaDBConstraintInformation c = name == null ? null : schema.Constraints[name];
                ExpressionBox.Multiline = true;
                Row("Expression:", ExpressionBox, 60).Text = c == null ? null : c.Expression;
                Row("Description:", DescriptionBox, 22).Text = c == null ? null : c.Description;
                Row("Checks:", OnInsert, OnUpdate, OnDelete);
                // A new constraint starts checked for Insert and Update and unchecked for Delete.
                OnInsert.Checked = c == null || c.AffectsInsertion;
                OnUpdate.Checked = c == null || c.AffectsUpdate;
                OnDelete.Checked = c != null && c.AffectsDelete;
            }
            else
            {
                bool index = type == TypeOfInfo.Indexes;
                IVistaDBIndexInformation i = name == null ? null : schema.Indexes[name];
                KeyList.View = View.Details;
                KeyList.CheckBoxes = KeyList.FullRowSelect = true;
                KeyList.HideSelection = KeyList.MultiSelect = false;
                KeyList.Columns.Add("Key column", 180);
                if (index)
                    KeyList.Columns.Add("Order", 60);
                // Key columns of an existing object come first, checked, in their stored order;
                // RowIndex locates each one in the schema's columns.
                IVistaDBKeyColumn[] keys = i == null ? null : i.KeyStructure;
                if (keys != null)
                    foreach (IVistaDBKeyColumn k in keys)
                        AddKey(schema[k.RowIndex].Name, k.Descending, true);
                // All other columns follow unchecked; ContainsKey works because AddKey uses the
                // column name as the item key.
                foreach (IVistaDBColumnAttributes column in schema)
                    if (!KeyList.Items.ContainsKey(column.Name))
                        AddKey(column.Name, false, false);
                Row("Key:", KeyList, 130);
                List<Control> buttons = new List<Control>();
                buttons.Add(Button("Up", new EventHandler(upButton_Click)));
                buttons.Add(Button("Down", new EventHandler(downButton_Click)));
                if (index)
                    buttons.Add(Button("Asc/Desc", new EventHandler(ascDescButton_Click)));
                // A null label places the buttons in the control column with no caption.
                Row(null, buttons.ToArray());
                if (index)
                {
                    Row("Type:", Primary, Unique, FullText);
                    Primary.Checked = i != null && i.Primary;
                    Unique.Checked = i != null && i.Unique;
                    // The handler is attached before Checked is set, so an existing full-text
                    // index opens with Primary and Unique already disabled.
                    FullText.CheckedChanged += new EventHandler(FullText_CheckedChanged);
                    FullText.Checked = i != null && i.FullTextSearch;
                }
                else
                {
                    IVistaDBRelationshipInformation r = name == null ? null : schema.ForeignKeys[name];
                    PrimaryTable.Items.AddRange(tables.ToArray());
                    string primaryTable = null;
                    // The case-insensitive match picks the list's own spelling of the table name,
                    // so SelectedItem can find that exact item; with no match nothing is selected.
                    foreach (string table in tables)
                        if (string.Equals(table, r == null ? null : r.PrimaryTable, StringComparison.OrdinalIgnoreCase))
                        {
                            primaryTable = table;
                            break;
                        }
                    ((ComboBox)Row("Primary table:", PrimaryTable, 22)).SelectedItem = primaryTable;
                    // Both combos list every referential integrity value; a new foreign key starts
                    // at None.
                    foreach (ComboBox combo in new ComboBox[] { UpdateIntegrity, DeleteIntegrity })
                        foreach (object value in Enum.GetValues(typeof(VistaDBReferentialIntegrity)))
                            combo.Items.Add(value);
                    ((ComboBox)Row("On update:", UpdateIntegrity, 22)).SelectedItem = r == null ? VistaDBReferentialIntegrity.None : r.UpdateIntegrity;
                    ((ComboBox)Row("On delete:", DeleteIntegrity, 22)).SelectedItem = r == null ? VistaDBReferentialIntegrity.None : r.DeleteIntegrity;
                    Row("Description:", DescriptionBox, 22).Text = r == null ? null : r.Description;
                }
            }
            // OK sets no DialogResult of its own; okButton_Click sets it only after the save
            // callback returns true.
            Button ok = Button("OK", new EventHandler(okButton_Click));
            Button cancel = Button("Cancel", null);
            cancel.DialogResult = DialogResult.Cancel;
            Row(null, ok, cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            // The height is the y reached after the last row.
            ClientSize = new Size(400, y);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (save(this))
                DialogResult = DialogResult.OK;
        }

        private void upButton_Click(object sender, EventArgs e)
        {
            MoveKey(-1);
        }

        private void downButton_Click(object sender, EventArgs e)
        {
            MoveKey(1);
        }

        private void ascDescButton_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in KeyList.SelectedItems)
                item.SubItems[1].Text = Desc(item) ? "ASC" : "DESC";
        }

        private void FullText_CheckedChanged(object sender, EventArgs e)
        {
            // A full-text index is never marked primary or unique; Define ignores both boxes when
            // Full-text is checked.
            Primary.Enabled = Unique.Enabled = !FullText.Checked;
        }

        private static CheckBox Check(string text)
        {
            CheckBox check = new CheckBox();
            check.Text = text;
            return check;
        }

        private static ComboBox Combo()
        {
            ComboBox combo = new ComboBox();
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            return combo;
        }

        private static Button Button(string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            // A null handler, as for Cancel, leaves the button with no click handler.
            if (click != null)
                button.Click += click;
            return button;
        }

        // a labelled row; several controls side by side
        private Control Row(string label, Control control, int height)
        {
            // Labels sit at x 10 and controls at x 110, 280 wide; a first 22-high row at y 10
            // moves y to 40.
            if (label != null)
            {
                Label text = new Label();
                text.Text = label;
                text.Bounds = new Rectangle(10, y + 3, 95, 20);
                Controls.Add(text);
            }
            control.SetBounds(110, y, 280, height);
            Controls.Add(control);
            y += height + 8;
            return control;
        }

        private void Row(string label, params Control[] controls)
        {
            // The first control goes through Row to add the label and advance y by 33; then every
            // control is set 85 wide at x 110, 205, 300 and so on, on that row's top.
            Row(label, controls[0], 25);
            for (int i = 0; i < controls.Length; i++)
            {
                controls[i].SetBounds(110 + i * 95, controls[0].Top, 85, 25);
                Controls.Add(controls[i]);
            }
        }

        private void AddKey(string column, bool descending, bool key)
        {
            // The column name is used both as the item's text and as its key.
            ListViewItem item = KeyList.Items.Add(column, column, -1);
            item.SubItems.Add(descending ? "DESC" : "ASC");
            item.Checked = key;
        }

        private static bool Desc(ListViewItem item)
        {
            return item.SubItems[1].Text == "DESC";
        }

        private void MoveKey(int step)
        {
            if (KeyList.SelectedItems.Count == 0)
                return;
            ListViewItem item = KeyList.SelectedItems[0];
            int index = item.Index + step;
            // At the first or last position the item is not moved.
            if (index < 0 || index >= KeyList.Items.Count)
                return;
            KeyList.Items.Remove(item);
            KeyList.Items.Insert(index, item);
            // Selecting the item again lets repeated Up or Down presses keep moving the same row.
            item.Selected = true;
        }

        /// <summary>
        /// The checked key columns in their order: "a; [b c] DESC".
        /// </summary>
        internal string KeyExpression
        {
            get
            {
                List<string> keys = new List<string>();
                // Names containing a space, semicolon, comma, bracket or double quote are
                // bracketed, with ] doubled: a column named x]y z becomes [x]]y z]. DESC is
                // written only for indexes.
                foreach (ListViewItem i in KeyList.Items)
                    if (i.Checked)
                        keys.Add((i.Text.IndexOfAny(" ;,[\"".ToCharArray()) < 0 ? i.Text : "[" + i.Text.Replace("]", "]]") + "]") + (Desc(i) && type == TypeOfInfo.Indexes ? " DESC" : ""));
                return string.Join("; ", keys.ToArray());
            }
        }

        /// <summary>
        /// Defines the object the dialog shows in the schema under the given name.
        /// </summary>
        internal void Define(IVistaDBTableSchema schema, string name)
        {
            // Full-text indexes are defined without the Primary and Unique flags.
            if (type == TypeOfInfo.Constraints)
                schema.DefineConstraint(name, ExpressionBox.Text, DescriptionBox.Text, OnInsert.Checked, OnUpdate.Checked, OnDelete.Checked);
            else if (type == TypeOfInfo.ForeignKeys)
                schema.DefineForeignKey(name, KeyExpression, (string)PrimaryTable.SelectedItem, (VistaDBReferentialIntegrity)UpdateIntegrity.SelectedItem,
                    (VistaDBReferentialIntegrity)DeleteIntegrity.SelectedItem, DescriptionBox.Text);
            else if (FullText.Checked)
                schema.DefineFullTextIndex(name, KeyExpression);
            else
                schema.DefineIndex(name, KeyExpression, Primary.Checked, Unique.Checked);
        }
    }
}
