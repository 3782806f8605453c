// Stand-in for the Veldevik editor's scroll bar, its theme renderer and the split button above it:
// a vertical scroll bar whose thumb is dragged and painted in the renderer's colour for its state.
using System;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Editor
{
    public class ScrollBar : Control
    {
        private bool hovered;
        private bool pressed;
        private int dragOffset;

        public ScrollBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Width = SystemInformation.VerticalScrollBarWidth;
        }

        public ScrollBarThemeRenderer Renderer { get; set; } = new();
        public int Maximum { get; set; } = 100;
        public int LargeChange { get; set; } = 10;
        public int Value { get; set; }

        private Rectangle ThumbBounds
        {
            get
            {
                var height = Math.Max(8, ClientSize.Height * LargeChange / Math.Max(1, Maximum));
                var y = (ClientSize.Height - height) * Value / Math.Max(1, Maximum - LargeChange);
                return new Rectangle(2, y, ClientSize.Width - 4, height);
            }
        }

        protected override void OnPaint(PaintEventArgs e) =>
            Renderer.Paint(e.Graphics, ClientRectangle, ThumbBounds, pressed ? ControlState.Pressed : hovered ? ControlState.Hovered : ControlState.Normal);

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            pressed = ThumbBounds.Contains(e.Location);
            dragOffset = e.Y - ThumbBounds.Y;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (pressed)
            {
                var track = ClientSize.Height - ThumbBounds.Height;
                Value = track <= 0 ? 0 : Math.Max(0, Math.Min(Maximum - LargeChange, (e.Y - dragOffset) * (Maximum - LargeChange) / track));
            }
            hovered = ThumbBounds.Contains(e.Location);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            pressed = false;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hovered = false;
            Invalidate();
        }
    }

    public class ScrollBarThemeRenderer : IScrollBarThemeRenderer
    {
        public Color ThumbNormalColor { get; set; } = Color.FromArgb(0xC2, 0xC3, 0xC9);
        public Color ThumbHoveredColor { get; set; } = Color.FromArgb(0x68, 0x68, 0x68);
        public Color ThumbPressedColor { get; set; } = Color.FromArgb(0x5B, 0x5B, 0x5B);
        public Color BackgroundColor { get; set; } = Color.FromArgb(0xE8, 0xE8, 0xEC);

        public void Paint(Graphics g, Rectangle bounds, Rectangle thumb, ControlState state)
        {
            using (var background = new SolidBrush(BackgroundColor))
                g.FillRectangle(background, bounds);
            using (var brush = new SolidBrush(state == ControlState.Pressed ? ThumbPressedColor : state == ControlState.Hovered ? ThumbHoveredColor : ThumbNormalColor))
                g.FillRectangle(brush, thumb);
        }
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
