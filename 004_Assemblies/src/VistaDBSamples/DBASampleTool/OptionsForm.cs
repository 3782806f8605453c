/*
 * A modal dialog built entirely in the constructor from the access mode and recent-database list
 * passed in. The list box holds its own copy of the file names, so Remove and Clear change only
 * the dialog and never the caller's collection. After the dialog closes, the caller reads the
 * chosen mode through AccessMode and the edited list through RecentDatabases. The OK and Cancel
 * buttons close the dialog through their DialogResult, so no click handlers are needed for them.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using VistaDB;

namespace DBASampleTool
{
    /// <summary>
    /// The tool's own settings: the access mode databases are opened in and the list of recent databases.
    /// </summary>
    public class OptionsForm : Form
    {
        private readonly ComboBox accessModeComboBox = new ComboBox();
        private readonly ListBox recentListBox = new ListBox();

        public OptionsForm(VistaDBDatabaseOpenMode accessMode, StringCollection recentDatabases)
        {
            Text = "Options";
            Name = "OptionsForm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(460, 260);

            Label modeLabel = new Label();
            modeLabel.Text = "Access mode:";
            modeLabel.SetBounds(10, 13, 100, 20);
            accessModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Every value of the enum is listed, so the boxed mode passed in can be found by value
            // when it is assigned to SelectedItem below.
            foreach (VistaDBDatabaseOpenMode mode in Enum.GetValues(typeof(VistaDBDatabaseOpenMode)))
                accessModeComboBox.Items.Add(mode);
            accessModeComboBox.SelectedItem = accessMode;
            accessModeComboBox.SetBounds(115, 10, 200, 22);

            Label recentLabel = new Label();
            recentLabel.Text = "Recent databases:";
            recentLabel.SetBounds(10, 45, 200, 20);
            recentListBox.SetBounds(10, 68, 355, 150);
            recentListBox.HorizontalScrollbar = true;
            // A null collection simply leaves the list empty.
            if (recentDatabases != null)
                foreach (string file in recentDatabases)
                    recentListBox.Items.Add(file);
            Button remove = new Button();
            remove.Text = "Remove";
            remove.SetBounds(375, 68, 75, 25);
            remove.Click += new EventHandler(remove_Click);
            Button clear = new Button();
            clear.Text = "Clear";
            clear.SetBounds(375, 99, 75, 25);
            clear.Click += new EventHandler(clear_Click);

            Button ok = new Button();
            ok.Text = "OK";
            // Setting DialogResult on a button of a modal form closes the form with that result
            // when the button is clicked.
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(294, 226, 75, 25);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(375, 226, 75, 25);
            Controls.AddRange(new Control[] { modeLabel, accessModeComboBox, recentLabel, recentListBox, remove, clear, ok, cancel });
            // Enter acts as OK and Esc as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void remove_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the click then does nothing.
            if (recentListBox.SelectedIndex >= 0)
                recentListBox.Items.RemoveAt(recentListBox.SelectedIndex);
        }

        private void clear_Click(object sender, EventArgs e)
        {
            recentListBox.Items.Clear();
        }

        public VistaDBDatabaseOpenMode AccessMode
        {
            // The combo holds boxed enum values, so the selected item casts straight back to the
            // mode.
            get { return (VistaDBDatabaseOpenMode)accessModeComboBox.SelectedItem; }
            set { accessModeComboBox.SelectedItem = value; }
        }

        public StringCollection RecentDatabases
        {
            get
            {
                // A new collection is built on each read, so changing what is returned does not
                // touch the list box.
                StringCollection recent = new StringCollection();
                foreach (string file in recentListBox.Items)
                    recent.Add(file);
                return recent;
            }
        }
    }
}
