/*
 * Dialog for a new database password entered twice; the caller reads Password after OK. OK closes
 * the dialog only when both boxes match. Empty boxes mean no password, so matching empty input
 * removes an existing one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// Sets, changes or (left empty) removes the open database's password.
    /// </summary>
    public class EncryptionSettingsForm : Form
    {
        private readonly TextBox passwordTextBox = new TextBox();
        private readonly TextBox confirmTextBox = new TextBox();

        public EncryptionSettingsForm(bool encrypted)
        {
            Text = "Encryption Settings";
            Name = "EncryptionSettingsForm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(360, 150);

            Label state = new Label();
            // The flag only changes this message; both boxes start empty unless the Password
            // setter is used.
            state.Text = (encrypted ? "The database has a password." : "The database has no password.") + " Leave both empty for none.";
            state.SetBounds(10, 10, 340, 34);
            Label passwordLabel = new Label();
            passwordLabel.Text = "New password:";
            passwordLabel.SetBounds(10, 50, 110, 20);
            passwordTextBox.SetBounds(125, 47, 225, 22);
            passwordTextBox.UseSystemPasswordChar = true;
            Label confirmLabel = new Label();
            confirmLabel.Text = "Confirm:";
            confirmLabel.SetBounds(10, 80, 110, 20);
            confirmTextBox.SetBounds(125, 77, 225, 22);
            confirmTextBox.UseSystemPasswordChar = true;

            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(194, 115, 75, 25);
            // OK has no DialogResult of its own; ok_Click sets it, so a mismatch keeps the dialog
            // open.
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(275, 115, 75, 25);
            Controls.AddRange(new Control[] { state, passwordLabel, passwordTextBox, confirmLabel, confirmTextBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // Plain string equality: "abc" and "abc" close with OK, "abc" and "abd" show a
            // warning, and two empty boxes count as a match.
            if (passwordTextBox.Text == confirmTextBox.Text)
                DialogResult = DialogResult.OK;
            else
                MessageBox.Show(this, "The passwords differ.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// The new password, null for none.
        /// </summary>
        public string Password
        {
            // Only the first box is read, since it equals the confirm box whenever OK was reached.
            get { return passwordTextBox.Text.Length == 0 ? null : passwordTextBox.Text; }
            // Writes both boxes, so a preset value already passes the match check.
            set { passwordTextBox.Text = confirmTextBox.Text = value; }
        }
    }
}
