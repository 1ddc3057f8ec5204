/*
 * A Silverlight child window that recolours a cut-out image (bitmap2) and lays it over a photo
 * (bitmap1) inside a given rectangle, with sliders and step buttons for saturation, hue and
 * brightness. Each change stores the setting in a field, then mergerSaturationBitmap rebuilds the
 * recoloured cut-out pixel by pixel through setBright and setSaturation, which hand each pixel's
 * channels back through the shared _iSaturationR/G/B fields. merger_FinalBitmap then draws that
 * result, stretched into the rectangle, on a fresh copy of the photo and shows it. The first
 * render waits for the first ShowPhoto size change, and getFinalBitmap or the public _wbitmapFinal
 * field expose the latest composite. Helpers build single-hue tints of either image, paste one
 * tint into the other, blur listed pixels of the composite, and list the cut-out's transparent
 * pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Windows.Media.Effects;


namespace Face_Photo
{
    public partial class Adjust : ChildWindow
    {
 
        /// <summary>
        /// The photo passed first; it is also kept as _wbitmapface, the base every composite is
        /// drawn on.
        /// </summary>
        private WriteableBitmap wbitmap1;
        /// <summary>
        /// The cut-out passed second; every recolouring pass reads from it and none writes to it.
        /// </summary>
        private WriteableBitmap wbitmap2;

        private WriteableBitmap _wbitmapface;
        /// <summary>
        /// Replaced by a new bitmap on each merge, so a reference taken earlier keeps the older
        /// result.
        /// </summary>
        public WriteableBitmap _wbitmapFinal;
       
        /// <summary>
        /// The recoloured cut-out at the cut-out's own pixel size, written by
        /// mergerSaturationBitmap and read by merger_FinalBitmap, so that order of calls must be
        /// kept.
        /// </summary>
        private WriteableBitmap wbfinal;
        public int _ValueR;
        public int _ValueG;
        public int _ValueB;
        private int _Index;
       
        /// <summary>
        /// wbBg and wbfg hold single-hue tints of the photo and the cut-out, filled by the
        /// get...Value methods and combined in MergerBitmap.
        /// </summary>
        private WriteableBitmap wbBg;
        private WriteableBitmap wbfg;
        /// <summary>
        /// Rectangle in photo pixels that the cut-out is stretched into; its size is also the size
        /// of the transparency scan.
        /// </summary>
        private int _iLeft;
        private int _iTop;
        private int _iWidth;
        private int _iHeight;
        /// <summary>
        /// Lets ShowPhoto_SizeChanged run its first render only once.
        /// </summary>
        private bool _FirstLoad = true;

        /// <summary>
        /// Per-pixel working channels shared by ComputeRGBValue, setSaturation and setBright; each
        /// call overwrites them and mergerSaturationBitmap packs them straight afterwards as the
        /// pixel's new colour.
        /// </summary>
        private int _iSaturationR;
        private int _iSaturationG;
        private int _iSaturationB;
      
        /// <summary>
        /// Saturation setting in -255..255, from SliderRGB or the step buttons.
        /// </summary>
        private double _iSaturationValue = 0;
        /// <summary>
        /// Hue offset in degrees: the hue slider's -1..1 times 255, so -255..255.
        /// </summary>
        private double _iHueValue= 0;
        /// <summary>
        /// Brightness setting in -255..255.
        /// </summary>
        private double _iBrightnessValue = 0;

        private WriteableBitmap _wbitmapBlur;
        private double RightImageSourceWidth = 0;
        private double _iRightImageGridWidth;
        private double RightWidthRatio;

        private double RightImageSourceHeight = 0;
        private double _iRightImageGridHeight;
        private double RightHeightRatio;
        /// <summary>
        /// Flat indices (row * _iWidth + column) of fully transparent cut-out pixels, in ascending
        /// order.
        /// </summary>
        private List<int> PixelAlphaValueList = new List<int>();

        /// <summary>
        /// Flat pixel indices whose colour setBlurPixel takes from the blurred composite, one entry
        /// per constructor position.
        /// </summary>
        private List<blurPosition> blurPositionList = new List<blurPosition>();


        /// <summary>
        /// Sliders get their ranges before anything reads them, and the transparency list is built
        /// here, but no composite exists until the first ShowPhoto size change, so the window first
        /// shows the two images unmixed.
        /// </summary>
        public Adjust(WriteableBitmap bitmap1, WriteableBitmap bitmap2, int iLeft, int iTop, int iWidth, int iHeight,int []position)
        {
            InitializeComponent();
            wbitmap1 = bitmap1;
            wbitmap2 = bitmap2;

            _wbitmapface = bitmap1;
            RightImageSourceWidth = bitmap1.PixelWidth;
            RightImageSourceHeight = bitmap1.PixelHeight;
          
            SliderRGB.Minimum = -255;
            SliderRGB.Maximum = 255;
            SliderRGB.Value = 0;

            SliderHue.Minimum = -1f;
            SliderHue.Maximum = 1f;
            SliderHue.Value = 0;

            SliderBright.Minimum = -255;
            SliderBright.Maximum = 255;
            SliderBright.Value = 0;

            _iLeft = iLeft;
            _iTop = iTop;
            _iWidth = iWidth;
            _iHeight = iHeight;

            // Each position value goes into its own blurPosition; an empty array leaves the list
            // empty.
            int length = position.Length;
            for (int i = 0; i < length; i++)
            {
                blurPosition bp = new blurPosition();
                bp.position = position[i];
                blurPositionList.Add(bp);
            }
            // Needs _iWidth and _iHeight set above, since the scan renders the cut-out at that
            // size.
            getBitmapAlphaValue();

            ShowPhoto.Source = wbitmap1;
            image1.Source = wbitmap2;
        }

        /// <summary>
        /// Returns the composite of the last merge, or null when none has run yet.
        /// </summary>
        public WriteableBitmap getFinalBitmap()
        {
            return _wbitmapFinal;
        }

        /// <summary>
        /// Builds wbBg from the photo as a red-only tint: red kept, green and blue set to 70% of
        /// red by truncation, so red 200 gives (200, 140, 140).
        /// </summary>
        private void getRValue()
        {
            WriteableBitmap wbitmap3 = new WriteableBitmap(new Image() { Source = wbitmap1 }, null);
            wbitmap3.Invalidate();
            int width = wbitmap3.PixelWidth;
            int height = wbitmap3.PixelHeight;
            wbBg = new WriteableBitmap(width, height);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    //得到Bitmap各个点的像素值
                    int pixelNum = i * width + j;
                    int color_tmp = wbitmap3.Pixels[pixelNum];
                    // Channels are unpacked from the low byte up: blue, then green, then red; i *
                    // width + j walks the row-major pixel array.
                    int B = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int G = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int R = color_tmp & 0xFF;
                    color_tmp >>= 8;

                    B = (int)(R * 0.7);
                    G = (int)(R * 0.7);

                    // Whatever alpha the source pixel had, the rebuilt pixel is opaque.
                    int newColor = B | (G << 8) | (R << 16) | (0xFF << 24);
                    wbBg.Pixels[pixelNum] = newColor;

                }

            }
            wbBg.Invalidate();
        }
        /// <summary>
        /// Green counterpart of getRValue, but Convert.ToInt32 rounds instead of truncating: green
        /// 101 gives 70.7, stored as 71 here and as 70 under a cast.
        /// </summary>
        private void getGValue()
        {
            WriteableBitmap wbitmap3 = new WriteableBitmap(new Image() { Source = wbitmap1 }, null);
            wbitmap3.Invalidate();
            int width = wbitmap3.PixelWidth;
            int height = wbitmap3.PixelHeight;
            wbBg = new WriteableBitmap(width, height);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    //得到Bitmap各个点的像素值
                    int pixelNum = i * width + j;
                    int color_tmp = wbitmap3.Pixels[pixelNum];
                    int B = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int G = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int R = color_tmp & 0xFF;
                    color_tmp >>= 8;

                    B = Convert.ToInt32(G * 0.7);
                    R = Convert.ToInt32(G * 0.7);

                    int newColor = B | (G << 8) | (R << 16) | (0xFF << 24);
                    wbBg.Pixels[pixelNum] = newColor;

                }

            }
            wbBg.Invalidate();
        }
        /// <summary>
        /// Blue counterpart: red and green become 70% of blue, rounded, so blue 50 gives (35, 35,
        /// 50).
        /// </summary>
        private void getBValue()
        {
            WriteableBitmap wbitmap3 = new WriteableBitmap(new Image() { Source = wbitmap1 }, null);
            wbitmap3.Invalidate();
            int width = wbitmap3.PixelWidth;
            int height = wbitmap3.PixelHeight;
            wbBg = new WriteableBitmap(width, height);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    //得到Bitmap各个点的像素值
                    int pixelNum = i * width + j;
                    int color_tmp = wbitmap3.Pixels[pixelNum];
                    int B = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int G = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int R = color_tmp & 0xFF;
                    color_tmp >>= 8;

                    R = Convert.ToInt32(0.7 * B);
                    G = Convert.ToInt32(0.7 * B);

                    int newColor = B | (G << 8) | (R << 16) | (0xFF << 24);
                    wbBg.Pixels[pixelNum] = newColor;

                }

            }
            wbBg.Invalidate();
        }
        /// <summary>
        /// Builds wbfg from the cut-out: red is scaled by value percent, clamped, then green and
        /// blue become 70% of it; value 150 on red 200 gives 300, clamped to 255, with green and
        /// blue 178. Value 100 keeps red as it was.
        /// </summary>
        private void getR2Value(int value)
        {
            WriteableBitmap wbitmap3 = new WriteableBitmap(new Image() { Source = wbitmap2 }, null);
            wbitmap3.Invalidate();
            int width = wbitmap3.PixelWidth;
            int height = wbitmap3.PixelHeight;
            wbfg = new WriteableBitmap(width, height);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    //得到Bitmap各个点的像素值
                    int pixelNum = i * width + j;
                    int color_tmp = wbitmap3.Pixels[pixelNum];
                    int B = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int G = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int R = color_tmp & 0xFF;
                    color_tmp >>= 8;

                    R =Convert.ToInt32( R *(value /100.0));
                    // A value above 100 can push red past one byte and a negative value below
                    // zero; either would spill into other bytes when packed.
                    if (R > 255)
                    {
                        R = 255;
                    }
                    if (R < 0)
                    {
                        R = 0;
                    }
                    B = (int)(R * 0.7);
                    G = (int)(R * 0.7);

                    int newColor = B | (G << 8) | (R << 16) | (0xFF << 24);
                    wbfg.Pixels[pixelNum] = newColor;

                }

            }
            wbfg.Invalidate();
        }

        /// <summary>
        /// Green counterpart: green scaled by value percent and clamped, red and blue at 70% of it,
        /// truncated.
        /// </summary>
        private void getG2Value(int value)
        {
            WriteableBitmap wbitmap3 = new WriteableBitmap(new Image() { Source = wbitmap2 }, null);
            wbitmap3.Invalidate();
            int width = wbitmap3.PixelWidth;
            int height = wbitmap3.PixelHeight;
            wbfg = new WriteableBitmap(width, height);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    //得到Bitmap各个点的像素值
                    int pixelNum = i * width + j;
                    int color_tmp = wbitmap3.Pixels[pixelNum];
                    int B = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int G = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int R = color_tmp & 0xFF;
                    color_tmp >>= 8;

                    G = Convert.ToInt32(G*(value/100.0));
                    if (G > 255)
                    {
                        G = 255;
                    }
                    if (G < 0)
                    {
                        G = 0;
                    }
                    R = (int)(G * 0.7);
                    B = (int)(G * 0.7);

                    int newColor = B | (G << 8) | (R << 16) | (0xFF << 24);
                    wbfg.Pixels[pixelNum] = newColor;

                }

            }
            wbfg.Invalidate();
        }

        /// <summary>
        /// Blue counterpart, with the 70% copies also truncated.
        /// </summary>
        private void getB2Value(int value)
        {
            WriteableBitmap wbitmap3 = new WriteableBitmap(new Image() { Source = wbitmap2 }, null);
            wbitmap3.Invalidate();
            int width = wbitmap3.PixelWidth;
            int height = wbitmap3.PixelHeight;
            wbfg = new WriteableBitmap(width, height);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    //得到Bitmap各个点的像素值
                    int pixelNum = i * width + j;
                    int color_tmp = wbitmap3.Pixels[pixelNum];
                    int B = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int G = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int R = color_tmp & 0xFF;
                    color_tmp >>= 8;

                    B = Convert.ToInt32(B * (value / 100.0));
                    if (B > 255)
                    {
                        B = 255;
                    }
                    if (B < 0)
                    {
                        B = 0;
                    }
                    R = (int)(0.7 * B);
                    G = (int)(0.7 * B);

                    int newColor = B | (G << 8) | (R << 16) | (0xFF << 24);
                    wbfg.Pixels[pixelNum] = newColor;

                }

            }
            wbfg.Invalidate();
        }

        /// <summary>
        /// The slider is read only when the button is released, so dragging alone does not
        /// re-render; the two passes then run in order, recolour first, composite second.
        /// </summary>
        private void SliderRGB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (wbitmap1 != null && wbitmap2 != null)
            {
                _iSaturationValue = SliderRGB.Value;
                SaturationText.Text = _iSaturationValue.ToString();

                mergerSaturationBitmap();
                merger_FinalBitmap(); 
            } 
        }

        private void SliderHue_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (wbitmap1 != null && wbitmap2 != null)
            {
                // Slider 0.5 becomes 127.5 degrees, which setSaturation rounds to 128.
                _iHueValue = SliderHue.Value*255.0;
                HueText.Text = _iHueValue.ToString();

                mergerSaturationBitmap();
                merger_FinalBitmap();
            }
        }
        private void SliderBright_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (wbitmap1 != null && wbitmap2 != null)
            {
                // Brightness is used as read, in -255..255.
                _iBrightnessValue = SliderBright.Value;
                BrightnessText.Text = _iBrightnessValue.ToString();

                mergerSaturationBitmap();
                merger_FinalBitmap();
            }
        }

        /// <summary>
        /// Copies wbBg into a new composite, then within the rectangle replaces each pixel whose
        /// photo alpha is below 10 with the matching wbfg pixel. Photo and background are indexed
        /// by the background's width, wbfg by the rectangle's width: with iLeft 10, iTop 20, Width
        /// 50, row 25 column 30 takes wbfg index 5 * 50 + 20 = 270.
        /// </summary>
        private void MergerBitmap(int iLeft, int iTop, int Width, int Height)
        {

            // If any of the three buffers is null the display is left as it was.
            if (_wbitmapface != null && wbBg != null && wbfg != null)
            {

                int width = wbBg.PixelWidth;
                int height = wbBg.PixelHeight;
                Image image1 = new Image();
                image1.Source = wbBg;
                _wbitmapFinal = new WriteableBitmap(width, height);
                _wbitmapFinal.Render(image1, null);
                _wbitmapFinal.Invalidate();

                for (int i = iTop; i < Height + iTop; i++)
                {
                    for (int j = iLeft; j < Width + iLeft; j++)
                    {
                        int pixelNum = i * width + j;
                        // Only the photo's alpha is read here; its colour plays no part.
                        int A = _wbitmapface.Pixels[pixelNum];

                        A >>= 8;
                        A >>= 8;
                        A >>= 8;
                        // A is 0..9 only for alpha below 10. Alpha of 128 and above reads negative
                        // after the shifts and is skipped.
                        if (A == 0 || (A > 0 && A < 10))
                        {
                            _wbitmapFinal.Pixels[pixelNum] = wbfg.Pixels[(i-iTop) * Width + (j-iLeft)];
                        }
                    }
                }
                _wbitmapFinal.Invalidate();
                ShowPhoto.Source = _wbitmapFinal;
            }
        }
        private WriteableBitmap getFinalyBitmap()
        {
            return null;
        }
        /// <summary>
        /// Re-shows the last composite without rebuilding it.
        /// </summary>
        private void MergerBitmap2(int iLeft, int iTop, int Width, int Height)
        {
            if (_wbitmapface != null)
            {
                ShowPhoto.Source = _wbitmapFinal;
            }
        }
        /// <summary>
        /// Setting DialogResult closes the child window with a true result; the composite stays
        /// reachable through getFinalBitmap.
        /// </summary>
        private void Result_Click(object sender, RoutedEventArgs e)
        {
                DialogResult = true;
        }




        /// <summary>
        /// Same outcome as Result.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        /// <summary>
        /// Rebuilds wbfinal from the cut-out at its own size. With saturation above 0 and
        /// brightness set, a pixel is brightened first and then saturated; otherwise it is
        /// saturated first and brightened after, if brightness is set. With all three settings at 0
        /// every pixel comes out unchanged.
        /// </summary>
        private void mergerSaturationBitmap()
        {

          if (wbitmap1 != null && wbitmap2 != null)
            {

                Image image2 = new Image();
                image2.Source = wbitmap2;
                WriteableBitmap wbitmap3 = new WriteableBitmap(image2, null);
                wbitmap3.Invalidate();
                int width = wbitmap2.PixelWidth;
                int height = wbitmap2.PixelHeight;
                wbfinal = new WriteableBitmap(width, height);

                // Marks whether setBright ran for this pixel; reset per pixel so setSaturation
                // takes the brightened channels from the fields only when they were just
                // brightened.
                int iBrightApplied = -1;

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {

                        int pixelNum1 = i * width + j;
                        int color_tmp = wbitmap2.Pixels[pixelNum1];
                        int b = color_tmp & 0xFF;
                        color_tmp >>= 8;
                        int g = color_tmp & 0xFF;
                        color_tmp >>= 8;
                        int r = color_tmp & 0xFF;
                        color_tmp >>= 8;
                        // A reads negative for alpha of 128 and above, but shifting it back by 24
                        // below restores the same top byte: alpha 255 reads as -1, and -1 << 24
                        // gives 0xFF000000, so alpha passes through unchanged.
                        int A = color_tmp;

                        iBrightApplied = -1;

                        // The tests read the sliders, which the handlers keep equal to the fields.
                        if (SliderRGB.Value > 0 && SliderBright.Value != 0)
                        {
                             setBright(r,g,b);
                             iBrightApplied = 0;
                        }
                        if (iBrightApplied == 0)
                        {
                          // The fields are copied into the parameters when passed, so
                          // setSaturation overwriting the fields first does not disturb its
                          // inputs.
                          setSaturation(_iSaturationR, _iSaturationG, _iSaturationB);
                        }
                        else
                        {
                          setSaturation(r,g,b);
                        }                   
                        // Reached only with saturation at 0 or below, so each pixel is brightened
                        // at most once.
                        if (SliderBright.Value != 0 && SliderRGB.Value <= 0)
                        {
                            setBright(_iSaturationR, _iSaturationG, _iSaturationB);
                        }

                        int newColor = _iSaturationB | (_iSaturationG << 8) | (_iSaturationR << 16) | (A << 24);
                        wbfinal.Pixels[pixelNum1] = newColor;

                    }

                }
                wbfinal.Invalidate();

            }
        }
        /// <summary>
        /// Turns the pixel into lightness and saturation on a 0..255 scale, optionally turns its
        /// hue, then scales each channel's distance from the lightness, leaving the result in the
        /// shared fields.
        /// </summary>
        private void setSaturation(int R, int G, int B)
        {
            // After this the fields hold maximum, middle and minimum in R, G, B order; the
            // original channels stay in the parameters for the hue tests.
            ComputeRGBValue(R, G, B);
            
            int	iGapValue = _iSaturationR-_iSaturationB;
            // A gap of 0 means all three channels are equal; the sorted fields then already equal
            // the input, so a grey pixel leaves unchanged by hue and saturation.
            if (iGapValue <= 0){
                return;
            }
            int	iMinMaxSum = _iSaturationR + _iSaturationB;
            double fMiddleValue = 0;
            double fLightness = 0;
            int	iHue = 0;
            // Integer halving of the sum: 251 gives 125.
            fMiddleValue = iMinMaxSum >>1;
            // Below mid lightness saturation is gap over sum, above it gap over 510 minus sum,
            // both scaled to 255: for (200, 100, 50) the gap is 150 and the sum 250, lightness is
            // 125 and fLightness 150 * 255 / 250 = 153. Pure red (255, 0, 0) gives lightness 127
            // and 255.
            if (fMiddleValue < 128)
            {
                fLightness = iGapValue*255.0 / iMinMaxSum;
            }
            else
            {
                fLightness = iGapValue * 255.0/(510- iMinMaxSum);
            }

            // Any non-zero offset takes this branch, even one that rounds to 0 degrees, and then
            // the middle channel is rebuilt from the hue instead of kept.
            if (_iHueValue != 0)
            {
                // Hue in degrees from whichever original channel is the maximum, with integer
                // division; for (200, 100, 50) red is the maximum and (100 - 50) * 60 / 150 = 20.
                // If two channels tie for maximum, the first matching test wins.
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

                // The hue before the offset lies in -60..300 and the offset in -255..255, so one
                // wrap brings any sum into 0..360. Exactly 360 is kept; it lands in sector 6 with
                // remainder 0 and is handled like 0.
                iHue = iHue + Convert.ToInt32(_iHueValue);
                if (iHue < 0)
                {
                    iHue += 360;
                }
                else if (iHue > 360)
                {
                    iHue -= 360;
                }

                // The sector decides which channel becomes maximum, middle and minimum; the
                // remainder, mirrored in odd sectors, is 0 when the middle channel should sit at
                // the minimum and 60 when at the maximum, then scaled with rounding: 45 gives (45
                // * 255 + 30) / 60 = 191.
                int	iSector = iHue / 60;
                int	from_Lowbytes = iHue % 60;
                if ((iSector & 0x0001) > 0)
                {
                    from_Lowbytes = 60 - from_Lowbytes;
                }
                from_Lowbytes = (from_Lowbytes * 255 + 30) / 60;

                // Pulls the scaled position toward 128 as saturation falls. With an offset of 25
                // on the example pixel the hue is 45, the position 191, and this gives 191 - 63 *
                // 102 / 255, rounded to 166.
                _iSaturationG =Convert.ToInt32( from_Lowbytes - (from_Lowbytes - 0x80) * (255.0 - fLightness) / 255.0);
                // Lightness away from 128 then moves the middle channel toward 255 or 0; lightness
                // 125 takes 4 off 166, so green ends at 162 and sector 0 yields (200, 162, 50).
                double iLightOffset = fMiddleValue - 128.0;
                if (iLightOffset > 0)
                {
                    // The + 0x40 adds half of the divisor before dividing, for rounding; above mid
                    // lightness the channel gains offset / 128 of its headroom to 255.
                    _iSaturationG += Convert.ToInt32(((255 - _iSaturationG) * iLightOffset + 0x40) / 0x80);
                }
                else if (iLightOffset < 0)
                {
                    _iSaturationG += Convert.ToInt32(_iSaturationG * iLightOffset / 128);
                }

                CheckGValue();

                // The fields hold (max, mid, min) as R, G, B; sector 1 gives (mid, max, min), 2
                // (min, max, mid), 3 (min, mid, max), 4 (mid, min, max), 5 (max, min, mid), and 0
                // or 6 keep (max, mid, min).
                switch (iSector)
                {
                    case 1:
                        int iTempSaturationValue = _iSaturationR;
                        _iSaturationR = _iSaturationG;
                        _iSaturationG = iTempSaturationValue;
                        break;
                    case 2:
                        iTempSaturationValue = _iSaturationR;
                        _iSaturationR = _iSaturationB;
                        _iSaturationB = iTempSaturationValue;
                        iTempSaturationValue = _iSaturationG;
                        _iSaturationG = _iSaturationB;
                        _iSaturationB = iTempSaturationValue;
                        break;
                    case 3:
                        iTempSaturationValue = _iSaturationR;
                        _iSaturationR = _iSaturationB;
                        _iSaturationB = iTempSaturationValue;
                        break;
                    case 4:
                        iTempSaturationValue = _iSaturationR;
                        _iSaturationR = _iSaturationG;
                        _iSaturationG = iTempSaturationValue;
                        // This second swap reads G after the first swap has put the maximum there,
                        // which sends the maximum to blue.
                        iTempSaturationValue = _iSaturationG;
                        _iSaturationG = _iSaturationB;
                        _iSaturationB = iTempSaturationValue;
                        break;
                    case 5:
                        iTempSaturationValue = _iSaturationG;
                        _iSaturationG = _iSaturationB;
                        _iSaturationB = iTempSaturationValue;
                        break;
                    default:
                        break;
                }

            }
            else
            {
                // Without a hue offset the channels return to their original places; lightness and
                // saturation still come from the sorted values.
                _iSaturationR = R;
                _iSaturationG = G;
                _iSaturationB = B;
            }

            // For (200, 100, 50) with setting 100 and no hue offset: 100 + 153 is below 255, so
            // the divisor is 155 and the factor 65025 / 155 - 255 = 164.5; the lines below then
            // give (248, 84, 2).
            double iGapValue2 = _iSaturationValue;
            if (iGapValue2 > 0)
            {
                iGapValue2 = iGapValue2 + fLightness>= 255.0 ? fLightness: 255.0 - iGapValue2;
                // A positive setting s becomes a factor of 65025 / (255 - s) - 255, about 0.05 at
                // s = 0.05 and rising with s. From s = 255 - fLightness on it is 65025 / fLightness
                // - 255, which takes the pixel to full saturation. A negative setting is used as
                // it is.
                iGapValue2 = 65025.0 / iGapValue2 - 255.0;
            }


            // Each channel, hue-shifted or not, moves away from or toward the lightness by
            // factor / 255 of its distance. At -255 every channel lands exactly on fMiddleValue,
            // so the pixel turns grey.
            _iSaturationR += Convert.ToInt32((_iSaturationR - fMiddleValue) * iGapValue2 / 255);
            _iSaturationG += Convert.ToInt32((_iSaturationG - fMiddleValue) * iGapValue2 / 255);
            _iSaturationB += Convert.ToInt32((_iSaturationB - fMiddleValue) * iGapValue2 / 255);
            // A factor above 255 can move a channel far past either end, so the clamps keep each
            // within one byte.
            CheckRValue();
            CheckGValue();
            CheckBValue();
        }
        /// <summary>
        /// Loads the channels into the shared fields and moves each toward white or black. A
        /// positive setting closes that share of the gap to 255, a negative one removes that share
        /// of the channel: with 51 a channel of 100 becomes 100 + 155 * 0.2 = 131, with -51 it
        /// becomes 80. At 255 all reach 255, at -255 all reach 0.
        /// </summary>
        private void setBright(int R, int G, int B)
        {
            _iSaturationR = R;
            _iSaturationG = G;
            _iSaturationB = B;

            if (_iBrightnessValue > 0)
            {
                _iSaturationR = Convert.ToInt32(_iSaturationR + ((255 - _iSaturationR) * _iBrightnessValue / 255.0));
                _iSaturationG = Convert.ToInt32(_iSaturationG + ((255 - _iSaturationG) * _iBrightnessValue / 255.0));
                _iSaturationB = Convert.ToInt32(_iSaturationB + ((255 - _iSaturationB) * _iBrightnessValue / 255.0));
            }
            else if (_iBrightnessValue < 0)
            {
                _iSaturationR = Convert.ToInt32(_iSaturationR + (_iSaturationR * _iBrightnessValue / 255.0));
                _iSaturationG = Convert.ToInt32(_iSaturationG + (_iSaturationG * _iBrightnessValue / 255.0));
                _iSaturationB = Convert.ToInt32(_iSaturationB + (_iSaturationB * _iBrightnessValue / 255.0));

            }
            CheckRValue();
            CheckGValue();
            CheckBValue();
        }

        /// <summary>
        /// Clamps red to 0..255 so packing by shifts cannot spill into the next byte.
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
        /// Same clamp for green; setSaturation also calls it mid-way, before the sector swap moves
        /// green elsewhere.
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
        /// Same clamp for blue.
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
        /// <summary>
        /// Sorts the channels into the fields, largest in R, smallest in B, by three
        /// compare-and-swaps: (100, 200, 50) becomes (200, 100, 50). The first two swaps settle the
        /// maximum and the third orders the other two.
        /// </summary>
        private void ComputeRGBValue(int R, int G, int B)
        {
            _iSaturationR = R;
            _iSaturationG = G;
            _iSaturationB = B;

            if (_iSaturationR < _iSaturationG)
            {
                int iTempValue = _iSaturationR;
                _iSaturationR = _iSaturationG;
                _iSaturationG = iTempValue;
            }

            if (_iSaturationR < _iSaturationB)
            {
                int iTempValue = _iSaturationR;
                _iSaturationR = _iSaturationB;
                _iSaturationB = iTempValue;
            }

            if (_iSaturationG < _iSaturationB)
            {
                int iTempValue = _iSaturationB;
                _iSaturationB = _iSaturationG;
                _iSaturationG = iTempValue;
            }
        }

        /// <summary>
        /// Resets saturation in field, slider and text, then re-renders; hue and brightness stay as
        /// set.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            _iSaturationValue = 0;
            SliderRGB.Value = _iSaturationValue;
            SaturationText.Text = _iSaturationValue.ToString();

            mergerSaturationBitmap();
            merger_FinalBitmap();
        }
        /// <summary>
        /// Resets the hue offset the same way.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            _iHueValue = 0;
            SliderHue.Value = _iHueValue;
            HueText.Text = _iHueValue.ToString();

            mergerSaturationBitmap();
            merger_FinalBitmap();
        }

        /// <summary>
        /// Renders the current composite through a blur of radius 6 into _wbitmapBlur of the same
        /// size, so setBlurPixel can copy by matching index. It reads _wbitmapFinal, so a merge
        /// must have run first.
        /// </summary>
        private void getBlurBitmap(int iLeft, int iTop, int Width, int Height)
        {
            _wbitmapBlur = new WriteableBitmap(_wbitmapFinal.PixelWidth, _wbitmapFinal.PixelHeight);
            Image image = new Image();
            image.Source = _wbitmapFinal;

            BlurEffect blurEffect1 = new BlurEffect();
            blurEffect1.Radius = 6.00;
            image.Effect = blurEffect1;

            TranslateTransform tft2 = new TranslateTransform();
            tft2.X = -iLeft;
            tft2.Y = -iTop;

            _wbitmapBlur.Render(image, null);
            _wbitmapBlur.Invalidate();

        }

        /// <summary>
        /// Holds in position one flat pixel index into the composite.
        /// </summary>
        class blurPosition
        {
            public int w;
            public int h;
            public int position;
        }
        /// <summary>
        /// Replaces each listed composite pixel with the blurred one at the same index;
        /// getBlurBitmap must have run on this composite, and each index must fall inside its pixel
        /// array.
        /// </summary>
        private void setBlurPixel(int iLeft, int iTop)
        {
            int length = blurPositionList.Count;
            for (int k = 0; k < length; k++)
            {
                int position = blurPositionList[k].position;
                _wbitmapFinal.Pixels[position] = _wbitmapBlur.Pixels[position];
            }

            _wbitmapFinal.Invalidate();
        }

        /// <summary>
        /// Resets brightness the same way as the saturation reset.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            _iBrightnessValue = 0;
            SliderBright.Value = _iBrightnessValue;
            BrightnessText.Text = _iBrightnessValue.ToString();

            mergerSaturationBitmap();
            merger_FinalBitmap();
        }

        /// <summary>
        /// From 0 one step gives a factor near 0.05, which moves a channel by at most 0.05 and so
        /// rounds away; visible change needs repeated steps.
        /// </summary>
        private void PlusSaturation_Click(object sender, RoutedEventArgs e)
        {
            _iSaturationValue += 0.05;
            if (_iSaturationValue > 255)
            {
                _iSaturationValue = 255;
            }
            SliderRGB.Value = _iSaturationValue;
            SaturationText.Text = _iSaturationValue.ToString();

            mergerSaturationBitmap();
            merger_FinalBitmap();
        }
        
        /// <summary>
        /// A negative setting is the factor itself, so -0.05 also moves a channel by at most 0.05
        /// and rounds away on its own.
        /// </summary>
        private void MinusSaturation_Click(object sender, RoutedEventArgs e)
        {
            _iSaturationValue -= 0.05;
            if (_iSaturationValue < -255)
            {
                _iSaturationValue = -255;
            }
            SliderRGB.Value = _iSaturationValue;
            SaturationText.Text = _iSaturationValue.ToString();

            mergerSaturationBitmap();
            merger_FinalBitmap();
        }

        /// <summary>
        /// Steps the slider value by 0.0001, that is 0.0255 degrees; setSaturation rounds the
        /// offset to whole degrees, so from 0 it takes 20 clicks (0.51) before the hue turns by 1.
        /// </summary>
        private void PlusHue_Click(object sender, RoutedEventArgs e)
        {
            _iHueValue = ((_iHueValue / 255) + 0.0001) * 255;
            if (_iHueValue > 255)
            {
                _iHueValue = 255;
            }
            SliderHue.Value = _iHueValue/255.0;
            HueText.Text = _iHueValue.ToString();

            mergerSaturationBitmap();
            merger_FinalBitmap();
        }

        /// <summary>
        /// Mirror of PlusHue, clamped at -255 degrees.
        /// </summary>
        private void MinusHue_Click(object sender, RoutedEventArgs e)
        {
            _iHueValue = ((_iHueValue / 255) - 0.0001) * 255;
            if (_iHueValue < -255)
            {
                _iHueValue = -255;
            }
            SliderHue.Value = _iHueValue/255.0;
            HueText.Text = _iHueValue.ToString();

            mergerSaturationBitmap();
            merger_FinalBitmap();
        }

        /// <summary>
        /// A step of 0.05 moves a channel by at most 0.05 of a unit, which rounds away from 0.
        /// </summary>
        private void PlusBrightness_Click(object sender, RoutedEventArgs e)
        {
            _iBrightnessValue += 0.05;
            if (_iBrightnessValue > 255)
            {
                _iBrightnessValue = 255;
            }
            SliderBright.Value = _iBrightnessValue;
            BrightnessText.Text = _iBrightnessValue.ToString();

            mergerSaturationBitmap();
            merger_FinalBitmap();
        }

        /// <summary>
        /// Mirror of PlusBrightness, clamped at -255.
        /// </summary>
        private void MinusBrightness_Click(object sender, RoutedEventArgs e)
        {
            _iBrightnessValue -= 0.05;
            if (_iBrightnessValue < -255)
            {
                _iBrightnessValue = -255;
            }
            SliderBright.Value = _iBrightnessValue;
            BrightnessText.Text = _iBrightnessValue.ToString();

            mergerSaturationBitmap();
            merger_FinalBitmap();
        }

        /// <summary>
        /// Source pixels per displayed unit in each direction: an 800-pixel-wide photo shown 400
        /// wide gives 2. A zero displayed size gives infinity or NaN from double division, not an
        /// exception.
        /// </summary>
        private void getRatio()
        {
            RightWidthRatio = RightImageSourceWidth / _iRightImageGridWidth;
            RightHeightRatio = RightImageSourceHeight / _iRightImageGridHeight;
        }

        /// <summary>
        /// Runs the first render once the photo has a layout size; later size changes are ignored,
        /// so the ratios keep their first values.
        /// </summary>
        private void ShowPhoto_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_FirstLoad)
            {
                _iRightImageGridWidth = e.NewSize.Width;
                _iRightImageGridHeight = e.NewSize.Height;

                getRatio();

                mergerSaturationBitmap();
                merger_FinalBitmap();

                _FirstLoad = false;
            }
        }

        /// <summary>
        /// Builds a new composite: the photo first, then wbfinal stretched to _iWidth by _iHeight
        /// and moved by (_iLeft, _iTop), so a 50 by 80 rectangle at (30, 40) covers photo columns
        /// 30..79 and rows 40..119. It draws whatever wbfinal the last mergerSaturationBitmap left,
        /// which is why every handler calls that first.
        /// </summary>
        private void merger_FinalBitmap()
        {
            int width = _wbitmapface.PixelWidth;
            int height = _wbitmapface.PixelHeight;
            Image image1 = new Image();
            image1.Source = _wbitmapface;
            _wbitmapFinal = new WriteableBitmap(width, height);
            _wbitmapFinal.Render(image1, null);
            _wbitmapFinal.Invalidate();
            Image image2 = new Image();
            image2.Stretch = Stretch.Fill;
            image2.Source = wbfinal;
            image2.Width = _iWidth;
            image2.Height = _iHeight;

            TranslateTransform tft2 = new TranslateTransform();
            tft2.X = _iLeft;
            tft2.Y = _iTop;
            _wbitmapFinal.Render(image2, tft2);
            _wbitmapFinal.Invalidate();
            
            ShowPhoto.Source = _wbitmapFinal;
        }

        //获取透明部分坐标。
        private void getBitmapAlphaValue()
        {
            
            // Renders the cut-out stretched to the rectangle size and records each fully
            // transparent pixel; indices refer to that rendered size, not the cut-out's own, and
            // come out ascending because rows are scanned top to bottom. Clearing first keeps a
            // second call from doubling the list.
            PixelAlphaValueList.Clear();
            int width = _iWidth;
            int height = _iHeight;
            WriteableBitmap bitmaptemp = new WriteableBitmap(width, height);
            Image image1 = new Image();
            image1.Source = wbitmap2;
            image1.Stretch = Stretch.Fill;
            image1.Width = _iWidth;
            image1.Height = _iHeight;
            bitmaptemp.Render(image1, null);
            bitmaptemp.Invalidate();
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    //得到Bitmap各个点的像素值
                    int pixelNum = i * width + j;
                    int A = bitmaptemp.Pixels[pixelNum];
                    // The arithmetic shifts leave alpha of 128 and above negative, so A is 0 only
                    // for a fully transparent pixel.
                    A >>= 8;
                    A >>= 8;
                    A >>= 8;

                    if (A == 0)
                    {
                        PixelAlphaValueList.Add(pixelNum);
                    }
                }
            }
        }

        /// <summary>
        /// Copies bitmaptemp with alpha forced to 255, except pixels named in PixelAlphaValueList,
        /// which stay 0 in the new bitmap. Cursor k walks the ascending list alongside the
        /// row-major scan, so indices line up only when bitmaptemp is _iWidth wide. The list needs
        /// at least one entry, since the first pixel already reads entry 0.
        /// </summary>
        private WriteableBitmap getBrightnessFinalBitmap(WriteableBitmap bitmaptemp)
        {

            int count = PixelAlphaValueList.Count;
            int width = bitmaptemp.PixelWidth;
            int height = bitmaptemp.PixelHeight;
            WriteableBitmap newbitmaptemp = new WriteableBitmap(width, height);
            int k = 0;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    //得到Bitmap各个点的像素值
                    int pixelNum = i * width + j;
                    int color_tmp = bitmaptemp.Pixels[pixelNum];
                    int B = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int G = color_tmp & 0xFF;
                    color_tmp >>= 8;
                    int R = color_tmp & 0xFF;
                    color_tmp >>= 8;

                    // With list (3, 7), pixels 3 and 7 are left empty while k moves from 0 to 1
                    // and then stays at 1.
                    if (pixelNum == PixelAlphaValueList[k])
                    {
                        k++;
                        if (k > (count - 1))
                        {
                            k = count - 1;
                        }
                    }
                    else
                    {
                        int newColor = B | (G << 8) | (R << 16) | (0xFF << 24);
                        newbitmaptemp.Pixels[pixelNum] = newColor;
                    }

                }
            }
            newbitmaptemp.Invalidate();
            return newbitmaptemp;
        }
    }
}
