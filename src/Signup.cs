/*
 * Opens a new Login window without blocking on each call. When that window closes by any means,
 * LoginSuccess is raised once, with IsLoginSuccess true only if DialogResult was true.
 */
using System;
using System.Windows;

namespace Face_Photo
{
    /// <summary>
    /// Shows the Login window and tells, when it closes, whether the user logged in.
    /// </summary>
    public class Signup
    {
        public event EventHandler<LoginStateEx> LoginSuccess;

        public void PopupSignupDialog()
        {
            Login login = new Login();
            login.Closed += new EventHandler(login_Closed);
            login.Show();
        }

        void login_Closed(object sender, EventArgs e)
        {
            LoginStateEx state = new LoginStateEx();
            state.IsLoginSuccess = (sender as Login).DialogResult == true;
            if (LoginSuccess != null)
            {
                LoginSuccess(this, state);
            }
        }

        public class LoginStateEx : EventArgs
        {
            public bool IsLoginSuccess { get; set; }
        }
    }
}
