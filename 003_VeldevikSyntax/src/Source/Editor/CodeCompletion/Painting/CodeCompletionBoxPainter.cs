using System;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Editor.CodeCompletion.Painting
{
    public enum CodeCompletionBoxPainterBrush
    {
        Background
    }

    public enum CodeCompletionBoxPainterPen
    {
        Border,
        ItemFocusRectangle
    }

    public enum CodeCompletionBoxPainterImage
    {
    }

    public enum CodeCompletionBoxPainterImageList
    {
    }

    public enum CodeCompletionBoxPainterTextStyle
    {
        NoSuggestionsText
    }

    public abstract class CodeCompletionBoxPainter : PainterResources<CodeCompletionBoxPainterBrush, CodeCompletionBoxPainterPen, CodeCompletionBoxPainterImage, CodeCompletionBoxPainterImageList, CodeCompletionBoxPainterTextStyle>
    {
        protected abstract int CategoryFilterToolbarBackgroundColor { get; }
        protected abstract int BorderColor { get; }
        protected abstract int ItemFocusRectangleColor { get; }
        protected abstract int CategoryFilterButtonHoveredColor { get; }
        protected abstract int CategoryFilterButtonPressedColor { get; }
        protected abstract int BackgroundColor { get; }
        protected abstract int NoSuggestionsTextColor { get; }

        public void PaintBackground(Graphics g, Rectangle bounds)
        {
            g.FillRectangle(GetBrush(CodeCompletionBoxPainterBrush.Background), bounds);
            g.DrawRectangleAlignedInside(GetPen(CodeCompletionBoxPainterPen.Border), bounds);
        }

        public void PaintItemFocusRectangle(Graphics g, Rectangle bounds) =>
            g.DrawRectangleAlignedInside(GetPen(CodeCompletionBoxPainterPen.ItemFocusRectangle), bounds);

        public void PaintNoSuggestions(Graphics g, Rectangle bounds)
        {
            var style = GetTextStyle(CodeCompletionBoxPainterTextStyle.NoSuggestionsText);
            TextRenderer.DrawText(g, "No suggestions", style.Font, bounds, style.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected override BrushDescription GetBrushDescription(CodeCompletionBoxPainterBrush type) =>
            MakeSolidBrush(BackgroundColor);

        protected override PenDescription GetPenDescription(CodeCompletionBoxPainterPen type) =>
            MakeSolidPen(type == CodeCompletionBoxPainterPen.Border ? BorderColor : ItemFocusRectangleColor, 1);

        protected override ImageDescription GetImageDescription(CodeCompletionBoxPainterImage type) =>
            throw Check.GetEnumValueNotSupportedException(type);

        protected override ImageListDescription GetImageListDescription(CodeCompletionBoxPainterImageList type) =>
            throw Check.GetEnumValueNotSupportedException(type);

        protected override TextStyleDescription GetTextStyleDescription(CodeCompletionBoxPainterTextStyle type) =>
            MakeTextStyle(SystemFonts.MenuFont, NoSuggestionsTextColor);
    }

    public class CodeCompletionBoxPainterVS2017Blue : CodeCompletionBoxPainter
    {
        protected override int CategoryFilterToolbarBackgroundColor { get { return 0xcfd6e5; } }
        protected override int BorderColor { get { return 0x8e9bbc; } }
        protected override int ItemFocusRectangleColor { get { return 0x3399ff; } }
        protected override int CategoryFilterButtonHoveredColor { get { return 0xfffcf4; } }
        protected override int CategoryFilterButtonPressedColor { get { return 0xfff29d; } }
        protected override int BackgroundColor { get { return 0xffffff; } }
        protected override int NoSuggestionsTextColor { get { return 0x717171; } }
    }

    public static class CodeCompletionBoxTheme
    {
        private static CodeCompletionBoxPainter painter;

        public static CodeCompletionBoxPainter Painter
        {
            get => painter ??= new CodeCompletionBoxPainterVS2017Blue();
            set => painter = value;
        }
    }
}
