/*
 * Maps the completion box's resource keys to descriptions built from seven RGB colour properties
 * that a concrete theme painter supplies; the base class then creates and caches the objects. The
 * static theme holds the painter currently in use.
 */
using System;
using System.Drawing;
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

    /// <summary>
    /// No members, so no image key exists; the matching description method only throws.
    /// </summary>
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

        /// <summary>
        /// Every brush key maps to the background colour, since Background is the only member.
        /// </summary>
        protected override BrushDescription GetBrushDescription(CodeCompletionBoxPainterBrush type) =>
            MakeSolidBrush(BackgroundColor);

        /// <summary>
        /// Any pen key other than Border takes the focus rectangle colour; both pens are 1 pixel
        /// wide at 96 DPI, then scaled.
        /// </summary>
        protected override PenDescription GetPenDescription(CodeCompletionBoxPainterPen type) =>
            MakeSolidPen(type == CodeCompletionBoxPainterPen.Border ? BorderColor : ItemFocusRectangleColor, 1);

        protected override ImageDescription GetImageDescription(CodeCompletionBoxPainterImage type) =>
            throw Check.GetEnumValueNotSupportedException(type);

        protected override ImageListDescription GetImageListDescription(CodeCompletionBoxPainterImageList type) =>
            throw Check.GetEnumValueNotSupportedException(type);

        /// <summary>
        /// The single text style uses the system menu font in the no-suggestions colour.
        /// </summary>
        protected override TextStyleDescription GetTextStyleDescription(CodeCompletionBoxPainterTextStyle type) =>
            MakeTextStyle(SystemFonts.MenuFont, NoSuggestionsTextColor);
    }

    public static class CodeCompletionBoxTheme
    {
        /// <summary>
        /// Null until assigned; the assigned painter is shared by every reader.
        /// </summary>
        public static CodeCompletionBoxPainter Painter { get; set; }
    }
}
