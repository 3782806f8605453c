/*
 * Tests of a database tool's table-objects manager that drive its index, constraint and
 * foreign-key dialogs on a small two-table VistaDB database. Each test checks the result in the
 * tree, the object list and the stored schema. NewForm builds Customers and Orders and refreshes
 * the tree, and Select picks a node. Each test then clicks a menu or toolbar item and passes the
 * dialogs to WithDialogs with Edit, Press or Refused as handlers. Edit fills a TableObjectForm and
 * accepts it, while Refused also collects the error message that follows and cancels the dialog,
 * so a refused change can be checked against an unchanged schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DBASampleTool;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Diagnostic;
using VistaDB.Provider;
using Xunit;
using static BackEnd.Tests.ProgramHelper;

namespace BackEnd.Tests
{
    /// <summary>
    /// DBASampleTool: indexes, constraints and foreign keys through the table-objects manager.
    /// </summary>
    public class TableObjectsTests
    {
        // Customers (Id primary key, Name) with two rows, Orders (Id, CustomerId)
        private static MainForm NewForm()
        {
            // Customers gets the index PK_Customers on Id and Orders gets none, so the foreign-key
            // tests key Orders.CustomerId to the Customers table.
            MainForm form = NewFormWithDatabase();
            IVistaDBTableSchema customers = form.database.NewTable("Customers");
            customers.AddColumn("Id", VistaDBType.Int, 0, 0);
            customers.AddColumn("Name", VistaDBType.NVarChar, 30, 0);
            customers.DefineIndex("PK_Customers", "Id", true, true);
            form.database.CreateTable(customers, false, false).Dispose();
            IVistaDBTableSchema orders = form.database.NewTable("Orders");
            orders.AddColumn("Id", VistaDBType.Int, 0, 0);
            orders.AddColumn("CustomerId", VistaDBType.Int, 0, 0);
            form.database.CreateTable(orders, false, false).Dispose();
            // The two customer rows, Ids 1 and 2, are what later indexes, constraints and foreign
            // keys are checked against.
            Sql(form, "INSERT INTO Customers VALUES (1, 'Alda'), (2, 'Vio')");
            // Selecting Tables before refreshing makes the tree list both tables just created.
            Select(form, "Tables");
            form.cmRefresh.PerformClick();
            return form;
        }

        private static object Sql(MainForm form, string sql)
        {
            // Each call opens and disposes its own connection on the form's database;
            // ExecuteScalar gives the first column of the first row, or null for a statement that
            // returns no rows.
            using (VistaDBConnection connection = new VistaDBConnection(form.database))
            using (VistaDBCommand command = new VistaDBCommand(sql, connection))
                return command.ExecuteScalar();
        }

        private static Action<Form> Edit(Action<TableObjectForm> fill)
        {
            // The handler casts whatever dialog it gets, so it may only answer TableObjectForm
            // dialogs; fill runs before the accept button is clicked.
            return dialog => { fill((TableObjectForm)dialog); ((Button)dialog.AcceptButton).PerformClick(); };
        }

        private static void Key(TableObjectForm dialog, string column, bool descending = false)
        {
            // Items are looked up by key, so the column name must match an item's key; an unknown
            // name yields null and this line throws.
            dialog.KeyList.Items[column].Checked = true;
            if (descending)
                dialog.KeyList.Items[column].SubItems[1].Text = "DESC";
        }

        // the dialog is filled and saved; what the message that follows says is returned, and the dialog cancelled
        private static string Refused(Action click, Action<TableObjectForm> fill)
        {
            // texts gathers every message shown; edit is captured so the message handler can
            // cancel the dialog that raised it.
            List<string> texts = new List<string>();
            TableObjectForm edit = null;
            WithDialogs(click, dialog =>
            {
                fill(edit = (TableObjectForm)dialog);
                // The click is posted with BeginInvoke, so it runs from the dialog's message loop
                // after this handler returns, and the error message it raises goes to the message
                // handler.
                dialog.BeginInvoke((Action)(() => ((Button)dialog.AcceptButton).PerformClick()));
            }, message => { Read(texts, DialogResult.OK)(message); edit.DialogResult = DialogResult.Cancel; });
            // Messages are joined with newlines, so callers look for a phrase with Contains.
            return string.Join("\n", texts);
        }

        [Fact]
        public void IndexIsCreatedModifiedAndDropped()
        {
            using (MainForm form = NewForm())
            {
                Select(form, "Tables", "Customers", "Indexes");
                Assert.True(form.tableObjectsManagerForm.Visible);
                // Key(d, "Name", true) makes a descending key, which is read back from the schema
                // below as "Name DESC".
                WithDialogs(() => form.toolStripMngIndexButton.PerformClick(), Edit(d => { d.NameBox.Text = "IX_Name"; Key(d, "Name", true); d.Unique.Checked = true; }));
                Assert.Equal(new[] { "PK_Customers", "IX_Name" }, Texts(form.mainTreeView.SelectedNode));
                Assert.Equal(2, form.tableObjectsManagerForm.objectList.Items.Count);
                Assert.Equal("Name DESC", form.database.TableSchema("Customers").Indexes["IX_Name"].KeyExpression);

                Select(form, "Tables", "Customers", "Indexes", "IX_Name");
                WithDialogs(() => form.cmAlterIdx.PerformClick(), Edit(d => { d.NameBox.Text = "IX_Names"; d.Unique.Checked = false; }));
                Assert.Equal("IX_Names", form.mainTreeView.SelectedNode.Text);
                // Row 3 repeats the name of row 1, which only succeeds because the rename also
                // cleared Unique.
                Sql(form, "INSERT INTO Customers VALUES (3, 'Alda')");

                // Answering Yes drops the index, leaving only the primary key under Indexes.
                WithDialogs(() => form.cmDropIdx.PerformClick(), Press(DialogResult.Yes));
                Assert.Equal(new[] { "PK_Customers" }, Texts(form.mainTreeView.SelectedNode));
            }
        }

        [Fact]
        public void ConstraintIsCreatedModifiedAndDropped()
        {
            using (MainForm form = NewForm())
            {
                Select(form, "Tables", "Customers");
                // The check expression rejects the name 'Zed'.
                WithDialogs(() => form.CreateConstraintsToolStripMenuItem.PerformClick(), Edit(d => { d.NameBox.Text = "CK_Name"; d.ExpressionBox.Text = "Name <> 'Zed'"; }));
                Assert.Equal(new[] { "CK_Name" }, Texts(form.mainTreeView.SelectedNode));

                Select(form, "Tables", "Customers", "Constraints", "CK_Name");
                WithDialogs(() => form.cmAlterConstr.PerformClick(), Edit(d => d.OnInsert.Checked = false));
                // OnInsert was cleared, so the constraint no longer applies to inserts and this
                // row with 'Zed' is accepted.
                Sql(form, "INSERT INTO Customers VALUES (3, 'Zed')");

                WithDialogs(() => form.toolStripDelConstraint.PerformClick(), Press(DialogResult.Yes));
                // The drop has to clear both the stored schema and the Constraints node.
                Assert.Empty(form.database.TableSchema("Customers").Constraints);
                Assert.Empty(Texts(form.mainTreeView.SelectedNode));
            }
        }

        [Fact]
        public void ForeignKeyIsCreatedModifiedAndDroppedWithTheRelationships()
        {
            using (MainForm form = NewForm())
            {
                Select(form, "Tables", "Orders", "Foreign Keys");
                // FK_Customer keys Orders.CustomerId to Customers, and the new key is also listed
                // under Relationships.
                WithDialogs(() => form.toolStripMngFKButton.PerformClick(), Edit(d => { d.NameBox.Text = "FK_Customer"; Key(d, "CustomerId"); d.PrimaryTable.SelectedItem = "Customers"; }));
                Assert.Equal(new[] { "FK_Customer" }, Texts(Select(form, "Relationships")));
                // Order 10 refers to customer 1, which exists.
                Sql(form, "INSERT INTO Orders VALUES (10, 1)");

                Select(form, "Relationships", "FK_Customer");
                WithDialogs(() => form.cmAlterFK.PerformClick(), Edit(d => d.DeleteIntegrity.SelectedItem = VistaDBReferentialIntegrity.Cascade));
                Sql(form, "DELETE FROM Customers WHERE Id = 1");
                // With Cascade on delete, deleting customer 1 also removes order 10, so the count
                // is 0; the scalar is converted to long before comparing.
                Assert.Equal(0L, Convert.ToInt64(Sql(form, "SELECT COUNT(*) FROM Orders")));

                form.OpenDatabase(form.fileName, null); // no table's schema is loaded
                Select(form, "Relationships", "FK_Customer");
                // Dropping from Relationships must also empty the Orders table's Foreign Keys
                // folder.
                WithDialogs(() => form.cmDropFK.PerformClick(), Press(DialogResult.Yes));
                Assert.Empty(Texts(form.mainTreeView.SelectedNode));
                Assert.Empty(Texts(Select(form, "Tables", "Orders", "Foreign Keys")));
            }
        }

        [Fact]
        public void ChangesTheRowsOrOtherObjectsForbidAreRefusedAndReported()
        {
            using (MainForm form = NewForm())
            {
                // Both statements run in one batch: a second 'Alda' and an order for customer 9,
                // who does not exist, which the refused requests below run into.
                Sql(form, "INSERT INTO Customers VALUES (3, 'Alda'); INSERT INTO Orders VALUES (10, 9)");
                Select(form, "Tables", "Customers", "Indexes");
                Action add = () => form.toolStripMngIndexButton.PerformClick();
                // The new index would reuse the name of the existing index.
                Assert.Contains("already used", Refused(add, d => { d.NameBox.Text = "PK_Customers"; Key(d, "Name"); }));
                // A unique index on Name is refused because two rows now share a name.
                Assert.Contains("Error 150", Refused(add, d => { d.NameBox.Text = "IX_Name"; Key(d, "Name"); d.Unique.Checked = true; }));
                Assert.Contains("primary key", Refused(add, d => { d.NameBox.Text = "PK_Name"; Key(d, "Name"); d.Primary.Checked = true; }));
                // A full-text index on the integer column Id is reported with Error 140.
                Assert.Contains("Error 140", Refused(add, d => { d.NameBox.Text = "FT_Id"; Key(d, "Id"); d.FullText.Checked = true; }));
                // After the four refusals Customers still has only its primary key index.
                Assert.Single(form.database.TableSchema("Customers").Indexes);
                Select(form, "Tables", "Customers", "Constraints");
                // Name <> 'Vio' is refused because row 2 already breaks it.
                Assert.Contains("Error 150", Refused(() => form.toolStripMngConstraintsButton.PerformClick(), d => { d.NameBox.Text = "CK_Name"; d.ExpressionBox.Text = "Name <> 'Vio'"; }));

                Select(form, "Tables", "Orders", "Foreign Keys");
                // The foreign key is refused because order 10 refers to customer 9, who is not in
                // Customers.
                Assert.Contains("Error 150", Refused(() => form.toolStripMngFKButton.PerformClick(), d => { d.NameBox.Text = "FK_Customer"; Key(d, "CustomerId"); d.PrimaryTable.SelectedItem = "Customers"; }));
                Assert.Empty(form.database.Relationships);
            }
        }
    }
}
