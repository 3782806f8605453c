/*
 * Abstract theme painter for the VS-style controls. Subclasses supply integer colors and a glyph
 * suffix, and the Get*Description overrides turn them into the brushes, pens, images and text
 * styles that PainterResources hands out through GetBrush and GetPen. Each paint method turns
 * ControlState flags into one brush enum value, fills the bounds with that brush, and then draws
 * any border or image on top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Editor.Dialogs.VsControls.Painting
{
    public abstract class VsControlsPainter : PainterResources<VsControlsPainterBrush, VsControlsPainterPen, VsControlsPainterImage, VsControlsPainterImageList, VsControlsPainterTextStyle>
    {
        /// <summary>
        /// These are theme hooks. Each integer color feeds exactly one brush or pen description
        /// below, and GlyphThemeColor becomes the suffix of the drop-down glyph resource names.
        /// </summary>
        protected abstract int ControlBackgroundColor { get; }
        protected abstract int ToggleButtonHoveredColor { get; }
        protected abstract int ButtonHoveredColor { get; }
        protected abstract int ButtonPressedColor { get; }
        protected abstract int PopupBorderColor { get; }
        protected abstract int ToggleButtonPressedBorderColor { get; }
        protected abstract int ControlTextNormalColor { get; }
        protected abstract string GlyphThemeColor { get; }

        public void PaintPopupBackground(Graphics g, Region region)
        {
            const VsControlsPainterBrush backgroundBrushType = VsControlsPainterBrush.ControlBackground;
            // Only the region's bounding box is filled, rounded outward by Rectangle.Ceiling, so a
            // non-rectangular region is painted as its whole enclosing rectangle.
            g.FillRectangle(GetBrush(backgroundBrushType), Rectangle.Ceiling(region.GetBounds(g)));
        }

        public void PaintPanelBackground(ControlState controlState, Graphics g, Rectangle bounds)
        {
            VsControlsPainterBrush backgroundBrushType;
            // Only exactly ControlState.Normal is accepted. Any other value, including a flag
            // combination that contains Normal, reaches the default branch and throws.
            switch (controlState)
            {
                case ControlState.Normal:
                    backgroundBrushType = VsControlsPainterBrush.ControlBackground;
                    break;
                default: throw new Exception();
            }
            g.FillRectangle(GetBrush(backgroundBrushType), bounds);
        }

        public void PaintToggleButton(ControlState controlState,
            VsToggleButtonAppearanceMode appearanceMode, Image image, string text, Graphics g, Rectangle bounds)
        {
            var backgroundBrushType = VsControlsPainterBrush.ControlBackground;
            // && binds tighter than ||, so Pressed counts only when the mode shows pressing. For
            // example, Pressed with NoPressedIndication and no hover or focus keeps the plain
            // background.
            if ((controlState & ControlState.Hovered) != 0 ||
                (controlState & ControlState.Pressed) != 0 && appearanceMode != VsToggleButtonAppearanceMode.NoPressedIndication ||
                (controlState & ControlState.Focused) != 0)
            {
                backgroundBrushType = VsControlsPainterBrush.ToggleButtonHovered;
            }
            g.FillRectangle(GetBrush(backgroundBrushType), bounds);

            // The border is drawn after the fill so it is not covered. Its pen is 2 wide according
            // to GetPenDescription.
            if (appearanceMode != VsToggleButtonAppearanceMode.NoPressedIndication &&
                (controlState & ControlState.Pressed) != 0)
            {
                g.DrawRectangleAlignedInside(GetPen(VsControlsPainterPen.ToggleButtonPressedBorder), bounds);
            }

            if (image != null)
            {
                g.DrawAlignedImage(image, bounds, ContentAlignment.MiddleCenter);
            }
        }

        public void PaintButton(ControlState controlState,
            Image image, string text, Graphics g, Rectangle bounds)
        {
            var backgroundBrushType = VsControlsPainterBrush.ControlBackground;
            if ((controlState & ControlState.Hovered) != 0 ||
                (controlState & ControlState.Focused) != 0)
            {
                backgroundBrushType = VsControlsPainterBrush.ButtonHovered;
            }
            // This check comes after the hover check, so Pressed wins. Hovered|Pressed paints
            // ButtonPressed.
            if ((controlState & ControlState.Pressed) != 0)
            {
                backgroundBrushType = VsControlsPainterBrush.ButtonPressed;
            }
            g.FillRectangle(GetBrush(backgroundBrushType), bounds);

            if (image != null)
            {
                g.DrawAlignedImage(image, bounds, ContentAlignment.MiddleCenter);
            }
        }

        public virtual void PaintPopupBorder(Graphics g, Rectangle bounds)
        {
            var pen = GetPen(VsControlsPainterPen.PopupBorder);
            g.DrawRectangleAlignedInside(pen, bounds);
        }

        /// <summary>
        /// This is the border pen's width, 1 in GetPenDescription, truncated to int.
        /// </summary>
        public int PopupBorderThickness { get { return (int)GetPen(VsControlsPainterPen.PopupBorder).Width; } }
        /// <summary>
        /// Gives 3 on every side before AutoScale.
        /// </summary>
        public virtual Padding ButtonImagePadding { get { return AutoScale(new Padding(3)); } }
        public virtual Padding DropDownGlyphPadding { get { return AutoScale(new Padding(3, 0, 3, 0)); } }

        /// <summary>
        /// Each brush value maps to one abstract color, and values that are not listed throw
        /// through Check.
        /// </summary>
        protected override BrushDescription GetBrushDescription(VsControlsPainterBrush type)
        {
            switch (type)
            {
                case VsControlsPainterBrush.ControlBackground: return MakeSolidBrush(ControlBackgroundColor);
                case VsControlsPainterBrush.ToggleButtonHovered: return MakeSolidBrush(ToggleButtonHoveredColor);
                case VsControlsPainterBrush.ButtonHovered: return MakeSolidBrush(ButtonHoveredColor);
                case VsControlsPainterBrush.ButtonPressed: return MakeSolidBrush(ButtonPressedColor);
                default: throw Check.GetEnumValueNotSupportedException(type);
            }
        }

        protected override ImageDescription GetImageDescription(VsControlsPainterImage type)
        {
            switch (type)
            {
                case VsControlsPainterImage.ComboBoxDropDownGlyph:
                case VsControlsPainterImage.ComboBoxDropDownGlyphHovered:
                    // The embedded resource name is built from the enum name and the theme suffix.
                    // For example, ComboBoxDropDownGlyphHovered with "Light" gives
                    // Veldevik.Editor.Images.Controls.DropDownGlyph.ComboBoxDropDownGlyphHovered_Light.
                    return new ImageDescription(typeof(VsControlsPainter).Assembly, "Veldevik.Editor.Images.Controls.DropDownGlyph." + type.ToString() + "_" + GlyphThemeColor);
                default: throw Check.GetEnumValueNotSupportedException(type);
            }
        }

        protected override ImageListDescription GetImageListDescription(VsControlsPainterImageList type)
        {
            throw new NotImplementedException();
        }

        protected override PenDescription GetPenDescription(VsControlsPainterPen type)
        {
            switch (type)
            {
                // The popup border is 1 wide and the pressed toggle border is 2 wide.
                case VsControlsPainterPen.PopupBorder: return MakeSolidPen(PopupBorderColor, 1);
                case VsControlsPainterPen.ToggleButtonPressedBorder: return MakeSolidPen(ToggleButtonPressedBorderColor, 2);
                default: throw Check.GetEnumValueNotSupportedException(type);
            }
        }

        protected override TextStyleDescription GetTextStyleDescription(VsControlsPainterTextStyle type)
        {
            switch (type)
            {
                // The font comes from SystemFonts.MenuFont rather than from the theme; only the
                // color is themed.
                case VsControlsPainterTextStyle.Normal: return MakeTextStyle(SystemFonts.MenuFont, ControlTextNormalColor);
                default: throw Check.GetEnumValueNotSupportedException(type);
            }
        }
    }
}
