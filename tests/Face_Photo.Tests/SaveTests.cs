/*
 * Tests for the save path from a confirmed face outline. Session.PrepareFace reaches step 3 and
 * confirms an outline. Save opens FunctionSetWindow, and its OK writes an animated GIF to the path
 * queued with NameNextFile, which SkiaSharp's SKCodec then decodes and inspects. checkBox2 adds an
 * upload to the server's gallery folder for the logged-in user, and checkBox1 allows a custom
 * size. The Adjust window changes the composite with sliders and buttons before it leads to the
 * same save.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using SkiaSharp;
using Xunit;

namespace Face_Photo.Tests
{
    /// <summary>
    /// The Adjust window, saving the animated GIF and uploading it.
    /// </summary>
    public class SaveTests
    {
        /// <summary>
        /// Data.txt content for a logged-in start, paired with the login state True in
        /// Session.Start.
        /// </summary>
        private const string LoggedIn = "UserName:alice;Password:secret;";

        /// <summary>
        /// Waits for the full preview cache, clicks Save and answers the output settings.
        /// </summary>
        private static FunctionSetWindow OpenSettings(Session session)
        {
            // The previous-step button appears once the preview cache is full, so Save is pressed
            // only with every frame ready.
            session.Until(delegate { return session.Page.BtnPrevStep.Visibility == Visibility.Visible; });
            SilverlightHost.Click(session.Page.Savebtn);
            return Assert.Single(Session.Windows<FunctionSetWindow>());
        }

        private static SKBitmap Frame(SKCodec codec, int index)
        {
            // Unpremultiplied BGRA gives straight colour values from GetPixel, so the colour
            // checks do not depend on alpha.
            SKBitmap bitmap = new SKBitmap(new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
            // SKCodecOptions(index) picks the frame to decode. Frame 0 needs no earlier frame.
            codec.GetPixels(bitmap.Info, bitmap.GetPixels(), new SKCodecOptions(index));
            return bitmap;
        }

        /// <summary>
        /// Without a login, the output keeps the template's 96 by 96 size and carries the
        /// watermark. The watermark shows as the 0xEEEEEE corner pixel at (95, 95), which the
        /// logged-in test checks is absent.
        /// </summary>
        [Fact]
        public void SaveWritesAnAnimatedGifWithTheFaceAndTheWatermark()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                FunctionSetWindow settings = OpenSettings(session);
                Assert.Equal("96", settings.textBox2.Text);
                Assert.Equal("96", settings.textBox3.Text);
                string file = Path.Combine(session.Data, "out.gif");
                SilverlightHost.NameNextFile(file);
                SilverlightHost.Click(settings.OKButton);

                using (SKCodec codec = SKCodec.Create(file))
                {
                    Assert.Equal(SKEncodedImageFormat.Gif, codec.EncodedFormat);
                    Assert.Equal(2, codec.FrameCount);
                    Assert.Equal(96, codec.Info.Width);
                    // In SkiaSharp a repetition count of -1 means the GIF loops forever.
                    Assert.Equal(-1, codec.RepetitionCount);
                    // Frame durations are in milliseconds, so each frame lasts 100 ms.
                    Assert.Equal(100, codec.FrameInfo[1].Duration);
                    Assert.Equal(SKCodecAnimationDisposalMethod.Keep, codec.FrameInfo[1].DisposalMethod);
                    using (SKBitmap frame = Frame(codec, 0))
                    {
                        // (48, 44) lies inside the pasted face, so it must be opaque and mostly
                        // red, taken from the red disc of the test photo.
                        SKColor face = frame.GetPixel(48, 44);
                        Assert.True(face.Alpha == 255 && face.Red > 150 && face.Blue < 100);
                        Assert.Equal(new SKColor(0xEE, 0xEE, 0xEE), frame.GetPixel(95, 95));
                    }
                }
                // No upload window opens, because checkBox2 was not ticked.
                Assert.Empty(Session.Windows<UploadImageWindow>());
            }
        }

        [Fact]
        public void SaveWhileLoggedInScalesToTheCustomSizeWithoutWatermark()
        {
            using (Session session = Session.Start(3, "True", LoggedIn))
            {
                session.PrepareFace();
                FunctionSetWindow settings = OpenSettings(session);
                // checkBox1 allows a custom size. For the square 96 by 96 source, typing 48 as the
                // width sets the height to 48 as well.
                SilverlightHost.Click(settings.checkBox1);
                settings.textBox2.Text = "48";
                Assert.Equal("48", settings.textBox3.Text);
                string file = Path.Combine(session.Data, "small.gif");
                SilverlightHost.NameNextFile(file);
                SilverlightHost.Click(settings.OKButton);
                using (SKCodec codec = SKCodec.Create(file))
                {
                    Assert.Equal(48, codec.Info.Width);
                    Assert.Equal(48, codec.Info.Height);
                    using (SKBitmap frame = Frame(codec, 0))
                    {
                        // With a login there is no watermark, so the bottom-right pixel of the 48
                        // by 48 output is not 0xEEEEEE.
                        Assert.NotEqual(new SKColor(0xEE, 0xEE, 0xEE), frame.GetPixel(47, 47));
                    }
                }
            }
        }

        /// <summary>
        /// The first dialog is the settings window, cancelled here. The second time no file name is
        /// queued, so the save dialog returns none. Neither path opens an upload window or writes a
        /// file to the data folder.
        /// </summary>
        [Fact]
        public void CancelInEitherDialogWritesNothing()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                FunctionSetWindow settings = OpenSettings(session);
                SilverlightHost.Click(settings.checkBox2);
                SilverlightHost.Click(settings.CancelButton);
                settings = OpenSettings(session);
                SilverlightHost.Click(settings.checkBox2);
                SilverlightHost.Click(settings.OKButton);
                Assert.Empty(Session.Windows<FunctionSetWindow>());
                Assert.Empty(Session.Windows<UploadImageWindow>());
                // GetFiles looks only at the top level of the data folder, where a saved GIF or a
                // new users.txt would appear.
                Assert.Empty(Directory.GetFiles(session.Data));
            }
        }

        /// <summary>
        /// Saving with checkBox2 ticked opens the upload window. When it finishes, the progress bar
        /// is full, textBox1 holds the link to the user's gallery and button1 is enabled. The
        /// server keeps one .gif that is byte-for-byte the saved file. button1 opens the link and
        /// closes the window.
        /// </summary>
        [Fact]
        public void UploadSendsTheGifToTheUsersGallery()
        {
            using (Session session = Session.Start(3, "True", LoggedIn))
            {
                session.PrepareFace();
                FunctionSetWindow settings = OpenSettings(session);
                SilverlightHost.Click(settings.checkBox2);
                SilverlightHost.NameNextFile(Path.Combine(session.Data, "up.gif"));
                SilverlightHost.Click(settings.OKButton);
                UploadImageWindow upload = Assert.Single(Session.Windows<UploadImageWindow>());
                session.Until(delegate { return upload.button1.IsEnabled; });
                Assert.Equal(upload.progressBar1.Maximum, upload.progressBar1.Value);
                string url = "http://www.gallery-host.example/social-galleries/index.php/alice";
                Assert.Equal(url, upload.textBox1.Text);
                string[] stored = Directory.GetFiles(Path.Combine(session.Data, "galleries", "alice"));
                Assert.Single(stored);
                Assert.EndsWith(".gif", stored[0]);
                Assert.Equal(File.ReadAllBytes(Path.Combine(session.Data, "up.gif")), File.ReadAllBytes(stored[0]));
                SilverlightHost.Click(upload.button1);
                Assert.Equal(new string[] { url }, SilverlightHost.Navigations);
                Assert.DoesNotContain(upload, SilverlightHost.Windows);

                // When the gallery cannot store the upload, the failure is shown, not the link.
                Directory.Delete(Path.Combine(session.Data, "galleries"), true);
                File.WriteAllText(Path.Combine(session.Data, "galleries"), "");
                settings = OpenSettings(session);
                SilverlightHost.Click(settings.checkBox2);
                SilverlightHost.NameNextFile(Path.Combine(session.Data, "up2.gif"));
                SilverlightHost.Click(settings.OKButton);
                upload = Assert.Single(Session.Windows<UploadImageWindow>());
                session.Until(delegate { return SilverlightHost.Messages.Count > 0; });
                Assert.Contains("500", SilverlightHost.Messages[0]);
                Assert.False(upload.button1.IsEnabled);
                Assert.Equal(Visibility.Collapsed, upload.stackPanel1.Visibility);
            }
        }

        /// <summary>
        /// Each slider change takes effect on MouseUp; setting Value alone does not redraw. button2
        /// resets the sliders before the next check, so each change starts from the original
        /// composite. Result hands the final bitmap to the page and opens the save settings.
        /// </summary>
        [Fact]
        public void AdjustWindowChangesTheCompositeAndLeadsToTheSave()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                session.Until(delegate { return session.Page.BtnPrevStep.Visibility == Visibility.Visible; });
                SilverlightHost.Click(session.Page.btnAdjust);
                Adjust adjust = Assert.Single(Session.Windows<Adjust>());
                session.Until(delegate { return adjust.getFinalBitmap() != null; });
                // Argb returns alpha, red, green and blue of the pixel at index y * width + x, so
                // index 0 is alpha and the loops below run over 1 to 3.
                int[] before = Session.Argb(adjust.getFinalBitmap(), 48, 44);
                adjust.SliderRGB.Value = -255;
                SilverlightHost.MouseUp(adjust.SliderRGB, new Point(0, 0));
                int[] grey = Session.Argb(adjust.getFinalBitmap(), 48, 44);
                // Saturation -255 greys the pixel, so its red and green become equal.
                Assert.Equal(grey[1], grey[2]);
                Assert.NotEqual(before, grey);
                SilverlightHost.Click(adjust.button2);
                Assert.Equal(0, adjust.SliderRGB.Value);
                // One step up from zero saturation leaves the pixel about as it was.
                SilverlightHost.Click(adjust.PlusSaturation);
                int[] step = Session.Argb(adjust.getFinalBitmap(), 48, 44);
                for (int channel = 1; channel < 4; channel++)
                {
                    Assert.InRange(step[channel], before[channel] - 1, before[channel] + 1);
                }
                SilverlightHost.Click(adjust.button2);
                // A 40-degree hue turn keeps the red face in the red-to-yellow sector, and
                // saturation -255 greys the turned colour.
                adjust.SliderHue.Value = 40 / 255.0;
                SilverlightHost.MouseUp(adjust.SliderHue, new Point(0, 0));
                int[] turned = Session.Argb(adjust.getFinalBitmap(), 48, 44);
                // Red above green above blue is the red-to-yellow sector that the comment above
                // names.
                Assert.True(turned[1] > turned[2] && turned[2] > turned[3]);
                adjust.SliderRGB.Value = -255;
                SilverlightHost.MouseUp(adjust.SliderRGB, new Point(0, 0));
                grey = Session.Argb(adjust.getFinalBitmap(), 48, 44);
                Assert.Equal(grey[1], grey[2]);
                Assert.Equal(grey[2], grey[3]);
                SilverlightHost.Click(adjust.button2);
                SilverlightHost.Click(adjust.button1);
                // Brightness 51 moves each channel toward 255 by 51 / 255 of the gap.
                adjust.SliderBright.Value = 51;
                SilverlightHost.MouseUp(adjust.SliderBright, new Point(0, 0));
                int[] bright = Session.Argb(adjust.getFinalBitmap(), 48, 44);
                for (int channel = 1; channel < 4; channel++)
                {
                    // Worked example: a channel of 100 becomes 100 + 155 * 51 / 255 = 131.
                    // Convert.ToInt32 rounds to the nearest integer, and a half rounds to the even
                    // neighbour.
                    Assert.Equal(Convert.ToInt32(before[channel] + (255 - before[channel]) * 51 / 255.0), bright[channel]);
                }

                SilverlightHost.Click(adjust.Result);
                // Same rather than Equal: the page shows the very bitmap object that Adjust
                // produced.
                Assert.Same(adjust.getFinalBitmap(), session.Page.PhotoImage2.Source);
                // Result opens the settings window by itself, so OK saves the adjusted composite
                // without pressing Save again.
                FunctionSetWindow settings = Assert.Single(Session.Windows<FunctionSetWindow>());
                string file = Path.Combine(session.Data, "adjusted.gif");
                SilverlightHost.NameNextFile(file);
                SilverlightHost.Click(settings.OKButton);
                Assert.True(File.Exists(file));
            }
        }
    }
}
