/*
 * Drag handle that changes a search dialog's width horizontally. Mouse down records the screen
 * start point and the dialog's width and captures the mouse. Each move while dragging computes a
 * new width from the horizontal offset and applies it between BeginResize and EndResize. Mouse up
 * stops the drag. Painting fills the generic panel background first and then draws the gripper
 * dots over it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Veldevik.Common;
using Veldevik.Editor.Dialogs.PopupPanel.Painting;
using Veldevik.Editor.Dialogs.VsControls.Painting;

namespace Veldevik.Editor.Dialogs.PopupPanel
{
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class ResizeGripperControl : Control
    {
        private readonly PopupPanelDlgSearch searchDialog;

        public ResizeGripperControl(PopupPanelDlgSearch searchDialog)
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.searchDialog = searchDialog;
            this.Cursor = Cursors.SizeWE;
        }

        protected PopupPanelSearchDialogPainter Painter { get { return PopupPanelSearchDialogTheme.Painter; } }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return Painter.ResizeGripperSize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The background goes first so the dots drawn next stay visible.
            VsControlsTheme.Painter.PaintPanelBackground(ControlState.Normal, e.Graphics, ClientRectangle);
            Painter.PaintResizeGripper(e.Graphics, ClientRectangle);
        }

        private Point dragStart;
        private int dragStartDialogWidth;
        private bool dragging;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Screen coordinates keep the offset measured against a fixed origin, even if this
            // control moves while the dialog resizes.
            dragStart = PointToScreen(e.Location);
            dragStartDialogWidth = searchDialog.Width;
            dragging = true;
            // Capture keeps mouse moves and the release coming to this control after the pointer
            // leaves it.
            this.Capture = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                searchDialog.BeginResize();
                try
                {
                    // Moving left widens the dialog. For example, start width 300, start X 500 and
                    // current X 480 give 300 + 20 = 320, while moving right by 20 gives 280.
                    var newDialogWidth = dragStartDialogWidth + (dragStart.X - PointToScreen(e.Location).X);
                    var min = searchDialog.MinimumSize.Width;
                    // The comparison is strict, so a width equal to the minimum is not applied and
                    // the dialog stays at its last larger width.
                    if (newDialogWidth > min)
                        searchDialog.Width = newDialogWidth;
                }
                finally
                {
                    // The finally block pairs EndResize with BeginResize even when setting Width
                    // throws.
                    searchDialog.EndResize();
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            dragging = false;
            this.Capture = false;
        }
    }
}
