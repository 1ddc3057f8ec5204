/*
 * Drives MainPage through a Session in xunit facts. Each test walks the page to the step it needs
 * by clicking buttons and sending mouse events through SilverlightHost. It then checks pixels of
 * the shown image, or of private bitmaps and fields read by name with Get, together with control
 * states. Argb gives a pixel as alpha, red, green and blue, so a check such as [1] > 180 and [3] <
 * 80 looks for a strong red with little blue. The using block ends each session with its test.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Xunit;

namespace Face_Photo.Tests
{
    /// <summary>
    /// The photo, the outline, zoom, pan and flip, face tone, the frame, colour effects and
    /// Merge.
    /// </summary>
    public class FaceTests
    {
        /// <summary>
        /// The tests read the image's source as a WriteableBitmap, so the cast throws if the page
        /// shows any other kind of source.
        /// </summary>
        private static WriteableBitmap Shown(Image image)
        {
            return (WriteableBitmap)image.Source;
        }

        [Fact]
        public void BrowseShowsThePhotoTheTooltipAndTheDemo()
        {
            using (Session session = Session.Start())
            {
                session.ChooseTemplate(0);
                session.PassLicenceCheckForTest();
                SilverlightHost.Click(session.Page.BtnNextStep);
                SilverlightHost.Click(session.Page.SelectPhoto);
                // No file has been named for the picker yet, so this click loads nothing and the
                // path box stays empty.
                Assert.Null(session.Page.PhotoImage.Source);
                Assert.Equal("", session.Page.YourPhotoFilePath.Text);

                string photo = Photos.Write(session.Templates);
                SilverlightHost.NameNextFile(photo);
                SilverlightHost.Click(session.Page.SelectPhoto);
                Assert.Equal(System.IO.Path.GetFileName(photo), session.Page.YourPhotoFilePath.Text);
                // Pixel (60, 50) lies in the photo's face colour: strong red and little blue.
                int[] centre = Session.Argb(Shown(session.Page.PhotoImage), 60, 50);
                Assert.True(centre[1] > 180 && centre[3] < 80);
                Assert.Equal(Visibility.Visible, session.Page.TooltipStackPanel.Visibility);
                // The tooltip shows the app's clip hint string, and exactly one Demo window is
                // open.
                Assert.Equal(session.App.strbinding.strHowClipTooltipws, session.Page.TooltipText.Text);
                Assert.Single(Session.Windows<Demo>());
            }
        }

        [Fact]
        public void OutlineCutsTheFaceOutAndMergesItIntoTheHole()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                MainPage page = session.Page;
                WriteableBitmap cut = session.Get<WriteableBitmap>("_wbClipBitmapNew");
                // The cut bitmap's corner lies outside the outline, so its alpha is 0, while its
                // centre is opaque face colour.
                Assert.Equal(0, Session.Argb(cut, 0, 0)[0]);
                int[] inside = Session.Argb(cut, cut.PixelWidth / 2, cut.PixelHeight / 2);
                Assert.True(inside[0] == 255 && inside[1] > 180 && inside[3] < 80);
                Assert.Equal(Visibility.Visible, page.ClipImage2.Visibility);
                Assert.Equal(Visibility.Visible, session.Get<Circle>("ClipRectangle").Visibility);
                // The face fills the template's hole, centred at (48, 44) of the 96 x 96 frame.
                int[] merged = Session.Argb(session.Get<WriteableBitmap>("_wbitmapFinal"), 48, 44);
                Assert.True(merged[0] == 255 && merged[1] > 150 && merged[3] < 100);
                // After the merge, adding points is switched off and the brightness slider is
                // switched on.
                Assert.False(page.AddPoint.IsEnabled);
                Assert.True(page.BrightnessSlider.IsEnabled);
            }
        }

        [Fact]
        public void DraggingAPointMovesTheClipAndUndoRemovesPoints()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace(12);
                MainPage page = session.Page;
                Rect before = page.PhotoImage.Clip.Bounds;
                // The first canvas child is dragged from (5, 5) to (5, 0), a move of -5 in y, so
                // the clip's top should rise by 5, checked to three decimals.
                UIElement first = page.ClipCanvas.Children[0];
                SilverlightHost.MouseDown(first, new Point(5, 5));
                SilverlightHost.MouseMove(first, new Point(5, 0));
                SilverlightHost.MouseUp(first, new Point(5, 0));
                Assert.Equal(before.Top - 5, page.PhotoImage.Clip.Bounds.Top, 3);

                // The first Undo leaves two canvas children and a clip. The second removes them
                // all, clears the clip, leaves UseClip checked and turns ZoomIn off.
                SilverlightHost.Click(page.BtnUndo);
                Assert.Equal(2, page.ClipCanvas.Children.Count);
                Assert.NotNull(page.PhotoImage.Clip);
                SilverlightHost.Click(page.BtnUndo);
                Assert.Empty(page.ClipCanvas.Children);
                Assert.Null(page.PhotoImage.Clip);
                Assert.True(page.UseClip.IsChecked == true);
                Assert.False(page.ZoomIn.IsEnabled);
            }
        }

        [Fact]
        public void OutlineNeedsTwoPoints()
        {
            using (Session session = Session.Start())
            {
                session.ReachStepThree();
                // With a single point, the AddPoint click goes through but makes no clip, and the
                // button stays on for more points.
                session.DrawOutline(1);
                Assert.True(SilverlightHost.Click(session.Page.AddPoint));
                Assert.Null(session.Page.PhotoImage.Clip);
                Assert.True(session.Page.AddPoint.IsEnabled);
            }
        }

        [Fact]
        public void ZoomPanAndFlipRedrawThePhoto()
        {
            using (Session session = Session.Start())
            {
                session.PrepareFace();
                MainPage page = session.Page;
                Assert.True(Session.Argb(Shown(page.PhotoImage), 60, 6)[2] > 150);
                SilverlightHost.Click(page.ZoomIn);
                // At zoom 1.1 about the centre the green band (rows 0-9) ends above row 5.
                Assert.Equal(1.1, session.Get<double>("ZoomRatio"), 3);
                Assert.True(Session.Argb(Shown(page.PhotoImage), 60, 6)[2] < 100);
                Assert.True(Session.Argb(Shown(page.PhotoImage), 60, 2)[2] > 150);
                // Thirty more clicks run past the top limit, so the ratio stops at 3.0. Thirty
                // ZoomOut clicks then stop it at 0.5, and five ZoomIn clicks follow before the
                // pan.
                for (int i = 0; i < 30; i++)
                {
                    SilverlightHost.Click(page.ZoomIn);
                }
                Assert.Equal(3.0, session.Get<double>("ZoomRatio"), 3);
                for (int i = 0; i < 30; i++)
                {
                    SilverlightHost.Click(page.ZoomOut);
                }
                Assert.Equal(0.5, session.Get<double>("ZoomRatio"), 3);
                for (int i = 0; i < 5; i++)
                {
                    SilverlightHost.Click(page.ZoomIn);
                }

                // Dragging the photo down by 20 pixels pans it, and the green band then shows at
                // row 22.
                SilverlightHost.MouseDown(page.PhotoImage, new Point(60, 50));
                SilverlightHost.MouseMove(page.PhotoImage, new Point(60, 70));
                SilverlightHost.MouseUp(page.PhotoImage, new Point(60, 70));
                Assert.True(Session.Argb(Shown(page.PhotoImage), 60, 22)[2] > 150);

                // Before the flip, pixel (5, 50) of the effect bitmap has high green from the
                // yellow block at the left edge.
                Assert.True(Session.Argb(session.Get<WriteableBitmap>("_wbEffectBitmap"), 5, 50)[2] > 150);
                // Flip mirrors left to right: the yellow block at the left edge comes back at the
                // right, and the green band stays on top.
                SilverlightHost.Click(page.DelPoint);
                int[] right = Session.Argb(session.Get<WriteableBitmap>("_wbEffectBitmap"), 114, 50);
                Assert.True(right[1] > 150 && right[2] > 150 && right[3] < 100);
                Assert.True(Session.Argb(session.Get<WriteableBitmap>("_wbEffectBitmap"), 5, 50)[2] < 100);
                Assert.True(Session.Argb(session.Get<WriteableBitmap>("_wbEffectBitmap"), 60, 5)[2] > 150);
                // The shown photo is redrawn from the flipped bitmap, so the yellow block appears
                // at the right in it as well.
                int[] shown = Session.Argb(Shown(page.PhotoImage), 114, 70);
                Assert.True(shown[1] > 150 && shown[2] > 150 && shown[3] < 100);

                // A new photo starts unflipped, so Undo with no points leaves it as loaded.
                SilverlightHost.NameNextFile(Photos.Write(session.Templates));
                SilverlightHost.Click(page.SelectPhoto);
                SilverlightHost.Click(page.BtnUndo);
                Assert.True(Session.Argb(session.Get<WriteableBitmap>("_wbEffectBitmap"), 5, 50)[2] > 150);
            }
        }
    }
}
