/*
 * Dialog that collects an assembly file path, a name and a description. Choosing or typing a file
 * fills in the name, and the user may then edit it. OK calls MainForm.CreateAssembly, and the form
 * closes only when that call returns true.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// Adds an assembly file to the database under a name, with a description.
    /// </summary>
    public class CreateAsmForm : ChildForm
    {
        internal readonly TextBox fileTextBox = new TextBox();
        internal readonly TextBox nameTextBox = new TextBox();
        internal readonly TextBox descriptionTextBox = new TextBox();
        private readonly MainForm mainForm;

        public CreateAsmForm(MainForm mainForm) : base("CreateAsmForm", mainForm.CloseChildForm, 460, 135)
        {
            this.mainForm = mainForm;
            AddRow(0, "File name:", fileTextBox, 300);
            fileTextBox.TextChanged += new EventHandler(fileTextBox_TextChanged);
            Button browse = new Button();
            browse.Text = "...";
            browse.SetBounds(420, 10, 30, 22);
            browse.Click += new EventHandler(browse_Click);
            Controls.Add(browse);
            AddRow(1, "Assembly name:", nameTextBox, 200);
            AddRow(2, "Description:", descriptionTextBox, 335);
        }

        /// <summary>
        /// Every change to the file text replaces the name, including a name typed earlier. For
        /// example, "C:\lib\Tools.dll" gives "Tools".
        /// </summary>
        private void fileTextBox_TextChanged(object sender, EventArgs e)
        {
            nameTextBox.Text = Path.GetFileNameWithoutExtension(fileTextBox.Text.Trim());
        }

        private void browse_Click(object sender, EventArgs e)
        {
            // The current file text is proposed so that the dialog opens in that file's folder.
            // Cancelling leaves the text unchanged.
            string file = ChildForm.AskOpenFile(this, "Assemblies (*.dll;*.exe)|*.dll;*.exe", fileTextBox.Text);
            if (file != null)
                fileTextBox.Text = file;
        }

        protected override bool Apply()
        {
            string name = nameTextBox.Text.Trim(), description = descriptionTextBox.Text.Trim();
            // Only the name is checked here. The file path goes through as typed, and an empty
            // description becomes null.
            if (name.Length == 0)
            {
                MessageBox.Show(this, "Enter a name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return mainForm.CreateAssembly(name, fileTextBox.Text.Trim(), description.Length == 0 ? null : description);
        }
    }
}
