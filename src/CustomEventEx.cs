using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Face_Photo
{
    /// <summary>
    /// The decoded frames of one GIF, as ReadGifThread hands them on; App keeps the current one.
    /// </summary>
    public class CustomEventEx : EventArgs
    {
        public List<WriteableBitmap> gifFrameList = new List<WriteableBitmap>();
        public int iGifFrameCount;
        /// <summary>
        /// The next frame the preview loop shows, starting at 0.
        /// </summary>
        public int iGifPositionIndex = 0;
    }
}
