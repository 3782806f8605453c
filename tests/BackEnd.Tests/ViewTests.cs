/*
 * Xunit tests drive the DBASampleTool main window only through its menu items, context menu items
 * and toolbar buttons, then check the tree, list view, data grid, child forms and Window menu.
 * Each test builds its own form with FormWithView inside a using block, so every test starts from
 * the same one-view database and disposes the window at the end. Open clicks an item and looks the
 * resulting CreateViewForm up in form.childForms by its window title, so the expected titles must
 * match the form's own. Message boxes are answered through WithDialogs, with Read collecting their
 * text and Press only choosing a button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DBASampleTool;
using Xunit;
using static BackEnd.Tests.ProgramHelper;

namespace BackEnd.Tests
{
    /// <summary>
    /// DBASampleTool: create, test, alter, rename, drop and read views, the view's Data node and the Window menu.
    /// </summary>
    public class ViewTests
    {
        /// <summary>
        /// Builds a database with a two-row Customers table and a single view Names (description
        /// "all names", alias Who), so each test starts with exactly one view node.
        /// </summary>
        private static MainForm FormWithView()
        {
            MainForm form = NewFormWithDatabase();
            form.RunDDLSQL("CREATE TABLE Customers (Name NVARCHAR(40), City NVARCHAR(30))");
            form.RunDDLSQL("INSERT INTO Customers VALUES ('Alda', 'Oslo'), ('Vio', 'Bergen')");
            form.RunDDLSQL("CREATE VIEW [Names] DESCRIPTION [all names] (Who) AS SELECT Name FROM Customers");
            // The view was made by SQL, not through the form, so the Views node is selected and
            // refreshed before the tree shows it.
            Select(form, "Views");
            form.cmRefresh.PerformClick();
            return form;
        }

        /// <summary>
        /// The cast assumes the child form stored under the title is a CreateViewForm.
        /// </summary>
        private static CreateViewForm Open(MainForm form, ToolStripItem item, string title)
        {
            item.PerformClick();
            return (CreateViewForm)form.childForms[title];
        }

        [Fact]
        public void NewViewTestsItsSelectAndCreatesTheView()
        {
            using (MainForm form = FormWithView())
            {
                CreateViewForm view = Open(form, form.createNewVIewToolStripMenuItem, "Create New View");
                // Checks the default name the form proposes while Names already exists.
                Assert.Equal("NewView2", view.ViewName);
                view.ViewName = "Cities";
                view.Description = "where they live";
                view.SqlExpression = "SELECT City FROM Customers";
                view.testButton.PerformClick();
                // Customers holds two rows, so a test of the City select reports 2.
                Assert.Equal("2 row(s) returned", view.testLabel.Text);

                view.okButton.PerformClick();
                Assert.True(view.IsDisposed);
                // Cities is listed before Names, and the new view becomes the selected node.
                Assert.Equal(new[] { "Cities", "Names" }, Texts(form.mainTreeView.Nodes[0].Nodes["Views"]));
                Assert.Equal("Cities", form.mainTreeView.SelectedNode.Text);
                Assert.Equal("where they live", ListValue(form, "Description"));
                Assert.Equal(new[] { "City" }, Texts(Select(form, "Views", "Cities", "Columns")));
            }
        }

        [Fact]
        public void AlterViewOpensWithTheDefinitionAndChangesTheViewAndItsData()
        {
            using (MainForm form = FormWithView())
            {
                Select(form, "Views", "Names");
                CreateViewForm view = Open(form, form.cmAlterView, "Alter View Names");
                // The alter form must come back filled with the name, description, alias and
                // select that FormWithView gave the view.
                Assert.Equal(new[] { "Names", "all names", "Who", "SELECT Name FROM Customers" },
                    new[] { view.ViewName, view.Description, view.Aliases, view.SqlExpression });

                view.Aliases = "Who, Town";
                view.SqlExpression = "SELECT Name, City FROM Customers WHERE City = 'Oslo'";
                view.okButton.PerformClick();
                Assert.True(view.IsDisposed);
                Assert.Equal("Who, Town", ListValue(form, "Column Aliases"));
                Assert.Equal(new[] { "Who", "Town" }, Texts(Select(form, "Views", "Names", "Columns")));
                // Items[1] is the second column row, Town, and SubItems[3] holds its System Type.
                Assert.Equal("System.String", form.listViewMain.Items[1].SubItems[3].Text); // the System Type of Town

                Select(form, "Views", "Names", "Data");
                Assert.True(form.viewDataGrid.Visible && form.viewDataGrid.ReadOnly);
                Assert.Equal(new[] { "Who", "Town" }, form.viewDataGrid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                // The WHERE keeps only the Oslo row, so the grid has a single row whose first cell
                // is Alda.
                Assert.Equal("Alda", form.viewDataGrid.Rows.Cast<DataGridViewRow>().Single().Cells[0].Value);
            }
        }

        /// <summary>
        /// Types the new name into the tree's label edit box and ends the edit without cancelling,
        /// checking that label editing is on during the rename and off after it.
        /// </summary>
        private static void Rename(MainForm form, string name)
        {
            form.cmRenameView.PerformClick();
            Assert.True(form.mainTreeView.LabelEdit);
            form.mainTreeView.Controls.OfType<TextBox>().First().Text = name;
            form.mainTreeView.SelectedNode.EndEdit(false);
            Assert.False(form.mainTreeView.LabelEdit);
        }

        [Fact]
        public void RenameViewEditsTheLabelOfAViewOnlyAndKeepsItWhenTheNameIsEmptyOrTaken()
        {
            using (MainForm form = FormWithView())
            {
                form.RunDDLSQL("CREATE VIEW [Towns] AS SELECT City FROM Customers");
                Select(form, "Views");
                form.cmRefresh.PerformClick();
                Select(form, "Views", "Names");
                Rename(form, "People");
                Assert.Equal(new[] { "People", "Towns" }, Texts(form.mainTreeView.Nodes[0].Nodes["Views"]));
                Assert.Equal("People", ListValue(form, "Name"));

                // A blank name raises no dialog here; the later tree check shows the name is still
                // People.
                Rename(form, " ");
                List<string> error = new List<string>();
                // Towns is already taken, so the error box is read into the list and closed with
                // OK.
                WithDialogs(() => Rename(form, "Towns"), Read(error, DialogResult.OK));
                Assert.Contains(error, text => text.Contains("Error "));
                Assert.Equal(new[] { "People", "Towns" }, Texts(form.mainTreeView.Nodes[0].Nodes["Views"]));

                // An edit cancelled with EndEdit(true) must leave label editing off, so the Tables
                // node below can't be edited.
                form.cmRenameView.PerformClick();
                form.mainTreeView.SelectedNode.EndEdit(true);
                TreeNode tables = Select(form, "Tables");
                tables.BeginEdit();
                Assert.False(tables.IsEditing || form.mainTreeView.LabelEdit);
            }
        }

        [Fact]
        public void DropViewAsksAndIsRefusedWhileTheViewIsAltered()
        {
            using (MainForm form = FormWithView())
            {
                Select(form, "Views", "Names");
                CreateViewForm view = Open(form, form.alterViewToolStripMenuItem, "Alter View Names");
                // While the alter form for Names is open, the drop is refused with a message box,
                // and the view stays.
                WithDialogs(() => form.toolStripButtonDropView.PerformClick(), Press(DialogResult.OK));
                Assert.Single(Texts(form.mainTreeView.Nodes[0].Nodes["Views"]));

                view.Close();
                // Once the alter form is closed the drop asks for confirmation, which Yes accepts;
                // a refresh then shows the Views node empty.
                WithDialogs(() => form.cmDropView.PerformClick(), Press(DialogResult.Yes));
                Select(form, "Views");
                form.cmRefresh.PerformClick();
                Assert.Empty(Texts(form.mainTreeView.Nodes[0].Nodes["Views"]));
            }
        }

        [Fact]
        public void WrongSelectIsReportedAndCreatesNoView()
        {
            using (MainForm form = FormWithView())
            {
                CreateViewForm view = Open(form, form.toolStripButtonNewView, "Create New View");
                view.SqlExpression = "SELECT Nme FROM Customers";
                List<string> errors = new List<string>();
                // The misspelled column makes the test fail with the database's error text.
                WithDialogs(() => view.testButton.PerformClick(), Read(errors, DialogResult.OK));
                Assert.Equal("The statement failed", view.testLabel.Text);
                WithDialogs(() => view.okButton.PerformClick(), Read(errors, DialogResult.OK));
                // Test and OK both report the same error, and the form stays open with no new view
                // created.
                Assert.Equal(2, errors.Count(text => text.Contains("no such column: Nme")));
                Assert.False(view.IsDisposed);
                Assert.Single(Texts(form.mainTreeView.Nodes[0].Nodes["Views"]));
            }
        }

        [Fact]
        public void WindowMenuListsOpenChildForms()
        {
            using (MainForm form = FormWithView())
            {
                CreateViewForm view = Open(form, form.cmCreateView, "Create New View");
                // The Window menu holds one item per open child form, keyed by its title; clicking
                // it shows the hidden form again.
                ToolStripItem item = form.WndtoolStripMenuItem.DropDownItems["Create New View"];
                view.Hide();
                item.PerformClick();
                Assert.True(view.Visible);

                // Cancelling removes the form both from childForms and from the Window menu.
                view.cancelButton.PerformClick();
                Assert.Empty(form.WndtoolStripMenuItem.DropDownItems);
                Assert.Empty(form.childForms);
            }
        }
    }
}
