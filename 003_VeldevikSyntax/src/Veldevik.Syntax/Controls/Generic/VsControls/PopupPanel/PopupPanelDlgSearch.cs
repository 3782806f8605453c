/*
 * Builds a search popup from a single table row holding a stretching text box, a drop-down toggle
 * and one toggle per option, with a focus indicator and a resize gripper docked around the row.
 * The popup acts as image provider for the table and its toggles, routing each name either to the
 * shared VsControls painter or to its own button strip. Callers bracket size changes with
 * BeginResize and EndResize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Veldevik.Common;
using Veldevik.Editor.Dialogs.PopupPanel.Painting;
using Veldevik.Editor.Dialogs.VsControls;
using Veldevik.Editor.Dialogs.VsControls.Painting;

namespace Veldevik.Editor.Dialogs.PopupPanel
{
    /// <summary>
    /// The search popup: a search box with its option toggles, a focus indicator and a gripper on its left
    /// edge that widens it leftwards, its right edge staying in place.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class PopupPanelDlgSearch : Control, IVsControlResourceProvider
    {
        // Images of the option toggles, in the order of the search dialog's image strip.
        private static readonly string[] ButtonImageNames = { "MatchCase", "MatchWholeWord", "UseRegularExpressions" };

        /// <summary>
        /// Nesting depth of BeginResize calls, and the Right edge saved when the outermost one
        /// began.
        /// </summary>
        private int resizeLevel;
        private int resizeRight;

        public PopupPanelDlgSearch()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            var painter = PopupPanelSearchDialogTheme.Painter;
            var border = VsControlsTheme.Painter.PopupBorderThickness;
            var padding = painter.PanelPadding;
            // Each side adds the painter's padding to the popup border thickness, e.g. padding 4
            // and border 1 give 5, so children stay off the painted border.
            Padding = new Padding(padding.Left + border, padding.Top + border, padding.Right + border, padding.Bottom + border);

            // Columns are the text box, the drop-down, then one per option name, so 5 for three
            // names; only the first column gets a style, at 100 percent.
            var layout = new VsTableLayoutPanel { Dock = DockStyle.Fill, RowCount = 1, ColumnCount = ButtonImageNames.Length + 2 };
            var dropDown = new VsToggleButton
            {
                ImageName = VsControlsPainterImage.ComboBoxDropDownGlyph.ToString(),
                PressedImageName = VsControlsPainterImage.ComboBoxDropDownGlyphHovered.ToString(),
                AppearanceMode = VsToggleButtonAppearanceMode.NoPressedIndication
            };
            var searchBox = new TextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, Font = painter.DialogTextStyle.Font };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.Controls.Add(searchBox, 0, 0);
            layout.Controls.Add(dropDown, 1, 0);
            for (var i = 0; i < ButtonImageNames.Length; i++)
                layout.Controls.Add(new VsToggleButton { ImageName = ButtonImageNames[i] }, i + 2, 0);
            ((IVsControlResourceConsumer)layout).ResourceProvider = this;
            foreach (Control control in layout.Controls)
            {
                if (control is VsToggleButton button)
                {
                    ((IVsControlResourceConsumer)button).ResourceProvider = this;
                    button.Size = button.GetPreferredSize(Size.Empty);
                    button.Margin = Padding.Empty;
                }
            }

            var gripper = new ResizeGripperControl(this) { Dock = DockStyle.Left };
            gripper.Width = gripper.GetPreferredSize(Size.Empty).Width;
            var indicator = new FocusHighlightIndicatorControl(this) { Dock = DockStyle.Top };
            indicator.Height = indicator.GetPreferredSize(Size.Empty).Height;
            // WinForms docks the last-added control first, so the gripper takes the full-height
            // left strip, the indicator spans the top beside it, and the table fills the rest.
            Controls.Add(layout);
            Controls.Add(indicator);
            Controls.Add(gripper);

            MinimumSize = new Size(painter.MinimumDialogWidth, 0);
            // Height fits padding, indicator and the taller of drop-down and text box, e.g. 10 + 2
            // + max(22, 20) = 34.
            Size = new Size(MinimumSize.Width, Padding.Vertical + indicator.Height + Math.Max(dropDown.Height, searchBox.PreferredHeight));
        }

        public void BeginResize()
        {
            // Only the outermost call records Right and suspends layout; calls must pair, or the
            // counter never returns to zero.
            if (resizeLevel++ == 0)
            {
                resizeRight = Right;
                SuspendLayout();
            }
        }

        public void EndResize()
        {
            if (--resizeLevel == 0)
            {
                // Moving Left keeps the saved right edge, e.g. Right 500 and a new width of 350
                // give Left 150.
                Left = resizeRight - Width;
                ResumeLayout(true);
            }
        }

        Image IVsControlResourceProvider.GetImage(string name)
        {
            // A name that parses, case-sensitively, as a VsControlsPainterImage member comes from
            // the shared painter; any other name indexes the Buttons strip through its place in
            // ButtonImageNames, and an unknown name yields null.
            if (Enum.TryParse(name, out VsControlsPainterImage glyph))
                return VsControlsTheme.Painter.GetImage(glyph);
            var index = Array.IndexOf(ButtonImageNames, name);
            return index < 0 ? null : PopupPanelSearchDialogTheme.Painter.GetImageList(PopupPanelSearchDialogPainterImageList.Buttons).Images[index];
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var painter = VsControlsTheme.Painter;
            // Background first, then the border over it, so the border is not painted over; the
            // region is disposed once used.
            using (var region = new Region(ClientRectangle))
                painter.PaintPopupBackground(e.Graphics, region);
            painter.PaintPopupBorder(e.Graphics, ClientRectangle);
        }
    }
}
