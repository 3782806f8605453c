// PLACEHOLDER: declared so that the program builds; its issue replaces every member here and deletes this file.
using System;
using System.Windows.Forms;
using VistaDB.DDA;

namespace DBASampleTool
{
    public class CreateTableForm : Form
    {
        public CreateTableForm(CreateTableDelegate createTable, AlterTableDelegate alterTable, CloseChildFormDelegate closeForm,
            IVistaDBDatabase database, IVistaDBTableSchema tableSchema, bool isDbEncrypted, bool alter) { }
        public void SelectColumn(string columnName) { }
    }

    public class ColumnEditForm : Form
    {
        public ColumnEditForm(MainForm mainForm, IVistaDBTableSchema tableSchema, string columnName) { }
    }

    public partial class MainForm
    {
        private void DeleteAllRecords() { }
        private void SetIdentity(string tableName, string columnName) { }
        private void DropIdentity(string tableName, string columnName) { }
        private void SetDefaultValue(string tableName, string columnName) { }
        private void DropDefaultValue(string tableName, string columnName) { }
        private void dropTableToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void toolStripDropTableButton_Click(object sender, EventArgs e) { }
        private void toolStripMenuItem7_Click(object sender, EventArgs e) { }
        private void cmAddColumn_Click(object sender, EventArgs e) { }
    }
}
