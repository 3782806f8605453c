/*
 * Drives the tool's main window through its menus, toolbar and context menus, one user scenario
 * per test, and checks what the tree, the property list, the enabled commands and the open
 * database handle show afterwards. Most tests start from NewFormWithDatabase or a fresh MainForm.
 * Steps that raise a modal dialog run inside WithDialogs, whose handlers fill in or press the
 * dialog and collect the texts it shows for later assertions. The window-position test relies on
 * one MainForm storing its bounds when it closes and the next one reading them back, so that
 * setting is shared with every other test that builds a form.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBASampleTool;
using VistaDB;
using VistaDB.DDA;
using Xunit;
using static BackEnd.Tests.ProgramHelper;
using Settings = DBASampleTool.Properties.Settings;

namespace BackEnd.Tests
{
    /// <summary>
    /// DBASampleTool: start, new, open, reopen, close, browse, about, exit and errors.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The first form has to be shown before its bounds are set and it is closed. The second
        /// form is never shown, yet it already reports a manual start position and the saved
        /// rectangle, so its constructor must restore them.
        /// </summary>
        [Fact]
        public void WindowComesBackWhereItWasLeft()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                form.Bounds = new Rectangle(40, 30, 900, 640);
                form.Close();
            }

            using (MainForm form = new MainForm())
            {
                Assert.Equal(FormStartPosition.Manual, form.StartPosition);
                Assert.Equal(new Rectangle(40, 30, 900, 640), form.Bounds);
            }
        }

        [Fact]
        public void NewDatabaseDialogCreatesAndOpensTheDatabase()
        {
            string file = TempFile("new.vdb6");
            using (MainForm form = new MainForm())
            {
                form.Show();
                List<string> texts = new List<string>();
                // The handler queues its clicks with BeginInvoke so they run once the modal
                // dialog's message loop is running. The first accept, with no file name, must
                // leave the dialog open and show a message that ends up in texts. The second
                // accept, with the name set, completes the creation.
                WithDialogs(() => form.newToolStripMenuItem.PerformClick(), dialog => dialog.BeginInvoke((System.Action)(() =>
                {
                    ((Button)dialog.AcceptButton).PerformClick(); // without a file name
                    ((NewDatabaseForm)dialog).FileName = file;
                    ((Button)dialog.AcceptButton).PerformClick();
                })), Read(texts, DialogResult.OK));

                Assert.Contains("Enter a file name.", texts);

                Assert.True(File.Exists(file));
                Assert.Equal("new.vdb6", form.mainTreeView.Nodes[0].Text);
                // The root node carries the file name without its folder, and a new database gets
                // exactly these five folders in this order.
                Assert.Equal(new[] { "SQL", "Tables", "Views", "Relationships", "Programmability" }, Texts(form.mainTreeView.Nodes[0]));
                Assert.Equal(file, ListValue(form, "Database path"));
                Assert.True(form.toolStripCreateTable.Enabled);
            }
        }

        /// <summary>
        /// NewFormWithDatabase is given a password here, so the file is encrypted. Passing null to
        /// OpenDatabase makes the form ask through an InputForm. A wrong value must leave database
        /// null and show an error whose text carries the engine's error number; the right value
        /// opens the file.
        /// </summary>
        [Fact]
        public void EncryptedDatabaseAsksForItsPasswordAndRefusesAWrongOne()
        {
            string file;
            using (MainForm form = NewFormWithDatabase("secret"))
            {
                file = form.fileName;
                form.closeDBtoolStripMenuItem.PerformClick();

                List<string> error = new List<string>();
                WithDialogs(() => Assert.False(form.OpenDatabase(file, null)),
                    dialog => { ((InputForm)dialog).Value = "wrong"; dialog.DialogResult = DialogResult.OK; },
                    Read(error, DialogResult.OK));
                Assert.Null(form.database);
                Assert.Contains(error, text => text.Contains("116"));

                WithDialogs(() => Assert.True(form.OpenDatabase(file, null)),
                    dialog => { ((InputForm)dialog).Value = "secret"; dialog.DialogResult = DialogResult.OK; });
                Assert.True(form.IsDbEncrypted);
            }
        }

        [Fact]
        public void ReadOnlyAccessModeOffersNoChanges()
        {
            using (MainForm form = NewFormWithDatabase())
            {
                string file = form.fileName;
                form.closeDBtoolStripMenuItem.PerformClick();
                // The access mode is picked from the toolbar drop-down by its item text before
                // opening, the way a user would.
                form.toolStripDropDownButtonAccessMode.DropDownItems.Cast<ToolStripItem>()
                    .First(item => item.Text == "NonexclusiveReadOnly").PerformClick();
                Assert.True(form.OpenDatabase(file, null));

                Assert.True(form.ReadOnly);
                Assert.False(form.toolStripCreateTable.Enabled);
                Select(form, "Tables");
                Assert.False(form.cmCreateTbl.Available);
                // Puts the mode back to read-write after the checks, as the read-only write test
                // in QueryDataTests also does once its open has happened.
                form.AccessMode = VistaDBDatabaseOpenMode.NonexclusiveReadWrite;
            }
        }

        [Fact]
        public void ReopenListsRecentDatabasesAndOpensTheChosenOne()
        {
            using (MainForm form = NewFormWithDatabase())
            {
                string file = form.fileName;
                // The toolbar Close button must clear the handle and the tree and bring back the
                // bare window title.
                form.toolStripClose.PerformClick();
                Assert.Null(form.database);
                Assert.Equal(WindowTitle(), form.Text);
                Assert.Empty(form.mainTreeView.Nodes);

                // The file just closed is expected first in both the Reopen submenu and the Open
                // split button's list, so the most recent entry comes first.
                Assert.Equal(file, form.ReopenDBMenuItem.DropDownItems[0].Text);
                Assert.Equal(file, form.toolStripSplitButtonOpen.DropDownItems[0].Text);
                form.ReopenDBMenuItem.DropDownItems[0].PerformClick();
                Assert.NotNull(form.database);
                Assert.Equal(file, form.fileName);
            }
        }

        /// <summary>
        /// Returns the title the window shows with no database open, which is what the reopen test
        /// compares against after closing.
        /// </summary>
        private static string WindowTitle()
        {
            return MainForm.WindowTitle;
        }

        [Fact]
        public void TreeShowsTheObjectsAndTheListTheirProperties()
        {
            using (MainForm form = NewFormWithDatabase())
            {
                // The table is built through the DDA schema API. CreateTable returns an open table
                // that is disposed at once, since only the schema matters here; the view then
                // comes from plain SQL.
                IVistaDBTableSchema schema = form.database.NewTable("Customers");
                schema.AddColumn("Id", VistaDBType.Int, 0, 0);
                schema.AddColumn("Name", VistaDBType.NVarChar, 40, 0);
                schema.DefineColumnAttributes("Name", true, false, false, false, "Customer", "the customer's name");
                schema.DefineIndex("PK_Customers", "Id", true, true);
                form.database.CreateTable(schema, false, false).Dispose();
                form.RunDDLSQL("CREATE VIEW [Names] AS SELECT Name FROM Customers");

                Select(form, "Tables");
                // The tree does not pick up new objects by itself; Refresh on the selected folder
                // must run before the table appears under it.
                form.cmRefresh.PerformClick();
                TreeNode table = Select(form, "Tables", "Customers");
                Assert.Equal(new[] { "Columns", "Indexes", "Constraints", "Foreign Keys", "Data", "Triggers" }, Texts(table));
                Assert.Equal("0", ListValue(form, "Row Count"));
                // With a table node selected, the drop-table command is offered and the drop-view
                // command is not.
                Assert.True(form.cmDropTbl.Available);
                Assert.False(form.cmDropView.Available);

                Select(form, "Tables", "Customers", "Columns", "Name");
                Assert.Equal("NVarChar", ListValue(form, "Type"));
                Assert.Equal("the customer's name", ListValue(form, "Description"));
                Select(form, "Tables", "Customers", "Indexes", "PK_Customers");
                Assert.Equal("Yes", ListValue(form, "Primary Key"));

                Select(form, "Views");
                form.cmRefresh.PerformClick();
                Select(form, "Views", "Names", "Columns", "Name");
                // A view's column lists the table column it reads from as its base column name.
                Assert.Equal("Name", ListValue(form, "Base Column Name"));
            }
        }

        [Fact]
        public void AboutNamesTheTool()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                List<string> texts = new List<string>();
                WithDialogs(() => form.aboutToolStripMenuItem1.PerformClick(), Read(texts, DialogResult.OK));
                // The About box is expected to mention the same title the main window uses.
                Assert.Contains(texts, text => text.Contains(MainForm.WindowTitle));
            }
        }

        [Fact]
        public void ExitClosesTheDatabaseAndTheWindow()
        {
            // There is no using block, because Exit is expected to dispose the form itself. The
            // handle is kept in a local so the closed check does not depend on the form's field
            // after exit.
            MainForm form = NewFormWithDatabase();
            IVistaDBDatabase database = form.database;

            form.exitToolStripMenuItem.PerformClick();

            Assert.True(database.IsClosed);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void EngineErrorsReachTheErrorBox()
        {
            // Plain text written under a database extension, so opening must fail inside the
            // engine rather than in the tool.
            string file = TempFile("not-a-database.vdb6");
            File.WriteAllText(file, "this is not a database");
            using (MainForm form = new MainForm())
            {
                form.Show();
                List<string> texts = new List<string>();
                // A password is passed, so the only dialog expected is the error box, whose text
                // carries the engine's "Error " prefix.
                WithDialogs(() => Assert.False(form.OpenDatabase(file, "x")), Read(texts, DialogResult.OK));

                Assert.Null(form.database);
                Assert.Contains(texts, text => text.Contains("Error "));
            }
        }
    }
}
