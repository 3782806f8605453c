/*
 * Exercises the Programmability side of the tool: adding assemblies, registering CLR procedures
 * and triggers, and writing, altering and dropping stored procedures and UDFs through the child
 * forms MainForm opens. A small assembly is compiled once from C# source with CodeDOM and shared
 * by the tests that need one. Child forms are found in form.childForms by their window title,
 * filled in through their public controls and confirmed with their accept button, so the forms'
 * own checks run. Most tests then reopen the database, so the assertions read what the engine
 * stored rather than what the forms still hold.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBASampleTool;
using Microsoft.CSharp;
using Xunit;
using static BackEnd.Tests.ProgramHelper;

namespace BackEnd.Tests
{
    /// <summary>
    /// DBASampleTool: CLR triggers, assemblies, CLR procedures, stored procedures and UDFs.
    /// </summary>
    public class ProgrammabilityTests
    {
        /// <summary>
        /// Lazy makes the compile happen at most once per run, and only when a test first asks for
        /// Value. The source declares an int-to-int method, a string-to-string method and a
        /// parameterless void method used as a trigger target. A compile error fails whichever test
        /// touches Value first.
        /// </summary>
        private static readonly Lazy<string> sample = new Lazy<string>(() =>
        {
            CompilerParameters options = new CompilerParameters { OutputAssembly = TempFile("Sample.dll") };
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, "namespace Sample { public static class Procs { "
                + "public static int Twice(int x) { return 2 * x; } public static string Hello(string n) { return n; } public static void OnOrderChanged() { } } }");
            Assert.Empty(results.Errors);
            return results.PathToAssembly;
        });

        /// <summary>
        /// Adds the compiled file under the name "Sample" straight through CreateAssembly, with no
        /// description, so tests that only need an assembly skip the Add Assembly form.
        /// </summary>
        private static MainForm FormWithAssembly()
        {
            MainForm form = NewFormWithDatabase();
            Assert.True(form.CreateAssembly("Sample", sample.Value, null));
            return form;
        }

        /// <summary>
        /// Child forms are keyed by the exact title their window shows, including any suffix such
        /// as " - Total" for the alter forms.
        /// </summary>
        private static T Child<T>(MainForm form, string title) where T : Form
        {
            return (T)form.childForms[title];
        }

        /// <summary>
        /// Clicking the accept button rather than setting DialogResult makes the form run its own
        /// validation and save steps.
        /// </summary>
        private static void Ok(Form form)
        {
            ((Button)form.AcceptButton).PerformClick();
        }

        /// <summary>
        /// Reopens the same file with no password, which works because these databases are created
        /// unencrypted. The tree and lists are then rebuilt from what was written.
        /// </summary>
        private static void Reopen(MainForm form)
        {
            Assert.True(form.OpenDatabase(form.fileName, null));
        }

        [Fact]
        public void AssemblyIsAddedKeptAndDropped()
        {
            using (MainForm form = NewFormWithDatabase())
            {
                Select(form, "Programmability", "Assemblies");
                form.createNewAssemblyToolStripMenuItem.PerformClick();
                CreateAsmForm asm = Child<CreateAsmForm>(form, "Add Assembly");
                asm.fileTextBox.Text = sample.Value;
                asm.descriptionTextBox.Text = "sample methods";
                Ok(asm);
                // After a successful save, the Add Assembly form must close and drop out of
                // childForms.
                Assert.Empty(form.childForms);

                Reopen(form);
                Select(form, "Programmability", "Assemblies", "Sample");
                Assert.Equal("sample methods", ListValue(form, "Description"));
                WithDialogs(() => form.dropAssemblyToolStripMenuItem.PerformClick(), Press(DialogResult.Yes));
                // Programmability is the fifth root folder (index 4) and Assemblies its first
                // child, so after the Yes to the drop prompt that node has no children.
                Assert.Empty(Texts(form.mainTreeView.Nodes[0].Nodes[4].Nodes[0]));
            }
        }

        [Fact]
        public void ClrProceduresAreRegisteredFromTheFormAndTheListAndUnregistered()
        {
            using (MainForm form = FormWithAssembly())
            {
                Select(form, "Programmability", "Assemblies", "Sample");
                form.registerNewProcedureToolStripMenuItem.PerformClick();
                CreateCLRProcForm clr = Child<CreateCLRProcForm>(form, "Register CLR Proc");
                // The list names each method as class_method. Only Twice is ticked and selected,
                // so only it gets registered.
                foreach (ListViewItem item in clr.procsListView.Items)
                {
                    item.Checked = item.Text == "Procs_Twice";
                    item.Selected = item.Checked;
                }
                clr.descriptionTextBox.Text = "doubles";
                Ok(clr);
                Reopen(form);
                Assert.Equal(new[] { "Procs_Twice" }, Texts(Select(form, "Programmability", "Assemblies", "Sample", "CLR Procedures")));
                Assert.Equal("doubles", form.database.GetClrProcedures()["Procs_Twice"].Description);

                // Ticking an entry in the main list registers the procedure at once, with the
                // hosted name namespace.class.method and no description. Unticking it unregisters
                // it, so the lookup returns null.
                ListViewItem hello = form.listViewMain.Items.Cast<ListViewItem>().Single(i => i.Text == "Procs_Hello");
                hello.Checked = true;
                Assert.Equal("Sample.Procs.Hello", form.database.GetClrProcedures()["Procs_Hello"].FullHostedName);
                Assert.True(string.IsNullOrEmpty(form.database.GetClrProcedures()["Procs_Hello"].Description));
                hello.Checked = false;
                Assert.Null(form.database.GetClrProcedures()["Procs_Hello"]);

                Select(form, "Programmability", "Assemblies", "Sample", "CLR Procedures", "Procs_Twice");
                // This drop runs outside WithDialogs, so it is expected to raise no confirmation
                // prompt.
                form.dropProcedureToolStripMenuItem.PerformClick();
                Assert.Empty(form.database.GetClrProcedures());
            }
        }

        [Fact]
        public void TriggerIsDefinedOnATableKeptAndDropped()
        {
            using (MainForm form = FormWithAssembly())
            {
                form.RunDDLSQL("CREATE TABLE Orders (Id Int)");
                Select(form, "Tables");
                form.cmRefresh.PerformClick();
                Select(form, "Tables", "Orders", "Triggers");
                form.defineCLRTriggerToolStripMenuItem.PerformClick();
                CreateTriggerForm trigger = Child<CreateTriggerForm>(form, "Create New Trigger");
                // Opening the form from a table's Triggers node preselects that table.
                Assert.Equal("Orders", trigger.tableComboBox.SelectedItem);
                trigger.methodComboBox.SelectedItem = "Sample.Procs.OnOrderChanged";
                trigger.deleteCheckBox.Checked = true;
                // An empty name must be refused with a message while the form stays open; the same
                // form is then confirmed again with a valid name.
                trigger.TriggerName = "";
                List<string> texts = new List<string>();
                WithDialogs(() => Ok(trigger), Read(texts, DialogResult.OK));
                Assert.Contains("Enter a name.", texts);
                trigger.TriggerName = "NewTrigger1";
                Ok(trigger);

                Reopen(form);
                Assert.Equal(new[] { "NewTrigger1" }, Texts(Select(form, "Programmability", "Assemblies", "Sample", "CLR Triggers")));
                Select(form, "Tables", "Orders", "Triggers", "NewTrigger1");
                // Only the delete box is ticked here, so the insert action in the result comes
                // from the form's starting state. The action list is shown as comma-separated flag
                // names.
                Assert.Equal("AfterInsert, AfterDelete", ListValue(form, "Action"));
                WithDialogs(() => form.dropCLRTriggerToolStripMenuItem.PerformClick(), Press(DialogResult.Yes));
                Assert.Empty(Texts(Select(form, "Tables", "Orders", "Triggers")));
                // Dropping from the table's node must remove the trigger from both places it is
                // listed.
                Assert.Empty(Texts(Select(form, "Programmability", "Assemblies", "Sample", "CLR Triggers")));
            }
        }

        /// <summary>
        /// Runs once for a stored procedure and once for a UDF. The UDF path uses CreateUdfForm,
        /// which is a CreateStoredProcForm with a return type box, so the same field steps cover
        /// both.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StoredProcedureOrUdfIsWrittenAlteredAndDropped(bool udf)
        {
            using (MainForm form = NewFormWithDatabase())
            {
                string folder = udf ? "UDF Functions" : "Stored Procedures", title = udf ? "Create Function" : "Create Stored Procedure";
                Select(form, "Programmability", folder);
                (udf ? form.cmCreateUdf : form.cmCreateSP).PerformClick();
                CreateStoredProcForm created = Child<CreateStoredProcForm>(form, title);
                created.nameTextBox.Text = "Total";
                // The New Parameter button adds a row and makes its name cell current; only the
                // name is set, and the test later expects the type Int for that row.
                created.newParameterButton.PerformClick();
                created.parametersGrid.CurrentCell.Value = "@order";
                // The cells are name, type, direction and default. The name is given without "@",
                // yet the tree later shows "@total", so the form adds the prefix.
                created.parametersGrid.Rows.Add("total", "Money", "Out", "0");
                created.bodyTextBox.Text = "SELECT 1;";
                if (udf)
                    ((CreateUdfForm)created).returnTypeComboBox.Text = "Money";
                Ok(created);

                Reopen(form);
                Assert.Equal(new[] { "@order", "@total" }, Texts(Select(form, "Programmability", folder, "Total", "Parameters")));
                // The last argument is !udf, true when reading a stored procedure's parameters.
                Assert.Equal(VistaDB.VistaDBType.Int, form.ReadSPparameterInfo("Total", "@order", !udf).Type);
                VistaDBParameterInformation total = form.ReadSPparameterInfo("Total", "@total", !udf);
                Assert.True(total.OutParameter && total.Type == VistaDB.VistaDBType.Money && total.DefaultValue == "0");

                Select(form, "Programmability", folder, "Total");
                (udf ? form.cmAlterUdf : form.cmAlterSP).PerformClick();
                // The alter form is filled from the stored definition: its body and grid must
                // match what was written before the reopen.
                CreateStoredProcForm altered = Child<CreateStoredProcForm>(form, (udf ? "Alter Function" : "Alter Stored Procedure") + " - Total");
                Assert.Equal("SELECT 1;", altered.bodyTextBox.Text);
                Assert.Equal("Money", altered.parametersGrid.Rows[1].Cells[1].Value);
                if (udf)
                {
                    Assert.Equal("Money", ((CreateUdfForm)altered).returnTypeComboBox.Text);
                    ((CreateUdfForm)altered).returnTypeComboBox.Text = "BigInt";
                }
                altered.bodyTextBox.Text = "SELECT 2;";
                Ok(altered);
                Select(form, "Programmability", folder, "Total");
                // The new body and return type are checked through the tree and property list, so
                // they come from the database and not from the closed form.
                Assert.Contains("SELECT 2;", form.sqlTextBox.Text);
                if (udf)
                    Assert.Equal("BigInt", ListValue(form, "Return Type"));

                WithDialogs(() => (udf ? form.cmDropUdf : form.cmDropSp).PerformClick(), Press(DialogResult.Yes));
                Assert.Empty(Texts(Select(form, "Programmability", folder)));
            }
        }

        [Fact]
        public void DroppingATriggerThatNoLongerExistsIsReported()
        {
            using (MainForm form = FormWithAssembly())
            {
                form.RunDDLSQL("CREATE TABLE Orders (Id Int)");
                Select(form, "Tables");
                form.cmRefresh.PerformClick();
                Select(form, "Tables", "Orders");
                // The trigger is created through CreateTrigger directly and then unregistered
                // behind the tool's back. The tree still shows it, so the drop that follows has
                // nothing to remove.
                Assert.True(form.CreateTrigger("Gone", "Sample.Procs.OnOrderChanged", "Sample", "Orders", VistaDB.TriggerAction.AfterUpdate, null));
                Select(form, "Tables", "Orders", "Triggers", "Gone");
                form.database.UnregisterClrTrigger("Gone");

                List<string> texts = new List<string>();
                // The drop asks for confirmation first, answered Yes; then the tool's "doesn't
                // exist" error box follows.
                WithDialogs(() => form.cmDropTrigger.PerformClick(), Press(DialogResult.Yes), Read(texts, DialogResult.OK));
                Assert.Contains(texts, text => text.Contains("Trigger doesn't exist"));
            }
        }

        [Fact]
        public void AnAssemblyFileThatCannotBeReadIsReported()
        {
            using (MainForm form = NewFormWithDatabase())
            {
                string file = TempFile("NotAnAssembly.dll");
                File.WriteAllText(file, "text");
                form.createNewAssemblyToolStripMenuItem.PerformClick();
                CreateAsmForm asm = Child<CreateAsmForm>(form, "Add Assembly");
                List<string> texts = new List<string>();
                // With the file box still empty, the form is expected to refuse with this name
                // message before touching the engine.
                WithDialogs(() => Ok(asm), Read(texts, DialogResult.OK));
                Assert.Contains("Enter a name.", texts);
                asm.fileTextBox.Text = file;

                WithDialogs(() => Ok(asm), Read(texts, DialogResult.OK));
                // The engine's error number is expected in the message. The form must stay open
                // under its title, and no assembly may be stored.
                Assert.Contains(texts, text => text.Contains("140"));
                Assert.Same(asm, form.childForms["Add Assembly"]);
                Assert.Empty(form.database.GetAssemblies());
            }
        }
    }
}
