/*
 * Drives the real DBASampleTool MainForm through its menu items and checks the results in the
 * tree, in the list, in the database and in the saved settings. A menu click opens modal dialogs
 * and blocks, so each test passes ProgramHelper.WithDialogs one answer callback per expected
 * dialog, and a timer hands those callbacks the dialogs in the order they appear. Click, Xml,
 * Passwords and Password build such answers, and PrintedPages runs the print preview's document
 * onto a bitmap. Each test opens a new form with a fresh temporary database, and
 * OptionsKeepTheAccessModeAndRecentDatabases restores AccessMode in the saved settings afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// DBASampleTool: XML import and export, print, database properties, encryption settings, options.
    /// </summary>
    public class DatabaseToolsTests
    {
        /// <summary>
        /// Columns are named C0, C1 and so on, all Int. The table is made directly on
        /// form.database, so the tree shows it only after a refresh.
        /// </summary>
        private static void AddTable(MainForm form, string name, int columns)
        {
            IVistaDBTableSchema schema = form.database.NewTable(name);
            for (int i = 0; i < columns; i++)
                schema.AddColumn("C" + i, VistaDBType.Int, 0, 0);
            form.database.CreateTable(schema, false, false).Dispose();
        }

        /// <summary>
        /// Builds Customers, with an identity, a captioned and described Name and a primary key,
        /// plus a two-column Orders, and inserts two customers and one order. It then selects and
        /// refreshes the Tables node so the tree and the list show them.
        /// </summary>
        private static MainForm NewFormWithTables()
        {
            MainForm form = NewFormWithDatabase();
            IVistaDBTableSchema schema = form.database.NewTable("Customers");
            schema.AddColumn("Id", VistaDBType.Int, 0, 0);
            schema.DefineIdentity("Id", "1", "1");
            schema.AddColumn("Name", VistaDBType.NVarChar, 40, 0);
            schema.DefineColumnAttributes("Name", false, false, false, false, "Customer", "the name");
            schema.DefineIndex("PK_Customers", "Id", true, true);
            form.database.CreateTable(schema, false, false).Dispose();
            AddTable(form, "Orders", 2);
            // Orders has no named columns, so VALUES (1, 12) fills C0 and C1.
            form.RunDDLSQL("INSERT INTO Customers (Name) VALUES ('Alda'), ('Vio'); INSERT INTO Orders VALUES (1, 12)");
            Select(form, "Tables");
            form.cmRefresh.PerformClick();
            return form;
        }

        // clicks a button after the answer returns (the dialogs it opens get answered too), then closes the dialog
        private static void Click(Form dialog, string button, Action after = null)
        {
            // The click is posted, so it runs inside the dialog's own modal loop after this answer
            // returns. Dialogs the button opens are answered by the next callbacks given to
            // WithDialogs while PerformClick blocks.
            dialog.BeginInvoke((Action)(() =>
            {
                AllControls(dialog).OfType<Button>().First(b => b.Text == button).PerformClick();
                after?.Invoke();
                // If the button did not close the dialog itself, Cancel closes it so the menu
                // click can return.
                if (dialog.DialogResult == DialogResult.None)
                    dialog.DialogResult = DialogResult.Cancel;
            }));
        }

        // the XML dialog's status line after a button pressed on a file
        private static string Xml(MainForm form, string file, string button, params Action<Form>[] errors)
        {
            // The status is read inside the posted action, before the dialog closes.
            string status = null;
            Action<Form> answer = dialog =>
            {
                ((XmlImportExportForm)dialog).FileName = file;
                Click(dialog, button, () => status = ((XmlImportExportForm)dialog).statusLabel.Text);
            };
            // The XML dialog is answered first; any error callbacks then answer the message boxes
            // its button raises, in order.
            WithDialogs(() => form.xMLImportAndExportToolStripMenuItem.PerformClick(), errors.Prepend(answer).ToArray());
            return status;
        }

        [Fact]
        public void XmlExportAndImportCarryTablesWithTheirRows()
        {
            string file = TempFile("tables.xml");
            using (MainForm form = NewFormWithTables())
            {
                Assert.Equal("2 table(s) exported to " + file, Xml(form, file, "Export"));
                // Creating a new database replaces the open one, so the import goes into an empty
                // file.
                form.CreateDatabase(TempFile("target.vdb6"), null, 4, 1033, false, null);
                Assert.Equal("2 table(s) imported from " + file, Xml(form, file, "Import"));

                Assert.Equal(new[] { "Customers", "Orders" }, Texts(form.mainTreeView.SelectedNode));
                // ListValue returns the list's second column as text, here the row counts 2 and 1.
                Assert.Equal(new[] { "2", "1" }, new[] { ListValue(form, "Customers"), ListValue(form, "Orders") });
                IVistaDBTableSchema schema = form.database.TableSchema("Customers");
                // Length, description, primary flag and identity seed all survive the export and
                // import.
                Assert.Equal(new object[] { 40, "the name", true, "1" },
                    new object[] { schema["Name"].MaxLength, schema["Name"].Description, schema.Indexes["PK_Customers"].Primary, schema.Identities["Id"].SeedValue });
            }
        }

        [Fact]
        public void XmlCarriesATableMadeInSqlWithItsTypesAndColumnKey()
        {
            string file = TempFile("fruit.xml");
            using (MainForm form = NewFormWithDatabase())
            {
                // The key is declared on the column in SQL, not through a DDA index definition.
                form.RunDDLSQL("CREATE TABLE Fruit (Id INTEGER PRIMARY KEY, Name NVARCHAR(20), Price MONEY); INSERT INTO Fruit VALUES (1, 'Apple', 2.5)");
                Assert.Equal("1 table(s) exported to " + file, Xml(form, file, "Export"));
                form.CreateDatabase(TempFile("target.vdb6"), null, 4, 1033, false, null);
                Assert.Equal("1 table(s) imported from " + file, Xml(form, file, "Import"));

                IVistaDBTableSchema schema = form.database.TableSchema("Fruit");
                Assert.Equal(new[] { "Int", "NVarChar", "Money" }, schema.Select(column => column.Type.ToString()));
                Assert.Equal(20, schema["Name"].MaxLength);
                // Exactly one index must be primary, keyed on Id.
                Assert.Equal("Id", schema.Indexes.Values.Single(index => index.Primary).KeyExpression);
                Assert.Equal("1", ListValue(form, "Fruit"));
            }
        }

        [Fact]
        public void XmlImportReportsAFileThatIsNotAnExportAndKeepsNothingOfAFailedOne()
        {
            string file = TempFile("tables.xml");
            using (MainForm form = NewFormWithTables())
            {
                Xml(form, file, "Export");
                form.CreateDatabase(TempFile("target.vdb6"), null, 4, 1033, false, null);
                // Two bad inputs are tried: text that is not XML, and well-formed XML that holds
                // no tables.
                foreach (string text in new[] { "not xml at all", "<?xml version=\"1.0\"?><root><a>1</a></root>" })
                {
                    string bad = TempFile("bad.xml");
                    File.WriteAllText(bad, text);
                    List<string> texts = new List<string>();
                    // The status stays empty, and the message box's texts are collected to check
                    // its wording.
                    Assert.Equal(string.Empty, Xml(form, bad, "Import", Read(texts, DialogResult.OK)));
                    Assert.Contains(texts, t => t.Contains("is not an XML file of tables"));
                }

                AddTable(form, "Orders", 1); // lacks a column of the file's Orders: no row fits, the import is undone
                List<string> error = new List<string>();
                Xml(form, file, "Import", Read(error, DialogResult.OK));
                Assert.Contains(error, text => text.Contains("Error "));
                // Customers from the file was not kept either, so the whole import was undone, not
                // just Orders.
                Assert.Equal(new[] { "Orders" }, form.database.GetTableNames());
                Assert.Equal(0, form.database.OpenTable("Orders", false, true).RowCount);
            }
        }

        // prints the preview's document on a bitmap: whether more pages follow each; closes the preview and, first,
        // the message box of Mono's preview when there is no printer
        private static List<bool> PrintedPages(MainForm form, out string title)
        {
            List<bool> pages = new List<bool>();
            string name = null;
            // OnBeginPrint and OnPrintPage are non-public PrintDocument methods. They are called
            // by reflection to run the document's print handlers without a printer.
            MethodInfo[] raise = new[] { "OnBeginPrint", "OnPrintPage" }.Select(m => typeof(PrintDocument).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance)).ToArray();
            // The timer fires during PerformClick, which blocks while the preview is modal.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, args) =>
            {
                // Reversed so the latest dialog, such as a message box over the preview, is closed
                // before the one behind it.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).Reverse().ToList())
                {
                    // Checking name makes the document print only once, even if the preview is
                    // still open on a later tick.
                    if (dialog is PrintPreviewDialog preview && name == null)
                    {
                        name = preview.Document.DocumentName;
                        raise[0].Invoke(preview.Document, new object[] { new PrintEventArgs() });
                        // Pages are drawn on a fixed bitmap. The loop keeps going while the last
                        // page reports more pages, and stops after 10 pages.
                        using (Graphics graphics = Graphics.FromImage(new Bitmap(827, 1169)))
                            while (pages.Count == 0 || pages.Last() && pages.Count < 10)
                            {
                                // Margins are 100 pixels on each side inside the 827 by 1169 page
                                // bounds.
                                PrintPageEventArgs e = new PrintPageEventArgs(graphics, new Rectangle(100, 100, 627, 969), new Rectangle(0, 0, 827, 1169), null);
                                raise[1].Invoke(preview.Document, new object[] { e });
                                pages.Add(e.HasMorePages);
                            }
                    }
                    // Every open modal dialog gets Cancel, which ends the menu click.
                    dialog.BeginInvoke((Action)(() => dialog.DialogResult = DialogResult.Cancel));
                }
            };
            timer.Start();
            form.printMainWindowToolStripMenuItem.PerformClick();
            // Reached only after the preview has closed and the click has returned.
            timer.Dispose();
            title = name;
            return pages;
        }

        [Fact]
        public void PrintPreviewPrintsTheSelectedNodesPropertiesPageByPage()
        {
            using (MainForm form = NewFormWithTables())
            {
                Select(form, "Tables", "Customers");
                // A table node's properties fit on one page, and the document is named after the
                // node's full path.
                Assert.Equal(new[] { false }, PrintedPages(form, out string title));
                Assert.Equal(form.mainTreeView.SelectedNode.FullPath, title);

                Select(form, "Tables");
                // PaneTable shows what gets printed: for the Tables node, one row per table with
                // its row count.
                Assert.Equal(new[] { "Table", "Row Count" }, form.PaneTable().Columns.Cast<DataColumn>().Select(column => column.ColumnName));
                Select(form, "SQL");
                form.queryPane.sqlBox.Text = "SELECT Name, Id FROM Customers ORDER BY Id";
                form.queryPane.runButton.PerformClick();
                DataTable printed = form.PaneTable();
                // Query results are held as strings, column names first.
                Assert.Equal(new object[] { "Name", "Id", "Alda", "1", "Vio", "2" },
                    printed.Columns.Cast<DataColumn>().Select(column => (object)column.ColumnName).Concat(printed.Rows.Cast<DataRow>().SelectMany(row => row.ItemArray)));
                Assert.Equal(new[] { false }, PrintedPages(form, out title));

                // 80 columns are too many for one page, so the Columns node prints on two pages:
                // more pages after the first, none after the second.
                AddTable(form, "Wide", 80);
                Select(form, "Tables");
                form.cmRefresh.PerformClick();
                Select(form, "Tables", "Wide", "Columns");
                Assert.Equal(new[] { true, false }, PrintedPages(form, out title));
            }
        }

        [Fact]
        public void DatabasePropertiesShowTheDatabaseAndKeepAChangedDescription()
        {
            using (MainForm form = NewFormWithDatabase())
            {
                string file = form.fileName;
                List<string> values = new List<string>();
                WithDialogs(() => form.databasePropertiesToolStripMenuItem.PerformClick(), dialog =>
                {
                    // Takes the value column, the second subitem, of the dialog's only ListView.
                    values.AddRange(AllControls(dialog).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text));
                    ((DatabasePropertiesForm)dialog).Description = "changed";
                    dialog.DialogResult = DialogResult.OK;
                });
                // Intersect ignores the other properties and checks that the file, description and
                // page size are among the values shown.
                Assert.Equal(new[] { file, "test database", "4 Kb" }, values.Intersect(new[] { file, "test database", "4 Kb" }));
                Assert.Equal("changed", ListValue(form, "Description"));

                // Reopening the file shows the new description was written to the database, not
                // just to the list.
                form.OpenDatabase(file, null);
                Assert.Equal("changed", form.database.Description);
            }
        }

        private static Action<Form> Passwords(string password, string confirm)
        {
            return dialog =>
            {
                // The first box takes the password and the second its confirmation.
                TextBox[] boxes = AllControls(dialog).OfType<TextBox>().ToArray();
                boxes[0].Text = password;
                boxes[1].Text = confirm;
                // Click presses OK after this answer returns, so a message box it raises goes to
                // the next answer.
                Click(dialog, "OK");
            };
        }

        private static Action<Form> Password(string password)
        {
            return dialog => { ((InputForm)dialog).Value = password; dialog.DialogResult = DialogResult.OK; };
        }

        [Fact]
        public void EncryptionSettingsSetChangeAndRemoveThePasswordOpeningAsksFor()
        {
            using (MainForm form = NewFormWithDatabase())
            {
                string file = form.fileName;
                List<string> texts = new List<string>();
                // Different passwords raise a message box, and the database stays unencrypted.
                WithDialogs(() => form.encryptionSettingsToolStripMenuItem.PerformClick(), Passwords("first", "other"), Read(texts, DialogResult.OK));
                Assert.Contains("The passwords differ.", texts);
                Assert.False(form.IsDbEncrypted);
                WithDialogs(() => form.encryptionSettingsToolStripMenuItem.PerformClick(), Passwords("first", "first"));
                Assert.True(form.IsDbEncrypted);
                // A second run on an encrypted database changes the password.
                WithDialogs(() => form.encryptionSettingsToolStripMenuItem.PerformClick(), Passwords("second", "second"));

                // The old password no longer opens the file: OpenDatabase returns false and
                // reports an error containing "Error 116".
                WithDialogs(() => Assert.False(form.OpenDatabase(file, null)), Password("first"), Read(texts, DialogResult.OK));
                Assert.Contains(texts, text => text.Contains("Error 116"));
                WithDialogs(() => Assert.True(form.OpenDatabase(file, null)), Password("second"));
                Assert.True(form.IsDbEncrypted);

                // Empty passwords remove the encryption, so the next open needs no password
                // dialog.
                WithDialogs(() => form.encryptionSettingsToolStripMenuItem.PerformClick(), Passwords("", ""));
                Assert.False(form.IsDbEncrypted);
                Assert.True(form.OpenDatabase(file, null));
            }
        }

        [Fact]
        public void OptionsKeepTheAccessModeAndRecentDatabases()
        {
            // Settings are saved to disk, so AccessMode is restored in finally even if an
            // assertion fails.
            try
            {
                using (MainForm form = NewFormWithDatabase())
                {
                    string file = form.fileName;
                    form.CloseDatabase();
                    Settings.Default.RecentDatabases = new StringCollection { "/a.vdb6", file };
                    form.FillRecentDatabases();
                    WithDialogs(() => form.optionsToolStripMenuItem.PerformClick(), dialog =>
                    {
                        // Picks read-only access in the only combo box, then removes "/a.vdb6"
                        // from the only list box.
                        AllControls(dialog).OfType<ComboBox>().Single().SelectedItem = VistaDBDatabaseOpenMode.NonexclusiveReadOnly;
                        AllControls(dialog).OfType<ListBox>().Single().SelectedItem = "/a.vdb6";
                        AllControls(dialog).OfType<Button>().First(b => b.Text == "Remove").PerformClick();
                        dialog.DialogResult = DialogResult.OK;
                    });
                    Assert.Equal("NonexclusiveReadOnly", form.toolStripDropDownButtonAccessMode.Text);
                    // Reload rereads the stored settings, which shows that OK saved them rather
                    // than only changing them in memory.
                    Settings.Default.Reload();
                    Assert.Equal(VistaDBDatabaseOpenMode.NonexclusiveReadOnly, Settings.Default.AccessMode);
                    Assert.Equal(new[] { file }, Settings.Default.RecentDatabases.Cast<string>());
                }
            }
            finally
            {
                // Puts back the mode NewFormWithDatabase sets, so later tests start the same way.
                Settings.Default.AccessMode = VistaDBDatabaseOpenMode.NonexclusiveReadWrite;
                Settings.Default.Save();
            }
        }
    }
}
