/*
 * Dialog listing parameter/value rows for the open database, filled by MainForm.GetDatabaseInfo,
 * with a description box below them. OK and Cancel only set the dialog result; the caller reads
 * Description afterward to apply any change.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// Shows the open database's file, size, locale, case sensitivity and page size; its description can be changed.
    /// </summary>
    public class DatabasePropertiesForm : Form
    {
        private readonly TextBox descriptionTextBox = new TextBox();

        public DatabasePropertiesForm(MainForm mainForm)
        {
            Text = "Database Properties";
            Name = "DatabasePropertiesForm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(460, 300);

            ListView list = new ListView();
            list.View = View.Details;
            list.FullRowSelect = true;
            list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            list.SetBounds(10, 10, 440, 200);
            list.Columns.Add("Parameter", 150);
            list.Columns.Add("Value", 280);
            // MainForm adds the rows; the two columns created here are the Parameter and Value
            // headers those rows fill.
            mainForm.GetDatabaseInfo(list);

            Label label = new Label();
            label.Text = "Description:";
            label.SetBounds(10, 224, 100, 20);
            descriptionTextBox.SetBounds(115, 221, 335, 22);
            descriptionTextBox.Text = mainForm.database.Description;
            // Starts with the database's current description and cannot be edited while MainForm
            // is read-only.
            descriptionTextBox.ReadOnly = mainForm.ReadOnly;

            Button ok = new Button();
            ok.Text = "OK";
            // The DialogResult set on each button closes a ShowDialog call and tells the caller
            // which button was pressed.
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(294, 265, 75, 25);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(375, 265, 75, 25);
            Controls.AddRange(new Control[] { list, label, descriptionTextBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string Description
        {
            get { return descriptionTextBox.Text; }
            set { descriptionTextBox.Text = value; }
        }
    }
}
