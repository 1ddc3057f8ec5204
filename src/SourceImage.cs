using System.IO;
using System.Windows.Media.Imaging;

namespace Face_Photo
{
    /// <summary>
    /// One frame to encode: its PNG stream, a name and the decoded bitmap.
    /// </summary>
    public class SourceImage
    {
        public Stream Src { get; set; }
        public string Filename { get; set; }
        public WriteableBitmap Wb { get; set; }
    }
}
