/*
 * A thin strip that shows whether a search dialog holds focus. Its preferred height is the popup
 * search painter's indicator thickness. Each paint fills the strip with the focused or non-focused
 * brush, depending on whether the dialog or any of its children has focus.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Veldevik.Editor.Dialogs.PopupPanel.Painting;
using Veldevik.Editor.Dialogs.VsControls.Painting;

namespace Veldevik.Editor.Dialogs.PopupPanel
{
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    internal class FocusHighlightIndicatorControl : Control
    {
        private readonly Control searchDialog;

        public FocusHighlightIndicatorControl(Control searchDialog)
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.searchDialog = searchDialog;
        }

        protected PopupPanelSearchDialogPainter Painter { get { return PopupPanelSearchDialogTheme.Painter; } }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return new Size(1, Painter.FocusHighlightIndicatorThickness);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // ContainsFocus is read only at paint time, so the strip changes color only when it is
            // repainted after focus moves.
            Painter.PaintFocusHighlightIndicator(e.Graphics, ClientRectangle, searchDialog.ContainsFocus);
        }
    }
}
