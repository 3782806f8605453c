using System.Drawing;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// A non-modal child form with OK (applies and closes when it succeeds) and Cancel; tells MainForm when it closes.
    /// </summary>
    public abstract class ChildForm : Form
    {
        protected ChildForm(string name, CloseChildFormDelegate closeForm, int width, int height)
        {
            Name = name;
            ClientSize = new Size(width, height);
            FormClosed += (sender, e) => closeForm(Text);

            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(width - 170, height - 35, 75, 25);
            ok.Click += (sender, e) =>
            {
                if (Apply())
                    Close();
            };
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.SetBounds(width - 85, height - 35, 75, 25);
            cancel.Click += (sender, e) => Close();
            ok.Anchor = cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        protected abstract bool Apply();

        protected Label AddRow(int row, string caption, Control control, int width)
        {
            return AddRow(this, row, caption, control, width);
        }

        /// <summary>
        /// Lays out a captioned control in the given row of a dialog.
        /// </summary>
        internal static Label AddRow(Control parent, int row, string caption, Control control, int width)
        {
            Label label = new Label();
            label.Text = caption;
            label.SetBounds(10, 13 + row * 30, 100, 20);
            control.SetBounds(115, 10 + row * 30, width, 22);
            parent.Controls.AddRange(new Control[] { label, control });
            return label;
        }

        /// <summary>
        /// Lets the user choose a file to write (an existing one too) into the text box.
        /// </summary>
        internal static void BrowseToSave(IWin32Window owner, TextBox fileTextBox, string filter)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = filter;
                dialog.OverwritePrompt = false;
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                    fileTextBox.Text = dialog.FileName;
            }
        }
    }
}
