using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Face_Photo
{
    /// <summary>
    /// Finds the template's face hole: the pixels the background GIF leaves fully transparent, in
    /// background pixels.
    /// </summary>
    public class ScanBitmapFace
    {
        /// <summary>
        /// One entry per row of the hole, top to bottom.
        /// </summary>
        public List<OverlayPoint> OverlayPointList = new List<OverlayPoint>();
        private Rect _rectFace = new Rect(0.0, 0.0, 0.0, 0.0);

        public ScanBitmapFace(WriteableBitmap wbitmap)
        {
            int width = wbitmap.PixelWidth;
            int height = wbitmap.PixelHeight;
            int left = width;
            int right = -1;
            for (int j = 0; j < height; j++)
            {
                int rowLeft = -1;
                int rowRight = -1;
                for (int i = 0; i < width; i++)
                {
                    if (((wbitmap.Pixels[j * width + i] >> 24) & 0xFF) == 0)
                    {
                        if (rowLeft == -1)
                        {
                            rowLeft = i;
                        }
                        rowRight = i;
                    }
                }
                if (rowLeft != -1)
                {
                    OverlayPoint point = new OverlayPoint();
                    point.toppoint = j;
                    point.smalltoppoint = j;
                    point.smallleftpoint = rowLeft;
                    point.smallrightpoint = rowRight;
                    OverlayPointList.Add(point);
                    left = System.Math.Min(left, rowLeft);
                    right = System.Math.Max(right, rowRight);
                }
            }
            // With no hole the rect stays empty, which setFacePosition treats as no usable face.
            if (OverlayPointList.Count > 0)
            {
                int top = OverlayPointList[0].toppoint;
                int bottom = OverlayPointList[OverlayPointList.Count - 1].toppoint;
                _rectFace = new Rect(left, top, right - left + 1, bottom - top + 1);
            }
        }

        /// <summary>
        /// The bounding rect of the hole.
        /// </summary>
        public Rect getFaceRect()
        {
            return _rectFace;
        }

        /// <summary>
        /// A row of the hole and its leftmost and rightmost hole columns.
        /// </summary>
        public class OverlayPoint
        {
            public int toppoint;
            public int smalltoppoint;
            public int smallleftpoint;
            public int smallrightpoint;
        }
    }
}
