/*
 * A style holds a name, colours and a font style; a scheme owns a list of styles. LexScheme passes
 * itself to its LexStyles, so the list knows its scheme. LexStyles takes its count, indexer, Add
 * and Clear from List<T>, and finds a style by name ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Syntax.Lexer
{
    public interface ILexStyle
    {
        string Name { get; set; }
        Color ForeColor { get; set; }
        Color BackColor { get; set; }
        FontStyle FontStyle { get; set; }

        void Assign(ILexStyle source);
    }

    public interface ILexStyles : IEnumerable<ILexStyle>
    {
        int Count { get; }
        ILexStyle this[int index] { get; }

        void Add(ILexStyle style);
        void Clear();
        ILexStyle? FindLexStyle(string name);
    }

    public interface ILexScheme
    {
        ILexStyles Styles { get; }
    }

    public interface ILexer
    {
        ILexScheme Scheme { get; }
    }

    public class LexStyle : ILexStyle
    {
        /// <summary>
        /// Leaves Scheme null.
        /// </summary>
        public LexStyle()
        {
        }

        public LexStyle(ILexScheme? scheme) => Scheme = scheme;

        public ILexScheme? Scheme { get; }
        public string Name { get; set; } = string.Empty;
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
        public FontStyle FontStyle { get; set; }

        /// <summary>
        /// Copies the four settable values only; Scheme keeps the value set at construction.
        /// </summary>
        public void Assign(ILexStyle source)
        {
            Name = source.Name;
            ForeColor = source.ForeColor;
            BackColor = source.BackColor;
            FontStyle = source.FontStyle;
        }
    }

    public class LexStyles : List<ILexStyle>, ILexStyles
    {
        public LexStyles(ILexScheme? scheme) => Scheme = scheme;

        public ILexScheme? Scheme { get; }

        /// <summary>
        /// List&lt;T&gt;.Find returns the first match in list order, or null when none matches;
        /// "window" finds a style named "Window".
        /// </summary>
        public ILexStyle? FindLexStyle(string name) =>
            Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class LexScheme : ILexScheme
    {
        public LexScheme() => Styles = new LexStyles(this);

        public ILexStyles Styles { get; }
    }
}
