/*
 * A theme's name, read-only flag, font, lex styles holding its colours, and whether its images are
 * light or dark.
 */
using System.Drawing;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor
{
    public interface IVisualTheme
    {
        string Name { get; set; }
        bool ReadOnly { get; set; }
        Font Font { get; set; }
        ILexStyles LexStyles { get; set; }
        VisualThemeImagesColor ImagesColor { get; set; }
    }

    public enum VisualThemeImagesColor
    {
        Light,
        Dark
    }
}
