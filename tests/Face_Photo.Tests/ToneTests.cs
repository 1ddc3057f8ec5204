/*
 * Drives a prepared face through the tone sliders, the resizable frame, the colour-effect buttons
 * and Merge, and checks each result as ARGB arrays read from the page's bitmaps and private fields
 * through Session. Each test opens its own session and calls PrepareFace first, so every check
 * starts from the same cut-out. A slider value is set directly and then a MouseUp is raised on
 * that slider to apply it. One private method is called by reflection to test how it handles a
 * template with no hole.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Xunit;

namespace Face_Photo.Tests
{
    /// <summary>
    /// Face tone, the frame, colour effects and Merge, and the rules they rest on.
    /// </summary>
    public class ToneTests
    {
        /// <summary>
        /// Reads the centre pixel of the face shown in ClipImage2; index 0 is alpha and 1 to 3 are
        /// the colour channels, as the checks below use them.
        /// </summary>
        private static int[] FaceCentre(MainPage page)
        {
            WriteableBitmap face = (WriteableBitmap)page.ClipImage2.Source;
            return Session.Argb(face, face.PixelWidth / 2, face.PixelHeight / 2);
        }

        [Fact]
        public void SlidersChangeTheFaceAndDefaultResetsThem()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                MainPage page = session.Page;
                int[] plain = FaceCentre(page);

                page.BrightnessSlider.Value = 30;
                SilverlightHost.MouseUp(page.BrightnessSlider, new Point(0, 0));
                int[] bright = FaceCentre(page);
                // Brightness 30 adds 30 to every channel: red is clamped at 255, while green is
                // expected unclamped, so the prepared face's green must be at most 225.
                Assert.Equal(Math.Min(255, plain[1] + 30), bright[1]);
                Assert.Equal(plain[2] + 30, bright[2]);

                page.ContrastSlider.Value = 255;
                SilverlightHost.MouseUp(page.ContrastSlider, new Point(0, 0));
                // Contrast at its maximum drives every channel of the centre pixel, alpha
                // included, to 255.
                Assert.Equal(new int[] { 255, 255, 255, 255 }, FaceCentre(page));

                // Tone effects do not stack: gamma works on the raw cut-out again.
                page.GammaSlider.Value = 2.0;
                SilverlightHost.MouseUp(page.GammaSlider, new Point(0, 0));
                // The expectation is built from plain, not bright, so any earlier slider would
                // break it if it stayed applied; e.g. blue 64 gives 255 * sqrt(64 / 255) ≈ 127.8,
                // rounded to 128.
                Assert.Equal((int)Math.Round(255 * Math.Sqrt(plain[3] / 255.0)), FaceCentre(page)[3]);

                page.SaturationSlider.Value = -255;
                SilverlightHost.MouseUp(page.SaturationSlider, new Point(0, 0));
                int[] grey = FaceCentre(page);
                // Saturation -255 removes all colour, leaving equal red, green and blue.
                Assert.Equal(grey[1], grey[2]);
                Assert.Equal(grey[2], grey[3]);

                page.RotatePhotoSlider.Value = 180;
                SilverlightHost.MouseUp(page.RotatePhotoSlider, new Point(0, 0));
                WriteableBitmap turned = (WriteableBitmap)page.ClipImage2.Source;
                // A 180-degree turn maps the centre onto itself, so the centre pixel must stay
                // fully opaque.
                Assert.Equal(255, Session.Argb(turned, turned.PixelWidth / 2, turned.PixelHeight / 2)[0]);

                SilverlightHost.Click(page.btnDefault);
                // Default shows the very same unedited cut-out object again, not a copy, and
                // resets the sliders.
                Assert.Same(session.Get<WriteableBitmap>("_wbClipBitmapNew"), page.ClipImage2.Source);
                Assert.Equal(0, page.SaturationSlider.Value);
                Assert.Equal(plain, FaceCentre(page));

                // A 40-degree hue turn keeps the red face in the red-to-yellow sector, saturation
                // -255 greys the turned colour, and a small positive saturation changes it hardly.
                page.HueSlider.Value = 40;
                SilverlightHost.MouseUp(page.HueSlider, new Point(0, 0));
                int[] hued = FaceCentre(page);
                // Red above green above blue places the hue in the red-to-yellow sector.
                Assert.True(hued[1] > hued[2] && hued[2] > hued[3]);
                page.SaturationSlider.Value = -255;
                SilverlightHost.MouseUp(page.SaturationSlider, new Point(0, 0));
                grey = FaceCentre(page);
                Assert.Equal(grey[1], grey[2]);
                Assert.Equal(grey[2], grey[3]);
                page.SaturationSlider.Value = 0.05;
                SilverlightHost.MouseUp(page.SaturationSlider, new Point(0, 0));
                int[] step = FaceCentre(page);
                for (int channel = 1; channel < 4; channel++)
                {
                    // Comparing with hued rather than grey shows the new saturation replaces the
                    // -255 one while the hue turn stays; the ±1 range allows for rounding.
                    Assert.InRange(step[channel], hued[channel] - 1, hued[channel] + 1);
                }
                SilverlightHost.Click(page.btnDefault);

                // One EffectBitmap works on whichever bitmap it is given.
                EffectBitmap effects = new EffectBitmap();
                // A first call on the cut-out comes before the call on another bitmap, so any
                // state left over from that call would show in the second result.
                effects.getBrightnessEffect(session.Get<WriteableBitmap>("_wbClipBitmapNew"), 0);
                WriteableBitmap other = new WriteableBitmap(4, 4);
                for (int i = 0; i < other.Pixels.Length; i++)
                {
                    // The hex literal is above int.MaxValue, so the cast to a signed pixel needs
                    // unchecked.
                    other.Pixels[i] = unchecked((int)0xFF336699);
                }
                // Brightness 0 must hand back pixels equal to the input's.
                Assert.Equal(other.Pixels, effects.getBrightnessEffect(other, 0).Pixels);

                // Default enables the +/- buttons, which step the value by 0.05.
                SilverlightHost.Click(page.btnMinus_Satur);
                // Compared to three decimal places because 0.05 steps are not exact in double.
                Assert.Equal(-0.05, page.SaturationSlider.Value, 3);
                SilverlightHost.Click(page.btnPlus_Hue);
                Assert.Equal(0.05, page.HueSlider.Value, 3);
                // The two small steps together are enough to move the face away from its unedited
                // colour.
                Assert.NotEqual(plain, FaceCentre(page));
            }
        }

        [Fact]
        public void DraggingTheFrameResizesAndMovesTheFace()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                MainPage page = session.Page;
                // The private frame around the face, read from the page.
                Circle frame = session.Get<Circle>("ClipRectangle");
                double width = frame.LayoutRoot.Width;
                double height = frame.LayoutRoot.Height;
                // The rotate handle does not resize the frame.
                SilverlightHost.MouseDown(frame.RotateEllipse, new Point(5, 5));
                SilverlightHost.MouseMove(frame.RotateEllipse, new Point(30, 40));
                SilverlightHost.MouseUp(frame.RotateEllipse, new Point(30, 40));
                Assert.Equal(width, frame.LayoutRoot.Width);
                Assert.Equal(height, frame.LayoutRoot.Height);
                SilverlightHost.MouseDown(frame.RightBottom, new Point(5, 5));
                SilverlightHost.MouseMove(frame.RightBottom, new Point(15, 25));
                SilverlightHost.RunFor(TimeSpan.FromMilliseconds(50));
                // The handle has followed the corner, so the same mouse point is now (5, 5) on it.
                SilverlightHost.MouseMove(frame.RightBottom, new Point(5, 5));
                SilverlightHost.MouseUp(frame.RightBottom, new Point(5, 5));
                // Dragging the lower-right handle by (10, 20) grows the frame by exactly that
                // much.
                Assert.Equal(width + 10, frame.LayoutRoot.Width);
                Assert.Equal(height + 20, frame.LayoutRoot.Height);
                // The face image stays 20 narrower than the frame.
                Assert.Equal(frame.LayoutRoot.Width - 20, page.ClipImage2.Width);
                Assert.Equal(width + 10, frame.Outline.Width);
                // The outline keeps the frame's width but is 50 lower than it: (height + 20) - 50
                // = height - 30.
                Assert.Equal(height - 30, frame.Outline.Height);

                SilverlightHost.MouseDown(frame.LeftTop, new Point(5, 5));
                SilverlightHost.MouseMove(frame.LeftTop, new Point(500, 500));
                SilverlightHost.MouseUp(frame.LeftTop, new Point(500, 500));
                // Dragging the upper-left handle far past the opposite corner stops at the
                // smallest frame, 50 by 100.
                Assert.Equal(50, frame.LayoutRoot.Width);
                Assert.Equal(100, frame.LayoutRoot.Height);
                SilverlightHost.RunFor(TimeSpan.FromMilliseconds(50));
                // After the short wait the outline follows again, 100 - 50 = 50 high.
                Assert.Equal(50, frame.Outline.Height);

                double left = (double)frame.GetValue(Canvas.LeftProperty);
                SilverlightHost.MouseDown(frame.ClipImage, new Point(5, 5));
                SilverlightHost.MouseMove(frame.ClipImage, new Point(12, 5));
                // Dragging the face 7 px moves the frame by 7 px; ClipImage2 sits 10 px to the
                // right of the frame's left edge.
                Assert.Equal(left + 7, (double)frame.GetValue(Canvas.LeftProperty));
                Assert.Equal(left + 17, (double)page.ClipImage2.GetValue(Canvas.LeftProperty));
            }
        }

        [Fact]
        public void ColourEffectsTintTheMergedPictureAndLockTheFaceSliders()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                MainPage page = session.Page;
                SilverlightHost.Click(page.btnGrayEffect);
                // The grey effect is read from the merged picture in PhotoImage2, not from the
                // face.
                int[] grey = Session.Argb((WriteableBitmap)page.PhotoImage2.Source, 10, 10);
                Assert.Equal(grey[1], grey[2]);
                Assert.Equal(grey[2], grey[3]);
                Assert.False(page.BrightnessSlider.IsEnabled);
                // While a colour effect is on, the face sliders are disabled and the separate face
                // image is hidden.
                Assert.Equal(Visibility.Collapsed, page.ClipImage2.Visibility);

                // Each colour moves its own channel of the merged picture toward 255 by
                // EffectSlider.Value (100) / 255 of the gap and keeps the others.
                Button[] buttons = new Button[] { page.btnRedEffect, page.btnGreenEffect, page.btnBlueEffect };
                for (int channel = 1; channel < 4; channel++)
                {
                    SilverlightHost.Click(buttons[channel - 1]);
                    int[] expected = Session.Argb(session.Get<WriteableBitmap>("_wbitmapFinal"), 10, 10);
                    // The expectation starts from the untinted merged picture; e.g. a channel at
                    // 100 becomes 100 + 155 * 100 / 255 ≈ 160.8, which rounds to 161.
                    expected[channel] = Convert.ToInt32(expected[channel] + (255 - expected[channel]) * 100 / 255.0);
                    Assert.Equal(expected, Session.Argb((WriteableBitmap)page.PhotoImage2.Source, 10, 10));
                }
                // The stored effect index after the blue button is 4.
                Assert.Equal(4, session.Get<int>("_iPhotoEffectIndex"));
            }
        }

        [Fact]
        public void MergeDrawsTheMovedFaceAndMarksTheCompositionFinal()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                // Without a colour effect, moving the face 20 px right leaves the merged picture
                // as it was; Merge draws the face at its new place.
                Circle frame = session.Get<Circle>("ClipRectangle");
                SilverlightHost.MouseDown(frame.ClipImage, new Point(5, 5));
                SilverlightHost.MouseMove(frame.ClipImage, new Point(25, 5));
                SilverlightHost.MouseUp(frame.ClipImage, new Point(25, 5));
                // Before Merge, (30, 44) still reads as face by red above 150 and (93, 44) does
                // not, so moving the frame alone leaves the merged picture unchanged.
                Assert.True(Session.Argb(session.Get<WriteableBitmap>("_wbitmapFinal"), 30, 44)[1] > 150);
                Assert.True(Session.Argb(session.Get<WriteableBitmap>("_wbitmapFinal"), 93, 44)[1] < 150);
                Assert.False(session.Get<bool>("_bIsMergerFinal"));
                SilverlightHost.Click(session.Page.Merger);
                Assert.True(session.Get<bool>("_bIsMergerFinal"));
                // After Merge the face's old place at (30, 44) is fully transparent.
                Assert.Equal(0, Session.Argb(session.Get<WriteableBitmap>("_wbitmapFinal"), 30, 44)[0]);
                int[] merged = Session.Argb(session.Get<WriteableBitmap>("_wbitmapFinal"), 93, 44);
                // At (93, 44) the merged picture is now opaque, high in red and low in blue.
                Assert.True(merged[0] == 255 && merged[1] > 150 && merged[3] < 100);
            }
        }

        [Fact]
        public void TemplateWithoutHoleStopsTheFacePosition()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                WriteableBitmap solid = new WriteableBitmap(96, 96);
                for (int i = 0; i < solid.Pixels.Length; i++)
                {
                    solid.Pixels[i] = unchecked((int)0xFF808080);
                }
                ScanBitmapFace scan = new ScanBitmapFace(solid);
                // Every pixel of the template has the same value, so the scan finds no face area
                // and reports a zero width.
                Assert.Equal(0, scan.getFaceRect().Width);
                session.Set("scanface", scan);
                // These private fields set up a rescan with the empty template; the clip bitmap is
                // cleared first so any bitmap built afterwards would show.
                session.Set("_bIsReScanRect", true);
                session.Set("_bIsDownBigFace", true);
                session.Set("_wbClipRectBitmap", null);
                // setFacePosition is private, so it is found and invoked by reflection.
                typeof(MainPage).GetMethod("setFacePosition", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(session.Page, null);
                // With a zero-width face area the method stops without building a clip bitmap.
                Assert.Null(session.Get<WriteableBitmap>("_wbClipRectBitmap"));
            }
        }
    }
}
