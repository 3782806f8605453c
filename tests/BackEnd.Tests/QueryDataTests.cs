/*
 * Covers the query pane, the table data pane, saving and loading the tool's configuration, and the
 * transaction toolbar. NewFormWithCustomers builds a four-row Customers table with an identity
 * key, a default city, an image column and two indexes, which the tests read back through the
 * panes. Names reads the data pane's current rows, Rows runs SQL in the query pane and returns its
 * first column, and FileAnswer fills in and confirms a file dialog. Several tests chain panes: a
 * write in one, then a rollback, reopen or config load, then a read in the other, so the checks
 * see what reached the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBASampleTool;
using VistaDB;
using VistaDB.DDA;
using Xunit;
using static BackEnd.Tests.ProgramHelper;

namespace BackEnd.Tests
{
    /// <summary>
    /// DBASampleTool: query window, table data, database configuration and transactions.
    /// </summary>
    public class QueryDataTests
    {
        private static MainForm NewFormWithCustomers()
        {
            MainForm form = NewFormWithDatabase();
            IVistaDBTableSchema schema = form.database.NewTable("Customers");
            schema.AddColumn("Id", VistaDBType.Int, 0, 0);
            // Seed 1 and step 1 give the four inserted rows Ids 1 to 4 in insert order, so the
            // next insert gets 5.
            schema.DefineIdentity("Id", "1", "1");
            schema.AddColumn("Name", VistaDBType.NVarChar, 40, 0);
            schema.AddColumn("City", VistaDBType.NVarChar, 40, 0);
            // The default is an SQL expression, so the text literal keeps its quotes.
            schema.DefineDefaultValue("City", "'Oslo'", false, null);
            schema.AddColumn("Photo", VistaDBType.Image, 0, 0);
            schema.DefineIndex("PK_Customers", "Id", true, true);
            // IX_City sorts by City ascending, then Name descending inside each city; the ordering
            // asserts in the filter test follow from this.
            schema.DefineIndex("IX_City", "City; Name DESC", false, false);
            form.database.CreateTable(schema, false, false).Dispose();
            form.RunDDLSQL("INSERT INTO Customers (Name, City) VALUES ('Alda', 'Bergen'), ('Vio', 'Oslo'), ('Kari', 'Tromso'), ('Ola', 'Bergen')");
            Select(form, "Tables");
            // Refreshes the Tables folder so the new table shows in the tree for later Select
            // calls.
            form.cmRefresh.PerformClick();
            return form;
        }

        private static string Names(MainForm form)
        {
            // Joins the Name column in the DataTable's row order with bare commas, so it shows
            // both the order and which rows the pane currently holds.
            return string.Join(",", form.dataPane.table.Rows.Cast<DataRow>().Select(row => row["Name"]));
        }

        private static IEnumerable<object> Rows(MainForm form, string sql)
        {
            form.queryPane.sqlBox.Text = sql;
            form.queryPane.runButton.PerformClick();
            // The run happens as soon as Rows is called, but the projection is deferred until the
            // result is enumerated. For statements that return no rows, the grid source must still
            // be a DataTable, which the tests expect to be empty.
            return ((DataTable)form.queryPane.grid.DataSource).Rows.Cast<DataRow>().Select(row => row[0]);
        }

        private static Action<Form> FileAnswer(string file)
        {
            return dialog =>
            {
                // Takes the first control whose type is exactly ComboBox, not a subclass, with the
                // DropDown style as the dialog's file name box, types the path and confirms.
                AllControls(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                ((Button)dialog.AcceptButton).PerformClick();
            };
        }

        [Fact]
        public void QueryWindowRunsSqlShowsRowsOrChangesAndKeepsHistory()
        {
            using (MainForm form = NewFormWithCustomers())
            {
                Select(form, "SQL");
                Assert.True(form.queryPane.Visible);
                form.queryPane.sqlBox.Text = "UPDATE Customers SET City = 'Bodo' WHERE City = 'Bergen'";
                form.queryPane.runButton.PerformClick();
                // Two of the four rows are in Bergen, so the update reports 2. A query reports the
                // number of rows it returned without "affected".
                Assert.Equal("2 row(s) affected", form.queryPane.status.Text);
                Assert.Equal(new object[] { "Alda", "Ola" }, Rows(form, "SELECT Name FROM Customers WHERE City = 'Bodo' ORDER BY Name"));
                Assert.Equal("2 row(s)", form.queryPane.status.Text);

                List<string> error = new List<string>();
                WithDialogs(() => Rows(form, "SELEC Name FROM Customers"), Read(error, DialogResult.OK));
                Assert.Contains(error, text => text.Contains("Error "));

                // The failed statement is counted too: three runs make three entries. Index 2
                // holds the UPDATE, the first run, so the newest entry comes first, and choosing
                // an entry loads it into the SQL box.
                Assert.Equal(3, form.Configuration.SQLHistory.Count);
                form.queryPane.historyBox.SelectedIndex = 2;
                Assert.StartsWith("UPDATE", form.queryPane.sqlBox.Text);
            }
        }

        [Fact]
        public void QueryWindowRunsTheStatementsTheEngineCarriesOutItself()
        {
            using (MainForm form = NewFormWithCustomers())
            {
                Select(form, "SQL");
                Assert.Empty(Rows(form, "CREATE VIEW Cities AS SELECT City FROM Customers"));
                // DDL reports zero rows affected, and a script that is only a comment still runs
                // without an error box.
                Assert.Equal("0 row(s) affected", form.queryPane.status.Text);
                Assert.Empty(Rows(form, "-- only a comment"));
                Select(form, "Views");
                form.cmRefresh.PerformClick();
                // Selecting the Views folder leaves it as the selected node, so after Refresh its
                // children are the views.
                Assert.Equal(new[] { "Cities" }, Texts(form.mainTreeView.SelectedNode));

                Select(form, "SQL");
                Assert.Empty(Rows(form, "DROP VIEW Cities"));
                // COUNT(*) comes back as a long, hence 4L. The view's name must not be listed
                // among the table names.
                Assert.Equal(new object[] { 4L }, Rows(form, "SELECT COUNT(*) FROM Customers"));
                Assert.Empty(form.database.GetTableNames().FindAll(name => name == "Cities"));
            }
        }

        [Fact]
        public void QueryIsSavedAndOpenedAgain()
        {
            string file = TempFile("query.sql");
            using (MainForm form = NewFormWithDatabase())
            {
                form.newQueryToolStripMenuItem.PerformClick();
                form.queryPane.sqlBox.Text = "SELECT 1";
                WithDialogs(() => form.saveQueryToolStripMenuItem.PerformClick(), FileAnswer(file));
                // The file holds exactly the box text, with nothing appended.
                Assert.Equal("SELECT 1", File.ReadAllText(file));

                form.toolStripButtonNewQuery.PerformClick();
                Assert.Equal("", form.queryPane.sqlBox.Text);
                WithDialogs(() => form.toolStripButtonOpenQuery.PerformClick(), FileAnswer(file));
                Assert.Equal("SELECT 1", form.queryPane.sqlBox.Text);
                // Opening a query file also switches the tree to the SQL node, where the query
                // pane lives.
                Assert.Equal("SQL", form.mainTreeView.SelectedNode.Text);
            }
        }

        [Fact]
        public void PictureBoxTakesAnImageAndShowsOtherDataAtItsOwnCorner()
        {
            using (MyPictureBox picture = new MyPictureBox())
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(30, 20))
            {
                picture.Location = new System.Drawing.Point(40, 50);
                // Two bytes are not an image, so the box shows them in a child control placed at
                // its own top-left corner, whatever the box's Location.
                picture.ImageFromByteArray = new byte[] { 1, 2 };
                Assert.Equal(System.Drawing.Point.Empty, picture.Controls[0].Location);
                // The property takes a Bitmap as well as bytes; the box then sizes itself to the
                // image, 30 by 20 here.
                picture.ImageFromByteArray = bitmap;
                Assert.Equal(bitmap.Size, picture.Image.Size);
                Assert.Equal(bitmap.Size, picture.Size);
            }
        }

        [Fact]
        public void DataGridSavesInsertsEditsAndDeletesWithIdentityAndDefaults()
        {
            using (MainForm form = NewFormWithCustomers())
            {
                form.RunDDLSQL("UPDATE Customers SET Photo = X'01020304' WHERE Name = 'Alda'");
                Select(form, "Tables", "Customers", "Data");
                TableDataPane pane = form.dataPane;
                // Bytes written by the SQL hex literal come back unchanged through the pane's
                // picture box.
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, pane.picture.ImageFromByteArray);

                pane.newRowButton.PerformClick();
                // The pane's table is bound through a CurrencyManager. Setting a field on its
                // current row and calling EndCurrentEdit commits the new row into the DataTable.
                CurrencyManager rows = (CurrencyManager)pane.BindingContext[pane.table];
                ((DataRowView)rows.Current)["Name"] = "Nina";
                rows.EndCurrentEdit();
                pane.table.Rows[1]["Name"] = "Vilde";
                // Position 2 is the third row; it is deleted after the second row has been renamed
                // directly in the DataTable.
                rows.Position = 2;
                pane.deleteRowButton.PerformClick();
                Application.DoEvents();

                Assert.Equal("Alda,Vilde,Ola,Nina", Names(form));
                // The deleted row's Id 3 is not reused: the new row gets 5 from the identity, and
                // City gets its default because the insert left it unset.
                Assert.Equal(new object[] { 5 }, pane.table.Rows.Cast<DataRow>().Where(r => (string)r["Name"] == "Nina").Select(r => r["Id"]));
                Assert.Equal("Oslo", pane.table.Rows[3]["City"]);
                Select(form, "SQL");
                // Reading the table back by Id through SQL shows the database holds the same four
                // rows as the grid.
                Assert.Equal(new object[] { "Alda", "Vilde", "Ola", "Nina" }, Rows(form, "SELECT Name FROM Customers ORDER BY Id"));
            }
        }

        [Fact]
        public void DataPaneAppliesFilterOrderScopeFullTextAndFind()
        {
            using (MainForm form = NewFormWithCustomers())
            {
                Select(form, "Tables", "Customers", "Data");
                TableDataPane pane = form.dataPane;
                pane.tabs.SelectedIndex = 1;
                pane.filterCheck.Checked = true;
                pane.filterBox.Text = "City <> 'Tromso'";
                pane.indexBox.SelectedItem = "IX_City";
                pane.applyButton.PerformClick();
                // The filter drops the single Tromso row. IX_City then orders the Bergen rows by
                // Name descending ahead of the Oslo row.
                Assert.Equal("Ola,Alda,Vio", Names(form));

                pane.scopeCheck.Checked = true;
                // Scope keys list index column values separated by semicolons, in IX_City's column
                // order; the filter stays on while the scope applies.
                pane.lowBox.Text = "Bergen; Ola";
                pane.highBox.Text = "Bergen";
                pane.applyButton.PerformClick();
                Assert.Equal("Ola", Names(form));

                pane.scopeCheck.Checked = false;
                pane.ftsCheck.Checked = true;
                pane.ftsFieldBox.SelectedItem = "Name";
                // With the scope off but the filter and index kept, the full-text search for "l"
                // in Name leaves two Bergen rows in index order.
                pane.patternBox.Text = "l";
                pane.applyButton.PerformClick();
                Assert.Equal("Ola,Alda", Names(form));

                pane.findBox.Text = "Name = 'Alda'";
                pane.findButton.PerformClick();
                Assert.Equal(1, pane.grid.CurrentRow.Index);
                // Find moves to the row at index 1 of the current view. The configuration, keyed
                // by the table name in lower case, then stores that record number and the index in
                // use.
                TableConfigInfo info = form.Configuration["customers"].Value;
                Assert.Equal(1, info.RecNo);
                Assert.Equal("IX_City", info.IndexName);
            }
        }

        [Fact]
        public void AWriteTheEngineRefusesIsReportedAndUndoneInTheGrid()
        {
            using (MainForm form = NewFormWithCustomers())
            {
                string file = form.fileName;
                form.closeDBtoolStripMenuItem.PerformClick();
                form.AccessMode = VistaDBDatabaseOpenMode.NonexclusiveReadOnly;
                Assert.True(form.OpenDatabase(file, null));
                // Only this one open is read-only; the mode is set back so it does not carry over.
                form.AccessMode = VistaDBDatabaseOpenMode.NonexclusiveReadWrite;
                Select(form, "Tables", "Customers", "Data");
                TableDataPane pane = form.dataPane;

                List<string> error = new List<string>();
                pane.table.Rows[0]["Name"] = "Changed";
                // Flush pushes the pending edit to the engine, which refuses it. The error box
                // must show an "Error " number, and the grid must revert the row to its stored
                // value.
                WithDialogs(() => pane.Flush(), Read(error, DialogResult.OK));
                Assert.Contains(error, text => text.Contains("Error 122"));
                Assert.Equal("Alda", pane.table.Rows[0]["Name"]);
            }
        }

        [Fact]
        public void ConfigurationIsSavedAndOpenedAgainIntoThePanes()
        {
            string config = TempFile("config.xml");
            using (MainForm form = NewFormWithCustomers())
            {
                string file = form.fileName;
                Select(form, "Tables", "Customers", "Data");
                form.dataPane.filterCheck.Checked = true;
                form.dataPane.filterBox.Text = "City = 'Bergen'";
                form.dataPane.tabs.SelectedIndex = 1;
                Select(form, "SQL");
                Rows(form, "SELECT 2");
                WithDialogs(() => form.saveConfigurationToolStripMenuItem.PerformClick(), FileAnswer(config));

                form.closeDBtoolStripMenuItem.PerformClick();
                Assert.True(form.OpenDatabase(file, null));
                Select(form, "Tables", "Customers", "Data");
                // After the reopen, the earlier filter is no longer applied, so all four rows show
                // until the saved configuration is loaded.
                Assert.Equal(4, form.dataPane.table.Rows.Count);
                WithDialogs(() => form.openDatabaseConfigurationToolStripMenuItem.PerformClick(), FileAnswer(config));
                // Loading the file re-applies the Bergen filter, with no index chosen, and
                // restores the settings tab and a history holding only the one query run before
                // saving; it also records the file as the current configuration.
                Assert.Equal("Alda,Ola", Names(form));
                Assert.Equal(1, form.dataPane.tabs.SelectedIndex);
                Assert.Equal(new object[] { "SELECT 2" }, form.Configuration.SQLHistory.ToArray());
                Assert.Equal(config, form.configFile);
            }
        }

        [Fact]
        public void TransactionsNestAndARollbackUndoesWhatTheQueryAndTheGridWrote()
        {
            using (MainForm form = NewFormWithCustomers())
            {
                // Two starts nest: the label shows level 2 and the rollback button is enabled.
                form.toolStripButtonStart.PerformClick();
                form.toolStripButtonStart.PerformClick();
                Assert.Equal("2", form.toolStripLabelTransLevel.Text);
                Assert.True(form.toolStripLabelTransLevel.Available && form.toolStripButtonRollBack.Enabled);

                Select(form, "SQL");
                Rows(form, "DELETE FROM Customers WHERE City = 'Bergen'");
                Select(form, "Tables", "Customers", "Data");
                form.dataPane.table.Rows[0]["Name"] = "Viola";
                // The query's delete and the grid edit both happened inside the inner level. One
                // rollback undoes both and leaves level 1, so the grid shows all four original
                // names again.
                form.toolStripButtonRollBack.PerformClick();
                Assert.Equal("1", form.toolStripLabelTransLevel.Text);
                Assert.Equal("Alda,Vio,Kari,Ola", Names(form));

                form.toolStripButtonCommit.PerformClick();
                Assert.Equal(0, form.database.TransactionLevel);
                // Committing the last level hides the label and disables commit.
                Assert.False(form.toolStripLabelTransLevel.Available || form.toolStripButtonCommit.Enabled);
            }
        }
    }
}
