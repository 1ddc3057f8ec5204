// Stand-in of the Silverlight host: the parts a browser supplies (the host page's window, the
// isolated settings store, resource streams), kept plain: navigations and scripts are recorded
// and printed.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Browser
{
    public class HtmlWindow
    {
        public void Navigate(Uri navigateToUri, string target)
        {
            SilverlightHost.Navigations.Add(navigateToUri.ToString());
            Console.WriteLine("Navigate: " + navigateToUri + " (" + target + ")");
        }

        public object Eval(string code)
        {
            SilverlightHost.Scripts.Add(code);
            Console.WriteLine("Eval: " + code);
            return null;
        }
    }

    public static class HtmlPage
    {
        private static HtmlWindow _window = new HtmlWindow();

        public static HtmlWindow Window
        {
            get { return _window; }
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// A plain in-memory store of the application's settings.
    /// </summary>
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        private static IsolatedStorageSettings _settings = new IsolatedStorageSettings();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _settings; }
        }
    }
}

namespace System.Windows.Ink
{
    /// <summary>
    /// Placeholder: the files import this namespace and use nothing from it.
    /// </summary>
    internal class InkPlaceholder
    {
    }
}

namespace System.Windows.Documents
{
    /// <summary>
    /// Placeholder: the files import this namespace and use nothing from it.
    /// </summary>
    internal class DocumentsPlaceholder
    {
    }
}
