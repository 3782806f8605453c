/*
 * Fixes the color values of one concrete control theme. The base painter builds brushes and pens
 * from them, and "Light" selects the light drop-down glyph resources.
 */
namespace Veldevik.Editor.Dialogs.VsControls.Painting
{
    public class VsControlsPainterVS2017Blue : VsControlsPainter
    {
        protected override int ControlBackgroundColor { get { return 0xcfd6e5; } }
        protected override int ToggleButtonHoveredColor { get { return 0xfffcf4; } }
        protected override int ToggleButtonPressedBorderColor { get { return 0xe5c365; } }
        protected override int PopupBorderColor { get { return 0x000000; } }
        protected override int ControlTextNormalColor { get { return 0x1E1E1E; } }
        /// <summary>
        /// This is the same value as ToggleButtonHoveredColor, so hovered buttons and hovered
        /// toggle buttons share one background.
        /// </summary>
        protected override int ButtonHoveredColor { get { return 0xfffcf4; } }
        protected override int ButtonPressedColor { get { return 0xfff29d; } }
        protected override string GlyphThemeColor { get { return "Light"; } }
    }
}
