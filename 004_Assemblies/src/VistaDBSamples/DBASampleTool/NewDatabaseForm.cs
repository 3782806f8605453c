/*
 * Builds, entirely in code, a fixed dialog that collects the settings for a new database.
 * ChildForm.AddRow places the labelled fields in rows 0 to 5. The caller reads the read-only
 * properties after the dialog returns OK. The OK button sets DialogResult only when a file name
 * was entered. Cancel closes the dialog through its DialogResult and the CancelButton setting.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// Asks for a new database's file name, page size, locale, case sensitivity, password and description.
    /// </summary>
    public class NewDatabaseForm : Form
    {
        private readonly TextBox fileTextBox = new TextBox();
        private readonly ComboBox pageSizeComboBox = new ComboBox();
        private readonly ComboBox localeComboBox = new ComboBox();
        private readonly CheckBox caseSensitiveCheckBox = new CheckBox();
        private readonly TextBox passwordTextBox = new TextBox();
        private readonly TextBox descriptionTextBox = new TextBox();

        public NewDatabaseForm()
        {
            Text = "New Database";
            Name = "NewDatabaseForm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(460, 230);

            ChildForm.AddRow(this, 0, "File name:", fileTextBox, 300);
            Button browse = new Button();
            browse.Text = "...";
            browse.SetBounds(420, 10, 30, 22);
            browse.Click += new EventHandler(browse_Click);
            Controls.Add(browse);

            pageSizeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Page sizes are in kilobytes, with 4 selected by default. PageSize casts the selected
            // boxed int back to int.
            pageSizeComboBox.Items.AddRange(new object[] { 1, 2, 4, 8, 16, 32 });
            pageSizeComboBox.SelectedItem = 4;
            ChildForm.AddRow(this, 1, "Page size (Kb):", pageSizeComboBox, 80);

            localeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            localeComboBox.DisplayMember = "DisplayName";
            // Specific cultures are listed sorted by display name. The first one is preselected
            // and then replaced by the culture whose LCID matches the current culture, if there is
            // one.
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            Array.Sort(cultures, new Comparison<CultureInfo>(CompareDisplayNames));
            localeComboBox.Items.AddRange(cultures);
            localeComboBox.SelectedItem = cultures[0];
            foreach (CultureInfo culture in cultures)
            {
                if (culture.LCID == CultureInfo.CurrentCulture.LCID)
                {
                    localeComboBox.SelectedItem = culture;
                    break;
                }
            }
            ChildForm.AddRow(this, 2, "Locale:", localeComboBox, 330);

            caseSensitiveCheckBox.Text = "Case sensitive";
            ChildForm.AddRow(this, 3, string.Empty, caseSensitiveCheckBox, 200);
            passwordTextBox.UseSystemPasswordChar = true;
            ChildForm.AddRow(this, 4, "Password:", passwordTextBox, 200);
            ChildForm.AddRow(this, 5, "Description:", descriptionTextBox, 330);

            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(294, 195, 75, 25);
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(375, 195, 75, 25);
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static int CompareDisplayNames(CultureInfo x, CultureInfo y)
        {
            return string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCulture);
        }

        private void browse_Click(object sender, EventArgs e)
        {
            // The current file name is passed as the starting choice. A null result means the
            // dialog was cancelled and the field is kept.
            string file = ChildForm.AskSaveFile(this, "VistaDB databases (*.vdb6)|*.vdb6", FileName);
            if (file != null)
                FileName = file;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // FileName is trimmed, so a name made only of spaces counts as empty and keeps the
            // dialog open.
            if (FileName.Length > 0)
                DialogResult = DialogResult.OK;
            else
                MessageBox.Show(this, "Enter a file name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public string FileName
        {
            get { return fileTextBox.Text.Trim(); }
            set { fileTextBox.Text = value; }
        }

        public int PageSize
        {
            get { return (int)pageSizeComboBox.SelectedItem; }
        }

        public int Lcid
        {
            get { return ((CultureInfo)localeComboBox.SelectedItem).LCID; }
        }

        public bool CaseSensitive
        {
            get { return caseSensitiveCheckBox.Checked; }
        }

        public string Password
        {
            // An empty password field is returned as null.
            get { return passwordTextBox.Text.Length == 0 ? null : passwordTextBox.Text; }
        }

        public string Description
        {
            get { return descriptionTextBox.Text; }
        }
    }
}
