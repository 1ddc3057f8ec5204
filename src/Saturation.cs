/*
 * Applies a saturation and hue change to every pixel of a WriteableBitmap. getCurrentBitmap undoes
 * the alpha premultiplication of each pixel. setSaturation then leaves the new colour in the three
 * _iSaturation fields, and getCurrentBitmap premultiplies those values again. The fields are
 * scratch space shared by the two methods, so one instance must not run on two threads at once.
 * Pixels with alpha 0 are skipped and stay 0 in the new bitmap.
 */
using System;
using System.Windows.Media.Imaging;

namespace Face_Photo
{
    /// <summary>
    /// Changes saturation and hue per pixel by the HSL rule of Adjust's setSaturation. Both values
    /// run -255..255; 0 and 0 leave the picture as it is. Alpha is kept.
    /// </summary>
    public class Saturation
    {
        private WriteableBitmap _wbitmapSource;
        private double _iSaturationValue;
        private double _iHueValue;
        private int _iSaturationR;
        private int _iSaturationG;
        private int _iSaturationB;

        public Saturation(WriteableBitmap wbitmap, double saturation, double hue)
        {
            _wbitmapSource = wbitmap;
            _iSaturationValue = saturation;
            _iHueValue = hue;
        }

        /// <summary>
        /// A new bitmap of the same size with the change applied.
        /// </summary>
        public WriteableBitmap getCurrentBitmap()
        {
            int[] source = _wbitmapSource.Pixels;
            WriteableBitmap wbitmap = new WriteableBitmap(_wbitmapSource.PixelWidth, _wbitmapSource.PixelHeight);
            for (int i = 0; i < source.Length; i++)
            {
                int A = (source[i] >> 24) & 0xFF;
                // The skip also keeps the divisions by A below from dividing by zero.
                if (A == 0)
                {
                    continue;
                }
                // Premultiplied pixels are taken back to full colour for the rule and multiplied again after it.
                int R = Math.Min(255, ((source[i] >> 16) & 0xFF) * 255 / A);
                int G = Math.Min(255, ((source[i] >> 8) & 0xFF) * 255 / A);
                int B = Math.Min(255, (source[i] & 0xFF) * 255 / A);
                setSaturation(R, G, B);
                // Multiplying back truncates, so a channel can lose a step: with A=128, a stored
                // 100 becomes 199 and then 99 again.
                wbitmap.Pixels[i] = (A << 24) | (_iSaturationR * A / 255 << 16) | (_iSaturationG * A / 255 << 8) | (_iSaturationB * A / 255);
            }
            return wbitmap;
        }

