/*
 * A child window that both logs a user in and signs a new user up against the gallery web service.
 * The OK button validates name and password and sends them to the login endpoint. The sign-up
 * button first reveals the email field, and on a later press validates all three fields and calls
 * the sign-up endpoint. Both replies are read as plain text, and "success" stores the user name
 * and a login flag in isolated storage through WriterUserInfo. Other outcomes appear in an inline
 * message panel that a five-second timer or a click hides; after a successful sign-up, hiding the
 * panel also closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows.Threading;

namespace Face_Photo
{
    public partial class Login : ChildWindow
    {
        IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
        public string strValue = "";
        /// <summary>
        /// One-shot timer that hides the inline message panel.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        EventArgs e2 = new EventArgs();
        public Login()
        {
            InitializeComponent();
            // TimeSpan arguments are days, hours, minutes and seconds, so this is 5 seconds.
            timer.Interval = new TimeSpan(0, 0, 0, 5);
            timer.Tick += new EventHandler(timer_Tick);
            ChangedTitle();
        }
        /// <summary>
        /// Uses the login title when App_LoginState is true and the sign-up title otherwise.
        /// </summary>
        public  void ChangedTitle()
        {
            if ((Application.Current as App).App_LoginState)
            {
                Title = (Application.Current as App).strbinding.strLogin;
            }
            else
            {
                Title = (Application.Current as App).strbinding.strSignupTitle;
            }
        }

        public event EventHandler<EventArgs>  MessageBoxChange;

        
        public void Connect(string strUserName, string strUserPassword)
        {
            // Both values are escaped, so a name like "a&b" is sent as "a%26b" and cannot start
            // another parameter. A null value is sent as empty.
            string parms = string.Format("?username={0}&password={1}", Uri.EscapeDataString(strUserName ?? ""), Uri.EscapeDataString(strUserPassword ?? ""));
            String strUrl = "http://www.gallery-host.example/social-galleries/index.php/login2/" + parms;
            WebClient webClient = new WebClient();
            
            // The handler is attached before the request starts so the reply is routed to
            // webClient_OpenReadCompleted.
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            webClient.OpenReadAsync(new Uri(strUrl, UriKind.Absolute));
        }

        /// <summary>
        /// Only a body exactly equal to "success" counts as a login. Any other text, even with a
        /// trailing newline, and any request error show the same failure message.
        /// </summary>
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader sr = new StreamReader(e.Result);
                String text = sr.ReadToEnd();
                sr.Close();
                if (text == "success")
                {
                    WriterUserInfo();
                    // Setting DialogResult closes the ChildWindow and reports true to the caller.
                    DialogResult = true;
                }
                else
                {
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (Application.Current as App).strbinding.strLoginFailed2;
                    // _bIsLoginSuccess is false here, so the timer only hides the message and the
                    // window stays open.
                    timer.Start();
                }
            }
            else
            {
                StackMessageBox.Visibility = Visibility.Visible;
                MessageBoxEx.Text = (Application.Current as App).strbinding.strLoginFailed2;
                timer.Start();
            }

        }

        /// <summary>
        /// Overwrites Data.txt with "UserName:&lt;name&gt;;", hands the name to MainPage, clears
        /// App_Logobitmap and then records the logged-in state.
        /// </summary>
        private void WriterUserInfo()
        {
            string strUserName = txtUser.Text;
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream filestream =
                new IsolatedStorageFileStream("Data.txt", FileMode.Create, userStore))
                {
                    using (StreamWriter sw = new StreamWriter(filestream))
                    {
                        // The cast assumes the root visual is a MainPage and throws
                        // InvalidCastException if it is not.
                        MainPage rootVisual = (MainPage)Application.Current.RootVisual;
                        rootVisual.strUserName = strUserName;
                        string strAllString = "UserName:" + strUserName + ";";
                        sw.WriteLine(strAllString);
                        sw.Close();
                        userStore.Dispose();
                    }
                }
            }
            (Application.Current as App).App_Logobitmap = null;
            // Runs after the user file is closed, and writes to its own file.
            WriteLoginState(true);
        }

        /// <summary>
        /// Replaces LoginState.txt with bool.ToString output, either "True" or "False".
        /// </summary>
        private void WriteLoginState(bool bValue)
        {
            string strLoginState = bValue.ToString();
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream filestream =
                new IsolatedStorageFileStream("LoginState.txt", FileMode.Create, userStore))
                {
                    using (StreamWriter sw = new StreamWriter(filestream))
                    {
                        sw.WriteLine(strLoginState);
                        sw.Close();
                        userStore.Dispose();
                    }
                }
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The name is checked before the password, so only the first empty field is reported.
            if (txtUser.Text == "")
            {
                string strValue = (Application.Current as App).strbinding.strUserNameError;
                MessageBox.Show(strValue);
                return;
            }
            if (txtPass.Password == "")
            {
                string strValue = (Application.Current as App).strbinding.strUserPasswordError;
                MessageBox.Show(strValue);
                return;
            }
            Connect(txtUser.Text,txtPass.Password);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Switches the window into sign-up mode by hiding OK and showing the email field and its
        /// label. ShowLogin reverses this.
        /// </summary>
        public void HideLogin()
        {
            OKButton.Visibility = Visibility.Collapsed;
            txtEmail.Visibility = Visibility.Visible;
            label3.Visibility = Visibility.Visible;
        }

        public void ShowLogin()
        {
            OKButton.Visibility = Visibility.Visible;
            txtEmail.Visibility = Visibility.Collapsed;
            label3.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fields are checked in the order name, password, email. The email only has to contain an
        /// '@' somewhere, so "@" alone passes.
        /// </summary>
        private void ReadSignUp()
        {
            if (txtUser.Text == "")
            {
                string strValue = (Application.Current as App).strbinding.strUserNameError;
                MessageBox.Show(strValue);
                return;
            }
            if (txtPass.Password == "")
            {
                string strValue = (Application.Current as App).strbinding.strUserPasswordError;
                MessageBox.Show(strValue);
                return;
            }
            if (txtEmail.Text == "")
            {
                string strValue = (Application.Current as App).strbinding.strSignupEmail;
                MessageBox.Show(strValue);
                return;
            }

            string strUserName = txtUser.Text;
            string strUserPassword = txtPass.Password;
            string strEmail = txtEmail.Text;
            int iPos = strEmail.IndexOfAny(new char[] { '@' });
            if (iPos == -1)
            {
                string strValue = (Application.Current as App).strbinding.strSignupEmailValid;
                MessageBox.Show(strValue);
                return;
            }
            // Each value is escaped separately so special characters stay inside their own
            // parameter.
            string strUrl = "http://gallery-host.example/social-galleries/index.php/signup2?" + "username=" + Uri.EscapeDataString(strUserName) + "&password=" + Uri.EscapeDataString(strUserPassword) + "&email=" + Uri.EscapeDataString(strEmail);
            WebClient webClient = new WebClient();
            webClient.OpenReadAsync(new Uri(strUrl, UriKind.RelativeOrAbsolute));
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webSignUp_OpenReadCompleted);
        }

        /// <summary>
        /// On "success" the user is stored as in a login, App_LoginState is set and the email box
        /// is cleared. "usererror" and "emailerror" each show their own message. Any other text, or
        /// a request error, changes nothing on screen.
        /// </summary>
        void webSignUp_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader sr = new StreamReader(e.Result);
                String text = sr.ReadToEnd();
                sr.Close();
                if (text == "success")
                {
                    WriterUserInfo();
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (Application.Current as App).strbinding.strSignupSuccess;
                    timer.Start();                    
                    // Delays closing until the message is hidden by the timer or a click, so the
                    // success text is shown first.
                    _bIsLoginSuccess = true;
                    (Application.Current as App).App_LoginState = true;
                    (Application.Current as App).App_Logobitmap = null;
                    txtEmail.Text = "";
                }
                else if (text == "usererror")
                {
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (Application.Current as App).strbinding.strSignupUserError;
                    timer.Start();
                }
                else if (text == "emailerror")
                {
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (Application.Current as App).strbinding.strSignupEmailError;
                    timer.Start();
                }
            }

        }
        /// <summary>
        /// In login mode the first press only reveals the email field. Later presses submit the
        /// sign-up. The flag is reset so an earlier success does not close the window.
        /// </summary>
        private void btnSignUp_Click(object sender, RoutedEventArgs e)
        {
            _bIsLoginSuccess = false;
            if (OKButton.Visibility == Visibility.Visible)
            {
                HideLogin();
            }
            else
            {
                ReadSignUp();
            }
        }
        private bool _bIsLoginSuccess = false;

        /// <summary>
        /// A click dismisses the message early. The timer is stopped so it does not hide the panel
        /// again later.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            timer.Stop(); 
            StackMessageBox.Visibility = Visibility.Collapsed;
            MessageBoxEx.Text = "";
            if (_bIsLoginSuccess)
            {
                this.DialogResult = true;
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes the timer fire once per Start.
            timer.Stop();
            this.StackMessageBox.Visibility = Visibility.Collapsed;
            this.MessageBoxEx.Text = "";
            if (_bIsLoginSuccess)
            {
                this.DialogResult = true;
            }
        }
    }
}
