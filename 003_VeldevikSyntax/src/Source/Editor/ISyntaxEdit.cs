/*
 * Interfaces through which a visual theme reaches each coloured part of a syntax edit. The edit
 * exposes one sub-object per part, and each part exposes settable colours, plus a font style for
 * links and an image-name suffix for the gutter. Scrolling offers its button lists and scroll bar
 * rather than colours of its own.
 */
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor
{
    /// <summary>The parts of a syntax edit that a visual theme colours.</summary>
    public interface ISyntaxEdit
    {
        Color ForeColor { get; set; }
        Color BackColor { get; set; }
        ISpelling Spelling { get; }
        IHyperText HyperText { get; }
        IGutter Gutter { get; }
        IWhiteSpace WhiteSpace { get; }
        ILineSeparator LineSeparator { get; }
        IBraceMatching Braces { get; }
        IOutlining Outlining { get; }
        ISelection Selection { get; }
        IScrolling Scrolling { get; }
        ITextSource Source { get; }
        /// <summary>
        /// Settable here and on Source alike; nothing in these interfaces requires the two to be
        /// the same object.
        /// </summary>
        ILexer Lexer { get; set; }
    }

    public interface ISpelling
    {
        Color SpellColor { get; set; }
    }

    public interface IHyperText
    {
        Color UrlColor { get; set; }
        FontStyle UrlStyle { get; set; }
    }

    public interface IGutter
    {
        Color LineNumbersForeColor { get; set; }
        Color LineNumbersBackColor { get; set; }
        Color BrushColor { get; set; }
        Color PenColor { get; set; }
        Color LineModificatorChangedColor { get; set; }
        Color LineModificatorSavedColor { get; set; }
        Color OutlineImageBackColor { get; set; }
        Color HighlightOutlineAreaColor { get; set; }
        Color HighlightBlockAreaColor { get; set; }
        /// <summary>
        /// The one string member here: a suffix for image resource names, a value the completion
        /// repository also carries.
        /// </summary>
        string ImagesResourceNameSuffix { get; set; }
    }

    public interface IWhiteSpace
    {
        Color SymbolColor { get; set; }
    }

    public interface ILineSeparator
    {
        Color LineColor { get; set; }
    }

    public interface IBraceMatching
    {
        Color ForeColor { get; set; }
        Color BackColor { get; set; }
    }

    public interface IOutlining
    {
        Color OutlineColor { get; set; }
    }

    public interface ISelection
    {
        Color ForeColor { get; set; }
        Color BackColor { get; set; }
        /// <summary>
        /// Inactive colours are kept apart from the active pair.
        /// </summary>
        Color InActiveForeColor { get; set; }
        Color InActiveBackColor { get; set; }
    }

    public interface IScrolling
    {
        /// <summary>
        /// One list per direction; each entry wraps an edit button whose border style and colours
        /// are set.
        /// </summary>
        IList<IScrollingButton> VertButtons { get; }
        IList<IScrollingButton> HorzButtons { get; }
        ScrollBar VScrollBar { get; }
    }

    public interface IScrollingButton
    {
        IEditButton Button { get; }
    }

    public interface IEditButton
    {
        EditBorderStyle BorderStyle { get; set; }
        Color BackColor { get; set; }
        Color BorderColor { get; set; }
    }

    /// <summary>
    /// Three thumb colours, one per state, plus the background.
    /// </summary>
    public interface IScrollBarThemeRenderer
    {
        Color ThumbNormalColor { get; set; }
        Color ThumbHoveredColor { get; set; }
        Color ThumbPressedColor { get; set; }
        Color BackgroundColor { get; set; }
    }
}