        private void setSaturation(int R, int G, int B)
        {
            // The fields first hold the max, middle and min of the inputs; the middle is the sum
            // less max and min. For R=50, G=200, B=100 they become 200, 100 and 50.
            _iSaturationR = Math.Max(R, Math.Max(G, B));
            _iSaturationG = R + G + B - _iSaturationR - Math.Min(R, Math.Min(G, B));
            _iSaturationB = Math.Min(R, Math.Min(G, B));
            int iGapValue = _iSaturationR - _iSaturationB;
            // A grey pixel keeps its value.
            if (iGapValue <= 0)
            {
                return;
            }
            // iMinMaxSum is twice the HSL lightness (0..510) and fMiddleValue is that lightness
            // (0..255). fLightness holds the HSL saturation on 0..255. With max 200 and min 50:
            // sum 250, middle 125, below 128, so 150*255/250 = 153.
            int iMinMaxSum = _iSaturationR + _iSaturationB;
            double fMiddleValue = iMinMaxSum >> 1;
            double fLightness = fMiddleValue < 128 ? iGapValue * 255.0 / iMinMaxSum : iGapValue * 255.0 / (510 - iMinMaxSum);
            if (_iHueValue != 0)
            {
                int iHue;
                // The hue in degrees comes from whichever channel is the max, and R wins a tie.
                // For R=50, G=200, B=100, G is the max, giving (100-50)*60/150 + 120 = 140.
                if (_iSaturationR == R)
                {
                    iHue = (G - B) * 60 / iGapValue;
                }
                else if (_iSaturationR == G)
                {
                    iHue = (B - R) * 60 / iGapValue + 120;
                }
                else
                {
                    iHue = (R - G) * 60 / iGapValue + 240;
                }
                iHue = iHue + Convert.ToInt32(_iHueValue);
                // One wrap is enough: the hue is -60..300 and the shift at most ±255. A hue of
                // exactly 360 is not wrapped; it falls in sector 6, which the switch leaves at its
                // default.
                if (iHue < 0)
                {
                    iHue += 360;
                }
                else if (iHue > 360)
                {
                    iHue -= 360;
                }
                // The 60-degree sector chooses the channel order below. The remainder, mirrored in
                // odd sectors, scales to 0..255 with rounding. A hue of 170 gives sector 2 and
                // remainder 50, so (50*255+30)/60 = 213.
                int iSector = iHue / 60;
                int from_Lowbytes = iHue % 60;
                if ((iSector & 0x0001) > 0)
                {
                    from_Lowbytes = 60 - from_Lowbytes;
                }
                from_Lowbytes = (from_Lowbytes * 255 + 30) / 60;
                // The middle channel is pulled toward 128 by the share of saturation missing from
                // 255. It is then pushed toward 255 or toward 0 by how far the lightness lies from
                // 128.
                _iSaturationG = Convert.ToInt32(from_Lowbytes - (from_Lowbytes - 0x80) * (255.0 - fLightness) / 255.0);
                double iLightOffset = fMiddleValue - 128.0;
                if (iLightOffset > 0)
                {
                    _iSaturationG += Convert.ToInt32(((255 - _iSaturationG) * iLightOffset + 0x40) / 0x80);
                }
                else if (iLightOffset < 0)
                {
                    _iSaturationG += Convert.ToInt32(_iSaturationG * iLightOffset / 128);
                }
                _iSaturationG = Clamp(_iSaturationG);
                int iTemp;
                // Before the switch, R holds the max, G the middle and B the min, the order of
                // sector 0. Each case moves these values to the channels that hold them in its
                // sector. For example, sector 2 gives G the max, B the middle and R the min.
                switch (iSector)
                {
                    case 1:
                        iTemp = _iSaturationR;
                        _iSaturationR = _iSaturationG;
                        _iSaturationG = iTemp;
                        break;
                    case 2:
                        iTemp = _iSaturationR;
                        _iSaturationR = _iSaturationB;
                        _iSaturationB = _iSaturationG;
                        _iSaturationG = iTemp;
                        break;
                    case 3:
                        iTemp = _iSaturationR;
                        _iSaturationR = _iSaturationB;
                        _iSaturationB = iTemp;
                        break;
                    case 4:
                        iTemp = _iSaturationR;
                        _iSaturationR = _iSaturationG;
                        _iSaturationG = _iSaturationB;
                        _iSaturationB = iTemp;
                        break;
                    case 5:
                        iTemp = _iSaturationG;
                        _iSaturationG = _iSaturationB;
                        _iSaturationB = iTemp;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                _iSaturationR = R;
                _iSaturationG = G;
                _iSaturationB = B;
            }
            // A negative value shrinks each channel's distance from fMiddleValue; -255 sets every
            // channel to it, which gives grey. A positive value becomes a gain from fLightness:
            // value 100 with fLightness 153 gives 65025/155 - 255 ≈ 164.5, so a channel of 200
            // around 125 becomes 248.
            double iGapValue2 = _iSaturationValue;
            if (iGapValue2 > 0)
            {
                iGapValue2 = 65025.0 / (iGapValue2 + fLightness >= 255.0 ? fLightness : 255.0 - iGapValue2) - 255.0;
            }
            _iSaturationR = Clamp(_iSaturationR + Convert.ToInt32((_iSaturationR - fMiddleValue) * iGapValue2 / 255));
            _iSaturationG = Clamp(_iSaturationG + Convert.ToInt32((_iSaturationG - fMiddleValue) * iGapValue2 / 255));
            _iSaturationB = Clamp(_iSaturationB + Convert.ToInt32((_iSaturationB - fMiddleValue) * iGapValue2 / 255));
        }

        private static int Clamp(int value)
        {
            return Math.Max(0, Math.Min(255, value));
        }
    }
}
