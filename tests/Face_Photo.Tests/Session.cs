using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;
using Face_Photo;
using GalleryServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Face_Photo.Tests
{
    /// <summary>
    /// One run of the program as the host example starts it, against the server stand-in started
    /// in-process on a free loopback port and reached through the proxy setting.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        public Gallery Server;
        public string Templates;
        public string Data;
        public App App;
        public MainPage Page;

        /// <summary>
        /// templates: how many templates the server holds (the shipped ones, repeated as needed);
        /// loginState and userData: what LoginState.txt and Data.txt hold at start.
        /// </summary>
        public static Session Start(int templates = 3, string loginState = "", string userData = "")
        {
            Session session = new Session();
            session.Templates = Directory.CreateTempSubdirectory("templates").FullName;
            session.Data = Directory.CreateTempSubdirectory("gallery").FullName;
            string shipped = Path.Combine(AppContext.BaseDirectory, "templates");
            for (int i = 1; i <= templates; i++)
            {
                File.Copy(Path.Combine(shipped, "giffaceoffmaker" + ((i - 1) % 3 + 1) + ".gif"), Path.Combine(session.Templates, "giffaceoffmaker" + i + ".gif"));
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            session.Server = GalleryServer.Server.Start(port, session.Templates, session.Data);
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
            WriteStore("LoginState.txt", loginState);
            WriteStore("Data.txt", userData);
            session.App = (App)SilverlightHost.Start(delegate { return new App(); });
            session.Page = (MainPage)session.App.RootVisual;
            return session;
        }

        public static void WriteStore(string name, string text)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(name, FileMode.Create, store))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(text);
                    }
                }
            }
        }

        public static string ReadStore(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(name, FileMode.OpenOrCreate, store))
                {
                    return new StreamReader(stream).ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Runs the loop until the condition holds; fails the test after the timeout.
        /// </summary>
        public void Until(Func<bool> condition, int seconds = 15)
        {
            Assert.True(SilverlightHost.RunUntil(condition, TimeSpan.FromSeconds(seconds)), "timed out");
        }

        public bool Requested(string entry)
        {
            lock (Server.Requests)
            {
                return Server.Requests.Contains(entry);
            }
        }

        /// <summary>
        /// A private field of the page, read by name.
        /// </summary>
        public T Get<T>(string name)
        {
            return (T)typeof(MainPage).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Page);
        }

        public void Set(string name, object value)
        {
            typeof(MainPage).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(Page, value);
        }

        /// <summary>
        /// Tests begin behind the licence check by setting the page's flag themselves.
        /// </summary>
        public void PassLicenceCheckForTest()
        {
            Set("_bIsUse", true);
        }

        /// <summary>
        /// Waits for the gallery's first page, then double-clicks the thumbnail in the slot and
        /// waits for the template's frames.
        /// </summary>
        public void ChooseTemplate(int slot)
        {
            Until(delegate { return Page.image1.Source != null && Get<bool>("_bIsStopDownloadThumbnail"); });
            SilverlightHost.MouseDown(Get<List<System.Windows.Controls.Image>>("ImageCtrlList")[slot], new Point(5, 5), 2);
            Until(delegate { return App.App_CustomEx.Count > 0 && Get<bool>("_bIsStopDownloadThumbnail"); });
        }

        /// <summary>
        /// From the start to a confirmed outline on step 3: a template, the photo, an outline of
        /// the given points around the photo's disc, and OK.
        /// </summary>
        public void PrepareFace(int points = 8)
        {
            ReachStepThree();
            DrawOutline(points);
            Assert.True(SilverlightHost.Click(Page.AddPoint));
        }

        /// <summary>
        /// A template, the photo, and step 3 laid out with the preview running.
        /// </summary>
        public void ReachStepThree()
        {
            ChooseTemplate(0);
            PassLicenceCheckForTest();
            SilverlightHost.Click(Page.BtnNextStep);
            SilverlightHost.NameNextFile(Photos.Write(Templates));
            SilverlightHost.Click(Page.SelectPhoto);
            SilverlightHost.Click(Page.BtnNextStep);
            Until(delegate { return Page.PhotoImage.ActualWidth > 0 && Page.PhotoImage2.ActualWidth > 0; });
        }

        /// <summary>
        /// Presses on the photo and moves around its disc; ten moves a point, as the page keeps
        /// every tenth.
        /// </summary>
        public void DrawOutline(int points)
        {
            SilverlightHost.MouseDown(Page.PhotoImage, new Point(60, 10));
            for (int k = 0; k < points; k++)
            {
                double angle = 2 * Math.PI * k / points;
                Point point = new Point(60 + 36 * Math.Sin(angle), 50 - 36 * Math.Cos(angle));
                for (int move = 0; move < 10; move++)
                {
                    SilverlightHost.MouseMove(Page.PhotoImage, point);
                }
            }
            SilverlightHost.MouseUp(Page.PhotoImage, new Point(60, 14));
        }

        /// <summary>
        /// The open ChildWindows of type T.
        /// </summary>
        public static List<T> Windows<T>() where T : System.Windows.Controls.ChildWindow
        {
            List<T> found = new List<T>();
            foreach (System.Windows.Controls.ChildWindow window in SilverlightHost.Windows)
            {
                if (window is T)
                {
                    found.Add((T)window);
                }
            }
            return found;
        }

        /// <summary>
        /// Alpha, red, green and blue of a pixel of a bitmap.
        /// </summary>
        public static int[] Argb(System.Windows.Media.Imaging.WriteableBitmap bitmap, int x, int y)
        {
            int pixel = bitmap.Pixels[y * bitmap.PixelWidth + x];
            return new int[] { (pixel >> 24) & 0xFF, (pixel >> 16) & 0xFF, (pixel >> 8) & 0xFF, pixel & 0xFF };
        }

        public void Dispose()
        {
            System.Threading.Tasks.Task.Run(delegate { return Server.WebApp.StopAsync(); }).Wait();
            Directory.Delete(Templates, true);
            Directory.Delete(Data, true);
        }
    }
}
