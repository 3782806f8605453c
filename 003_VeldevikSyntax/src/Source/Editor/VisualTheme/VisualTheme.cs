/*
 * Holds a named set of lexer styles together with a font, a read-only flag and an image color
 * choice, and pushes their colors onto a syntax edit, its code completion box and hint, scroll
 * bars and scrolling buttons. Each Apply method looks up fixed style names through the indexer and
 * copies that style's ForeColor or BackColor into the matching control property. A missing style
 * is skipped, and many back colors are also skipped when they are Color.Empty. LoadFromEdit works
 * the other way, reading the edit's current colors back into styles that already exist.
 * ApplyToEdit also installs three nested painters into static painter slots; each keeps a
 * reference to the theme and reads its styles whenever a color is requested. The theme owns its
 * Font and disposes it in Dispose, and Assign disposes the font it replaces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Editor.CodeCompletion;
using Veldevik.Editor.CodeCompletion.Painting;
using Veldevik.Editor.Dialogs.PopupPanel.Painting;
using Veldevik.Editor.Dialogs.VsControls.Painting;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor
{
    /// <inheritdoc/>
    /// <remarks>
    /// Visual theme allows to set global parameters and styles for any syntax edit (for example: fonts,
    /// backgrounds, foregrounds).
    /// </remarks>
    public class VisualTheme : IVisualTheme, IDisposable
    {
        /// <summary>
        /// Backing flag for ReadOnly. The parameterized constructor and Assign write it directly,
        /// so OnReadonlyChanged does not run on those paths.
        /// </summary>
        private bool readOnly;
        /// <summary>
        /// Backing field for Name; it starts empty so that a theme built by the default constructor
        /// has a non-null name.
        /// </summary>
        private string name = string.Empty;

        /// <summary>
        /// Default font: 10 point regular, generic monospace family. The theme owns it;
        /// Dispose(bool) disposes it, and Assign disposes it when replacing it.
        /// </summary>
        private Font font =
            new(FontFamily.GenericMonospace.Name, 10F, FontStyle.Regular);

        /// <summary>
        /// The theme's own style collection, created without a lex scheme. The LexStyles setter and
        /// Assign refill this object rather than replacing it, so the reference returned by the
        /// getter stays the same for the theme's lifetime.
        /// </summary>
        private ILexStyles lexStyles = new Veldevik.Syntax.Lexer.LexStyles((ILexScheme?)null);

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualTheme"/> class.
        /// </summary>
        public VisualTheme()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualTheme"/> class.
        /// </summary>
        /// <param name="name">Theme name.</param>
        /// <param name="readOnly">Indicates if edit should be in the read-only mode.</param>
        /// <param name="font">Font that will be applied to the text in the edit.</param>
        /// <param name="lexStyles">Styles that define default colors for edit parts.</param>
        public VisualTheme(string name, bool readOnly, Font font, ILexStyles lexStyles)
        {
            // Fields are set directly, so no On...Changed hook runs during construction. The font
            // is stored as given, not cloned, and from then on it is disposed together with the
            // theme.
            this.name = name;
            this.readOnly = readOnly;
            this.font = font;
            // Goes through the setter, which copies every style into the theme's own collection.
            // The caller's collection and style objects are not kept.
            LexStyles = lexStyles;
        }

        /// <inheritdoc/>
        public virtual string Name
        {
            get => name;
            set
            {
                // String inequality is ordinal and case-sensitive, so changing only the letter
                // case still counts as a change and raises OnNameChanged. Assigning the current
                // name again does nothing.
                if (name != value)
                {
                    name = value;
                    OnNameChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates if images are displayed on a light or dark theme.
        /// </summary>
        public VisualThemeImagesColor ImagesColor { get; set; }

        /// <inheritdoc/>
        public virtual bool ReadOnly
        {
            get => readOnly;
            set
            {
                // The hook runs only when the flag actually flips.
                if (readOnly != value)
                {
                    readOnly = value;
                    OnReadonlyChanged();
                }
            }
        }

        /// <inheritdoc/>
        public virtual Font Font
        {
            get => font;
            set
            {
                // Assigning the same Font object again raises no hook. The replaced font is not
                // disposed here, so whoever swaps fonts through this setter still owns the old
                // one; Assign is the path that disposes it.
                if (font != value)
                {
                    font = value;
                    OnFontChanged();
                }
            }
        }

        /// <inheritdoc/>
        public virtual ILexStyles LexStyles
        {
            get
            {
                return lexStyles;
            }

            set
            {
                // Clearing first makes the setter a replacement, not a merge: a style present
                // before but absent from value is dropped. Each incoming style is copied into a
                // fresh scheme-less LexStyle, so the theme never shares style objects with the
                // caller.
                lexStyles.Clear();
                foreach (ILexStyle style in value)
                {
                    ILexStyle newStyle = new Veldevik.Syntax.Lexer.LexStyle((ILexScheme?)null);
                    newStyle.Assign(style);
                    lexStyles.Add(newStyle);
                }
            }
        }

        /// <inheritdoc/>
        public ILexStyle? this[string name] => lexStyles.FindLexStyle(name);

        /// <inheritdoc/>
        public void Dispose()
        {
            // Calls the protected overload with disposing set to true, which releases the font.
            Dispose(true);
        }

        /// <inheritdoc />
        public void Assign(IVisualTheme source)
        {
            // Replaces the styles wholesale with copies of the source's styles, as the LexStyles
            // setter does, but builds each copy with the parameterless LexStyle constructor.
            LexStyles.Clear();
            foreach (ILexStyle style in source.LexStyles)
            {
                LexStyle newStyle = new();
                newStyle.Assign(style);
                LexStyles.Add(newStyle);
            }

            // The old font is captured before the setter swaps it and disposed only afterwards, so
            // OnFontChanged runs while the old font is still alive. Cloning gives this theme its
            // own font, so disposing it later leaves the source theme's font untouched.
            var previousFont = font;
            Font = (Font)source.Font.Clone();
            previousFont?.Dispose();
            // Name and ReadOnly are written to their fields, bypassing the setters. Assign
            // therefore never raises OnNameChanged or OnReadonlyChanged, even when the values
            // differ; only the font change goes through a hook.
            name = source.Name;
            readOnly = source.ReadOnly;
            ImagesColor = source.ImagesColor;
        }

        /// <inheritdoc />
        public void ApplyToCodeCompletionBox(ICodeCompletionBox codeCompletionBox)
        {
            // A null box is ignored, not treated as an error.
            if (codeCompletionBox == null)
                return;

            // Only scrollable boxes expose a scroll bar. It is themed through ApplyToScrollBar,
            // which changes nothing unless the bar's renderer is theme-aware.
            if (codeCompletionBox is ScrollableCodeCompletionBox)
            {
                if (((ScrollableCodeCompletionBox)codeCompletionBox)?.ScrollBar != null)
                    ApplyToScrollBar(((ScrollableCodeCompletionBox)codeCompletionBox).ScrollBar);
            }

            // The Symbols style's fore color goes to both the popup and the hint with no
            // Color.Empty check, so an empty fore color is passed on unchanged.
            if (this[VisualThemeConsts.SymbolsInternalName] != null)
            {
                codeCompletionBox.PopupControl.ForeColor = this[VisualThemeConsts.SymbolsInternalName]!.ForeColor;
                codeCompletionBox.CompletionHint.ForeColor = this[VisualThemeConsts.SymbolsInternalName]!.ForeColor;
            }

            // A back color is applied only when set. For example, a CodeCompletionBoxColor style
            // whose BackColor is Color.Empty leaves PopupControl.BackColor as it was.
            if (this[VisualThemeConsts.CodeCompletionBoxColorInternalName] != null
                && this[VisualThemeConsts.CodeCompletionBoxColorInternalName]!.BackColor != Color.Empty)
            {
                codeCompletionBox.PopupControl.BackColor =
                    this[VisualThemeConsts.CodeCompletionBoxColorInternalName]!.BackColor;
            }

            // The hint takes its background from its own style, separate from the box's style.
            if (this[VisualThemeConsts.CodeCompletionHintColorInternalName] != null
                && this[VisualThemeConsts.CodeCompletionHintColorInternalName]!.BackColor != Color.Empty)
            {
                codeCompletionBox.CompletionHint.BackColor =
                    this[VisualThemeConsts.CodeCompletionHintColorInternalName]!.BackColor;
            }
        }

        /// <inheritdoc />
        public void ApplyToCodeCompletionHint(ICodeCompletionHint codeCompletionHint)
        {
            // Follows the same rules as the hint part of ApplyToCodeCompletionBox: the fore color
            // always comes from Symbols when that style exists, and the back color is applied only
            // when it is not Color.Empty.
            if (codeCompletionHint == null)
                return;

            if (this[VisualThemeConsts.SymbolsInternalName] != null)
            {
                codeCompletionHint.ForeColor = this[VisualThemeConsts.SymbolsInternalName]!.ForeColor;
            }

            if (this[VisualThemeConsts.CodeCompletionHintColorInternalName] != null
                && this[VisualThemeConsts.CodeCompletionHintColorInternalName]!.BackColor != Color.Empty)
            {
                codeCompletionHint.BackColor =
                    this[VisualThemeConsts.CodeCompletionHintColorInternalName]!.BackColor;
            }
        }

        /// <inheritdoc />
        public void ApplyToScrollBar(ScrollBar scrollBar)
        {
            // The thumb and background colors are only reachable through IScrollBarThemeRenderer.
            // A bar with any other renderer, or a null bar, is left unchanged.
            if (scrollBar == null || scrollBar.Renderer is not IScrollBarThemeRenderer)
                return;

            IScrollBarThemeRenderer renderer = (IScrollBarThemeRenderer)scrollBar.Renderer;

            // The four colors are independent: a missing style or an empty BackColor skips only
            // that one color. All four are taken from the styles' BackColor.
            if (this[VisualThemeConsts.ThumbNormalColorInternalName] != null
                && this[VisualThemeConsts.ThumbNormalColorInternalName]!.BackColor != Color.Empty)
            {
                renderer.ThumbNormalColor = this[VisualThemeConsts.ThumbNormalColorInternalName]!.BackColor;
            }

            if (this[VisualThemeConsts.ThumbHoveredColorInternalName] != null
               && this[VisualThemeConsts.ThumbHoveredColorInternalName]!.BackColor != Color.Empty)
            {
                renderer.ThumbHoveredColor = this[VisualThemeConsts.ThumbHoveredColorInternalName]!.BackColor;
            }

            if (this[VisualThemeConsts.ThumbPressedColorInternalName] != null
               && this[VisualThemeConsts.ThumbPressedColorInternalName]!.BackColor != Color.Empty)
            {
                renderer.ThumbPressedColor = this[VisualThemeConsts.ThumbPressedColorInternalName]!.BackColor;
            }

            if (this[VisualThemeConsts.ScrollBackgroundColorInternalName] != null
                && this[VisualThemeConsts.ScrollBackgroundColorInternalName]!.BackColor != Color.Empty)
            {
                renderer.BackgroundColor = this[VisualThemeConsts.ScrollBackgroundColorInternalName]!.BackColor;
            }
        }

        /// <inheritdoc />
        public void ApplyToEdit(ISyntaxEdit edit)
        {
            // Merges the theme styles by name into the styles of the edit source's lexer scheme.
            // With no lexer, GetLexStyles returns null and CopyStyles does nothing.
            CopyStyles(LexStyles, GetLexStyles(edit));

            if (this[VisualThemeConsts.SymbolsInternalName] != null)
            {
                edit.ForeColor = this[VisualThemeConsts.SymbolsInternalName]!.ForeColor;
                // When the theme color equals the system default control text color, Color.Empty
                // is stored instead, so the edit keeps no explicit copy of that default.
                if (edit.ForeColor == Control.DefaultForeColor)
                    edit.ForeColor = Color.Empty;
            }

            if (this[VisualThemeConsts.MisspelledWordsInternalName] != null)
            {
                edit.Spelling.SpellColor = this[VisualThemeConsts.MisspelledWordsInternalName]!.ForeColor;
            }

            if (this[VisualThemeConsts.HyperTextInternalName] != null)
            {
                edit.HyperText.UrlColor = this[VisualThemeConsts.HyperTextInternalName]!.ForeColor;
                edit.HyperText.UrlStyle = this[VisualThemeConsts.HyperTextInternalName]!.FontStyle;
            }

            if (this[VisualThemeConsts.LineNumbersInternalName] != null)
            {
                edit.Gutter.LineNumbersForeColor = this[VisualThemeConsts.LineNumbersInternalName]!.ForeColor;
            }

            // Line-number back color takes WindowColor's BackColor even when it is Color.Empty,
            // unlike edit.BackColor further down.
            if (this[VisualThemeConsts.WindowColorInternalName] != null)
            {
                edit.Gutter.LineNumbersBackColor = this[VisualThemeConsts.WindowColorInternalName]!.BackColor;
            }

            // One style feeds two gutter colors: its BackColor becomes the brush color and its
            // ForeColor the pen color.
            if (this[VisualThemeConsts.GutterPenColorInternalName] != null)
            {
                edit.Gutter.BrushColor = this[VisualThemeConsts.GutterPenColorInternalName]!.BackColor;
                edit.Gutter.PenColor = this[VisualThemeConsts.GutterPenColorInternalName]!.ForeColor;
            }

            if (this[VisualThemeConsts.WhiteSpaceInternalName] != null)
            {
                edit.WhiteSpace.SymbolColor = this[VisualThemeConsts.WhiteSpaceInternalName]!.ForeColor;
            }

            if (this[VisualThemeConsts.LineModificatorChangedInternalName] != null)
            {
                edit.Gutter.LineModificatorChangedColor =
                    this[VisualThemeConsts.LineModificatorChangedInternalName]!.ForeColor;
            }

            if (this[VisualThemeConsts.LineModificatorSavedInternalName] != null)
            {
                edit.Gutter.LineModificatorSavedColor =
                    this[VisualThemeConsts.LineModificatorSavedInternalName]!.ForeColor;
            }

            if (this[VisualThemeConsts.LineSeparatorInternalName] != null)
            {
                edit.LineSeparator.LineColor = this[VisualThemeConsts.LineSeparatorInternalName]!.ForeColor;
            }

            // Example: if WindowColor exists with an empty BackColor, the line-number background
            // above becomes Color.Empty, but edit.BackColor and OutlineImageBackColor keep their
            // current values.
            if (this[VisualThemeConsts.WindowColorInternalName] != null
                && this[VisualThemeConsts.WindowColorInternalName]!.BackColor != Color.Empty)
            {
                edit.BackColor = this[VisualThemeConsts.WindowColorInternalName]!.BackColor;

                edit.Gutter.OutlineImageBackColor = this[VisualThemeConsts.WindowColorInternalName]!.BackColor;
            }

            if (this[VisualThemeConsts.HighlightOutlineAreaColorInternalName] != null
                && this[VisualThemeConsts.HighlightOutlineAreaColorInternalName]!.BackColor != Color.Empty)
            {
                edit.Gutter.HighlightOutlineAreaColor =
                    this[VisualThemeConsts.HighlightOutlineAreaColorInternalName]!.BackColor;
            }

            if (this[VisualThemeConsts.HighlightBlockAreaColorInternalName] != null
                && this[VisualThemeConsts.HighlightBlockAreaColorInternalName]!.BackColor != Color.Empty)
            {
                edit.Gutter.HighlightBlockAreaColor =
                    this[VisualThemeConsts.HighlightBlockAreaColorInternalName]!.BackColor;
            }

            // Braces, like both selection pairs below, take fore and back from a single style with
            // no Color.Empty check, so an empty color is copied as is.
            if (this[VisualThemeConsts.BraceMatchingInternalName] != null)
            {
                edit.Braces.ForeColor = this[VisualThemeConsts.BraceMatchingInternalName]!.ForeColor;
                edit.Braces.BackColor = this[VisualThemeConsts.BraceMatchingInternalName]!.BackColor;
            }

            if (this[VisualThemeConsts.CodeOutlinePenColorInternalName] != null)
            {
                edit.Outlining.OutlineColor = this[VisualThemeConsts.CodeOutlinePenColorInternalName]!.ForeColor;
            }

            if (this[VisualThemeConsts.ActiveSelectionInternalName] != null)
            {
                edit.Selection.ForeColor = this[VisualThemeConsts.ActiveSelectionInternalName]!.ForeColor;
                edit.Selection.BackColor = this[VisualThemeConsts.ActiveSelectionInternalName]!.BackColor;
            }

            if (this[VisualThemeConsts.InactiveSelectionInternalName] != null)
            {
                edit.Selection.InActiveForeColor = this[VisualThemeConsts.InactiveSelectionInternalName]!.ForeColor;
                edit.Selection.InActiveBackColor = this[VisualThemeConsts.InactiveSelectionInternalName]!.BackColor;
            }

            // Applies ApplyToScrollingButton to each vertical and horizontal scrolling button.
            ApplyToScrollingButtons(edit);

            // These Painter properties are static, so assigning them affects every control painted
            // by these painters, not only this edit. The most recent ApplyToEdit call decides
            // which theme they read. Each painter reads this theme's styles whenever it is asked
            // for a color.
            PopupPanelSearchDialogTheme.Painter = new ThemedSearchDialogPainter(this);

            VsControlsTheme.Painter = new ThemedVsControlsPainter(this);

            CodeCompletionBoxTheme.Painter = new ThemedCodeCompletionBoxPainter(this);

            // Tell edit.Gutter.ImagesResourceName to use a suffix for dark theme:
            edit.Gutter.ImagesResourceNameSuffix = ImagesColor == VisualThemeImagesColor.Light
                ? string.Empty
                : "_Dark";

            // Only a lexer that is an ISyntaxParser with a completion repository of this type gets
            // the suffix. As with the gutter, any ImagesColor other than Light selects "_Dark".
            if (edit.Lexer is ISyntaxParser syntaxParser
                && syntaxParser.CompletionRepository is Veldevik.Syntax.CodeCompletion.ICodeCompletionRepository completionRepository)
            {
                // Tell completionRepository to use a suffix for dark theme:
                completionRepository.ImagesResourceNameSuffix = ImagesColor == VisualThemeImagesColor.Light
                    ? string.Empty
                    : "_Dark";
            }
        }

        /// <summary>
        /// Loads the values of controls of this theme from the source edit control,
        /// e.g. button control or edit control.
        /// </summary>
        /// <param name="edit">Source edit control.</param>
        /// <remarks>
        /// This method usually used to initialize theme preview in the settings dialog.
        /// </remarks>
        public void LoadFromEdit(ISyntaxEdit edit)
        {
            // Only the vertical scroll bar is read, and only when its renderer implements
            // IScrollBarThemeRenderer.
            if (edit.Scrolling.VScrollBar.Renderer is IScrollBarThemeRenderer)
            {
                var renderer = (IScrollBarThemeRenderer)edit.Scrolling.VScrollBar.Renderer;

                // LoadFromEdit only updates styles the theme already has. A missing name is
                // skipped and never created.
                if (this[VisualThemeConsts.ThumbNormalColorInternalName] != null)
                    this[VisualThemeConsts.ThumbNormalColorInternalName]!.BackColor = renderer.ThumbNormalColor;

                if (this[VisualThemeConsts.ThumbHoveredColorInternalName] != null)
                    this[VisualThemeConsts.ThumbHoveredColorInternalName]!.BackColor = renderer.ThumbHoveredColor;

                if (this[VisualThemeConsts.ThumbPressedColorInternalName] != null)
                    this[VisualThemeConsts.ThumbPressedColorInternalName]!.BackColor = renderer.ThumbPressedColor;

                if (this[VisualThemeConsts.ScrollBackgroundColorInternalName] != null)
                {
                    this[VisualThemeConsts.ScrollBackgroundColorInternalName]!.BackColor = renderer.BackgroundColor;
                }
            }

            if (this[VisualThemeConsts.WindowColorInternalName] != null)
                this[VisualThemeConsts.WindowColorInternalName]!.BackColor = edit.BackColor;

            if (this[VisualThemeConsts.HighlightOutlineAreaColorInternalName] != null)
            {
                this[VisualThemeConsts.HighlightOutlineAreaColorInternalName]!.BackColor =
                    edit.Gutter.HighlightOutlineAreaColor;
            }

            if (this[VisualThemeConsts.HighlightBlockAreaColorInternalName] != null)
            {
                this[VisualThemeConsts.HighlightBlockAreaColorInternalName]!.BackColor =
                    edit.Gutter.HighlightBlockAreaColor;
            }

            if (this[VisualThemeConsts.CodeCompletionBoxColorInternalName] != null)
            {
                // The edit is cast to ICodeCompletion. An edit that does not implement it throws
                // InvalidCastException here whenever this style exists.
                this[VisualThemeConsts.CodeCompletionBoxColorInternalName]!.BackColor =
                    ((ICodeCompletion)edit).CodeCompletionBox.PopupControl.BackColor;
            }

            if (this[VisualThemeConsts.CodeCompletionHintColorInternalName] != null)
            {
                this[VisualThemeConsts.CodeCompletionHintColorInternalName]!.BackColor =
                    ((ICodeCompletion)edit).CodeCompletionHint.BackColor;
            }

            if (this[VisualThemeConsts.MisspelledWordsInternalName] != null)
                this[VisualThemeConsts.MisspelledWordsInternalName]!.ForeColor = edit.Spelling.SpellColor;

            if (this[VisualThemeConsts.HyperTextInternalName] != null)
            {
                this[VisualThemeConsts.HyperTextInternalName]!.ForeColor = edit.HyperText.UrlColor;
                this[VisualThemeConsts.HyperTextInternalName]!.FontStyle = edit.HyperText.UrlStyle;
            }

            if (this[VisualThemeConsts.LineNumbersInternalName] != null)
                this[VisualThemeConsts.LineNumbersInternalName]!.ForeColor = edit.Gutter.LineNumbersForeColor;

            if (this[VisualThemeConsts.GutterPenColorInternalName] != null)
            {
                this[VisualThemeConsts.GutterPenColorInternalName]!.BackColor = edit.Gutter.BrushColor;
                this[VisualThemeConsts.GutterPenColorInternalName]!.ForeColor = edit.Gutter.PenColor;
            }

            if (this[VisualThemeConsts.WhiteSpaceInternalName] != null)
                this[VisualThemeConsts.WhiteSpaceInternalName]!.ForeColor = edit.WhiteSpace.SymbolColor;

            if (this[VisualThemeConsts.LineModificatorChangedInternalName] != null)
                this[VisualThemeConsts.LineModificatorChangedInternalName]!.ForeColor =
                    edit.Gutter.LineModificatorChangedColor;

            if (this[VisualThemeConsts.LineModificatorSavedInternalName] != null)
                this[VisualThemeConsts.LineModificatorSavedInternalName]!.ForeColor =
                    edit.Gutter.LineModificatorSavedColor;

            if (this[VisualThemeConsts.LineSeparatorInternalName] != null)
                this[VisualThemeConsts.LineSeparatorInternalName]!.ForeColor = edit.LineSeparator.LineColor;

            if (this[VisualThemeConsts.BraceMatchingInternalName] != null)
            {
                this[VisualThemeConsts.BraceMatchingInternalName]!.ForeColor = edit.Braces.ForeColor;
                this[VisualThemeConsts.BraceMatchingInternalName]!.BackColor = edit.Braces.BackColor;
            }

            if (this[VisualThemeConsts.CodeOutlinePenColorInternalName] != null)
                this[VisualThemeConsts.CodeOutlinePenColorInternalName]!.ForeColor = edit.Outlining.OutlineColor;

            if (this[VisualThemeConsts.ActiveSelectionInternalName] != null)
            {
                this[VisualThemeConsts.ActiveSelectionInternalName]!.ForeColor = edit.Selection.ForeColor;
                this[VisualThemeConsts.ActiveSelectionInternalName]!.BackColor = edit.Selection.BackColor;
            }

            if (this[VisualThemeConsts.InactiveSelectionInternalName] != null)
            {
                this[VisualThemeConsts.InactiveSelectionInternalName]!.ForeColor = edit.Selection.InActiveForeColor;
                this[VisualThemeConsts.InactiveSelectionInternalName]!.BackColor = edit.Selection.InActiveBackColor;
            }

            // The remaining colors come from the static painters currently installed, not from the
            // edit itself, which may be painters placed there by an earlier ApplyToEdit. Each
            // value is stored in the style's ForeColor, whether it came from a brush, a pen or a
            // text style.
            GetPopupPanelSearchDialogColorFromEditor(VisualThemeConsts.PopupPanelResizeGripperColorInternalName,
                PopupPanelSearchDialogPainterBrush.ResizeGripper);

            GetPopupPanelSearchDialogColorFromEditor(VisualThemeConsts.PopupPanelFocusHighlightIndicatorFocusedColorInternalName,
                PopupPanelSearchDialogPainterBrush.FocusHighlightIndicatorFocused);

            GetPopupPanelSearchDialogColorFromEditor(VisualThemeConsts.PopupPanelFocusHighlightIndicatorNonFocusedColorInternalName,
                PopupPanelSearchDialogPainterBrush.FocusHighlightIndicatorNonFocused);

            GetVsControlsColorFromEditor(VisualThemeConsts.VsControlsControlBackgroundColorInternalName,
                VsControlsPainterBrush.ControlBackground);

            GetVsControlsColorFromEditor(VisualThemeConsts.VsControlsToggleButtonHoveredColorInternalName,
                VsControlsPainterBrush.ToggleButtonHovered);

            GetVsControlsColorFromEditor(VisualThemeConsts.VsControlsToggleButtonPressedBorderColorInternalName,
                VsControlsPainterPen.ToggleButtonPressedBorder);

            GetVsControlsColorFromEditor(VisualThemeConsts.VsControlsPopupBorderColorInternalName,
                VsControlsPainterPen.PopupBorder);

            GetVsControlsColorFromEditor(VisualThemeConsts.VsControlsControlTextNormalColorInternalName,
                VsControlsPainterTextStyle.Normal);

            GetVsControlsColorFromEditor(VisualThemeConsts.VsControlsButtonHoveredColorInternalName,
                VsControlsPainterBrush.ButtonHovered);

            GetVsControlsColorFromEditor(VisualThemeConsts.VsControlsButtonPressedColorInternalName, VsControlsPainterBrush.ButtonPressed);
        }

        /// <inheritdoc />
        public void ApplyToSplitButton(IScrollingButton button)
        {
            // A null scrolling button is ignored. A null inner Button makes each block below a
            // no-op.
            if (button == null)
                return;

            // A split button gets a flat border, a fill in the thumb color and a border in the
            // scroll background color. Neither color is checked for Color.Empty.
            if (this[VisualThemeConsts.ThumbNormalColorInternalName] != null)
            {
                var color = this[VisualThemeConsts.ThumbNormalColorInternalName]!.BackColor;
                if (button.Button != null)
                {
                    button.Button.BorderStyle = Veldevik.Common.EditBorderStyle.Flat;
                    button.Button.BackColor = color;
                }
            }

            if (this[VisualThemeConsts.ScrollBackgroundColorInternalName] != null)
            {
                var color = this[VisualThemeConsts.ScrollBackgroundColorInternalName]!.BackColor;
                if (button.Button != null)
                {
                    button.Button.BorderColor = color;
                }
            }
        }

        /// <inheritdoc />
        public void ApplyToScrollingButton(IScrollingButton button)
        {
            if (button == null)
                return;

            // For an ordinary scrolling button, the thumb style only decides whether the border is
            // removed. The fill comes from the scroll background style with no Color.Empty check.
            if (this[VisualThemeConsts.ThumbNormalColorInternalName] != null)
            {
                var color = this[VisualThemeConsts.ThumbNormalColorInternalName]!.BackColor;
                if (button.Button != null)
                {
                    button.Button.BorderStyle = Veldevik.Common.EditBorderStyle.None;
                }
            }

            if (this[VisualThemeConsts.ScrollBackgroundColorInternalName] != null)
            {
                var color = this[VisualThemeConsts.ScrollBackgroundColorInternalName]!.BackColor;
                if (button.Button != null)
                {
                    button.Button.BackColor = color;
                }
            }
        }

        /// <summary>
        /// Call this function when name of this theme is changed.
        /// </summary>
        protected virtual void OnNameChanged()
        {
        }

        /// <summary>
        /// Call this function when the read-only mode of this theme is changed.
        /// </summary>
        protected virtual void OnReadonlyChanged()
        {
        }

        /// <summary>
        /// Call this function when font of this theme is changed.
        /// </summary>
        protected virtual void OnFontChanged()
        {
        }

        /// <summary>
        /// Call this function when lex styles of this theme is changed.
        /// </summary>
        protected virtual void OnLexStylesChanged()
        {
        }

        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Releases the font only when disposing is true. The field is then nulled, so a second
            // call skips it; after disposal the Font property returns null.
            if (disposing && font != null)
            {
                font.Dispose();
                font = null!;
            }
        }

        private void CopyStyles(ILexStyles fromStyles, ILexStyles? toStyles)
        {
            // If either collection is null, nothing is copied.
            if (fromStyles != null && toStyles != null)
            {
                // New styles are collected and appended after the loop so that toStyles does not
                // grow while it is being searched. As a result, two source styles whose names
                // differ only in case and are both missing from the target are both appended; for
                // example, source [Keyword, keyword] into an empty target gives two entries.
                var toAdd = new List<ILexStyle>();
                foreach (ILexStyle styleFrom in fromStyles)
                {
                    int index = GetStyleByName(toStyles, styleFrom.Name);
                    if (index >= 0)
                    {
                        // An existing target style is updated in place, so anything already
                        // holding that style object sees the new values.
                        ILexStyle styleTo = toStyles[index];
                        styleTo.Assign(styleFrom);
                    }
                    else
                    {
                        // Appended styles are copies, so the scheme and the theme never share
                        // style objects.
                        var styleTo = new LexStyle();
                        styleTo.Assign(styleFrom);
                        toAdd.Add(styleTo);
                    }
                }

                foreach (ILexStyle style in toAdd)
                    toStyles.Add(style);
            }
        }

        private int GetStyleByName(ILexStyles styles, string name)
        {
            for (var i = 0; i < styles.Count; i++)
            {
                // The comparison ignores case and uses the current culture; the first match wins,
                // so an earlier duplicate hides later ones.
                if (string.Compare(styles[i].Name, name, true) == 0)
                    return i;
            }

            // -1 means no style has that name.
            return -1;
        }

        private ILexStyles? GetLexStyles(ISyntaxEdit edit)
        {
            // Without a lexer there is no scheme to copy into; the caller treats null as nothing
            // to do.
            if (edit.Source.Lexer == null)
                return null;
            return edit.Source.Lexer.Scheme.Styles;
        }

        private void ApplyToScrollingButtons(ISyntaxEdit edit)
        {
            IScrolling scrolling = edit.Scrolling;
            // Vertical buttons come first, then horizontal ones; the sequence is materialized into
            // an array before the loop.
            IScrollingButton[] buttons = scrolling.VertButtons.Concat(scrolling.HorzButtons).ToArray();
            foreach (IScrollingButton button in buttons)
                ApplyToScrollingButton(button);
        }

        private void GetPopupPanelSearchDialogColorFromEditor(
            string name,
            PopupPanelSearchDialogPainterBrush brush)
        {
            // Only an existing style is updated. The painter's brush is cast to SolidBrush, so a
            // painter returning any other brush type throws InvalidCastException.
            if (this[name] != null)
            {
                this[name]!.ForeColor =
                    ((SolidBrush)PopupPanelSearchDialogTheme.Painter.GetBrush(brush)).Color;
            }
        }

        private void GetVsControlsColorFromEditor(
            string name,
            VsControlsPainterBrush brush)
        {
            if (this[name] != null)
            {
                // Same SolidBrush cast and the same rule for missing styles as the popup panel
                // variant.
                this[name]!.ForeColor =
                    ((SolidBrush)VsControlsTheme.Painter.GetBrush(brush)).Color;
            }
        }

        private void GetVsControlsColorFromEditor(
            string name,
            VsControlsPainterPen pen)
        {
            if (this[name] != null)
            {
                // A pen exposes its color directly, so no cast is needed.
                this[name]!.ForeColor =
                    (VsControlsTheme.Painter.GetPen(pen)).Color;
            }
        }

        private void GetVsControlsColorFromEditor(
            string name,
            VsControlsPainterTextStyle textStyle)
        {
            if (this[name] != null)
            {
                // Copies the text style's fore color.
                this[name]!.ForeColor =
                    VsControlsTheme.Painter.GetTextStyle(textStyle).ForeColor;
            }
        }

        /// <summary>
        /// Implement painter that gets colors from
        /// properties of the <see cref="VisualTheme"/> class.
        /// </summary>
        public class ThemedCodeCompletionBoxPainter : CodeCompletionBoxPainter
        {
            /// <summary>
            /// The painter keeps a reference to the theme rather than a copy. Each color property
            /// reads the theme's styles when accessed, so later style edits show up without
            /// installing a new painter.
            /// </summary>
            private readonly VisualTheme theme;

            public ThemedCodeCompletionBoxPainter(VisualTheme theme)
            {
                this.theme = theme;
            }

            /// <inheritdoc />
            protected override int CategoryFilterToolbarBackgroundColor
                => GetColor(VisualThemeConsts.CodeCompletionBoxCategoryFilterToolbarBackgroundColorInternalName);

            /// <inheritdoc />
            protected override int BorderColor
                => GetColor(VisualThemeConsts.CodeCompletionBoxBorderColorInternalName);

            /// <inheritdoc />
            protected override int ItemFocusRectangleColor
                => GetColor(VisualThemeConsts.CodeCompletionBoxItemFocusRectangleColorInternalName);

            /// <inheritdoc />
            protected override int CategoryFilterButtonHoveredColor
                => GetColor(VisualThemeConsts.CodeCompletionBoxCategoryFilterButtonHoveredColorInternalName);

            /// <inheritdoc />
            protected override int CategoryFilterButtonPressedColor
                => GetColor(VisualThemeConsts.CodeCompletionBoxCategoryFilterButtonPressedColorInternalName);

            /// <inheritdoc />
            protected override int BackgroundColor
                => GetBackColor(VisualThemeConsts.CodeCompletionBoxColorInternalName);

            /// <inheritdoc />
            protected override int NoSuggestionsTextColor
                => GetColor(VisualThemeConsts.CodeCompletionBoxNoSuggestionsTextColorInternalName);

            /// <summary>
            /// A missing style yields the Color.Empty ARGB value instead of throwing; a found style
            /// supplies its ForeColor.
            /// </summary>
            private int GetColor(string name)
            {
                if (theme[name] != null)
                    return theme[name]!.ForeColor.ToArgb();

                return Color.Empty.ToArgb();
            }

            /// <summary>
            /// Only BackgroundColor uses this. It reads the BackColor of CodeCompletionBoxColor,
            /// the same style ApplyToCodeCompletionBox uses for the popup background.
            /// </summary>
            private int GetBackColor(string name)
            {
                if (theme[name] != null)
                    return theme[name]!.BackColor.ToArgb();

                return Color.Empty.ToArgb();
            }
        }

        /// <summary>
        /// Implement painter that gets colors from
        /// properties of the <see cref="VisualTheme"/> class.
        /// </summary>
        public class ThemedVsControlsPainter : VsControlsPainter
        {
            /// <summary>
            /// Keeps a reference to the theme, read each time a color property is accessed.
            /// </summary>
            private readonly VisualTheme theme;

            public ThemedVsControlsPainter(VisualTheme theme)
            {
                this.theme = theme;
            }

            /// <inheritdoc />
            protected override int ControlBackgroundColor
                => GetColor(VisualThemeConsts.VsControlsControlBackgroundColorInternalName);

            /// <inheritdoc />
            protected override int ToggleButtonHoveredColor
                => GetColor(VisualThemeConsts.VsControlsToggleButtonHoveredColorInternalName);

            /// <inheritdoc />
            protected override int ToggleButtonPressedBorderColor
                => GetColor(VisualThemeConsts.VsControlsToggleButtonPressedBorderColorInternalName);

            /// <inheritdoc />
            protected override int PopupBorderColor
                => GetColor(VisualThemeConsts.VsControlsPopupBorderColorInternalName);

            /// <inheritdoc />
            protected override int ControlTextNormalColor
                => GetColor(VisualThemeConsts.VsControlsControlTextNormalColorInternalName);

            /// <inheritdoc />
            protected override int ButtonHoveredColor
                => GetColor(VisualThemeConsts.VsControlsButtonHoveredColorInternalName);

            /// <inheritdoc />
            protected override int ButtonPressedColor
                => GetColor(VisualThemeConsts.VsControlsButtonPressedColorInternalName);

            /// <inheritdoc />
            protected override string GlyphThemeColor
                => theme.ImagesColor == VisualThemeImagesColor.Light ? "Light" : "Dark";

            /// <summary>
            /// All seven colors read the style's ForeColor, and a missing style yields the
            /// Color.Empty ARGB value.
            /// </summary>
            private int GetColor(string name)
            {
                if (theme[name] != null)
                    return theme[name]!.ForeColor.ToArgb();

                return Color.Empty.ToArgb();
            }
        }

        /// <summary>
        /// Internal, unlike the other two painters; ApplyToEdit installs it as the search dialog
        /// painter.
        /// </summary>
        internal class ThemedSearchDialogPainter : PopupPanelSearchDialogPainter
        {
            /// <summary>
            /// Keeps a reference to the theme; colors and the resource name are resolved from it
            /// whenever they are read.
            /// </summary>
            private readonly VisualTheme theme;

            public ThemedSearchDialogPainter(
                VisualTheme theme)
            {
                this.theme = theme;
            }

            /// <inheritdoc />
            protected override int FocusHighlightIndicatorNonFocusedColor
                => GetColor(VisualThemeConsts.PopupPanelFocusHighlightIndicatorNonFocusedColorInternalName);

            /// <inheritdoc />
            protected override int FocusHighlightIndicatorFocusedColor
                => GetColor(VisualThemeConsts.PopupPanelFocusHighlightIndicatorFocusedColorInternalName);

            /// <inheritdoc />
            protected override int ResizeGripperColor
                => GetColor(VisualThemeConsts.PopupPanelResizeGripperColorInternalName);

            /// <inheritdoc />
            protected override string ThemeResourceName => theme.ImagesColor == VisualThemeImagesColor.Light
                ? "VS2017Blue"
                : "VS2017Dark";

            /// <summary>
            /// A missing style yields the Color.Empty ARGB value; a found style supplies its
            /// ForeColor.
            /// </summary>
            private int GetColor(string name)
            {
                if (theme[name] != null)
                    return theme[name]!.ForeColor.ToArgb();

                return Color.Empty.ToArgb();
            }
        }
    }
}
