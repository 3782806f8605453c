// Stand-in for the Veldevik editor's code completion box and hint: the box's popup holds its scroll bar;
// the hint paints its text in its colours.
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Editor.CodeCompletion
{
    public class ScrollableCodeCompletionBox : ICodeCompletionBox
    {
        public ScrollableCodeCompletionBox()
        {
            ScrollBar.Dock = DockStyle.Right;
            PopupControl.Controls.Add(ScrollBar);
        }

        public Control PopupControl { get; } = new CodeCompletionPopup();
        public ICodeCompletionHint CompletionHint { get; } = new CodeCompletionHint();
        public ScrollBar ScrollBar { get; } = new();

        private class CodeCompletionPopup : Control
        {
            public CodeCompletionPopup()
            {
                Size = new Size(200, 120);
            }
        }
    }

    public class CodeCompletionHint : Control, ICodeCompletionHint
    {
        public CodeCompletionHint()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Info;
            ForeColor = SystemColors.InfoText;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.VerticalCenter);
        }
    }
}
