/*
 * Tests of an editor library's visual themes and painters. Themes are applied to a SyntaxEdit and
 * its parts and read back, and they are copied with Assign. Painters for buttons, toggles, borders
 * and the search dialog are checked by reading pixels of what they draw. MakeTheme builds a theme
 * from (name, fore, back) triples, and Pixel, Draw and Mouse read drawn colours and send mouse
 * events. The last test installs the painters as the static painters controls use, draws real
 * controls on a shown form and drags a resize gripper.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor;
using Veldevik.Editor.Dialogs.PopupPanel;
using Veldevik.Editor.Dialogs.PopupPanel.Painting;
using Veldevik.Editor.Dialogs.VsControls;
using Veldevik.Editor.Dialogs.VsControls.Painting;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Advanced;
using Xunit;

namespace BackEnd.Tests
{
    public class VeldevikSyntaxTests
    {
        private static VisualTheme MakeTheme(params (string Name, Color Fore, Color Back)[] entries)
        {
            // The styles have no owner; each triple becomes a style, with Color.Empty meaning that
            // colour is unset.
            var styles = new LexStyles(null);
            foreach (var (name, fore, back) in entries)
                styles.Add(new LexStyle { Name = name, ForeColor = fore, BackColor = back });
            return new VisualTheme("Test", false, new Font(FontFamily.GenericMonospace, 10), styles);
        }

        /// <summary>
        /// FromArgb(ToArgb()) strips the named-colour identity, since Color equality also compares
        /// names, so pixels compare by value alone.
        /// </summary>
        private static Color Pixel(Bitmap bitmap, int x, int y) => Color.FromArgb(bitmap.GetPixel(x, y).ToArgb());

        [Fact]
        public void ThemeAppliedToEditIsLoadedBackFromIt()
        {
            var theme = MakeTheme((VisualThemeConsts.WindowColorInternalName, Color.Empty, Color.Ivory),
                (VisualThemeConsts.SymbolsInternalName, Color.Navy, Color.Empty),
                (VisualThemeConsts.CodeCompletionBoxColorInternalName, Color.Empty, Color.Honeydew),
                (VisualThemeConsts.ThumbNormalColorInternalName, Color.Empty, Color.Silver),
                (VisualThemeConsts.VsControlsControlTextNormalColorInternalName, Color.Teal, Color.Empty),
                ("Keywords", Color.Blue, Color.Empty));
            // A lexer is set so ApplyToEdit has a scheme whose styles it can colour.
            var edit = new SyntaxEdit { Lexer = new XmlParserWithSchema() };
            // The edit, its completion box and its vertical scroll bar are each themed by their
            // own call.
            theme.ApplyToEdit(edit);
            theme.ApplyToCodeCompletionBox(edit.CodeCompletionBox);
            theme.ApplyToScrollBar(edit.Scrolling.VScrollBar);
            // The window back colour becomes the edit's BackColor, and the symbols fore colour its
            // ForeColor.
            Assert.Equal(Color.Ivory, edit.BackColor);
            Assert.Equal(Color.Navy, edit.ForeColor);
            // The Keywords style is found under the lowercase name "keywords".
            Assert.Equal(Color.Blue, edit.Lexer.Scheme.Styles.FindLexStyle("keywords").ForeColor);

            // The same style names with empty colours, so every colour asserted below must have
            // come from the edit.
            var loaded = MakeTheme(theme.LexStyles.Select(s => (s.Name, Color.Empty, Color.Empty)).ToArray());
            loaded.LoadFromEdit(edit);
            Assert.Equal(Color.Ivory, loaded[VisualThemeConsts.WindowColorInternalName].BackColor);
            Assert.Equal(Color.Honeydew, loaded[VisualThemeConsts.CodeCompletionBoxColorInternalName].BackColor);
            Assert.Equal(Color.Silver, loaded[VisualThemeConsts.ThumbNormalColorInternalName].BackColor);
            // read under the name VsControlsPainter describes it by (Normal)
            Assert.Equal(Color.Teal.ToArgb(), loaded[VisualThemeConsts.VsControlsControlTextNormalColorInternalName].ForeColor.ToArgb());
        }

        [Fact]
        public void AssignCopiesNameFontAndStyles()
        {
            var theme = MakeTheme((VisualThemeConsts.SymbolsInternalName, Color.Navy, Color.Empty));
            theme.ImagesColor = VisualThemeImagesColor.Dark;
            var copy = new VisualTheme();
            copy.Assign(theme);
            Assert.Equal("Test", copy.Name);
            Assert.Equal(theme.Font.Size, copy.Font.Size);
            Assert.Equal(VisualThemeImagesColor.Dark, copy.ImagesColor);
            Assert.Equal(Color.Navy, copy[VisualThemeConsts.SymbolsInternalName].ForeColor);
            // NotSame shows the styles were copied into new objects, so changing the copy leaves
            // the original alone.
            Assert.NotSame(theme[VisualThemeConsts.SymbolsInternalName], copy[VisualThemeConsts.SymbolsInternalName]);
        }

        [Fact]
        public void AbsentThemeEntryLeavesEditColourAlone()
        {
            var edit = new SyntaxEdit { BackColor = Color.Bisque };
            edit.Selection.BackColor = Color.Tan;
            // An entry whose colours are both empty.
            var theme = MakeTheme((VisualThemeConsts.CodeCompletionBoxColorInternalName, Color.Empty, Color.Empty));
            theme.ApplyToEdit(edit);
            theme.ApplyToCodeCompletionBox(edit.CodeCompletionBox);
            // Empty entries change nothing: the back and selection colours set before are kept.
            Assert.Equal(Color.Bisque, edit.BackColor);
            Assert.Equal(Color.Tan, edit.Selection.BackColor);
            // The completion box still ends up with a colour of its own.
            Assert.NotEqual(Color.Empty, edit.CodeCompletionBox.PopupControl.BackColor);
        }

        [Fact]
        public void PaintersPaintTheirThemesColours()
        {
            var theme = MakeTheme((VisualThemeConsts.VsControlsControlBackgroundColorInternalName, Color.Linen, Color.Empty),
                (VisualThemeConsts.PopupPanelResizeGripperColorInternalName, Color.Maroon, Color.Empty));
            using var bitmap = new Bitmap(20, 20);
            using var g = Graphics.FromImage(bitmap);
            // The themed painter fills the button with the theme's control background, Linen.
            new VisualTheme.ThemedVsControlsPainter(theme).PaintButton(ControlState.Normal, null, null, g, new Rectangle(0, 0, 20, 20));
            Assert.Equal(Color.Linen.ToArgb(), Pixel(bitmap, 10, 10).ToArgb());
            // The border drawn over the button is one pixel wide: the outermost pixel (19,19) is
            // black and (18,18) is still Linen.
            new VsControlsPainterVS2017Blue().PaintPopupBorder(g, new Rectangle(0, 0, 20, 20));
            Assert.Equal(Color.Black.ToArgb(), Pixel(bitmap, 19, 19).ToArgb());
            Assert.Equal(Color.Linen.ToArgb(), Pixel(bitmap, 18, 18).ToArgb());
            var search = new PopupPanelSearchDialogPainterVS2017Blue();
            search.PaintResizeGripper(g, new Rectangle(0, 0, 11, 11));
            // Masking with 0xFFFFFF drops alpha, so only RGB is compared.
            Assert.Equal(0x1B293E, Pixel(bitmap, 8, 8).ToArgb() & 0xFFFFFF);
            search.PaintFocusHighlightIndicator(g, new Rectangle(0, 0, 20, 4), false);
            Assert.Equal(0x4D6082, Pixel(bitmap, 10, 2).ToArgb() & 0xFFFFFF);
        }

        /// <summary>
        /// Each case gives a state, a mode and the expected RGB at the corner (0,0) and the centre
        /// (10,10); only Pressed in Normal mode differs between edge and inside, and
        /// NoPressedIndication paints Pressed like Normal.
        /// </summary>
        [Theory]
        [InlineData(ControlState.Normal, VsToggleButtonAppearanceMode.Normal, 0xCFD6E5, 0xCFD6E5)]
        [InlineData(ControlState.Hovered, VsToggleButtonAppearanceMode.Normal, 0xFFFCF4, 0xFFFCF4)]
        [InlineData(ControlState.Focused, VsToggleButtonAppearanceMode.Normal, 0xFFFCF4, 0xFFFCF4)]
        [InlineData(ControlState.Pressed, VsToggleButtonAppearanceMode.Normal, 0xE5C365, 0xFFFCF4)]
        [InlineData(ControlState.Pressed, VsToggleButtonAppearanceMode.NoPressedIndication, 0xCFD6E5, 0xCFD6E5)]
        public void ToggleButtonColourFollowsItsState(ControlState state, VsToggleButtonAppearanceMode mode, int edge, int inside)
        {
            using var bitmap = new Bitmap(20, 20);
            using var g = Graphics.FromImage(bitmap);
            new VsControlsPainterVS2017Blue().PaintToggleButton(state, mode, null, null, g, new Rectangle(0, 0, 20, 20));
            Assert.Equal(edge, Pixel(bitmap, 0, 0).ToArgb() & 0xFFFFFF);
            Assert.Equal(inside, Pixel(bitmap, 10, 10).ToArgb() & 0xFFFFFF);
        }

        [Theory]
        [InlineData(ControlState.Normal, 0xCFD6E5)]
        [InlineData(ControlState.Hovered, 0xFFFCF4)]
        [InlineData(ControlState.Pressed | ControlState.Hovered, 0xFFF29D)]
        public void ButtonColourFollowsItsState(ControlState state, int colour)
        {
            using var bitmap = new Bitmap(20, 20);
            using var g = Graphics.FromImage(bitmap);
            new VsControlsPainterVS2017Blue().PaintButton(state, null, null, g, new Rectangle(0, 0, 20, 20));
            Assert.Equal(colour, Pixel(bitmap, 10, 10).ToArgb() & 0xFFFFFF);
        }

        [Fact]
        public void ControlsPaintThemselvesAndGripperResizesItsDialog()
        {
            // The painters are stored statically, so they apply to every control drawn afterwards.
            VsControlsTheme.Painter = new VsControlsPainterVS2017Blue();
            PopupPanelSearchDialogTheme.Painter = new PopupPanelSearchDialogPainterVS2017Blue();
            using var form = new Form { Width = 600, Height = 200 };
            var toggle = new VsToggleButton { Size = new Size(22, 22), TabStop = false };
            var panel = new VsPanel { Size = new Size(30, 30) };
            var search = new PopupPanelDlgSearch { Left = 250 };
            form.Controls.AddRange(new Control[] { toggle, panel, search });
            // Showing the form lays out the controls before they are drawn.
            form.Show();
            // The toggle and panel draw the same colour as a Normal button, and the search
            // dialog's top-left pixel is black.
            Assert.Equal(0xCFD6E5, Draw(toggle).GetPixel(10, 10).ToArgb() & 0xFFFFFF);
            Assert.Equal(0xCFD6E5, Draw(panel).GetPixel(10, 10).ToArgb() & 0xFFFFFF);
            Assert.Equal(0, Draw(search).GetPixel(0, 0).ToArgb() & 0xFFFFFF);

            var gripper = search.Controls.OfType<ResizeGripperControl>().Single();
            int width = search.Width, right = search.Right;
            // Pressing at x 5 and moving to -45 drags 50 pixels left: the width grows by 50 while
            // the right edge stays put, so the dialog grows leftwards.
            Mouse(gripper, "OnMouseDown", 5);
            Mouse(gripper, "OnMouseMove", -45);
            Assert.Equal(width + 50, search.Width);
            Assert.Equal(right, search.Right);
            Mouse(gripper, "OnMouseMove", 5 + 60);   // narrower than the minimum: left as it was
            Assert.Equal(width + 50, search.Width);
            // Releasing the button ends the drag.
            Mouse(gripper, "OnMouseUp", 5);
        }

        private static Bitmap Draw(Control control)
        {
            var bitmap = new Bitmap(control.Width, control.Height);
            // The whole control is drawn at its own size; the caller owns the bitmap.
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        /// <summary>
        /// GetMethod with NonPublic | Instance finds the protected OnMouse handlers on Control, and
        /// Invoke dispatches virtually, so the gripper's overrides run; the event is a single
        /// left-button click at (x, 5).
        /// </summary>
        private static void Mouse(Control control, string handler, int x) =>
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0) });
    }
}
