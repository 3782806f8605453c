/*
 * A dialog that lists the database's tables, all checked. Export passes the checked names and the
 * file to the main form's ExportXml, and Import passes only the file to its ImportXml. Results
 * appear in the status label. After an import the list is refilled, so imported tables show up and
 * every table is checked again. The Import button is disabled when the main form is read-only.
 * FileName is the trimmed text of the text box, so an empty or blank path makes both buttons do
 * nothing, without a message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// Exports the chosen tables (structure and rows) to an XML file and imports the tables of such a file.
    /// </summary>
    public class XmlImportExportForm : Form
    {
        private readonly MainForm mainForm;
        private readonly CheckedListBox tablesListBox = new CheckedListBox();
        private readonly TextBox fileTextBox = new TextBox();
        internal readonly Label statusLabel = new Label();

        public XmlImportExportForm(MainForm mainForm)
        {
            this.mainForm = mainForm;
            Text = "XML Import and Export";
            Name = "XmlImportExportForm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(460, 320);

            Label tablesLabel = new Label();
            tablesLabel.Text = "Tables to export:";
            tablesLabel.SetBounds(10, 10, 200, 20);
            tablesListBox.CheckOnClick = true;
            tablesListBox.SetBounds(10, 32, 440, 180);
            FillTables();

            Label fileLabel = new Label();
            fileLabel.Text = "XML file:";
            fileLabel.SetBounds(10, 227, 70, 20);
            fileTextBox.SetBounds(85, 224, 325, 22);
            Button browse = new Button();
            browse.Text = "...";
            browse.SetBounds(420, 224, 30, 22);
            browse.Click += new EventHandler(browse_Click);
            statusLabel.SetBounds(10, 255, 440, 20);

            Button export = new Button();
            export.Text = "Export";
            export.SetBounds(213, 285, 75, 25);
            export.Click += new EventHandler(export_Click);
            Button import = new Button();
            import.Text = "Import";
            import.Enabled = !mainForm.ReadOnly;
            import.SetBounds(294, 285, 75, 25);
            import.Click += new EventHandler(import_Click);
            Button close = new Button();
            close.Text = "Close";
            close.DialogResult = DialogResult.Cancel;
            close.SetBounds(375, 285, 75, 25);
            Controls.AddRange(new Control[] { tablesLabel, tablesListBox, fileLabel, fileTextBox, browse, statusLabel, export, import, close });
            CancelButton = close;
        }

        private void browse_Click(object sender, EventArgs e)
        {
            // A null answer leaves the current file name unchanged.
            string file = ChildForm.AskSaveFile(this, "XML files (*.xml)|*.xml", FileName);
            if (file != null)
                FileName = file;
        }

        private void export_Click(object sender, EventArgs e)
        {
            string[] tables = new string[tablesListBox.CheckedItems.Count];
            // The checked items are the table names that FillTables added, so they copy straight
            // into a string array.
            tablesListBox.CheckedItems.CopyTo(tables, 0);
            // ExportXml runs only when there is a file and at least one checked table. A false
            // result leaves the status label as it was.
            if (FileName.Length > 0 && tables.Length > 0 && mainForm.ExportXml(FileName, tables))
                statusLabel.Text = tables.Length + " table(s) exported to " + FileName;
        }

        private void import_Click(object sender, EventArgs e)
        {
            // -1 stands for "no file given". A negative count from ImportXml is handled the same
            // way, and both return before the status or the list changes.
            int count = FileName.Length > 0 ? mainForm.ImportXml(FileName) : -1;
            if (count < 0)
                return;
            statusLabel.Text = count + " table(s) imported from " + FileName;
            FillTables();
        }

        private void FillTables()
        {
            tablesListBox.Items.Clear();
            foreach (string table in mainForm.database.GetTableNames())
                tablesListBox.Items.Add(table, true);
            tablesListBox.Invalidate();
        }

        public string FileName
        {
            get { return fileTextBox.Text.Trim(); }
            set { fileTextBox.Text = value; }
        }
    }
}
