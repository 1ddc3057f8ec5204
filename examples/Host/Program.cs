using System;
using System.Threading;
using System.Windows;

namespace Host
{
    /// <summary>
    /// Does the plug-in's part: creates the application, raises Startup and runs the loop until
    /// Ctrl+C stops it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            CancellationTokenSource stop = new CancellationTokenSource();
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                stop.Cancel();
            };
            SilverlightHost.Start(delegate { return new Face_Photo.App(); });
            SilverlightHost.Run(stop.Token);
        }
    }
}
