/*
 * Shared pieces the themed controls rely on: combinable control states and border kinds, a
 * contract by which a control asks a provider for images by name, and stateless drawing helpers
 * that fit an outline or an image inside given bounds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Values are distinct powers of two so states combine, e.g. Hovered | Focused = 10; Normal is
    /// 1, not 0, so it is a set bit like the rest.
    /// </summary>
    [Flags]
    public enum ControlState
    {
        Normal = 1,
        Hovered = 2,
        Pressed = 4,
        Focused = 8,
        Disabled = 16
    }

    public enum EditBorderStyle
    {
        None,
        Flat,
        Fixed3D
    }

    public interface IVsControlResourceProvider
    {
        Image GetImage(string name);
    }

    public interface IVsControlResourceConsumer
    {
        IVsControlResourceProvider ResourceProvider { get; set; }
    }

    public static class Check
    {
        /// <summary>
        /// Returns the exception rather than throwing it, so callers write throw in an expression
        /// body; EditBorderStyle.Flat gives "EditBorderStyle.Flat is not supported."
        /// </summary>
        public static Exception GetEnumValueNotSupportedException(object value) =>
            new NotSupportedException(string.Format("{0}.{1} is not supported.", value.GetType().Name, value));
    }

    public static class ControlUtilities
    {
        /// <summary>
        /// The handle test short-circuits, so a control without a window handle reports false
        /// without converting the screen-coordinate cursor position.
        /// </summary>
        public static bool IsMouseOverControl(Control control) =>
            control.IsHandleCreated && control.ClientRectangle.Contains(control.PointToClient(Control.MousePosition));
    }

    public static class GraphicsExtensions
    {
        // Draws a rectangle whose pen lies wholly inside bounds.
        public static void DrawRectangleAlignedInside(this Graphics g, Pen pen, Rectangle bounds)
        {
            // Pen width is truncated to int and half of it offsets the origin, e.g. width 3 gives
            // offset 1 and a rectangle 3 pixels narrower and shorter than bounds.
            var w = (int)pen.Width;
            g.DrawRectangle(pen, bounds.X + w / 2, bounds.Y + w / 2, bounds.Width - w, bounds.Height - w);
        }

        public static void DrawAlignedImage(this Graphics g, Image image, Rectangle bounds, ContentAlignment alignment)
        {
            int x = bounds.X, y = bounds.Y;
            // ContentAlignment members are single bits, so masking with the three centre or three
            // right values picks the column, and left alignments keep bounds.X; e.g. a 16-pixel
            // image centred in 100 pixels gives x = X + 42.
            if ((alignment & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0)
                x += (bounds.Width - image.Width) / 2;
            else if ((alignment & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0)
                x = bounds.Right - image.Width;
            if ((alignment & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight)) != 0)
                y += (bounds.Height - image.Height) / 2;
            else if ((alignment & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0)
                y = bounds.Bottom - image.Height;
            // Drawn at the image's own size, never scaled to bounds.
            g.DrawImage(image, x, y, image.Width, image.Height);
        }
    }
}
