// Working replacement of the WriteableBitmap extension methods that MainPage calls (Flip, Blit,
// Clone, RotateFree), written from those callers and done on the premultiplied pixels.
using System;
using System.Windows;

namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        public enum FlipMode
        {
            Vertical
        }

        /// <summary>
        /// A new bitmap mirrored about its vertical axis (Vertical): each row reversed, the rows in their order.
        /// </summary>
        public static WriteableBitmap Flip(this WriteableBitmap bmp, FlipMode flipMode)
        {
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            WriteableBitmap result = new WriteableBitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result.Pixels[y * width + x] = bmp.Pixels[y * width + (width - 1 - x)];
                }
            }
            return result;
        }

        /// <summary>
        /// Draws sourceRect of source over destRect with alpha blending; the code passes rects of one size.
        /// </summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            int left = Math.Max(0, (int)destRect.X);
            int top = Math.Max(0, (int)destRect.Y);
            int right = Math.Min(bmp.PixelWidth, (int)(destRect.X + destRect.Width));
            int bottom = Math.Min(bmp.PixelHeight, (int)(destRect.Y + destRect.Height));
            for (int y = top; y < bottom; y++)
            {
                int sy = (int)(sourceRect.Y + y - destRect.Y);
                for (int x = left; x < right; x++)
                {
                    int sx = (int)(sourceRect.X + x - destRect.X);
                    if (sx < 0 || sy < 0 || sx >= source.PixelWidth || sy >= source.PixelHeight)
                    {
                        continue;
                    }
                    int s = source.Pixels[sy * source.PixelWidth + sx];
                    int d = bmp.Pixels[y * bmp.PixelWidth + x];
                    int inverse = 255 - ((s >> 24) & 0xFF);
                    int blended = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        int c = ((s >> shift) & 0xFF) + ((d >> shift) & 0xFF) * inverse / 255;
                        blended |= Math.Min(255, c) << shift;
                    }
                    bmp.Pixels[y * bmp.PixelWidth + x] = blended;
                }
            }
        }

        public static WriteableBitmap Clone(this WriteableBitmap bmp)
        {
            return new WriteableBitmap(bmp);
        }

        /// <summary>
        /// A new bitmap rotated by angle degrees about its centre, transparent where nothing lands;
        /// it keeps the input size and cuts the turned corners off (the code always passes crop).
        /// </summary>
        public static WriteableBitmap RotateFree(this WriteableBitmap bmp, int angle, bool crop)
        {
            double radians = angle * Math.PI / 180.0;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            WriteableBitmap result = new WriteableBitmap(width, height);
            double centreX = width / 2.0;
            double centreY = height / 2.0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double dx = x + 0.5 - centreX;
                    double dy = y + 0.5 - centreY;
                    int sx = (int)Math.Floor(dx * cos + dy * sin + centreX);
                    int sy = (int)Math.Floor(-dx * sin + dy * cos + centreY);
                    if (sx >= 0 && sy >= 0 && sx < width && sy < height)
                    {
                        result.Pixels[y * width + x] = bmp.Pixels[sy * width + sx];
                    }
                }
            }
            return result;
        }
    }
}
