using System.IO;
using SkiaSharp;

namespace Face_Photo.Tests
{
    /// <summary>
    /// A small JPEG photo made for the tests: a red disc (the face) on a blue ground, with a green
    /// band along the top and a yellow block at the left edge (rows 40-59, columns 0-11).
    /// </summary>
    internal static class Photos
    {
        public static string Write(string folder)
        {
            string path = Path.Combine(folder, "face.jpg");
            using (SKBitmap bitmap = new SKBitmap(120, 100))
            {
                using (SKCanvas canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(new SKColor(30, 60, 200));
                    using (SKPaint paint = new SKPaint())
                    {
                        paint.Color = new SKColor(220, 40, 40);
                        canvas.DrawCircle(60, 50, 30, paint);
                        paint.Color = new SKColor(20, 200, 40);
                        canvas.DrawRect(0, 0, 120, 10, paint);
                        paint.Color = new SKColor(230, 220, 30);
                        canvas.DrawRect(0, 40, 12, 20, paint);
                    }
                }
                using (SKData data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 95))
                {
                    File.WriteAllBytes(path, data.ToArray());
                }
            }
            return path;
        }
    }
}
