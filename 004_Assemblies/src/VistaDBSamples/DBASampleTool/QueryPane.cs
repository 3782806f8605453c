/*
 * A user control placed in MainForm that runs SQL against the owner's open database and shows the
 * outcome. SQL typed in the text box is run by the Run button or by F5. Each run moves its text to
 * the front of the SQL history held in the owner's configuration, rebuilds the history drop-down
 * from that list, and binds the rows read into a fresh DataTable to the grid. The status label
 * shows either the row count or the number of rows changed, and VistaDB errors are shown in the
 * label and in an error box.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Extra;
using VistaDB.Diagnostic;
using VistaDB.Provider;

namespace DBASampleTool
{
    /// <summary>
    /// The query window: SQL text, its SQL history, and the rows or the number of changed rows of the last run.
    /// </summary>
    internal class QueryPane : UserControl
    {
        /// <summary>
        /// Supplies the open database and the configuration that holds the shared SQL history.
        /// </summary>
        private readonly MainForm owner;
        internal readonly TextBox sqlBox = new TextBox();
        internal readonly ComboBox historyBox = new ComboBox();
        internal readonly DataGridView grid = new DataGridView();
        internal readonly Label status = new Label();
        internal readonly Button runButton = new Button();

        public QueryPane(MainForm owner)
        {
            this.owner = owner;
            Name = "QueryPane";
            Panel top = new Panel();
            top.Dock = DockStyle.Top;
            top.Height = 30;
            runButton.Text = "Run (F5)";
            runButton.SetBounds(4, 3, 80, 24);
            runButton.Click += new EventHandler(runButton_Click);
            Label label = new Label();
            label.Text = "History:";
            label.AutoSize = true;
            label.Left = 96;
            label.Top = 8;
            historyBox.DropDownStyle = ComboBoxStyle.DropDownList;
            historyBox.SetBounds(150, 4, 400, 22);
            historyBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            historyBox.SelectedIndexChanged += new EventHandler(historyBox_SelectedIndexChanged);
            top.Controls.AddRange(new Control[] { runButton, label, historyBox });

            sqlBox.Multiline = true;
            // Tab is typed into the SQL text instead of moving focus to the next control.
            sqlBox.AcceptsTab = true;
            sqlBox.ScrollBars = ScrollBars.Both;
            sqlBox.Dock = DockStyle.Fill;
            sqlBox.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 10);
            // F5 is caught while focus is in the text box.
            sqlBox.KeyDown += new KeyEventHandler(sqlBox_KeyDown);
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
            grid.DataError += new DataGridViewDataErrorEventHandler(grid_DataError);
            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Orientation = Orientation.Horizontal;
            split.Panel1.Controls.Add(sqlBox);
            split.Panel2.Controls.Add(grid);
            status.Dock = DockStyle.Bottom;
            // The split container is added first, so WinForms docks it last and it fills only the
            // space left by the top panel and the status label.
            Controls.AddRange(new Control[] { split, top, status });
        }

        private void runButton_Click(object sender, EventArgs e)
        {
            Run();
        }

        private void historyBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the list in FillHistory leaves no selection; this check keeps that from
            // wiping the SQL text.
            if (historyBox.SelectedItem != null)
                sqlBox.Text = (string)historyBox.SelectedItem;
        }

        private void sqlBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
                Run();
        }

        /// <summary>
        /// Handling the event, even with an empty body, stops the grid from showing its default
        /// error dialog for cell values it cannot display.
        /// </summary>
        private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        internal void FillHistory()
        {
            historyBox.Items.Clear();
            foreach (object sql in owner.Configuration.SQLHistory)
                historyBox.Items.Add(sql);
        }

        /// <summary>
        /// Runs the selected SQL text (all of it when nothing is selected) and keeps it in the SQL history.
        /// </summary>
        internal void Run()
        {
            // With text selected only that part runs; for example, selecting one of three
            // statements runs just that one.
            string sql = sqlBox.SelectionLength > 0 ? sqlBox.SelectedText : sqlBox.Text;
            // Without an open database, or with blank text, nothing runs and the history is not
            // changed.
            if (owner.database == null || sql.Trim().Length == 0)
                return;
            ArrayList history = owner.Configuration.SQLHistory;
            // Removing before inserting keeps one entry per text: running the same SQL twice
            // leaves it once, at the top.
            history.Remove(sql);
            history.Insert(0, sql);
            // Refilling the list leaves nothing selected, so the SQL box keeps its current text.
            FillHistory();

            // A new table is bound even when the run fails, so the grid never keeps the previous
            // result.
            DataTable result = new DataTable();
            try
            {
                // The reader, command and connection are disposed in that order when the block
                // ends, also when an exception is thrown.
                using (VistaDBConnection cnn = new VistaDBConnection(owner.database))
                using (VistaDBCommand cmd = new VistaDBCommand(sql, cnn))
                using (VistaDBDataReader reader = cmd.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        // Repeated column names get "1" appended until they are unique: three
                        // columns named ID become ID, ID1 and ID11.
                        while (result.Columns.Contains(name))
                            name += "1";
                        result.Columns.Add(name, reader.GetFieldType(i));
                    }
                    // One buffer is reused for every row; each Rows.Add copies its values into a
                    // new row.
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        result.Rows.Add(values);
                    }
                    // With no result columns the statement was not a query; RecordsAffected can be
                    // -1, which Math.Max turns into "0 row(s) affected".
                    status.Text = reader.FieldCount > 0 ? result.Rows.Count + " row(s)" : Math.Max(0, reader.RecordsAffected) + " row(s) affected";
                }
            }
            catch (VistaDBException ex)
            {
                // Only VistaDB exceptions are handled here; any other exception leaves the method.
                status.Text = ex.Message;
                VistaDBErrorBox.Show(ex, "Run Query");
            }
            grid.DataSource = result;
        }
    }
}
