/*
 * Turns per-key resource descriptions into GDI+ objects on first request and hands back the same
 * object afterwards. A subclass chooses five enum types as keys and supplies a description for
 * each key. Each GetX call looks in its own dictionary and, on a miss, asks the subclass for the
 * description, calls its Create and stores the result. Sizes are given at 96 DPI and scaled by a
 * screen DPI read once; colours are given as RGB ints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Makes once, and keeps, the brushes, pens, images, image lists and text styles a painter describes.
    /// </summary>
    public abstract class PainterResources<TBrush, TPen, TImage, TImageList, TTextStyle>
        where TBrush : struct, Enum where TPen : struct, Enum where TImage : struct, Enum
        where TImageList : struct, Enum where TTextStyle : struct, Enum
    {
        /// <summary>
        /// One value per closed generic type, as static fields of a generic class are not shared
        /// across type arguments; null until the first AutoScale call.
        /// </summary>
        private static float? scale;
        /// <summary>
        /// Cached objects stay owned by this instance and are shared by every caller, so a caller
        /// that disposed one would leave later callers with a disposed object.
        /// </summary>
        private readonly Dictionary<TBrush, Brush> brushes = new();
        private readonly Dictionary<TPen, Pen> pens = new();
        private readonly Dictionary<TImage, Image> images = new();
        private readonly Dictionary<TImageList, ImageList> imageLists = new();
        private readonly Dictionary<TTextStyle, TextStyle> textStyles = new();

        public Brush GetBrush(TBrush type) => Get(brushes, type, t => GetBrushDescription(t).Create());

        public Pen GetPen(TPen type) => Get(pens, type, t => GetPenDescription(t).Create());

        public Image GetImage(TImage type) => Get(images, type, t => GetImageDescription(t).Create());

        public ImageList GetImageList(TImageList type) => Get(imageLists, type, t => GetImageListDescription(t).Create());

        public TextStyle GetTextStyle(TTextStyle type) => Get(textStyles, type, t => GetTextStyleDescription(t).Create());

        protected abstract BrushDescription GetBrushDescription(TBrush type);
        protected abstract PenDescription GetPenDescription(TPen type);
        protected abstract ImageDescription GetImageDescription(TImage type);
        protected abstract ImageListDescription GetImageListDescription(TImageList type);
        protected abstract TextStyleDescription GetTextStyleDescription(TTextStyle type);

        protected static int AutoScale(int value)
        {
            if (scale == null)
            {
                // Graphics for the null window handle measures the screen; the factor is computed
                // once and never refreshed, e.g. 120 DPI gives 1.25.
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                    scale = g.DpiX / 96f;
            }
            // Math.Round rounds halves to even: at 1.25, AutoScale(2) = round(2.5) = 2, while
            // AutoScale(6) = round(7.5) = 8.
            return (int)Math.Round(value * scale.Value);
        }

        protected static Padding AutoScale(Padding padding) =>
            new(AutoScale(padding.Left), AutoScale(padding.Top), AutoScale(padding.Right), AutoScale(padding.Bottom));

        protected static BrushDescription MakeSolidBrush(int color) => new(ToColor(color));

        /// <summary>
        /// Width is DPI-scaled and the colour is not; width 1 at 144 DPI becomes round(1.5) = 2.
        /// </summary>
        protected static PenDescription MakeSolidPen(int color, int width) => new(ToColor(color), AutoScale(width));

        protected static TextStyleDescription MakeTextStyle(Font font, int color) =>
            new(font.FontFamily, font.Size, font.Style, ToColor(color));

        // Colours are given as 0xRRGGBB, always opaque.
        private static Color ToColor(int color) => Color.FromArgb(unchecked((int)0xFF000000) | color);

        private static TValue Get<TKey, TValue>(Dictionary<TKey, TValue> cache, TKey key, Func<TKey, TValue> make)
        {
            // The factory runs only on a miss, and its result is stored before returning; if make
            // throws, nothing is stored and the next call tries again.
            if (!cache.TryGetValue(key, out TValue value))
                cache[key] = value = make(key);
            return value;
        }
    }

    public class TextStyle
    {
        public TextStyle(Font font, Color foreColor)
        {
            Font = font;
            ForeColor = foreColor;
        }

        public Font Font { get; }
        public Color ForeColor { get; }
    }

    public class BrushDescription
    {
        private readonly Color color;

        public BrushDescription(Color color) => this.color = color;

        public Brush Create() => new SolidBrush(color);
    }

    public class PenDescription
    {
        private readonly Color color;
        private readonly float width;

        public PenDescription(Color color, float width)
        {
            this.color = color;
            this.width = width;
        }

        public Pen Create() => new(color, width);
    }

    public class TextStyleDescription
    {
        private readonly FontFamily family;
        private readonly float size;
        private readonly FontStyle style;
        private readonly Color foreColor;

        public TextStyleDescription(FontFamily family, float size, FontStyle style, Color foreColor)
        {
            this.family = family;
            this.size = size;
            this.style = style;
            this.foreColor = foreColor;
        }

        /// <summary>
        /// A new Font is built from the stored family, size and style; through the cache this
        /// happens once per text style key.
        /// </summary>
        public TextStyle Create() => new(new Font(family, size, style), foreColor);
    }

    /// <summary>
    /// An image embedded in an assembly under the given name.
    /// </summary>
    public class ImageDescription
    {
        private readonly Assembly assembly;
        private readonly string resourceName;

        public ImageDescription(Assembly assembly, string resourceName)
        {
            this.assembly = assembly;
            this.resourceName = resourceName;
        }

        public Image Create()
        {
            // The bitmap is copied because an image loaded from a stream needs that stream kept
            // open; the copy lets both be disposed here. A missing resource throws
            // ArgumentException.
            using (var stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new ArgumentException("No image resource " + resourceName))
            using (var image = Image.FromStream(stream))
                return new Bitmap(image);
        }
    }

    /// <summary>
    /// An image list made from an embedded strip of square images, as high as the strip.
    /// </summary>
    public class ImageListDescription : ImageDescription
    {
        public ImageListDescription(Assembly assembly, string resourceName) : base(assembly, resourceName)
        {
        }

        /// <summary>
        /// Hides the base Create rather than overriding it, so a call through an ImageDescription
        /// reference yields the plain strip bitmap.
        /// </summary>
        public new ImageList Create()
        {
            var strip = base.Create();
            // Each frame is as wide as the strip is high, e.g. a 48×16 strip gives 16×16 images,
            // which AddStrip splits into three.
            var list = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(strip.Height, strip.Height) };
            list.Images.AddStrip(strip);
            return list;
        }
    }
}
