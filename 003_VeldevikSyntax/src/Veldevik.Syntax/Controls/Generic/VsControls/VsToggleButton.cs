/*
 * CheckBox drawn as a toggle button by the shared control painter. Images are looked up by name
 * from the resource provider set through the consumer interface. When the button is checked, the
 * pressed image is used if one is named. The paint state combines Enabled, Checked, a mouse-down
 * flag read by reflection, focus, and hover. Any partial invalidation is widened to a
 * whole-control invalidation.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;

using Veldevik.Editor.Dialogs.VsControls.Painting;
using Veldevik.Common;

namespace Veldevik.Editor.Dialogs.VsControls
{
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class VsToggleButton : CheckBox, IVsControlResourceConsumer
    {
        public VsToggleButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        public string ImageName { get; set; }
        public string PressedImageName { get; set; }
        [DefaultValue(VsToggleButtonAppearanceMode.Normal)]
        public VsToggleButtonAppearanceMode AppearanceMode { get; set; }

        IVsControlResourceProvider IVsControlResourceConsumer.ResourceProvider { get; set; }

        protected bool MouseIsDown
        {
            get
            {
                if (mouseIsDownProperty == null)
                {
                    // Looks up ButtonBase's non-public MouseIsDown property and falls back to
                    // Pressed. The result is cached in a static field shared by all instances, so
                    // the lookup runs once.
                    mouseIsDownProperty = typeof(ButtonBase).GetProperty("MouseIsDown",
                        BindingFlags.NonPublic | BindingFlags.Instance)
                        ?? typeof(ButtonBase).GetProperty("Pressed", BindingFlags.NonPublic | BindingFlags.Instance); // Mono's name
                }
                return (bool)mouseIsDownProperty.GetValue(this);
            }
        }

        protected VsControlsPainter Painter { get { return VsControlsTheme.Painter; } }

        public override Size GetPreferredSize(Size proposedSize)
        {
            var image = GetImage(ImageName);
            // For example, a 16×16 image with the unscaled padding of 3 per side gives 16+6 by
            // 16+6 = 22×22. With no image the size is 16×16.
            return image == null ? new Size(16, 16) : image.Size + Painter.ButtonImagePadding.Size;
        }

        protected Image GetImage(string imageName)
        {
            // A null name or a missing provider yields null, and no image is drawn.
            if (imageName == null)
                return null;
            IVsControlResourceProvider provider = ((IVsControlResourceConsumer)this).ResourceProvider;
            return provider == null ? null : provider.GetImage(imageName);
        }

        private static PropertyInfo mouseIsDownProperty;
        private bool performingFullInvalidate;

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);

            // Invalidate() raises OnInvalidated again. The flag stops that nested call, so each
            // invalidation leads to exactly one full repaint request.
            if (performingFullInvalidate)
                return;

            performingFullInvalidate = true;
            try
            {
                Invalidate();
            }
            finally
            {
                performingFullInvalidate = false;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var painter = this.Painter;
            var controlState = this.GetState();
            var appearanceMode = this.AppearanceMode;

            // When checked, PressedImageName is used, falling back to ImageName if it is null.
            var image = GetImage(Checked ? PressedImageName ?? ImageName : ImageName);

            painter.PaintToggleButton(controlState, appearanceMode, image, Text, e.Graphics, ClientRectangle);
        }

        protected ControlState GetState()
        {
            // Disabled is returned alone, and the other flags are not computed.
            if (!Enabled)
                return ControlState.Disabled;

            var state = default(ControlState);
            // A checked button counts as pressed, so it keeps the pressed look after the mouse is
            // released.
            if (Checked || MouseIsDown)
                state |= ControlState.Pressed;
            if (Focused)
                state |= ControlState.Focused;
            if (ControlUtilities.IsMouseOverControl(this))
                state |= ControlState.Hovered;
            // Normal is set only when no other flag applies.
            if (state == default(ControlState))
                state |= ControlState.Normal;

            return state;
        }
    }
}
