/*
 * Exposes UI texts as instance properties. Each property asks one shared ResourceManager for the
 * key spelled like its own name, on every read. The result therefore follows the thread's
 * CurrentUICulture at the moment of reading and falls back to the neutral resources. A key that no
 * culture holds gives null from GetString.
 */
using System.Resources;

namespace Face_Photo.Resources
{
    /// <summary>
    /// The UI texts, read from Strings.resx in the thread's UI culture; App holds one instance for
    /// the pages to read.
    /// </summary>
    public class Strings
    {
        /// <summary>
        /// The base name must be the embedded resource's namespace path plus file name. If no
        /// resource set is found under it, GetString throws MissingManifestResourceException. Being
        /// static, the manager and its cache of resource sets are shared by all instances.
        /// </summary>
        private static ResourceManager resourceMan = new ResourceManager("Face_Photo.Resources.Strings", typeof(Strings).Assembly);

        /// <summary>
        /// Nothing is cached per property, so after a change of CurrentUICulture the next read
        /// already returns the new culture's text.
        /// </summary>
        public string strBgNotDownload
        {
            get
            {
                return resourceMan.GetString("strBgNotDownload");
            }
        }

        public string strClipAfterTooltip
        {
            get
            {
                return resourceMan.GetString("strClipAfterTooltip");
            }
        }

        /// <summary>
        /// The key is spelled exactly as the property, so renaming one without the other makes this
        /// property return null.
        /// </summary>
        public string strHowClipTooltipws
        {
            get
            {
                return resourceMan.GetString("strHowClipTooltipws");
            }
        }

        public string strLogin
        {
            get
            {
                return resourceMan.GetString("strLogin");
            }
        }

        public string strLoginFailed2
        {
            get
            {
                return resourceMan.GetString("strLoginFailed2");
            }
        }

        public string strPhotoNotSel
        {
            get
            {
                return resourceMan.GetString("strPhotoNotSel");
            }
        }

        public string strSignUp
        {
            get
            {
                return resourceMan.GetString("strSignUp");
            }
        }

        public string strSignupEmail
        {
            get
            {
                return resourceMan.GetString("strSignupEmail");
            }
        }

        public string strSignupEmailError
        {
            get
            {
                return resourceMan.GetString("strSignupEmailError");
            }
        }

        public string strSignupEmailValid
        {
            get
            {
                return resourceMan.GetString("strSignupEmailValid");
            }
        }

        public string strSignupSuccess
        {
            get
            {
                return resourceMan.GetString("strSignupSuccess");
            }
        }

        public string strSignupTitle
        {
            get
            {
                return resourceMan.GetString("strSignupTitle");
            }
        }

        public string strSignupUserError
        {
            get
            {
                return resourceMan.GetString("strSignupUserError");
            }
        }

        public string strUpload
        {
            get
            {
                return resourceMan.GetString("strUpload");
            }
        }

        public string strUserNameError
        {
            get
            {
                return resourceMan.GetString("strUserNameError");
            }
        }

        public string strUserPasswordError
        {
            get
            {
                return resourceMan.GetString("strUserPasswordError");
            }
        }

        public string strWaitDownloadBg
        {
            get
            {
                return resourceMan.GetString("strWaitDownloadBg");
            }
        }
    }
}
