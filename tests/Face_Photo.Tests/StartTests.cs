/*
 * Starts a session and checks the first screen: the step-one grid shows, the back button is
 * hidden, and three requests go out. Waiting with Until on the image request comes first, so the
 * two requests asserted after it must have been sent by then.
 */
using System.Windows;
using Xunit;

namespace Face_Photo.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsStepOneAndAsksLicenceAndGalleryCount()
        {
            using (Session session = Session.Start())
            {
                Assert.Equal(Visibility.Visible, session.Page.SelBgGrid.Visibility);
                Assert.Equal(Visibility.Collapsed, session.Page.BtnPrevStep.Visibility);
                session.Until(delegate { return session.Requested("GET www.gifface-host.example/testing/giffaceoffmaker_png/giffaceoffmaker1.png"); });
                Assert.True(session.Requested("GET www.gifface-host.example/myoindex.php"));
                Assert.True(session.Requested("GET www.gifface-host.example/testing/giffaceoffmaker/totalgifface.txt"));
                // The private _bIsUse flag, read through Session.Get, is expected to stay false
                // once start-up has finished.
                Assert.False(session.Get<bool>("_bIsUse"));
            }
        }
    }
}
