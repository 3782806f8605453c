/*
 * Fixes the search dialog's colors for one theme and names its image-list resource suffix,
 * VS2017Blue.
 */
namespace Veldevik.Editor.Dialogs.PopupPanel.Painting
{
    public class PopupPanelSearchDialogPainterVS2017Blue : PopupPanelSearchDialogPainter
    {
        protected override int FocusHighlightIndicatorNonFocusedColor { get { return 0x4D6082; } }
        protected override int FocusHighlightIndicatorFocusedColor { get { return 0xFFF29D; } }
        protected override int ResizeGripperColor { get { return 0x1B293E; } }
        protected override string ThemeResourceName { get { return "VS2017Blue"; } }
    }
}
