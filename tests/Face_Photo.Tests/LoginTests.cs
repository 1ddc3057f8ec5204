/*
 * Tests for the Login window, sign-up, the login kept in isolated storage, choosing the UI
 * language, reporting unhandled errors and the Demo button. Accounts live in users.txt in the
 * server's data folder, one tab-separated line per account: user, password, e-mail. The page and
 * app keep the login in Data.txt and LoginState.txt, which Session.Start fills before the App is
 * built. Checks that need no server answer show up in SilverlightHost.Messages as soon as the
 * click returns, while server answers are awaited with Until.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Xunit;

namespace Face_Photo.Tests
{
    /// <summary>
    /// Log in, sign up, the stored login, the UI language, error reports and the Demo button.
    /// </summary>
    public class LoginTests
    {
        /// <summary>
        /// The page's btnSignup opens the Login window. Assert.Single also fails if a Login window
        /// from an earlier step is still open.
        /// </summary>
        private static Login OpenLogin(Session session)
        {
            SilverlightHost.Click(session.Page.btnSignup);
            return Assert.Single(Session.Windows<Login>());
        }

        /// <summary>
        /// Appends one account line to the server's file. The trailing newline keeps several
        /// Register calls on separate lines.
        /// </summary>
        private static void Register(Session session, string line)
        {
            File.AppendAllText(Path.Combine(session.Data, "users.txt"), line + "\n");
        }

        /// <summary>
        /// Two client-side checks come first, in order: an empty user name gives strUserNameError,
        /// then a missing password gives strUserPasswordError. A correct login then closes the
        /// window with a true DialogResult, and the watermark bitmap that existed at start is
        /// removed.
        /// </summary>
        [Fact]
        public void LoginStoresTheUserAndDropsTheWatermark()
        {
            using (Session session = Session.Start())
            {
                Register(session, "alice\tsecret\talice@example.org");
                Assert.NotNull(session.App.App_Logobitmap);
                Login login = OpenLogin(session);
                SilverlightHost.Click(login.OKButton);
                login.txtUser.Text = "alice";
                SilverlightHost.Click(login.OKButton);
                Assert.Equal(new string[] { session.App.strbinding.strUserNameError, session.App.strbinding.strUserPasswordError }, SilverlightHost.Messages);

                login.txtPass.Password = "secret";
                SilverlightHost.Click(login.OKButton);
                // The window closes only after the server answers, so this waits for it to leave
                // the host's open windows.
                session.Until(delegate { return !SilverlightHost.Windows.Contains(login); });
                Assert.True(login.DialogResult);
                // The password is not stored.
                Assert.Equal("UserName:alice;" + Environment.NewLine, Session.ReadStore("Data.txt"));
                Assert.Equal("True" + Environment.NewLine, Session.ReadStore("LoginState.txt"));
                Assert.Equal("alice", session.Page.strUserName);
                Assert.Null(session.App.App_Logobitmap);
                Assert.Equal(Visibility.Collapsed, session.Page.logoimage1.Visibility);
            }
        }

        /// <summary>
        /// A wrong password keeps the window open and shows strLoginFailed2 in the message panel
        /// until the text gets a mouse-up. No user name reaches the page.
        /// </summary>
        [Fact]
        public void WrongPasswordShowsTheFailureUntilClicked()
        {
            using (Session session = Session.Start())
            {
                Register(session, "alice\tsecret\talice@example.org");
                Login login = OpenLogin(session);
                login.txtUser.Text = "alice";
                login.txtPass.Password = "wrong";
                SilverlightHost.Click(login.OKButton);
                session.Until(delegate { return login.StackMessageBox.Visibility == Visibility.Visible; });
                Assert.Equal(session.App.strbinding.strLoginFailed2, login.MessageBoxEx.Text);
                SilverlightHost.MouseUp(login.MessageBoxEx, new Point(1, 1));
                Assert.Equal(Visibility.Collapsed, login.StackMessageBox.Visibility);
                Assert.Contains(login, SilverlightHost.Windows);
                Assert.Equal("", session.Page.strUserName);
            }
        }

        /// <summary>
        /// The first btnSignUp click only switches to sign-up mode: the e-mail box shows and OK
        /// hides. Later clicks check the fields locally: no e-mail gives strSignupEmail, and an
        /// address with no @ sign gives strSignupEmailValid. Only then does the server answer, with
        /// an existing user name, an existing e-mail or success.
        /// </summary>
        [Fact]
        public void SignUpChecksTheFieldsAndTheServersAnswers()
        {
            using (Session session = Session.Start())
            {
                Register(session, "bob\tpw\tbob@example.org");
                Login login = OpenLogin(session);
                SilverlightHost.Click(login.btnSignUp);
                Assert.Equal(Visibility.Visible, login.txtEmail.Visibility);
                Assert.Equal(Visibility.Collapsed, login.OKButton.Visibility);
                login.txtUser.Text = "carol";
                login.txtPass.Password = "pw2";
                SilverlightHost.Click(login.btnSignUp);
                login.txtEmail.Text = "carol.example.org";
                SilverlightHost.Click(login.btnSignUp);
                Assert.Equal(new string[] { session.App.strbinding.strSignupEmail, session.App.strbinding.strSignupEmailValid }, SilverlightHost.Messages);

                login.txtUser.Text = "bob";
                login.txtEmail.Text = "carol@example.org";
                SilverlightHost.Click(login.btnSignUp);
                // This wait means a new answer only if the dismissal before it emptied
                // MessageBoxEx.Text; otherwise it ends at once on the old message.
                session.Until(delegate { return login.MessageBoxEx.Text.Length > 0; });
                Assert.Equal(session.App.strbinding.strSignupUserError, login.MessageBoxEx.Text);
                SilverlightHost.MouseUp(login.MessageBoxEx, new Point(1, 1));

                login.txtUser.Text = "carol";
                login.txtEmail.Text = "bob@example.org";
                SilverlightHost.Click(login.btnSignUp);
                session.Until(delegate { return login.MessageBoxEx.Text.Length > 0; });
                Assert.Equal(session.App.strbinding.strSignupEmailError, login.MessageBoxEx.Text);
                SilverlightHost.MouseUp(login.MessageBoxEx, new Point(1, 1));

                login.txtEmail.Text = "carol@example.org";
                SilverlightHost.Click(login.btnSignUp);
                session.Until(delegate { return login.MessageBoxEx.Text.Length > 0; });
                Assert.Equal(session.App.strbinding.strSignupSuccess, login.MessageBoxEx.Text);
                Assert.Equal("UserName:carol;" + Environment.NewLine, Session.ReadStore("Data.txt"));
                Assert.True(session.App.App_LoginState);
                // On success the server appends the new account in the same tab-separated form
                // that Register writes.
                Assert.Contains("carol\tpw2\tcarol@example.org", File.ReadAllText(Path.Combine(session.Data, "users.txt")));
                SilverlightHost.MouseUp(login.MessageBoxEx, new Point(1, 1));
                // Dismissing the success message closes the Login window, unlike dismissing the
                // error messages above.
                Assert.DoesNotContain(login, SilverlightHost.Windows);
            }
        }

        /// <summary>
        /// The stored login state alone decides the watermark. With True, the app reports logged
        /// in, drops the logo bitmap and takes the user name from the UserName: field of Data.txt.
        /// With False, it loads the 120-pixel-wide logo.
        /// </summary>
        [Fact]
        public void StoredLoginDecidesTheWatermarkAndTheUserName()
        {
            using (Session session = Session.Start(1, "True", "UserName:dave;Password:pw;"))
            {
                Assert.True(session.App.App_LoginState);
                Assert.Null(session.App.App_Logobitmap);
                Assert.Equal("dave", session.Page.strUserName);
            }
            // The second Session starts only after the first is disposed, because both use the
            // same isolated store and host.
            using (Session session = Session.Start(1, "False", "UserName:dave;Password:pw;"))
            {
                Assert.False(session.App.App_LoginState);
                Assert.Equal(120, session.App.App_Logobitmap.PixelWidth);
            }
        }

        /// <summary>
        /// Culture pairs as the app maps them: de-AT gives the de-DE UI culture, zh-HK gives zh-TW,
        /// and ja-JP falls back to en-US. Under the invariant culture, a UI culture set beforehand
        /// (fr-FR) is left as it was.
        /// </summary>
        [Fact]
        public void UiLanguageFollowsTheCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            // The thread's cultures are saved first and restored in finally, because later tests
            // run on the same thread and would otherwise see German or French resources.
            try
            {
                string[][] cases = new string[][]
                {
                    new string[] { "de-AT", "de-DE" }, new string[] { "zh-HK", "zh-TW" }, new string[] { "ja-JP", "en-US" }
                };
                foreach (string[] pair in cases)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(pair[0]);
                    using (Session session = Session.Start(0))
                    {
                        Assert.Equal(pair[1], Thread.CurrentThread.CurrentUICulture.Name);
                        if (pair[1] == "de-DE")
                        {
                            // Only the German case also checks a resource string, to show that the
                            // mapped culture reaches strbinding.
                            Assert.Equal("Anmelden", session.App.strbinding.strLogin);
                        }
                    }
                }
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                using (Session session = Session.Start(0))
                {
                    Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        /// <summary>
        /// An exception thrown on the dispatcher is passed to the page as a script that throws an
        /// Error. In the message, double quotes become single quotes, a backslash is doubled and
        /// the CR-LF pair becomes the two characters \n. So C:\x becomes C:\\x inside the script
        /// string.
        /// </summary>
        [Fact]
        public void UnhandledErrorIsReportedToThePage()
        {
            using (Session session = Session.Start(0))
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate { throw new InvalidOperationException("bad \"name\" in C:\\x\r\nnext"); });
                session.Until(delegate { return SilverlightHost.Scripts.Count > 0; });
                // StartsWith leaves room for more text after the message, such as details, before
                // the closing quote and parenthesis that EndsWith checks.
                Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight Application bad 'name' in C:\\\\x\\nnext", SilverlightHost.Scripts[0]);
                Assert.EndsWith("\");", SilverlightHost.Scripts[0]);
            }
        }

        /// <summary>
        /// The tooltip panel is made visible first, so the test can show that opening the Demo
        /// window hides it.
        /// </summary>
        [Fact]
        public void DemoButtonOpensTheDemo()
        {
            using (Session session = Session.Start(0))
            {
                session.Page.TooltipStackPanel.Visibility = Visibility.Visible;
                SilverlightHost.Click(session.Page.BtnDemo);
                Assert.Single(Session.Windows<Demo>());
                Assert.Equal(Visibility.Collapsed, session.Page.TooltipStackPanel.Visibility);
            }
        }
    }
}
