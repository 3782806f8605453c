/*
 * Single-line text prompt shown as a fixed dialog; Ask shows it and returns the answer in one
 * call.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// Asks the user for one value (a password, a name, an expression).
    /// </summary>
    public class InputForm : Form
    {
        private readonly TextBox valueTextBox = new TextBox();

        public InputForm(string caption, string prompt, string value, bool password)
        {
            Text = caption;
            Name = "InputForm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(360, 100);

            Label label = new Label();
            label.Text = prompt;
            label.SetBounds(10, 10, 340, 20);
            valueTextBox.SetBounds(10, 32, 340, 20);
            valueTextBox.Text = value;
            // When true, the text is masked as a password.
            valueTextBox.UseSystemPasswordChar = password;

            Button ok = new Button();
            ok.Text = "OK";
            // The buttons' DialogResult values make ShowDialog return OK or Cancel and close the
            // form without click handlers.
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(194, 66, 75, 25);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(275, 66, 75, 25);

            Controls.AddRange(new Control[] { label, valueTextBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string Value
        {
            get { return valueTextBox.Text; }
            set { valueTextBox.Text = value; }
        }

        /// <summary>
        /// Shows the dialog; returns the value, or null when the user cancels.
        /// </summary>
        public static string Ask(IWin32Window owner, string caption, string prompt, string value, bool password)
        {
            // Value is read inside the using block, before the form is disposed. An OK with empty
            // text returns an empty string, not null.
            using (InputForm form = new InputForm(caption, prompt, value, password))
                return form.ShowDialog(owner) == DialogResult.OK ? form.Value : null;
        }
    }
}
