using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
        internal readonly TextBox NameBox = new TextBox(), ExpressionBox = new TextBox(), DescriptionBox = new TextBox();
        internal readonly ListView KeyList = new ListView();
        internal readonly CheckBox Primary = Check("Primary"), Unique = Check("Unique"), FullText = Check("Full-text"),
            OnInsert = Check("Insert"), OnUpdate = Check("Update"), OnDelete = Check("Delete");
        internal readonly ComboBox PrimaryTable = Combo(), UpdateIntegrity = Combo(), DeleteIntegrity = Combo();
        private readonly TypeOfInfo type;
        private int y = 10;

        public TableObjectForm(TypeOfInfo type, IVistaDBTableSchema schema, List<string> tables, string name, Func<TableObjectForm, bool> save)
        {
            this.type = type;
            string kind = TableObjectsManagerForm.KindName(type);
            Text = (name == null ? "New " : "Modify ") + kind + " of " + schema.Name;
            Name = "TableObjectForm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            Row("Name:", NameBox);
            NameBox.Text = name;
            if (type == TypeOfInfo.Constraints)
            {
                IVistaDBConstraintInformation c = name == null ? null : schema.Constraints[name];
                ExpressionBox.Multiline = true;
                Row("Expression:", ExpressionBox, 60).Text = c?.Expression;
                Row("Description:", DescriptionBox).Text = c?.Description;
                Row("Checks:", OnInsert, OnUpdate, OnDelete);
                OnInsert.Checked = c?.AffectsInsertion ?? true;
                OnUpdate.Checked = c?.AffectsUpdate ?? true;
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
                foreach (IVistaDBKeyColumn k in i?.KeyStructure ?? new IVistaDBKeyColumn[0])
                    AddKey(schema[k.RowIndex].Name, k.Descending, true);
                foreach (IVistaDBColumnAttributes column in schema)
                    if (!KeyList.Items.ContainsKey(column.Name))
                        AddKey(column.Name, false, false);
                Row("Key:", KeyList, 130);
                List<Control> buttons = new List<Control> { Button("Up", (s, e) => MoveKey(-1)), Button("Down", (s, e) => MoveKey(1)) };
                if (index)
                    buttons.Add(Button("Asc/Desc", (s, e) => { foreach (ListViewItem item in KeyList.SelectedItems) item.SubItems[1].Text = Desc(item) ? "ASC" : "DESC"; }));
                Row(null, buttons.ToArray());
                if (index)
                {
                    Row("Type:", Primary, Unique, FullText);
                    Primary.Checked = i != null && i.Primary;
                    Unique.Checked = i != null && i.Unique;
                    FullText.CheckedChanged += (s, e) => Primary.Enabled = Unique.Enabled = !FullText.Checked;
                    FullText.Checked = i != null && i.FullTextSearch;
                }
                else
                {
                    IVistaDBRelationshipInformation r = name == null ? null : schema.ForeignKeys[name];
                    PrimaryTable.Items.AddRange(tables.ToArray());
                    Row("Primary table:", PrimaryTable).SelectedItem = tables.Find(t => string.Equals(t, r?.PrimaryTable, StringComparison.OrdinalIgnoreCase));
                    foreach (ComboBox combo in new[] { UpdateIntegrity, DeleteIntegrity })
                        foreach (object value in Enum.GetValues(typeof(VistaDBReferentialIntegrity)))
                            combo.Items.Add(value);
                    Row("On update:", UpdateIntegrity).SelectedItem = r?.UpdateIntegrity ?? VistaDBReferentialIntegrity.None;
                    Row("On delete:", DeleteIntegrity).SelectedItem = r?.DeleteIntegrity ?? VistaDBReferentialIntegrity.None;
                    Row("Description:", DescriptionBox).Text = r?.Description;
                }
            }
            Button ok = Button("OK", (s, e) => { if (save(this)) DialogResult = DialogResult.OK; });
            Button cancel = Button("Cancel", null);
            cancel.DialogResult = DialogResult.Cancel;
            Row(null, ok, cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(400, y);
        }

        private static CheckBox Check(string text) => new CheckBox { Text = text };

        private static ComboBox Combo() => new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        private static Button Button(string text, EventHandler click)
        {
            Button button = new Button { Text = text };
            if (click != null)
                button.Click += click;
            return button;
        }

        // a labelled row; several controls side by side
        private T Row<T>(string label, T control, int height = 22) where T : Control
        {
            if (label != null)
                Controls.Add(new Label { Text = label, Bounds = new Rectangle(10, y + 3, 95, 20) });
            control.SetBounds(110, y, 280, height);
            Controls.Add(control);
            y += height + 8;
            return control;
        }

        private void Row(string label, params Control[] controls)
        {
            Row(label, controls[0], 25);
            for (int i = 0; i < controls.Length; i++)
            {
                controls[i].SetBounds(110 + i * 95, controls[0].Top, 85, 25);
                Controls.Add(controls[i]);
            }
        }

        private void AddKey(string column, bool descending, bool key)
        {
            ListViewItem item = KeyList.Items.Add(column, column, -1);
            item.SubItems.Add(descending ? "DESC" : "ASC");
            item.Checked = key;
        }

        private static bool Desc(ListViewItem item) => item.SubItems[1].Text == "DESC";

        private void MoveKey(int step)
        {
            if (KeyList.SelectedItems.Count == 0)
                return;
            ListViewItem item = KeyList.SelectedItems[0];
            int index = item.Index + step;
            if (index < 0 || index >= KeyList.Items.Count)
                return;
            KeyList.Items.Remove(item);
            KeyList.Items.Insert(index, item);
            item.Selected = true;
        }

        /// <summary>
        /// The checked key columns in their order: "a; [b c] DESC".
        /// </summary>
        internal string KeyExpression => string.Join("; ", KeyList.Items.Cast<ListViewItem>().Where(i => i.Checked).Select(i =>
            (i.Text.IndexOfAny(" ;,[\"".ToCharArray()) < 0 ? i.Text : "[" + i.Text.Replace("]", "]]") + "]") + (Desc(i) && type == TypeOfInfo.Indexes ? " DESC" : "")));

        /// <summary>
        /// Defines the object the dialog shows in the schema under the given name.
        /// </summary>
        internal void Define(IVistaDBTableSchema schema, string name)
        {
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
