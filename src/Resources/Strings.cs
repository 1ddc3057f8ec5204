using System.Globalization;
using System.Resources;

namespace Face_Photo.Resources
{
    /// <summary>
    /// The UI texts, read from Strings.resx in the thread's UI culture; App holds one instance for
    /// the pages to read.
    /// </summary>
    public class Strings
    {
        private static ResourceManager resourceMan = new ResourceManager("Face_Photo.Resources.Strings", typeof(Strings).Assembly);

        public Strings()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                return resourceMan;
            }
        }

        /// <summary>
        /// Null reads the thread's current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public string strBgNotDownload
        {
            get
            {
                return ResourceManager.GetString("strBgNotDownload", Culture);
            }
        }

        public string strClipAfterTooltip
        {
            get
            {
                return ResourceManager.GetString("strClipAfterTooltip", Culture);
            }
        }

        public string strHowClipTooltipws
        {
            get
            {
                return ResourceManager.GetString("strHowClipTooltipws", Culture);
            }
        }

        public string strLogin
        {
            get
            {
                return ResourceManager.GetString("strLogin", Culture);
            }
        }

        public string strLoginFailed2
        {
            get
            {
                return ResourceManager.GetString("strLoginFailed2", Culture);
            }
        }

        public string strPhotoNotSel
        {
            get
            {
                return ResourceManager.GetString("strPhotoNotSel", Culture);
            }
        }

        public string strSignUp
        {
            get
            {
                return ResourceManager.GetString("strSignUp", Culture);
            }
        }

        public string strSignupEmail
        {
            get
            {
                return ResourceManager.GetString("strSignupEmail", Culture);
            }
        }

        public string strSignupEmailError
        {
            get
            {
                return ResourceManager.GetString("strSignupEmailError", Culture);
            }
        }

        public string strSignupEmailValid
        {
            get
            {
                return ResourceManager.GetString("strSignupEmailValid", Culture);
            }
        }

        public string strSignupSuccess
        {
            get
            {
                return ResourceManager.GetString("strSignupSuccess", Culture);
            }
        }

        public string strSignupTitle
        {
            get
            {
                return ResourceManager.GetString("strSignupTitle", Culture);
            }
        }

        public string strSignupUserError
        {
            get
            {
                return ResourceManager.GetString("strSignupUserError", Culture);
            }
        }

        public string strUpload
        {
            get
            {
                return ResourceManager.GetString("strUpload", Culture);
            }
        }

        public string strUserNameError
        {
            get
            {
                return ResourceManager.GetString("strUserNameError", Culture);
            }
        }

        public string strUserPasswordError
        {
            get
            {
                return ResourceManager.GetString("strUserPasswordError", Culture);
            }
        }

        public string strWaitDownloadBg
        {
            get
            {
                return ResourceManager.GetString("strWaitDownloadBg", Culture);
            }
        }
    }
}
