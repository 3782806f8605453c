/*
 * TableLayoutPanel that paints its own background with the shared control painter instead of the
 * default painting. It turns on user painting with double buffering, and each paint fills the
 * client area in the Normal state.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Veldevik.Editor.Dialogs;
using Veldevik.Editor.Dialogs.VsControls.Painting;
using Veldevik.Common;

namespace Veldevik.Editor.Dialogs.VsControls
{
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class VsTableLayoutPanel : TableLayoutPanel, IVsControlResourceConsumer
    {
        public VsTableLayoutPanel()
        {
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.CacheText |
                ControlStyles.OptimizedDoubleBuffer, true);
        }

        IVsControlResourceProvider IVsControlResourceConsumer.ResourceProvider { get; set; }

        protected VsControlsPainter Painter { get { return VsControlsTheme.Painter; } }

        protected override void OnPaint(PaintEventArgs e)
        {
            this.Painter.PaintPanelBackground(GetState(), e.Graphics, ClientRectangle);
        }

        /// <summary>
        /// Normal is the only state PaintPanelBackground accepts without throwing.
        /// </summary>
        private ControlState GetState()
        {
            return ControlState.Normal;
        }
    }
}
