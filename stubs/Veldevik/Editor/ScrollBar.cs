// Stand-in for the Veldevik editor's scroll bar, its theme renderer and the split button above it:
// a vertical bar that keeps the renderer whose colours a visual theme sets.
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Editor
{
    public class ScrollBar : Control
    {
        public ScrollBar()
        {
            Width = SystemInformation.VerticalScrollBarWidth;
        }

        public ScrollBarThemeRenderer Renderer { get; set; } = new();
    }

    public class ScrollBarThemeRenderer : IScrollBarThemeRenderer
    {
        public Color ThumbNormalColor { get; set; } = Color.FromArgb(0xC2, 0xC3, 0xC9);
        public Color ThumbHoveredColor { get; set; } = Color.FromArgb(0x68, 0x68, 0x68);
        public Color ThumbPressedColor { get; set; } = Color.FromArgb(0x5B, 0x5B, 0x5B);
        public Color BackgroundColor { get; set; } = Color.FromArgb(0xE8, 0xE8, 0xEC);
    }

    public class ScrollingButton : IScrollingButton
    {
        public IEditButton Button { get; } = new EditButton();
    }

    public class EditButton : Control, IEditButton
    {
        public EditButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            Height = 8;
        }

        public EditBorderStyle BorderStyle { get; set; } = EditBorderStyle.Fixed3D;
        public Color BorderColor { get; set; } = SystemColors.ControlDark;

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (BorderStyle == EditBorderStyle.Fixed3D)
                ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle);
            else if (BorderStyle == EditBorderStyle.Flat)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, BorderColor, ButtonBorderStyle.Solid);
        }
    }
}
