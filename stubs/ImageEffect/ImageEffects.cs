// Working replacement of Viscomsoft.Silverlight.ImageEffect: the tone effects that EffectBitmap asks
// for, worked out from its callers and done on the pixels of the chosen bitmap. Alpha is kept.
using System;
using System.Windows.Media.Imaging;

namespace Viscomsoft.Silverlight.ImageEffect
{
    public class ImageEffects
    {
        private WriteableBitmap _bitmap;
        private int _left;
        private int _top;

        public ImageEffects(WriteableBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        /// <summary>
        /// The bitmap to work on, from the corner (left, top) to its end.
        /// </summary>
        public void SetChoose(WriteableBitmap bitmap, int left, int top)
        {
            _bitmap = bitmap;
            _left = left;
            _top = top;
        }

        /// <summary>
        /// Adds each value to its channel, clamped to 0..255.
        /// </summary>
        public void Brightness(int r, int g, int b)
        {
            Apply(delegate(int c, int channel) { return c + Pick(channel, r, g, b); });
        }

        /// <summary>
        /// Moves each channel toward white for a positive value and toward black for a negative
        /// one, by value/255 of the way.
        /// </summary>
        public void Lightness(int r, int g, int b)
        {
            Apply(delegate(int c, int channel)
            {
                int value = Pick(channel, r, g, b);
                if (value > 0)
                {
                    return c + (255 - c) * value / 255;
                }
                return c + c * value / 255;
            });
        }

        /// <summary>
        /// Gamma correction: each channel becomes 255 * (c / 255) ^ (1 / gamma).
        /// </summary>
        public void Gamma(double gamma)
        {
            Apply(delegate(int c, int channel) { return (int)Math.Round(255.0 * Math.Pow(c / 255.0, 1.0 / gamma)); });
        }

        /// <summary>
        /// Tints the pixel's luminance by r/128, g/128 and b/128; (128, 128, 128) gives plain grey.
        /// </summary>
        public void Hue(int r, int g, int b)
        {
            int[] pixels = _bitmap.Pixels;
            int width = _bitmap.PixelWidth;
            for (int y = _top; y < _bitmap.PixelHeight; y++)
            {
                for (int x = _left; x < width; x++)
                {
                    int[] argb = Unpack(pixels[y * width + x]);
                    double luminance = 0.299 * argb[1] + 0.587 * argb[2] + 0.114 * argb[3];
                    argb[1] = (int)Math.Round(luminance * r / 128.0);
                    argb[2] = (int)Math.Round(luminance * g / 128.0);
                    argb[3] = (int)Math.Round(luminance * b / 128.0);
                    pixels[y * width + x] = Pack(argb);
                }
            }
        }

        public WriteableBitmap GetSource()
        {
            return _bitmap;
        }

        private static int Pick(int channel, int r, int g, int b)
        {
            if (channel == 1)
            {
                return r;
            }
            if (channel == 2)
            {
                return g;
            }
            return b;
        }

        private void Apply(Func<int, int, int> change)
        {
            int[] pixels = _bitmap.Pixels;
            int width = _bitmap.PixelWidth;
            for (int y = _top; y < _bitmap.PixelHeight; y++)
            {
                for (int x = _left; x < width; x++)
                {
                    int[] argb = Unpack(pixels[y * width + x]);
                    for (int channel = 1; channel < 4; channel++)
                    {
                        argb[channel] = change(argb[channel], channel);
                    }
                    pixels[y * width + x] = Pack(argb);
                }
            }
        }

        /// <summary>
        /// Alpha, red, green and blue of a premultiplied pixel, the colours taken back to full strength.
        /// </summary>
        private static int[] Unpack(int pixel)
        {
            int a = (pixel >> 24) & 0xFF;
            int[] argb = new int[] { a, (pixel >> 16) & 0xFF, (pixel >> 8) & 0xFF, pixel & 0xFF };
            for (int channel = 1; channel < 4 && a > 0 && a < 255; channel++)
            {
                argb[channel] = Math.Min(255, argb[channel] * 255 / a);
            }
            return argb;
        }

        private static int Pack(int[] argb)
        {
            int a = argb[0];
            int pixel = a << 24;
            for (int channel = 1; channel < 4; channel++)
            {
                int c = Math.Max(0, Math.Min(255, argb[channel])) * a / 255;
                pixel |= c << (8 * (3 - channel));
            }
            return pixel;
        }
    }
}
