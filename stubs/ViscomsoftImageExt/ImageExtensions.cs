// Working replacement of ViscomsoftImageExt: ToImage() on a WriteableBitmap and the result's
// ToStream(), the picture encoded as PNG by SkiaSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace ViscomsoftImageExt
{
    public static class ImageExtensions
    {
        public static EncodableImage ToImage(this WriteableBitmap bitmap)
        {
            return new EncodableImage(bitmap);
        }

        /// <summary>
        /// The bitmap's premultiplied ARGB pixels as a SkiaSharp image.
        /// </summary>
        internal static SKImage ToSkia(WriteableBitmap bitmap)
        {
            SKImageInfo info = new SKImageInfo(bitmap.PixelWidth, bitmap.PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
            using (SKBitmap skia = new SKBitmap(info))
            {
                Marshal.Copy(bitmap.Pixels, 0, skia.GetPixels(), bitmap.Pixels.Length);
                return SKImage.FromBitmap(skia);
            }
        }

        internal static byte[] Encode(WriteableBitmap bitmap, SKEncodedImageFormat format, int quality)
        {
            using (SKImage image = ToSkia(bitmap))
            {
                using (SKData data = image.Encode(format, quality))
                {
                    return data.ToArray();
                }
            }
        }
    }

    public class EncodableImage
    {
        private WriteableBitmap _bitmap;

        internal EncodableImage(WriteableBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        /// <summary>
        /// The picture as PNG in a stream at position 0.
        /// </summary>
        public Stream ToStream()
        {
            return new MemoryStream(ImageExtensions.Encode(_bitmap, SKEncodedImageFormat.Png, 100));
        }
    }
}

namespace ViscomsoftImageExt.IO.Jpeg
{
    public class JpegEncoder
    {
        /// <summary>
        /// The picture as JPEG, in base64.
        /// </summary>
        public string EncodeToString(WriteableBitmap bitmap)
        {
            return Convert.ToBase64String(ImageExtensions.Encode(bitmap, SKEncodedImageFormat.Jpeg, 90));
        }
    }
}
