using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// A non-modal child form with OK (applies and closes when it succeeds) and Cancel; tells MainForm when it closes.
    /// </summary>
    public abstract class ChildForm : Form
    {
        private readonly CloseChildFormDelegate closeForm;

        protected ChildForm(string name, CloseChildFormDelegate closeForm, int width, int height)
        {
            Name = name;
            ClientSize = new Size(width, height);
            this.closeForm = closeForm;
            FormClosed += new FormClosedEventHandler(ChildForm_FormClosed);

            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(width - 170, height - 35, 75, 25);
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.SetBounds(width - 85, height - 35, 75, 25);
            cancel.Click += new EventHandler(cancel_Click);
            ok.Anchor = cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void ChildForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            closeForm(Text);
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (Apply())
                Close();
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            Close();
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
        /// Asks for a file to write (an existing one too), proposing the given file in its own folder; null when none is chosen.
        /// </summary>
        internal static string AskSaveFile(IWin32Window owner, string filter, string file)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.OverwritePrompt = false;
                return AskFile(owner, dialog, filter, file);
            }
        }

        /// <summary>
        /// Asks for a file to read, proposing the given file in its own folder; null when none is chosen.
        /// </summary>
        internal static string AskOpenFile(IWin32Window owner, string filter, string file)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
                return AskFile(owner, dialog, filter, file);
        }

        private static string AskFile(IWin32Window owner, FileDialog dialog, string filter, string file)
        {
            dialog.Filter = filter + "|All files (*.*)|*.*";
            if (file != null && file.Trim().Length > 0)
            {
                dialog.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(file));
                dialog.FileName = Path.GetFileName(file);
            }
            return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null;
        }
    }
}
