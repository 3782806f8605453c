using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBASampleTool;

namespace BackEnd.Tests
{
    /// <summary>
    /// Drives the real MainForm of DBASampleTool (under Xvfb): temporary databases, node selection and
    /// answers to the modal dialogs a menu item opens.
    /// </summary>
    internal static class ProgramHelper
    {
        /// <summary>
        /// Each call gets a folder of its own under backend-tests, named by a GUID in "N" form. A
        /// name used twice, such as "target.vdb6", therefore never collides.
        /// </summary>
        public static string TempFile(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "backend-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// A shown main window with a new database (made through the program itself) open in it.
        /// </summary>
        public static MainForm NewFormWithDatabase(string password = null)
        {
            MainForm form = new MainForm();
            form.Show();
            // Set before the database is created, so it opens read-write whatever mode was saved.
            form.AccessMode = VistaDB.VistaDBDatabaseOpenMode.NonexclusiveReadWrite;
            // With a null password the database is created unencrypted.
            if (!form.CreateDatabase(TempFile("test.vdb6"), password, 4, 1033, false, "test database"))
                throw new InvalidOperationException("the database was not created");
            // Lets pending window messages run before the test uses the form.
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs the action; each modal dialog it opens is handed, in order, to the next answer.
        /// </summary>
        public static void WithDialogs(Action action, params Action<Form>[] answers)
        {
            int next = 0;
            HashSet<Form> answered = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread, so answers run inside the modal loop
            // of the dialog the action is blocked on.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (sender, e) =>
            {
                // The newest unanswered dialog is taken. A dialog answered by a queued click stays
                // open for a tick or more, and the set keeps it from taking a second answer.
                Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !answered.Contains(f));
                // Once every answer is used, later dialogs are left open.
                if (modal == null || next >= answers.Length)
                    return;
                answered.Add(modal);
                answers[next++](modal);
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
                // Mono leaves a message box to its finalizer, which fails once the program ends
                foreach (Form dialog in answered)
                    dialog.Dispose();
            }
            // Checked after cleanup. Too few dialogs fails with the count, for example "1 of 2
            // dialogs were shown".
            if (next != answers.Length)
                throw new InvalidOperationException(string.Format("{0} of {1} dialogs were shown", next, answers.Length));
        }

        public static Action<Form> Press(DialogResult result)
        {
            return dialog => dialog.DialogResult = result;
        }

        /// <summary>
        /// Answers a dialog after reading what it shows (its controls' texts).
        /// </summary>
        public static Action<Form> Read(List<string> texts, DialogResult result)
        {
            return dialog =>
            {
                // The dialog's title comes first.
                texts.Add(dialog.Text);
                // Mono's MessageBox paints its text itself
                System.Reflection.FieldInfo message = dialog.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (message != null)
                    texts.Add((string)message.GetValue(dialog));
                // Nested controls are read as well, parent before children.
                foreach (Control control in AllControls(dialog))
                    texts.Add(control.Text);
                dialog.DialogResult = result;
            };
        }

        /// <summary>
        /// Depth first: each control is returned before its children.
        /// </summary>
        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in AllControls(control))
                    yield return child;
            }
        }

        /// <summary>
        /// Selects the tree node found by the texts of the path below the database node.
        /// </summary>
        public static TreeNode Select(MainForm form, params string[] path)
        {
            // Paths start below the database node, so an empty path selects the database node
            // itself.
            TreeNode node = form.mainTreeView.Nodes[0];
            foreach (string text in path)
            {
                node = node.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == text)
                    ?? throw new InvalidOperationException("no node " + text + " under " + node.FullPath);
            }
            form.mainTreeView.SelectedNode = node;
            // Lets the selection's pending messages run before the caller reads the list.
            Application.DoEvents();
            return node;
        }

        public static string[] Texts(TreeNode node)
        {
            return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        /// <summary>
        /// The value column of the first list row whose first column equals the parameter, or null
        /// when no row does.
        /// </summary>
        public static string ListValue(MainForm form, string parameter)
        {
            ListViewItem item = form.listViewMain.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == parameter);
            return item == null ? null : item.SubItems[1].Text;
        }
    }
}
