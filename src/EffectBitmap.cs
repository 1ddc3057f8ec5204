/*
 * Produces adjusted copies of a WriteableBitmap for photo effects. The brightness, contrast, gamma
 * and gray effects pass the input through getSource, copy the cached Image's source into a new
 * WriteableBitmap, hand that copy to the ImageEffects library and return whatever the library
 * reports as its source. The red, green and blue effects walk the pixel array themselves, lift one
 * channel toward 255 and write the result into a new bitmap of the same size. The three
 * per-channel fields carry each working value between a loop and its clamp method, so one instance
 * should not run two channel effects at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Viscomsoft.Silverlight.ImageEffect;

namespace Face_Photo
{
    public class EffectBitmap
    {

        /// <summary>
        /// Replaced on every library-based effect call, so it only ever wraps the most recent copy.
        /// </summary>
        private ImageEffects imageEffects;
        /// <summary>
        /// Cached Image whose Source is the last bitmap given to getSource.
        /// </summary>
        private Image imageSource;
        /// <summary>
        /// Working values shared between the channel loops and CheckRValue, CheckGValue and
        /// CheckBValue.
        /// </summary>
        private int _iSaturationR;
        private int _iSaturationG;
        private int _iSaturationB;
        public WriteableBitmap getBrightnessEffect(WriteableBitmap wbitmap, 
            int BrightnessValue)
        {
            getSource(wbitmap);
            // Builds a new WriteableBitmap from the cached Image's source instead of handing
            // wbitmap itself to the library.
            WriteableBitmap temp = new WriteableBitmap((imageSource.Source as BitmapSource));
            temp.Invalidate();
            imageEffects = new ImageEffects(temp);
            imageEffects.SetChoose(temp, 0, 0);
            // The same value goes to all three channels, so red, green and blue are shifted
            // evenly.
            imageEffects.Brightness(BrightnessValue, BrightnessValue, BrightnessValue);

            return imageEffects.GetSource();
        }

        public WriteableBitmap getContrastEffect(WriteableBitmap wbitmap, int ContrastValue)
        {
            getSource(wbitmap);
            WriteableBitmap temp = new WriteableBitmap((imageSource.Source as BitmapSource));
            temp.Invalidate();
            imageEffects = new ImageEffects(temp);
            imageEffects.SetChoose(temp, 0, 0);
            // Contrast is produced by the library's Lightness call, with the same value on every
            // channel.
            imageEffects.Lightness(ContrastValue, ContrastValue, ContrastValue);
            return imageEffects.GetSource();
        }

        public WriteableBitmap getGammaEffect(WriteableBitmap wbitmap, double GammaValue)
        {
            getSource(wbitmap);
            WriteableBitmap temp = new WriteableBitmap((imageSource.Source as BitmapSource));
            temp.Invalidate();
            imageEffects = new ImageEffects(temp);
            imageEffects.SetChoose(temp, 0, 0);
            imageEffects.Gamma(GammaValue);
            return imageEffects.GetSource();
        }


        public WriteableBitmap getGrayEffect(WriteableBitmap wbitmap)
        {
            getSource(wbitmap);
            WriteableBitmap temp = new WriteableBitmap((imageSource.Source as BitmapSource));
            temp.Invalidate();
            imageEffects = new ImageEffects(temp);
            imageEffects.SetChoose(temp, 0, 0);
            // Takes no strength argument: every call applies the same fixed Hue values.
            imageEffects.Hue(128, 128, 128);
            return imageEffects.GetSource();
        }

        public WriteableBitmap getRedEffect(WriteableBitmap wbitmap, double value)
        {
            // The result goes into a separate bitmap of equal size, so wbitmap is only read.
            WriteableBitmap btemp = new WriteableBitmap(wbitmap.PixelWidth, wbitmap.PixelHeight);

            int iW1 = wbitmap.PixelWidth;
            int iH1 = wbitmap.PixelHeight;
            int iR1, iG1, iB1, iA1, c;

            for (int ih = 0; ih < iH1; ih++)
                for (int iw = 0; iw < iW1; iw++)
                {
                    // Pixels are stored row by row, so with a width of 100 the pixel at row 2,
                    // column 5 is index 205.
                    c = ih * iW1 + iw;
                    int p1 = wbitmap.Pixels[c];

                    // Each pixel is a packed 32-bit ARGB int: blue in the low byte, then green,
                    // red and alpha in the top byte.
                    iB1 = p1 & 0xff;
                    p1 = p1 >> 8;
                    iG1 = p1 & 0xff;
                    p1 = p1 >> 8;
                    iR1 = p1 & 0xff;
                    p1 = p1 >> 8;
                    // The shift is arithmetic, so an alpha of 128 or more comes out negative
                    // (0xFF112233 gives -1). Shifting it back left by 24 restores the original top
                    // byte.
                    iA1 = p1;

                    // Moves red toward 255 by value/255 of the remaining gap. For red 100 and
                    // value 51: 100 + 155 * 51 / 255 = 131. Value 0 leaves red unchanged, 255
                    // makes it 255, and values outside 0..255 can leave the byte range, which
                    // CheckRValue clamps.
                    _iSaturationR = Convert.ToInt32((iR1 + (255 - iR1) * value / 255));
                    CheckRValue();
                    // Green, blue and alpha are put back unchanged; only the red byte is replaced.
                    int p11 = iB1 | iG1 << 8 | _iSaturationR << 16 | iA1 << 24;
                    btemp.Pixels[c] = p11;
                }
            // Invalidate is needed for the pixel writes to show when the bitmap is displayed.
            btemp.Invalidate();
            return btemp;
        }

        public WriteableBitmap getBlueEffect(WriteableBitmap wbitmap, double value)
        {
            WriteableBitmap btemp = new WriteableBitmap(wbitmap.PixelWidth, wbitmap.PixelHeight);

            int iW1 = wbitmap.PixelWidth;
            int iH1 = wbitmap.PixelHeight;
            int iR1, iG1, iA1, c;

            for (int ih = 0; ih < iH1; ih++)
                for (int iw = 0; iw < iW1; iw++)
                {
                    c = ih * iW1 + iw;
                    int p1 = wbitmap.Pixels[c];

                    // Blue is read straight into the shared field because it is the channel being
                    // changed.
                    _iSaturationB = p1 & 0xff;
                    p1 = p1 >> 8;
                    iG1 = p1 & 0xff;
                    p1 = p1 >> 8;
                    iR1 = p1 & 0xff;
                    p1 = p1 >> 8;
                    iA1 = p1;

                    // Same formula as the red effect, applied to blue.
                    _iSaturationB = Convert.ToInt32((_iSaturationB + (255 - _iSaturationB) * value / 255));
                    CheckBValue();
                    int p11 = _iSaturationB | iG1 << 8 | iR1 << 16 | iA1 << 24;
                    btemp.Pixels[c] = p11;
                }
            btemp.Invalidate();
            return btemp;
        }

        public WriteableBitmap getGreenEffect(WriteableBitmap wbitmap, double value)
        {
            WriteableBitmap btemp = new WriteableBitmap(wbitmap.PixelWidth, wbitmap.PixelHeight);

            int iW1 = wbitmap.PixelWidth;
            int iH1 = wbitmap.PixelHeight;
            int iR1, iB1, iA1, c;

            for (int ih = 0; ih < iH1; ih++)
                for (int iw = 0; iw < iW1; iw++)
                {
                    c = ih * iW1 + iw;
                    int p1 = wbitmap.Pixels[c];

                    iB1 = p1 & 0xff;
                    p1 = p1 >> 8;
                    // Green is read into the shared field because it is the channel being changed.
                    _iSaturationG = p1 & 0xff;
                    p1 = p1 >> 8;
                    iR1 = p1 & 0xff;
                    p1 = p1 >> 8;
                    iA1 = p1;

                    _iSaturationG = Convert.ToInt32((_iSaturationG + (255 - _iSaturationG) * value / 255));
                    CheckGValue();
                    int p11 = iB1 | _iSaturationG << 8 | iR1 << 16 | iA1 << 24;
                    btemp.Pixels[c] = p11;
                }
            btemp.Invalidate();
            return btemp;
        }

        private void getSource(WriteableBitmap wbitmap)
        {
            // Reuses the cached Image only when the same bitmap instance is passed again.
            // Otherwise a new Image is made around wbitmap.
            if (imageSource == null || imageSource.Source != wbitmap)
            {
                imageSource = new Image();
                imageSource.Source = wbitmap;
            }
        }

        private void setBright(int R, int G, int B)
        {
        }

        /// <summary>
        /// Clamps the red value to 0..255 so it fits its byte when shifted into place. For example,
        /// value 510 on red 0 gives 510, which becomes 255, and value -300 on red 0 becomes 0.
        /// </summary>
        private void CheckRValue()
        {
            if (_iSaturationR > 255)
            {
                _iSaturationR = 255;
            }
            if (_iSaturationR < 0)
            {
                _iSaturationR = 0;
            }
        }

        /// <summary>
        /// Same clamp to 0..255 for the green value.
        /// </summary>
        private void CheckGValue()
        {
            if (_iSaturationG > 255)
            {
                _iSaturationG = 255;
            }
            if (_iSaturationG < 0)
            {
                _iSaturationG = 0;
            }
        }

        /// <summary>
        /// Same clamp to 0..255 for the blue value.
        /// </summary>
        private void CheckBValue()
        {
            if (_iSaturationB > 255)
            {
                _iSaturationB = 255;
            }
            if (_iSaturationB < 0)
            {
                _iSaturationB = 0;
            }
        }
    }
}
