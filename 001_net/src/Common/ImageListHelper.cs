/*
 * Loads image strips from embedded resources and chooses between a normal and a high-DPI image
 * set. AlphaImageListHelper cuts a strip bitmap into square tiles whose side is the strip's
 * height. Each tile is cloned with the strip's pixel format so its alpha channel is kept.
 * ImageListHelper hands the same job for an ImageList to ImageListDescription. DisplayScaledImages
 * reads the screen's horizontal DPI on first use and caches it in a static field, one per closed
 * generic type. From 144 DPI on it calls the high-DPI factory and falls back to the normal one
 * when that returns null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>Images kept with their alpha channel, all of one size.</summary>
    public class AlphaImageList
    {
        public AlphaImageList(Size imageSize) => ImageSize = imageSize;

        public Size ImageSize { get; }
        public IList<Image> Images { get; } = new List<Image>();
    }

    public static class ImageListHelper
    {
        /// <summary>An image list of the square images, as high as the strip, of an embedded strip.</summary>
        public static ImageList LoadImageListFromStrip(Type type, string resourceName) =>
            new ImageListDescription(type.Assembly, resourceName).Create();
    }

    public static class AlphaImageListHelper
    {
        public static AlphaImageList LoadImageListFromStrip(Assembly assembly, string resourceName)
        {
            // The strip is disposed when the method ends; the tiles are new bitmaps cloned from
            // it, so they outlive it.
            using var strip = (Bitmap)new ImageDescription(assembly, resourceName).Create();
            var list = new AlphaImageList(new Size(strip.Height, strip.Height));
            // Only whole tiles are taken. A 100×16 strip gives tiles at x = 0, 16, 32, 48, 64 and
            // 80, six in all, and drops the last 4 columns. A strip narrower than its height gives
            // an empty list.
            for (var x = 0; x + strip.Height <= strip.Width; x += strip.Height)
                list.Images.Add(strip.Clone(new Rectangle(x, 0, strip.Height, strip.Height), strip.PixelFormat));
            return list;
        }
    }

    /// <summary>Of two sets of images, the one for the display's scale: the high-DPI one from 150%.</summary>
    public class DisplayScaledImages<T>
        where T : class
    {
        /// <summary>
        /// Null until Images is first read. Being static in a generic class, it is measured once
        /// for DisplayScaledImages and once more for DisplayScaledImagesEx.
        /// </summary>
        private static float? dpi;
        private readonly Func<T> images;
        private readonly Func<T> imagesHighDpi;

        public DisplayScaledImages(Func<T> images, Func<T> imagesHighDpi)
        {
            this.images = images;
            this.imagesHighDpi = imagesHighDpi;
        }

        public T Images
        {
            get
            {
                if (dpi == null)
                {
                    // A Graphics for the zero window handle reports the screen's DPI; only the
                    // horizontal value is used.
                    using (var g = Graphics.FromHwnd(IntPtr.Zero))
                        dpi = g.DpiX;
                }
                // 144 DPI is 150% of 96. The factories run on every access, so whether a list is
                // built once depends on them.
                return dpi >= 144 ? imagesHighDpi() ?? images() : images();
            }
        }
    }

    public class DisplayScaledImages : DisplayScaledImages<ImageList>
    {
        public DisplayScaledImages(Func<ImageList> images, Func<ImageList> imagesHighDpi)
            : base(images, imagesHighDpi)
        {
        }
    }

    public class DisplayScaledImagesEx : DisplayScaledImages<AlphaImageList>
    {
        public DisplayScaledImagesEx(Func<AlphaImageList> images, Func<AlphaImageList> imagesHighDpi)
            : base(images, imagesHighDpi)
        {
        }
    }
}
