/*
 * Sets up the application: at startup it picks a UI culture from the current culture name and then
 * shows MainPage as the root visual. It also holds app-wide properties that other code reads and
 * writes through the App instance. Unhandled exceptions raised while no debugger is attached are
 * marked handled and reported to the hosting web page as a JavaScript error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows.Browser;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Diagnostics;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using System.Windows.Media.Imaging;
using Face_Photo.Resources;

using Viscomsoft.Silverlight.ImageEffect;

namespace Face_Photo
{
    public partial class App : Application
    {
        public string _AppMessageContent { get; set; }
        public bool App_LoginState { get; set; }
        public WriteableBitmap App_Logobitmap { get; set; }

        public int App_BitmapIndex { get; set; }
        
        public Strings strbinding = new Strings();
        List<Point> App_PointList = new List<Point>();
        public List<CustomEventEx> App_CustomEx = new List<CustomEventEx>();

        /// <summary>
        /// The Startup, Exit and UnhandledException handlers are attached before
        /// InitializeComponent runs.
        /// </summary>
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The name is lowercased so that comparisons are case-insensitive; for example "de-AT"
            // becomes "de-at", its prefix "de" matches, and the UI culture becomes de-de.
            string langstr = Thread.CurrentThread.CurrentCulture.Name.ToLower();
            // An empty culture name skips the whole selection and leaves the UI culture as it was.
            if (langstr.Length > 0)
            {
                if (langstr.Substring(0, 2) == "de")
                {
                    CultureInfo culture = new CultureInfo("de-de");
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                else if (langstr.Substring(0, 2) == "fr")
                {
                    CultureInfo culture = new CultureInfo("fr-fr");
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                else if (langstr.Substring(0, 2) == "es")
                {
                    CultureInfo culture = new CultureInfo("es-es");
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                else if (langstr.Substring(0, 2) == "pt")
                {
                    CultureInfo culture = new CultureInfo("pt-pt");
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                else if (langstr.Substring(0, 2) == "tr")
                {
                    CultureInfo culture = new CultureInfo("tr-tr");
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                else if (langstr.Substring(0, 2) == "hu")
                {
                    CultureInfo culture = new CultureInfo("hu-hu");
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                else if (langstr.Substring(0, 2) == "ru")
                {
                    CultureInfo culture = new CultureInfo("ru-ru");
                    Thread.CurrentThread.CurrentUICulture = culture;
                }

                else if (langstr == "zh-cn")
                {
                    CultureInfo culture = new CultureInfo("zh-cn");
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                else if (langstr == "zh-tw" || langstr == "zh-hk")
                {
                    CultureInfo culture = new CultureInfo("zh-tw");                
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                else
                {
                    // Any culture not listed above, such as "it-it", falls back to en-us.
                    CultureInfo culture = new CultureInfo("en-us");
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
            }
            // The root visual is created only after the UI culture is set, so resource lookups
            // made while MainPage is built use the chosen culture.
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        // Code to execute if an unhandled exception is caught during the execution of an application
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached, the exception is left unhandled so the debugger still sees
            // it.
            if (!Debugger.IsAttached)
            {
                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                // The report is queued on the dispatcher, so it runs after this handler has
                // returned.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            // Any failure while reporting is swallowed, so reporting an error never raises a
            // second one.
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // These replacements let the text sit inside a double-quoted JavaScript string
                // literal. Backslashes are doubled first, so the backslashes added by the later
                // replacements are not doubled again. "\r\n" is replaced before "\n" and "\r", so
                // a CRLF pair becomes a single \n.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", @"\n").Replace("\n", @"\n").Replace("\r", @"\n");

                // Eval raises a JavaScript Error in the page, which makes the message visible to
                // the browser.
                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
