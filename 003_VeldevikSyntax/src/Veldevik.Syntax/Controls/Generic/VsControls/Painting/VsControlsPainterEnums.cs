/*
 * Keys for the VsControls painter's resources. The search popup parses image names with
 * Enum.TryParse, so renaming an image member changes the name that member answers to.
 */
namespace Veldevik.Editor.Dialogs.VsControls.Painting
{
    public enum VsControlsPainterBrush
    {
        ControlBackground,
        ToggleButtonHovered,
        ButtonHovered,
        ButtonPressed
    }

    public enum VsControlsPainterPen
    {
        PopupBorder,
        ToggleButtonPressedBorder
    }

    public enum VsControlsPainterImage
    {
        ComboBoxDropDownGlyph,
        ComboBoxDropDownGlyphHovered
    }

    public enum VsControlsPainterImageList
    {
    }

    public enum VsControlsPainterTextStyle
    {
        Normal
    }

    public enum VsToggleButtonAppearanceMode
    {
        Normal,
        NoPressedIndication
    }
}
