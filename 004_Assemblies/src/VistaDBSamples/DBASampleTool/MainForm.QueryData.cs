/*
 * Query window, table data pane, saved database configurations and transaction buttons of the main
 * form. The query and data panes are created on first use and shown through ShowPane, and
 * queryFile and configFile remember the last paths for the file dialogs. Configuration is rebuilt
 * whenever a different database is open, and loading a configuration refreshes the query history
 * and data pane. Transactions flush pending grid edits first, then refresh the tree selection.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Extra;
using VistaDB.DDA;
using VistaDB.Diagnostic;

namespace DBASampleTool
{
    public partial class MainForm
    {
        private const string SqlFilter = "SQL files (*.sql)|*.sql", ConfigFilter = "Database configurations (*.xml)|*.xml";

        internal QueryPane queryPane;
        internal TableDataPane dataPane;
        internal string queryFile, configFile;
        private DataBaseConfiguration configuration;
        /// <summary>
        /// The database the cached configuration belongs to, compared by reference in
        /// Configuration.
        /// </summary>
        private IVistaDBDatabase configurationOf;

        /// <summary>
        /// The data-window settings and SQL history of the open database (a new one for each database opened).
        /// </summary>
        internal DataBaseConfiguration Configuration
        {
            get
            {
                // For example, after another database is opened, the next read creates an empty
                // configuration and forgets configFile, so one database's settings are not saved
                // to another's file.
                if (configurationOf != database || configuration == null)
                {
                    configuration = new DataBaseConfiguration();
                    configurationOf = database;
                    configFile = null;
                }
                return configuration;
            }
        }

        #region Query window

        private void ShowSQLWnd()
        {
            if (queryPane == null)
                queryPane = new QueryPane(this);
            // The history is refilled on each show, so it reflects the current configuration.
            queryPane.FillHistory();
            ShowPane(queryPane);
        }

        // selects the SQL node, which shows the query window
        private void ShowQuery(string sql, string file)
        {
            if (database == null)
                return;
            ShowSQLWnd();
            // A null text keeps whatever is already in the editor, which SaveQuery relies on.
            if (sql != null)
                queryPane.sqlBox.Text = sql;
            queryFile = file;
            mainTreeView.SelectedNode = mainTreeView.Nodes[0].Nodes[KeySQL];
        }

        private void NewQuery()
        {
            // Empty text and no file, so the next save opens its dialog with no previous query
            // file.
            ShowQuery(string.Empty, null);
        }

        private void OpenQuery()
        {
            string file = ChildForm.AskOpenFile(this, SqlFilter, queryFile);
            // A null result means no file was chosen; otherwise the whole file replaces the editor
            // text.
            if (file != null)
                ShowQuery(File.ReadAllText(file), file);
        }

        private void SaveQuery()
        {
            // Brings up the query pane without changing its text, so the sqlBox read below belongs
            // to a created pane when a database is open.
            ShowQuery(null, queryFile);
            string file = ChildForm.AskSaveFile(this, SqlFilter, queryFile);
            if (file == null)
                return;
            File.WriteAllText(file, queryPane.sqlBox.Text);
            // Remembered as the default for the next open or save.
            queryFile = file;
        }

        private void newQueryToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            NewQuery();
        }

        private void loadQueryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenQuery();
        }

        private void saveQueryToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            SaveQuery();
        }

        private void toolStripButtonNewQuery_Click(object sender, EventArgs e)
        {
            NewQuery();
        }

        private void toolStripButtonOpenQuery_Click(object sender, EventArgs e)
        {
            OpenQuery();
        }

        private void toolStripButtonSaveSQL_Click(object sender, EventArgs e)
        {
            SaveQuery();
        }

        #endregion

        #region Table data

        private void ShowDataWnd()
        {
            if (dataPane == null)
            {
                dataPane = new TableDataPane(this);
                // Attached only when the pane is created, so the handler is never added twice.
                dataPane.grid.DataError += GridDataError;
            }
            ShowPane(dataPane);
            try
            {
                // The parent of the selected node supplies the table name to open.
                dataPane.Open(mainTreeView.SelectedNode.Parent.Text);
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Table Data");
            }
        }

        // shows the data pane's table again (after a rollback or another configuration)
        private void ReloadDataPane()
        {
            // Reopens only when the pane exists and is visible; tableName is the table it last
            // opened.
            if (dataPane != null && dataPane.Visible)
                dataPane.Open(dataPane.tableName);
        }

        #endregion

        #region Database configuration

        private void openDatabaseConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataBaseConfiguration config = Configuration;
            string file = ChildForm.AskOpenFile(this, ConfigFilter, configFile);
            if (file == null)
                return;
            // On failure, configFile and both panes stay as they were.
            if (!config.LoadConfigurationFromFile(file))
            {
                MessageBox.Show(this, "The database configuration could not be read from " + file, WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            configFile = file;
            // The loaded file may hold a different SQL history and data-window settings, so both
            // panes are refreshed.
            if (queryPane != null)
                queryPane.FillHistory();
            ReloadDataPane();
        }

        private void SaveConfiguration(bool ask)
        {
            DataBaseConfiguration config = Configuration;
            // Store writes the data pane's current settings into the configuration before it is
            // saved.
            if (dataPane != null)
                dataPane.Store();
            string file = configFile;
            // Asks when Save As was chosen or no file is known yet. The default is then the
            // database file with an .xml extension, so Sales.vdb becomes Sales.xml.
            if (ask || configFile == null)
                file = ChildForm.AskSaveFile(this, ConfigFilter, configFile == null ? Path.ChangeExtension(fileName, ".xml") : configFile);
            // Cancelling the dialog saves nothing and keeps configFile.
            if (file == null)
                return;
            config.SaveConfigurationToFile(file);
            configFile = file;
        }

        private void saveConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveConfiguration(false);
        }

        private void saveConfigurationAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveConfiguration(true);
        }

        #endregion

        #region Transactions

        // begins, commits or rolls back a transaction, as the button says
        private void Transaction(object button)
        {
            // Pending grid edits are flushed before the transaction state changes.
            if (dataPane != null)
                dataPane.Flush();
            try
            {
                // Chosen by the button that raised the click: start begins, commit commits, and
                // any other sender rolls back.
                if (button == toolStripButtonStart)
                    database.BeginTransaction();
                else if (button == toolStripButtonCommit)
                    database.CommitTransaction();
                else
                    database.RollbackTransaction();
            }
            catch (VistaDBException ex)
            {
                // The error is shown, and the tree selection is refreshed either way.
                VistaDBErrorBox.Show(ex, "Transaction");
            }
            OnSelectedNode(true);
        }

        private void toolStripButton2_Click_1(object sender, EventArgs e)
        {
            Transaction(sender);
        }

        private void toolStripButton3_Click_1(object sender, EventArgs e)
        {
            Transaction(sender);
        }

        private void toolStripButton4_Click_1(object sender, EventArgs e)
        {
            Transaction(sender);
            // This handler also reopens the data pane's table after the transaction call, so the
            // grid shows the data as it now stands.
            ReloadDataPane();
        }

        #endregion
    }
}
