/*
 * Holds the process-wide control painter and creates the VS2017Blue painter on first read unless
 * one was assigned earlier.
 */
namespace Veldevik.Editor.Dialogs.VsControls.Painting
{
    public static class VsControlsTheme
    {
        private static VsControlsPainter painter;
        public static VsControlsPainter Painter
        {
            get
            {
                if (painter == null)
                    painter = new VsControlsPainterVS2017Blue();
                return painter;
            }
            // Assigning null makes the next read create a fresh default painter.
            set
            {
                painter = value;
            }
        }
    }
}
