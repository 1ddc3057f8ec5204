// Stand-in of the Silverlight host: the bitmaps of System.Windows.Media.Imaging and the drawing of
// elements into them, handed on to SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Pixels are premultiplied ARGB ints, as in Silverlight: alpha in the top byte, blue in the lowest.
    /// </summary>
    public class BitmapSource : ImageSource
    {
        internal int[] Data = new int[0];
        private int _pixelWidth;
        private int _pixelHeight;

        public int PixelWidth
        {
            get { return _pixelWidth; }
        }

        public int PixelHeight
        {
            get { return _pixelHeight; }
        }

        internal void Resize(int width, int height)
        {
            _pixelWidth = width;
            _pixelHeight = height;
            Data = new int[width * height];
        }

        /// <summary>
        /// Decodes a PNG, JPEG or GIF (its first frame) into the pixels.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            // SkiaSharp decodes any format it knows, GIF included, whereas Silverlight's SetSource
            // takes only PNG and JPEG.
            MemoryStream copy = new MemoryStream();
            streamSource.CopyTo(copy);
            copy.Position = 0;
            using (SKCodec codec = SKCodec.Create(copy))
            {
                if (codec == null)
                {
                    throw new Exception("The image could not be decoded.");
                }
                SKImageInfo info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
                using (SKBitmap bitmap = SKBitmap.Decode(codec, info))
                {
                    Renderer.CopyFrom(this, bitmap);
                }
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            Resize(pixelWidth, pixelHeight);
        }

        public WriteableBitmap(BitmapSource source)
        {
            Resize(source.PixelWidth, source.PixelHeight);
            Array.Copy(source.Data, Data, Data.Length);
        }

        /// <summary>
        /// A bitmap of the element's size with the element drawn into it.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            Size size = Renderer.BoxOf(element);
            Resize((int)size.Width, (int)size.Height);
            Render(element, transform);
        }

        public int[] Pixels
        {
            get { return Data; }
        }

        public void Render(UIElement element, Transform transform)
        {
            Renderer.Render(this, element, transform);
        }

        /// <summary>
        /// Does nothing here, because Render and writes to Pixels change Data at once; Silverlight
        /// needs this call before such changes are shown.
        /// </summary>
        public void Invalidate()
        {
        }
    }

    /// <summary>
    /// Draws element trees with SkiaSharp: an Image's Source in its box, a Canvas's children at
    /// Canvas.Left/Top, through each element's Clip, RenderTransform, Opacity and BlurEffect.
    /// </summary>
    internal static class Renderer
    {
        internal static SKBitmap ToSkia(BitmapSource source)
        {
            SKBitmap bitmap = new SKBitmap(new SKImageInfo(Math.Max(source.PixelWidth, 1), Math.Max(source.PixelHeight, 1), SKColorType.Bgra8888, SKAlphaType.Premul));
            bitmap.Erase(SKColors.Transparent);
            if (source.Data.Length > 0)
            {
                Marshal.Copy(source.Data, 0, bitmap.GetPixels(), source.Data.Length);
            }
            return bitmap;
        }

        internal static void CopyFrom(BitmapSource target, SKBitmap bitmap)
        {
            target.Resize(bitmap.Width, bitmap.Height);
            Marshal.Copy(bitmap.GetPixels(), target.Data, 0, target.Data.Length);
        }

        /// <summary>
        /// Unlike Silverlight, whose layout measures content and fits elements to their parents,
        /// the size here is only the set Width and Height, else an Image's source pixel size, else
        /// 0.
        /// </summary>
        internal static Size BoxOf(UIElement element)
        {
            FrameworkElement fe = element as FrameworkElement;
            double width = fe != null ? fe.Width : double.NaN;
            double height = fe != null ? fe.Height : double.NaN;
            Image image = element as Image;
            BitmapSource source = image != null ? image.Source as BitmapSource : null;
            if (double.IsNaN(width))
            {
                width = source != null ? source.PixelWidth : 0;
            }
            if (double.IsNaN(height))
            {
                height = source != null ? source.PixelHeight : 0;
            }
            return new Size(width, height);
        }

        internal static void Render(WriteableBitmap target, UIElement element, Transform transform)
        {
            if (target.PixelWidth == 0 || target.PixelHeight == 0)
            {
                return;
            }
            using (SKBitmap bitmap = ToSkia(target))
            {
                using (SKCanvas canvas = new SKCanvas(bitmap))
                {
                    if (transform != null)
                    {
                        canvas.SetMatrix(transform.ToMatrix());
                    }
                    Draw(canvas, element);
                    canvas.Flush();
                }
                Marshal.Copy(bitmap.GetPixels(), target.Data, 0, target.Data.Length);
            }
        }

        /// <summary>
        /// Only an Image's Source is painted here, and children sit at their parent's corner unless
        /// the parent is a Canvas; backgrounds, borders, shapes, text and the arranging of other
        /// panels, which Silverlight draws, add nothing.
        /// </summary>
        private static void Draw(SKCanvas canvas, UIElement element)
        {
            if (element == null || element.Visibility == Visibility.Collapsed || element.Opacity <= 0.0)
            {
                return;
            }
            Size box = BoxOf(element);
            canvas.Save();
            if (element.RenderTransform != null)
            {
                float originX = (float)(element.RenderTransformOrigin.X * box.Width);
                float originY = (float)(element.RenderTransformOrigin.Y * box.Height);
                canvas.Translate(originX, originY);
                canvas.Concat(element.RenderTransform.ToMatrix());
                canvas.Translate(-originX, -originY);
            }
            if (element.Clip != null)
            {
                canvas.ClipPath(element.Clip.ToPath(), SKClipOperation.Intersect, true);
            }
            BlurEffect blur = element.Effect as BlurEffect;
            bool layer = element.Opacity < 1.0 || blur != null;
            if (layer)
            {
                SKPaint paint = new SKPaint();
                paint.Color = new SKColor(255, 255, 255, (byte)(element.Opacity * 255));
                if (blur != null)
                {
                    float sigma = (float)(blur.Radius / 3.0);
                    paint.ImageFilter = SKImageFilter.CreateBlur(sigma, sigma);
                }
                canvas.SaveLayer(paint);
            }
            Image image = element as Image;
            if (image != null && image.Source is BitmapSource)
            {
                DrawImage(canvas, (BitmapSource)image.Source, image.Stretch, box);
            }
            bool isCanvas = element is Canvas;
            foreach (UIElement child in element.VisualChildren())
            {
                canvas.Save();
                if (isCanvas)
                {
                    canvas.Translate((float)(double)child.GetValue(Canvas.LeftProperty), (float)(double)child.GetValue(Canvas.TopProperty));
                }
                Draw(canvas, child);
                canvas.Restore();
            }
            if (layer)
            {
                canvas.Restore();
            }
            canvas.Restore();
        }

        private static void DrawImage(SKCanvas canvas, BitmapSource source, Stretch stretch, Size box)
        {
            if (source.PixelWidth == 0 || source.PixelHeight == 0)
            {
                return;
            }
            double width = source.PixelWidth;
            double height = source.PixelHeight;
            SKRect dest;
            if (stretch == Stretch.Fill)
            {
                dest = new SKRect(0, 0, (float)box.Width, (float)box.Height);
            }
            else if (stretch == Stretch.None)
            {
                dest = new SKRect(0, 0, (float)width, (float)height);
            }
            else
            {
                double scale = Math.Min(box.Width / width, box.Height / height);
                if (stretch == Stretch.UniformToFill)
                {
                    scale = Math.Max(box.Width / width, box.Height / height);
                }
                float left = (float)((box.Width - width * scale) / 2.0);
                float top = (float)((box.Height - height * scale) / 2.0);
                dest = new SKRect(left, top, left + (float)(width * scale), top + (float)(height * scale));
            }
            using (SKBitmap bitmap = ToSkia(source))
            {
                using (SKImage skImage = SKImage.FromBitmap(bitmap))
                {
                    canvas.Save();
                    canvas.ClipRect(new SKRect(0, 0, (float)box.Width, (float)box.Height));
                    canvas.DrawImage(skImage, dest, new SKSamplingOptions(SKFilterMode.Linear), null);
                    canvas.Restore();
                }
            }
        }
    }
}
