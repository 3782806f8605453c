/*
 * Shows an exception in a modal dialog: first its message, then one "Error id: message" line for
 * each VistaDBException in its InnerException chain. The one-argument Show uses the main form's
 * window title as the caption.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using VistaDB.Diagnostic;

namespace Extra
{
    /// <summary>
    /// Shows an error of the engine: its message and the error codes of the exception chain.
    /// </summary>
    public static class VistaDBErrorBox
    {
        public static void Show(Exception exception)
        {
            Show(exception, DBASampleTool.MainForm.WindowTitle);
        }

        public static void Show(Exception exception, string caption)
        {
            StringBuilder codes = new StringBuilder();
            // Walks from the outer exception inward and skips exceptions of other types, so a
            // chain with no VistaDBException leaves the list empty and only the message shows.
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                VistaDBException vdbException = e as VistaDBException;
                if (vdbException != null)
                    codes.AppendLine("Error " + vdbException.ErrorId + ": " + vdbException.Message);
            }

            using (Form form = new Form())
            {
                form.Text = caption;
                form.Name = "VistaDBErrorBox";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                form.ClientSize = new Size(420, 200);

                TextBox text = new TextBox();
                text.Multiline = true;
                text.ReadOnly = true;
                text.ScrollBars = ScrollBars.Vertical;
                text.SetBounds(10, 10, 400, 145);
                // Each \n becomes \r\n so the multiline TextBox breaks lines. The second Replace
                // repairs existing \r\n pairs: "\r\n" first turns into "\r\r\n" and then back into
                // "\r\n".
                text.Text = (exception.Message + Environment.NewLine + Environment.NewLine + codes).Replace("\n", Environment.NewLine).Replace("\r\r", "\r");

                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(335, 165, 75, 25);

                form.Controls.AddRange(new Control[] { text, ok });
                // The one OK button answers both Enter and Escape, and its DialogResult closes the
                // dialog.
                form.AcceptButton = form.CancelButton = ok;
                form.ShowDialog();
            }
        }
    }
}
