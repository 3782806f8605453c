/*
 * Keys for the search popup painter; the Buttons image list holds the option toggle images in the
 * popup's name order.
 */
namespace Veldevik.Editor.Dialogs.PopupPanel.Painting
{
    public enum PopupPanelSearchDialogPainterBrush
    {
        FocusHighlightIndicatorFocused,
        FocusHighlightIndicatorNonFocused,
        ResizeGripper
    }

    public enum PopupPanelSearchDialogPainterPen
    {
    }

    public enum PopupPanelSearchDialogPainterImage
    {
    }

    public enum PopupPanelSearchDialogPainterImageList
    {
        Buttons
    }

    public enum PopupPanelSearchDialogPainterTextStyle
    {
        DialogText
    }
}
