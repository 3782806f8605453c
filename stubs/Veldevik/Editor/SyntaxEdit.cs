// Stand-in for the Veldevik syntax editor control (SyntaxEdit) and its parts that a visual theme colours:
// it keeps the colours it is given.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Editor.CodeCompletion;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor
{
    public class SyntaxEdit : Control, ISyntaxEdit, ICodeCompletion
    {
        private readonly EditScrolling scrolling = new();

        public SyntaxEdit()
        {
            BackColor = SystemColors.Window;
            scrolling.VScrollBar.Dock = DockStyle.Right;
            Controls.Add(scrolling.VScrollBar);
            foreach (var button in scrolling.VertButtons)
            {
                ((Control)button.Button).Dock = DockStyle.Top;
                scrolling.VScrollBar.Controls.Add((Control)button.Button);
            }
        }

        public ISpelling Spelling { get; } = new EditSpelling();
        public IHyperText HyperText { get; } = new EditHyperText();
        public IGutter Gutter { get; } = new EditGutter();
        public IWhiteSpace WhiteSpace { get; } = new EditWhiteSpace();
        public ILineSeparator LineSeparator { get; } = new EditLineSeparator();
        public IBraceMatching Braces { get; } = new EditBraceMatching();
        public IOutlining Outlining { get; } = new EditOutlining();
        public ISelection Selection { get; } = new EditSelection();
        public IScrolling Scrolling => scrolling;
        public ITextSource Source { get; } = new EditTextSource();
        public ICodeCompletionBox CodeCompletionBox { get; } = new ScrollableCodeCompletionBox();
        public ICodeCompletionHint CodeCompletionHint { get; } = new CodeCompletionHint();

        public ILexer Lexer
        {
            get => Source.Lexer;
            set => Source.Lexer = value;
        }

        private class EditSpelling : ISpelling
        {
            public Color SpellColor { get; set; } = Color.Red;
        }

        private class EditHyperText : IHyperText
        {
            public Color UrlColor { get; set; } = Color.Blue;
            public FontStyle UrlStyle { get; set; } = FontStyle.Underline;
        }

        private class EditGutter : IGutter
        {
            public Color LineNumbersForeColor { get; set; } = Color.Teal;
            public Color LineNumbersBackColor { get; set; } = SystemColors.Window;
            public Color BrushColor { get; set; } = SystemColors.Control;
            public Color PenColor { get; set; } = SystemColors.ControlDark;
            public Color LineModificatorChangedColor { get; set; } = Color.Yellow;
            public Color LineModificatorSavedColor { get; set; } = Color.LimeGreen;
            public Color OutlineImageBackColor { get; set; } = SystemColors.Window;
            public Color HighlightOutlineAreaColor { get; set; } = Color.Gainsboro;
            public Color HighlightBlockAreaColor { get; set; } = Color.Gainsboro;
            public string ImagesResourceNameSuffix { get; set; } = string.Empty;
        }

        private class EditWhiteSpace : IWhiteSpace
        {
            public Color SymbolColor { get; set; } = Color.Gray;
        }

        private class EditLineSeparator : ILineSeparator
        {
            public Color LineColor { get; set; } = SystemColors.ControlDark;
        }

        private class EditBraceMatching : IBraceMatching
        {
            public Color ForeColor { get; set; } = Color.Black;
            public Color BackColor { get; set; } = Color.LightGray;
        }

        private class EditOutlining : IOutlining
        {
            public Color OutlineColor { get; set; } = Color.Gray;
        }

        private class EditSelection : ISelection
        {
            public Color ForeColor { get; set; } = SystemColors.HighlightText;
            public Color BackColor { get; set; } = SystemColors.Highlight;
            public Color InActiveForeColor { get; set; } = SystemColors.ControlText;
            public Color InActiveBackColor { get; set; } = SystemColors.Control;
        }

        private class EditScrolling : IScrolling
        {
            public IList<IScrollingButton> VertButtons { get; } = new IScrollingButton[] { new ScrollingButton() };
            public IList<IScrollingButton> HorzButtons { get; } = Array.Empty<IScrollingButton>();
            public ScrollBar VScrollBar { get; } = new();
        }

        private class EditTextSource : ITextSource
        {
            public ILexer Lexer { get; set; }
        }
    }
}
