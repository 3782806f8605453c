/*
 * Tests of the tool's table designer and column commands. They run on a VistaDB database that
 * WithCustomers fills with a Customers table having an identity Id, an index on City and a
 * constraint on Name. Each test opens a CreateTableForm, ColumnEditForm, view or procedure form
 * from a menu item and finds it in form.childForms by its caption. It fills the form, saves it
 * with its accept button, and then checks the tree, the stored schema and the rows. Messages shown
 * during a save are gathered with WithDialogs and Read, so a failed save can be asserted and the
 * still-open designer edited and saved again. Rows turns a table's contents into one string so
 * whole tables compare in one assertion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DBASampleTool;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Provider;
using Xunit;
using static BackEnd.Tests.ProgramHelper;

namespace BackEnd.Tests
{
    /// <summary>
    /// DBASampleTool: create, alter, copy, empty and drop tables; columns, identities and defaults.
    /// </summary>
    public class TableTests
    {
        private static MainForm WithCustomers()
        {
            MainForm form = NewFormWithDatabase();
            IVistaDBTableSchema schema = form.database.NewTable("Customers");
            schema.AddColumn("Id", VistaDBType.Int, 0, 0);
            // Ids start at 1 and go up by 1, so the two inserts below get Ids 1 and 2 without
            // naming the column.
            schema.DefineIdentity("Id", "1", "1");
            schema.AddColumn("Name", VistaDBType.NVarChar, 20, 0);
            schema.AddColumn("City", VistaDBType.NVarChar, 20, 0);
            schema.DefineIndex("PK_Customers", "Id", true, true);
            schema.DefineIndex("IX_City", "City", false, false);
            // CK_Name rejects an empty Name.
            schema.DefineConstraint("CK_Name", "LENGTH(Name) > 0", null, true, true, false);
            form.database.CreateTable(schema, false, false).Dispose();
            form.RunDDLSQL("INSERT INTO Customers (Name, City) VALUES ('Alda', 'Oslo'), ('Vio', 'Bergen')");
            Select(form, "Tables");
            form.cmRefresh.PerformClick();
            return form;
        }

        private static string Rows(MainForm form, string table)
        {
            // Rows fills a DataTable through a fresh connection that is disposed straight after
            // the fill.
            DataTable rows = new DataTable();
            using (VistaDBConnection connection = new VistaDBConnection(form.database))
            using (VistaDBDataAdapter adapter = new VistaDBDataAdapter("SELECT * FROM " + table, connection))
                adapter.Fill(rows);
            // Columns are joined with ',' and rows with "; "; a NULL is DBNull, whose text is
            // empty, so a NULL last column leaves a trailing comma and an empty table gives "".
            return string.Join("; ", rows.Rows.Cast<DataRow>().Select(row => string.Join(",", row.ItemArray)));
        }

        private static void Ok(Form designer)
        {
            ((Button)designer.AcceptButton).PerformClick();
        }

        [Fact]
        public void NewTableDesignerCreatesTheTableThatStaysAfterReopening()
        {
            using (MainForm form = NewFormWithDatabase())
            {
                Select(form, "Tables");
                form.cmCreateTbl.PerformClick();
                CreateTableForm designer = (CreateTableForm)form.childForms["New Table"];
                designer.nameTextBox.Text = "Products";
                designer.descriptionTextBox.Text = "what we sell";
                // Cells go in column order: name, type, width, three flags, then the identity
                // values "10" and "5", which the inserts below show as seed 10 and step 5.
                designer.columns.Rows.Add("Id", VistaDBType.Int, 0, false, true, true, "10", "5");
                // The new row's first cell becomes current, so the name is typed there; the row's
                // width is left at its default, read back as 50.
                designer.newColumnButton.PerformClick();
                designer.grid.CurrentCell.Value = "Title";
                Ok(designer);

                // Saving closes the designer and removes it both from childForms and from the
                // Window menu.
                Assert.Empty(form.childForms);
                Assert.Equal(0, form.WndtoolStripMenuItem.DropDownItems.Count);
                Assert.Equal("Products", form.mainTreeView.SelectedNode.Text);
                // Title accepts NULL, and the omitted Id is filled by the identity.
                form.RunDDLSQL("INSERT INTO Products (Title) VALUES (NULL)");
                form.RunDDLSQL("INSERT INTO Products (Title) VALUES ('pen')");

                string file = form.fileName;
                // Closing and reopening shows that the description, key, width and rows were
                // written to the file.
                form.CloseDatabase();
                Assert.True(form.OpenDatabase(file, null));
                IVistaDBTableSchema schema = form.database.TableSchema("Products");
                Assert.Equal("what we sell", schema.Description);
                Assert.Equal("Id", schema.Indexes["PRIMARY_KEY"].KeyExpression);
                Assert.Equal(50, schema["Title"].MaxLength);
                // First row: Id 10 with a NULL title after the comma; second row: 10 + 5 = 15.
                Assert.Equal("10,; 15,pen", Rows(form, "Products"));
            }
        }

        [Fact]
        public void AlterTableRenamesAndChangesColumnsKeepingTheRowsAndTheRestOfTheStructure()
        {
            using (MainForm form = WithCustomers())
            {
                Select(form, "Tables", "Customers");
                form.toolStripMenuItemAlterTbl.PerformClick();
                CreateTableForm designer = (CreateTableForm)form.childForms["Alter Table - Customers"];
                designer.grid.CurrentCell = designer.grid.Rows[1].Cells[0];
                Assert.False(designer.grid.BeginEdit(false)); // an existing column keeps its name
                designer.nameTextBox.Text = "Clients";
                // The width of Name goes to 40 and City, row 2, is deleted in the same save.
                designer.columns.Rows[1]["Width"] = 40;
                designer.columns.Rows[2].Delete();
                List<string> error = new List<string>();
                WithDialogs(() => Ok(designer), Read(error, DialogResult.OK)); // IX_City is on the column dropped
                Assert.Contains(error, text => text.Contains("City"));
                // Still named Customers with three columns: nothing of the failed save was
                // applied.
                Assert.Equal(3, form.database.TableSchema("Customers").ColumnCount);
                // RejectChanges undoes every grid edit, the deletion and the width, so the width
                // is set again; the name box keeps "Clients".
                designer.columns.RejectChanges();
                designer.columns.Rows[1]["Width"] = 40;
                // The new row gets only a name; its other cells stay at their defaults.
                designer.columns.Rows.Add()["Column Name"] = "Phone";
                Ok(designer);

                // The Tables folder lists only Clients, so the rename replaced the old node.
                Assert.Equal(new[] { "Clients" }, Texts(form.mainTreeView.Nodes[0].Nodes[1]));
                IVistaDBTableSchema schema = form.database.TableSchema("Clients");
                // Phone is appended after the existing columns, and the identity, constraint and
                // index all survive the change.
                Assert.Equal(new[] { "Id", "Name", "City", "Phone" }, schema.Select(column => column.Name));
                Assert.Equal(40, schema["Name"].MaxLength);
                Assert.NotNull(schema.Identities["Id"]);
                Assert.NotNull(schema.Constraints["CK_Name"]);
                Assert.NotNull(schema.Indexes["IX_City"]);
                // Existing rows keep their values, with NULL in the new Phone column.
                Assert.Equal("1,Alda,Oslo,; 2,Vio,Bergen,", Rows(form, "Clients"));
            }
        }

        [Fact]
        public void CopyTableStructureMakesAnEmptyTableAndRefusesAnExistingName()
        {
            using (MainForm form = WithCustomers())
            {
                Select(form, "Tables", "Customers");
                form.copyStructToolStripMenuItem.PerformClick();
                // The copy designer starts with the source table's name.
                CreateTableForm designer = (CreateTableForm)form.childForms["Copy Table Schema - Customers"];
                List<string> error = new List<string>();
                // Saving under the unchanged name shows an error containing 145 and adds no table.
                WithDialogs(() => Ok(designer), Read(error, DialogResult.OK));
                Assert.Contains(error, text => text.Contains("145"));
                Assert.Equal(new[] { "Customers" }, Texts(form.mainTreeView.Nodes[0].Nodes[1]));

                designer.nameTextBox.Text = "Clients";
                Ok(designer);

                Assert.Equal(new[] { "Clients", "Customers" }, Texts(form.mainTreeView.Nodes[0].Nodes[1]));
                IVistaDBTableSchema copy = form.database.TableSchema("Clients");
                Assert.NotNull(copy.Indexes["IX_City"]);
                Assert.NotNull(copy.Constraints["CK_Name"]);
                // The copy has the structure but no rows, and the source keeps its rows.
                Assert.Equal("", Rows(form, "Clients"));
                Assert.Equal("1,Alda,Oslo; 2,Vio,Bergen", Rows(form, "Customers"));
            }
        }

        [Fact]
        public void DeleteAllRecordsEmptiesTheTableAfterConfirmation()
        {
            using (MainForm form = WithCustomers())
            {
                Select(form, "Tables", "Customers");
                // No leaves both rows; the count is read from the object list.
                WithDialogs(() => form.DelAlltoolStripMenuItem.PerformClick(), Press(DialogResult.No));
                Assert.Equal("2", ListValue(form, "Row Count"));
                WithDialogs(() => form.DelAlltoolStripMenuItem.PerformClick(), Press(DialogResult.Yes));
                Assert.Equal("0", ListValue(form, "Row Count"));
            }
        }

        [Fact]
        public void DropTableFromTheToolbarDropsTheTableAndItsNode()
        {
            using (MainForm form = WithCustomers())
            {
                Select(form, "Tables", "Customers");
                // After the drop the selection falls back to the Tables folder.
                WithDialogs(() => form.toolStripDropTableButton.PerformClick(), Press(DialogResult.Yes));

                Assert.Empty(form.database.GetTableNames());
                Assert.Empty(form.mainTreeView.Nodes[0].Nodes[1].Nodes);
                Assert.Equal("Tables", form.mainTreeView.SelectedNode.Text);
            }
        }

        [Fact]
        public void ATableOpenInTheDesignerIsNotDropped()
        {
            using (MainForm form = WithCustomers())
            {
                Select(form, "Tables", "Customers");
                // A copy-structure designer is opened and closed first, the only child form at
                // that point, so the alter below has to open a fresh designer for the table.
                form.cmCopyTblStruct.PerformClick();
                form.childForms.Values.Cast<Form>().Single().Close();
                Select(form, "Tables", "Customers", "Columns", "City");
                form.cmAlterColumn.PerformClick(); // the designer of the table, not a copy, with the column chosen
                CreateTableForm designer = (CreateTableForm)form.childForms["Alter Table - Customers"];
                // Row 2 is City, the third column after Id and Name.
                Assert.Equal(2, designer.grid.CurrentCell.RowIndex);

                Select(form, "Tables", "Customers");
                List<string> texts = new List<string>();
                // The drop is refused with a message while the table is open in the designer, and
                // the table stays.
                WithDialogs(() => form.cmDropTbl.PerformClick(), Read(texts, DialogResult.OK));
                Assert.Contains(texts, text => text.Contains("currently being edited"));
                Assert.Contains("Customers", form.database.GetTableNames());
                designer.Close();
            }
        }

        [Fact]
        public void CreatingAnExistingTableShowsTheErrorAndKeepsTheTable()
        {
            using (MainForm form = WithCustomers())
            {
                Select(form, "Tables");
                form.toolStripCreateTable.PerformClick();
                CreateTableForm designer = (CreateTableForm)form.childForms["New Table"];
                // The name is already taken; one column X is enough to reach the save.
                designer.nameTextBox.Text = "Customers";
                designer.columns.Rows.Add()["Column Name"] = "X";
                List<string> error = new List<string>();
                WithDialogs(() => Ok(designer), Read(error, DialogResult.OK));

                // The error contains 145, the designer stays open for correction, and the old rows
                // are untouched.
                Assert.Contains(error, text => text.Contains("145"));
                Assert.False(designer.IsDisposed);
                Assert.Equal("1,Alda,Oslo; 2,Vio,Bergen", Rows(form, "Customers"));
                designer.Close();
            }
        }

        [Fact]
        public void AnEmptyTableViewOrProcedureNameShowsTheErrorAndMakesNothing()
        {
            using (MainForm form = WithCustomers())
            {
                List<string> errors = new List<string>();
                form.cmCreateTbl.PerformClick();
                CreateTableForm designer = (CreateTableForm)form.childForms["New Table"];
                // An empty table name, a view name of one space and an empty procedure name each
                // count as missing.
                designer.nameTextBox.Text = "";
                designer.newColumnButton.PerformClick();
                designer.grid.CurrentCell.Value = "A";
                WithDialogs(() => Ok(designer), Read(errors, DialogResult.OK));
                Assert.False(designer.IsDisposed);

                Select(form, "Views");
                form.cmCreateView.PerformClick();
                CreateViewForm view = (CreateViewForm)form.childForms["Create New View"];
                view.ViewName = " ";
                view.SqlExpression = "SELECT City FROM Customers";
                // The view is saved through its own okButton.
                WithDialogs(() => view.okButton.PerformClick(), Read(errors, DialogResult.OK));
                Assert.False(view.IsDisposed);

                Select(form, "Programmability", "Stored Procedures");
                form.cmCreateSP.PerformClick();
                CreateStoredProcForm procedure = (CreateStoredProcForm)form.childForms["Create Stored Procedure"];
                procedure.nameTextBox.Text = "";
                procedure.bodyTextBox.Text = "SELECT 1;";
                WithDialogs(() => Ok(procedure), Read(errors, DialogResult.OK));
                Assert.False(procedure.IsDisposed);

                // One message per form, three in all.
                Assert.Equal(3, errors.Count(text => text.Contains("A name is required")));
                Assert.Equal(new[] { "Customers" }, form.database.GetTableNames());
                // After a refresh nothing new appears under Views or Stored Procedures.
                form.cmRefresh.PerformClick();
                Assert.Empty(Texts(Select(form, "Views")));
                Assert.Empty(Texts(Select(form, "Programmability", "Stored Procedures")));
                designer.Close();
                view.Close();
                procedure.Close();
            }
        }

        [Fact]
        public void AddNewColumnAddsItAndDropColumnDropsIt()
        {
            using (MainForm form = WithCustomers())
            {
                Select(form, "Tables", "Customers", "Columns");
                form.cmAddColumn.PerformClick();
                ColumnEditForm editor = (ColumnEditForm)form.childForms["Add New Column"];
                // The editor starts with one empty row for the new column.
                Assert.Equal(1, editor.grid.Rows.Count);
                editor.grid.Rows[0].Cells[0].Value = "Phone";
                Ok(editor);
                // The existing rows get NULL in Phone.
                Assert.Equal("1,Alda,Oslo,; 2,Vio,Bergen,", Rows(form, "Customers"));

                // Select returns the City node; its parent, the Columns folder, is kept to read
                // after City is dropped.
                TreeNode columns = Select(form, "Tables", "Customers", "Columns", "City").Parent;
                WithDialogs(() => form.cmDropColumn.PerformClick(), Press(DialogResult.Yes));
                Assert.Equal(new[] { "Id", "Name", "Phone" }, Texts(columns));
                Assert.Equal("1,Alda,; 2,Vio,", Rows(form, "Customers"));
            }
        }

        [Fact]
        public void IdentityAndDefaultValueAreSetAndDroppedFromTheColumnList()
        {
            using (MainForm form = WithCustomers())
            {
                Select(form, "Tables", "Customers", "Columns", "Id");
                // The identity is dropped with no confirmation.
                form.DropIdentToolStripMenuItem2.PerformClick();
                Assert.Null(form.database.TableSchema("Customers").Identities["Id"]);

                // answer builds a handler that types a value into an InputForm and closes it with
                // OK.
                Action<Form> answer(string value) => dialog => { ((InputForm)dialog).Value = value; dialog.DialogResult = DialogResult.OK; };
                // Setting the identity asks twice; the second answer, "10", is shown as the step
                // expression.
                WithDialogs(() => form.setIdentityToolStripMenuItem.PerformClick(), answer("100"), answer("10"));
                Assert.Equal("10", ListValue(form, "Identity Step Expression"));

                Select(form, "Tables", "Customers", "Columns", "City");
                // The expression is asked first, then Yes answers a question whose effect shows as
                // "True" for Use Default Value In Update.
                WithDialogs(() => form.setDefaultValueToolStripMenuItem.PerformClick(), answer("'Oslo'"), Press(DialogResult.Yes));
                Assert.Equal("'Oslo'", ListValue(form, "Default Value Expression"));
                Assert.Equal("True", ListValue(form, "Use Default Value In Update"));

                // Dropping the default needs no confirmation either.
                form.dropDefaultValueToolStripMenuItem.PerformClick();
                Assert.Null(form.database.TableSchema("Customers").DefaultValues["City"]);
            }
        }
    }
}
