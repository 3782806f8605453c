/*
 * Runs table and column actions from the tree and menus: deleting every row of a table, setting or
 * dropping a column's identity or default value, dropping the selected table, and opening the
 * add-column form. The four column changes all go through ChangeColumn. It fetches the table
 * schema, changes it according to the caption text, writes it back with AlterTable, and then
 * reloads and redisplays the columns whether or not the change failed. DropSelectedTable keeps the
 * tree in step with the database by refilling Relationships and removing the table's node.
 */
using System;
using System.Windows.Forms;
using Extra;
using VistaDB.DDA;
using VistaDB.Diagnostic;

namespace DBASampleTool
{
    public partial class MainForm
    {
        #region Tables and columns

        /// <summary>
        /// cmAddColumn_Click sets this flag to false before opening the column form.
        /// </summary>
        internal bool CopySchemaFlag
        {
            get { return copySchemaFlag; }
            set { copySchemaFlag = value; }
        }

        private void DeleteAllRecords()
        {
            TreeNode node = mainTreeView.SelectedNode;
            // Because of short-circuit evaluation, the confirmation box only appears when a
            // database is open and a table node is selected.
            if (database == null || node == null || node.Name != KeyTbl || MessageBox.Show(this, "Delete all records of table " + node.Text + "?",
                WindowTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // Closing brackets in the name are doubled so it stays inside the brackets: table a]b
            // becomes [a]]b]. A result above -1 counts as success, and only then is the grid
            // refreshed.
            if (RunDDLSQL("DELETE FROM [" + node.Text.Replace("]", "]]") + "]") > -1)
                ShowInfoGrid(TypeOfInfo.Table);
        }

        private void SetIdentity(string tableName, string columnName)
        {
            // Cancelling the seed prompt skips the step prompt. step then stays null, so nothing
            // changes.
            string seed = InputForm.Ask(this, "Set Identity", "Seed value of " + columnName + ":", "1", false);
            string step = seed == null ? null : InputForm.Ask(this, "Set Identity", "Step expression:", "1", false);
            if (step != null)
                ChangeColumn("Set Identity", tableName, columnName, seed, step, false);
        }

        private void DropIdentity(string tableName, string columnName)
        {
            ChangeColumn("Drop Identity", tableName, columnName, null, null, false);
        }

        private void SetDefaultValue(string tableName, string columnName)
        {
            // The current default, if any, prefills the prompt, and its description is carried
            // over unchanged.
            IVistaDBDefaultValueInformation old = currentTableSchema.DefaultValues[columnName];
            string expression = InputForm.Ask(this, "Set Default Value", "Default value expression of " + columnName + ":", old == null ? "" : old.Expression, false);
            // Three outcomes are possible: Yes applies the default in updates too, No applies it
            // only on insert, and Cancel (or a cancelled expression) changes nothing.
            DialogResult inUpdate = expression == null ? DialogResult.Cancel
                : MessageBox.Show(this, "Use the default value in updates?", "Set Default Value", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (inUpdate != DialogResult.Cancel)
                ChangeColumn("Set Default Value", tableName, columnName, expression, old == null ? null : old.Description, inUpdate == DialogResult.Yes);
        }

        private void DropDefaultValue(string tableName, string columnName)
        {
            ChangeColumn("Drop Default Value", tableName, columnName, null, null, false);
        }

        // makes the change its caption names on a column (value and detail: the identity's seed and step, or the default value's
        // expression and description), then shows the selected column again
        private void ChangeColumn(string caption, string tableName, string columnName, string value, string detail, bool inUpdate)
        {
            // The caption selects the action by exact text, and any caption other than the first
            // three drops the default value. A fresh schema is taken from the database each time
            // rather than using currentTableSchema.
            try
            {
                IVistaDBTableSchema schema = database.TableSchema(tableName);
                if (caption == "Set Identity")
                    schema.DefineIdentity(columnName, value, detail);
                else if (caption == "Drop Identity")
                    schema.DropIdentity(columnName);
                else if (caption == "Set Default Value")
                    schema.DefineDefaultValue(columnName, value, inUpdate, detail);
                else
                    schema.DropDefaultValue(columnName);
                database.AlterTable(tableName, schema);
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, caption);
            }
            // These two calls run after success and after a reported VistaDBException alike, so
            // the grid shows what the database actually holds.
            LoadTableSchema(tableName, true);
            ShowInfoGrid(TypeOfInfo.Column);
        }

        private void dropTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DropSelectedTable();
        }

        private void toolStripDropTableButton_Click(object sender, EventArgs e)
        {
            DropSelectedTable();
        }

        private void toolStripMenuItem7_Click(object sender, EventArgs e)
        {
            DropSelectedTable();
        }

        private void DropSelectedTable()
        {
            TreeNode node = mainTreeView.SelectedNode;
            // If DropTable returns false, the tree and the cached schema are left as they were.
            if (database == null || node == null || node.Name != KeyTbl || !DropTable())
                return;
            // The table's foreign keys vanish with it, so Relationships is refilled. The parent is
            // selected before the node is removed so that the selection never rests on a removed
            // node.
            currentTableSchema = null;
            TreeNode relationships = mainTreeView.Nodes[0].Nodes[KeyRels];
            relationships.Nodes.Clear();
            FillTreeViewNode(TypeOfInfo.Relationships, relationships);
            mainTreeView.SelectedNode = node.Parent;
            node.Remove();
        }

        private void cmAddColumn_Click(object sender, EventArgs e)
        {
            // A loaded currentTableSchema is needed, which means a table must be selected.
            if (database == null || currentTableSchema == null)
                return;
            copySchemaFlag = false;
            CreateChildForm(TypeOfInfo.Column, false);
        }

        #endregion
    }
}
