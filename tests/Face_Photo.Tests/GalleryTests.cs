/*
 * Tests for the thumbnail gallery, choosing a template and the step buttons, driven through
 * SilverlightHost against a Session that serves a chosen number of GIF templates. Each test starts
 * a Session, waits with Until (which runs the host loop until a condition holds), acts through
 * simulated clicks and mouse presses, and then reads page controls and private MainPage fields by
 * name through Session.Get. Because those fields are looked up by string, renaming one makes Get
 * fail when the test runs, not when it is built. A Session must be disposed before the next one
 * starts, which every test does with using.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Xunit;

namespace Face_Photo.Tests
{
    /// <summary>
    /// The gallery, choosing a template and the step buttons.
    /// </summary>
    public class GalleryTests
    {
        /// <summary>
        /// Twenty templates split into pages of eighteen slots. Page 1 requests PNG thumbnails 1 to
        /// 18 and never 19. Page 2 holds only entries 19 and 20, so slots 0 and 1 fill, slot 2
        /// stays empty and Next is disabled.
        /// </summary>
        [Fact]
        public void GalleryFillsPagesInOrderAndPagesBackAndForth()
        {
            using (Session session = Session.Start(20))
            {
                List<Image> slots = session.Get<List<Image>>("ImageCtrlList");
                // Next becomes enabled only once the first page has finished loading; the download
                // test shows it disabled while a download is under way.
                session.Until(delegate { return session.Page.btnNext.IsEnabled; });
                for (int i = 0; i < 18; i++)
                {
                    Assert.NotNull(slots[i].Source);
                    // Thumbnails that are not chosen are dimmed to 0.3; the double-click test
                    // shows a chosen one at 1.0.
                    Assert.Equal(0.3, slots[i].Opacity);
                }
                Assert.Equal("1", session.Page.CurrentPage.Content);
                Assert.True(session.Requested("GET www.gifface-host.example/testing/giffaceoffmaker_png/giffaceoffmaker18.png"));
                Assert.False(session.Requested("GET www.gifface-host.example/testing/giffaceoffmaker_png/giffaceoffmaker19.png"));

                SilverlightHost.Click(session.Page.btnNext);
                // The flag turns true when the page's thumbnail download ends, so this wait covers
                // the whole page, not only its first slot.
                session.Until(delegate { return session.Get<bool>("_bIsStopDownloadThumbnail"); });
                Assert.Equal("2", session.Page.CurrentPage.Content);
                Assert.NotNull(slots[0].Source);
                Assert.NotNull(slots[1].Source);
                // Slot 2 held a thumbnail from page 1, so loading the short page must also clear
                // slots it does not fill.
                Assert.Null(slots[2].Source);
                Assert.False(session.Page.btnNext.IsEnabled);

                // After the short last page (20 entries, index 20) Previous goes back to index 0.
                SilverlightHost.Click(session.Page.btnPrev);
                session.Until(delegate { return session.Get<bool>("_bIsStopDownloadThumbnail"); });
                Assert.Equal("1", session.Page.CurrentPage.Content);
                // After page 1 is reloaded, the index stands one past its last entry: entries 0 to
                // 17 were loaded, so it reads 18.
                Assert.Equal(18, session.Get<int>("_iFaceIndex"));
                Assert.NotNull(slots[17].Source);
            }
        }

        /// <summary>
        /// With no templates on the server, a count that does not parse leaves the total at 0, and
        /// no thumbnail is requested.
        /// </summary>
        [Fact]
        public void CountThatIsNotANumberLeavesTheGalleryEmpty()
        {
            using (Session session = Session.Start(0))
            {
                // getTotalFace is private and is found by name; if it is renamed, GetMethod
                // returns null and Invoke throws.
                typeof(MainPage).GetMethod("getTotalFace", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(session.Page, new object[] { "twenty" });
                // Gives the loop time to start any download a wrong count would trigger, so the
                // negative checks below mean something.
                SilverlightHost.RunFor(TimeSpan.FromMilliseconds(300));
                Assert.Equal(0, session.Get<int>("_iTotalFace"));
                Assert.Null(session.Page.image1.Source);
                Assert.False(session.Requested("GET www.gifface-host.example/testing/giffaceoffmaker_png/giffaceoffmaker1.png"));
            }
        }

        [Fact]
        public void DoubleClickDownloadsTheTemplateAndThePreviewLoopFillsItsCache()
        {
            using (Session session = Session.Start())
            {
                MainPage page = session.Page;
                // Waits until slot 1 is filled and the page load is over, so the double-click
                // lands on a loaded thumbnail.
                session.Until(delegate { return page.image2.Source != null && session.Get<bool>("_bIsStopDownloadThumbnail"); });
                // A click count of 2 counts as a double-click; slot 1 (image2) is the second
                // template, so the page fetches its GIF file.
                SilverlightHost.MouseDown(page.image2, new Point(5, 5), 2);
                // The spinner is already visible when MouseDown returns, before any download has
                // run.
                Assert.Equal(Visibility.Visible, page.AnimationDownload.Visibility);
                session.Until(delegate { return session.App.App_CustomEx.Count > 0; });
                Assert.Equal("100%", page.ProgressText.Text);
                Assert.Equal(Visibility.Collapsed, page.AnimationDownload.Visibility);
                Assert.Equal(4, session.App.App_CustomEx[0].iGifFrameCount);
                // The template changes from frame to frame, and so do its decoded frames.
                Assert.NotEqual(session.App.App_CustomEx[0].gifFrameList[0].Pixels, session.App.App_CustomEx[0].gifFrameList[1].Pixels);
                Assert.Equal(96, page.OutputWidth);
                Assert.Equal(96, page.OutputHeight);
                Assert.Equal(1.0, page.image2.Opacity);
                Assert.NotNull(page.logoimage1.Source);
                Assert.True(session.Requested("GET www.gifface-host.example/testing/giffaceoffmaker/giffaceoffmaker2.gif"));

                // Sets the page's _bIsUse flag through reflection; the step button is pressed only
                // after that.
                session.PassLicenceCheckForTest();
                SilverlightHost.Click(page.BtnNextStep);
                // Queues the path that the next file dialog returns: the test JPEG, written into
                // the template folder.
                SilverlightHost.NameNextFile(Photos.Write(session.Templates));
                SilverlightHost.Click(page.SelectPhoto);
                SilverlightHost.Click(page.BtnNextStep);
                Assert.Equal(Visibility.Visible, page.AdjustGrid.Visibility);
                // The previous-step button appears only once the preview loop has cached every
                // frame, so waiting for it guarantees the count below.
                session.Until(delegate { return page.BtnPrevStep.Visibility == Visibility.Visible; });
                // One cached preview per frame.
                Assert.Equal(4, session.Get<List<MainPage.GifFrameBitmap>>("prevBitmaplist").Count);
            }
        }

        [Fact]
        public void DownloadThatIsNotAGifYieldsNoFramesAndTheWaitEnds()
        {
            using (Session session = Session.Start(20))
            {
                session.Until(delegate { return session.Page.btnNext.IsEnabled; });
                // The server reads templates from this folder, so the double-click downloads plain
                // text. The thumbnails were already loaded as PNG files and are not affected.
                File.WriteAllText(Path.Combine(session.Templates, "giffaceoffmaker1.gif"), "not a gif");
                SilverlightHost.MouseDown(session.Page.image1, new Point(5, 5), 2);
                // Starting a download clears the stop flag and disables paging at once, before the
                // loop runs.
                Assert.False(session.Get<bool>("_bIsStopDownloadThumbnail"));
                Assert.False(session.Page.btnNext.IsEnabled);
                session.Until(delegate { return session.Get<bool>("_bIsStopDownloadThumbnail"); });
                // Lets any handler that is still queued run, so an empty frame list is final and
                // not just early.
                SilverlightHost.RunFor(TimeSpan.FromMilliseconds(200));
                Assert.Empty(session.App.App_CustomEx);
                // The spinner goes and the page buttons come back.
                Assert.Equal(Visibility.Collapsed, session.Page.AnimationDownload.Visibility);
                Assert.True(session.Page.btnNext.IsEnabled);
                // The page buttons come back for the first page of twenty: Next is enabled and
                // Previous is not.
                Assert.False(session.Page.btnPrev.IsEnabled);
            }
        }

        /// <summary>
        /// Checks the order of step messages. Pressing Next while thumbnails are still loading
        /// gives strWaitDownloadBg. Pressing it with all three loaded but none chosen gives
        /// strBgNotDownload. Pressing it on step 2 with no photo gives strPhotoNotSel and keeps
        /// step 2.
        /// </summary>
        [Fact]
        public void StepButtonsCheckTheTemplateAndThePhoto()
        {
            using (Session session = Session.Start())
            {
                MainPage page = session.Page;
                // Either condition ends the wait. The first expected message, strWaitDownloadBg,
                // relies on the first click arriving before the thumbnails have finished.
                session.Until(delegate { return session.Get<bool>("_bIsStartDownloadThumbnail") || page.image1.Source != null; });
                SilverlightHost.Click(page.BtnNextStep);
                // image3 is the last of the three templates, so once it is filled the thumbnails
                // are done and the next click reports that no template is chosen.
                session.Until(delegate { return page.image3.Source != null; });
                SilverlightHost.Click(page.BtnNextStep);
                Assert.Equal(new string[] { session.App.strbinding.strWaitDownloadBg, session.App.strbinding.strBgNotDownload }, SilverlightHost.Messages);

                session.ChooseTemplate(0);
                SilverlightHost.Click(page.BtnNextStep);
                Assert.Equal(Visibility.Visible, page.SelfaceGrid.Visibility);
                Assert.Equal(Visibility.Collapsed, page.SelBgGrid.Visibility);
                SilverlightHost.Click(page.BtnNextStep);
                Assert.Equal(session.App.strbinding.strPhotoNotSel, SilverlightHost.Messages[2]);
                Assert.Equal(Visibility.Visible, page.SelfaceGrid.Visibility);
                SilverlightHost.Click(page.BtnPrevStep);
                Assert.Equal(Visibility.Visible, page.SelBgGrid.Visibility);
                Assert.Equal(Visibility.Collapsed, page.BtnPrevStep.Visibility);
            }
        }
    }
}
