/*
 * Abstract painter for the popup search dialog. It exposes sizes and paddings, each passed through
 * AutoScale, and paints the resize-gripper dots and the focus strip. Subclasses supply three
 * colors and a theme resource name. The Get*Description overrides turn these into solid brushes
 * and one image-list resource. The dialog text style is fixed to Segoe UI at size 9 in the system
 * control-text color.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Veldevik.Common;

namespace Veldevik.Editor.Dialogs.PopupPanel.Painting
{
    public abstract class PopupPanelSearchDialogPainter : PainterResources<PopupPanelSearchDialogPainterBrush, PopupPanelSearchDialogPainterPen, PopupPanelSearchDialogPainterImage, PopupPanelSearchDialogPainterImageList, PopupPanelSearchDialogPainterTextStyle>
    {
        protected abstract int ResizeGripperColor { get; }

        protected abstract int FocusHighlightIndicatorNonFocusedColor { get; }
        protected abstract int FocusHighlightIndicatorFocusedColor { get; }

        protected abstract string ThemeResourceName { get; }

        /// <summary>
        /// The unscaled thickness is 4.
        /// </summary>
        public int FocusHighlightIndicatorThickness { get { return AutoScale(4); } }

        /// <summary>
        /// The order is left, top, right, bottom: 0, 4, 3, 4 before scaling.
        /// </summary>
        public virtual Padding PanelPadding { get { return AutoScale(new Padding(0, 4, 3, 4)); } }

        public Size ResizeGripperSize
        {
            get
            {
                var sz = AutoScale(11);
                return new Size(sz, sz);
            }
        }

        public int MinimumDialogWidth
        {
            get { return AutoScale(280); }
        }

        public TextStyle DialogTextStyle
        {
            get { return GetTextStyle(PopupPanelSearchDialogPainterTextStyle.DialogText); }
        }

        private int ResizeGripperDotSize { get { return AutoScale(1); } }

        public void PaintResizeGripper(Graphics graphics, Rectangle bounds)
        {
            var dotSize = ResizeGripperDotSize;
            // This is the grid spacing between dots. With an 11-wide gripper and dotSize 1, step =
            // 11/4 + ceil(0.5) = 2 + 1 = 3, so the dot columns and rows sit 3 pixels apart.
            var step = bounds.Width / 4 + (int)Math.Ceiling(dotSize / 2.0);
            var brush = GetBrush(PopupPanelSearchDialogPainterBrush.ResizeGripper);
            // The dotSize is subtracted so each dot ends at the grid point. With step 3 and
            // dotSize 1, x = 1, 2, 3 gives left edges at offsets 2, 5, 8.
            Action<int, int> paintDot = (int x, int y) =>
                {
                    graphics.FillRectangle(brush, new Rectangle(
                        bounds.X + step * x - dotSize,
                        bounds.Y + step * y - dotSize,
                        dotSize,
                        dotSize));
                };
            // These six calls draw a staircase of one, two and three dots in rows 1 to 3. Column 1
            // and row 3 are full.
            paintDot(1, 1);
            paintDot(1, 2);
            paintDot(2, 2);
            paintDot(1, 3);
            paintDot(2, 3);
            paintDot(3, 3);
        }

        public void PaintFocusHighlightIndicator(Graphics graphics, Rectangle bounds, bool focused)
        {
            // The focused flag alone picks between the two indicator brushes.
            var brush = GetBrush(focused ? PopupPanelSearchDialogPainterBrush.FocusHighlightIndicatorFocused : PopupPanelSearchDialogPainterBrush.FocusHighlightIndicatorNonFocused);
            graphics.FillRectangle(brush, bounds);
        }

        protected override ImageDescription GetImageDescription(PopupPanelSearchDialogPainterImage type)
        {
            throw new NotImplementedException();
        }

        protected override BrushDescription GetBrushDescription(PopupPanelSearchDialogPainterBrush type)
        {
            switch (type)
            {
                case PopupPanelSearchDialogPainterBrush.FocusHighlightIndicatorFocused: return MakeSolidBrush(FocusHighlightIndicatorFocusedColor);
                case PopupPanelSearchDialogPainterBrush.FocusHighlightIndicatorNonFocused: return MakeSolidBrush(FocusHighlightIndicatorNonFocusedColor);
                case PopupPanelSearchDialogPainterBrush.ResizeGripper: return MakeSolidBrush(ResizeGripperColor);
                default: throw Check.GetEnumValueNotSupportedException(type);
            }
        }

        protected override ImageListDescription GetImageListDescription(PopupPanelSearchDialogPainterImageList type)
        {
            // Every image-list type maps to the same resource, named from the theme. For example,
            // "VS2017Blue" gives Veldevik.Editor.Images.PopupPanelSearchDialog_VS2017Blue.
            return new ImageListDescription(typeof(PopupPanelSearchDialogPainter).Assembly, "Veldevik.Editor.Images.PopupPanelSearchDialog_" + ThemeResourceName);
        }

        protected override PenDescription GetPenDescription(PopupPanelSearchDialogPainterPen type)
        {
            throw new NotImplementedException();
        }

        protected override TextStyleDescription GetTextStyleDescription(PopupPanelSearchDialogPainterTextStyle type)
        {
            switch (type)
            {
                // The font family and size are fixed and do not depend on the theme.
                case PopupPanelSearchDialogPainterTextStyle.DialogText: return new TextStyleDescription(
                    new FontFamily("Segoe UI"), 9, FontStyle.Regular, SystemColors.ControlText);
                default: throw Check.GetEnumValueNotSupportedException(type);
            }
        }
    }
}
