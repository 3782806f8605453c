/*
 * Holds the process-wide search dialog painter and creates the VS2017Blue painter on first read
 * unless one was assigned earlier.
 */
namespace Veldevik.Editor.Dialogs.PopupPanel.Painting
{
    internal static class PopupPanelSearchDialogTheme
    {
        private static PopupPanelSearchDialogPainter painter = null;
        public static PopupPanelSearchDialogPainter Painter
        {
            get
            {
                if (painter == null)
                    painter = new PopupPanelSearchDialogPainterVS2017Blue();
                return painter;
            }
            // Assigning null restores the lazily created default on the next read.
            set
            {
                painter = value;
            }
        }
    }
}
