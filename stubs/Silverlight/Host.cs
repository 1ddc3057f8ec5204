// Stand-in of the Silverlight host: the plug-in's part. It starts the application, runs the one UI
// thread's loop (dispatcher queue, timers, a Rendering event once a frame, a plain layout pass) and
// gives a host-side input API so that a test or a try can act as the user.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace System.Windows
{
    public static class SilverlightHost
    {
        private static readonly TimeSpan FrameTime = TimeSpan.FromMilliseconds(16);
        private static Queue<string> _nextFiles = new Queue<string>();
        private static DateTime _nextFrame;

        /// <summary>
        /// Texts shown by MessageBox.Show, in order.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();

        /// <summary>
        /// Addresses the page navigated to.
        /// </summary>
        public static readonly List<string> Navigations = new List<string>();

        /// <summary>
        /// Scripts handed to the host page.
        /// </summary>
        public static readonly List<string> Scripts = new List<string>();

        /// <summary>
        /// The ChildWindows shown and not yet closed.
        /// </summary>
        public static readonly List<ChildWindow> Windows = new List<ChildWindow>();

        internal static readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        /// <summary>
        /// Starts a new run on the calling thread, which becomes the UI thread: creates the
        /// application, raises Startup and lays the page out once.
        /// </summary>
        public static Application Start(Func<Application> create)
        {
            Messages.Clear();
            Navigations.Clear();
            Scripts.Clear();
            Windows.Clear();
            Timers.Clear();
            _nextFiles.Clear();
            CompositionTarget.Reset();
            Deployment.Current.Dispatcher.Clear();
            Application app = create();
            Invoke(app.RaiseStartup);
            Layout();
            return app;
        }

        /// <summary>
        /// Runs the loop until the token is cancelled.
        /// </summary>
        public static void Run(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                Step();
            }
            Application.Current.RaiseExit();
        }

        /// <summary>
        /// Runs the loop until the condition holds (true) or the time has passed (false).
        /// </summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > timeout)
                {
                    return false;
                }
                Step();
            }
            return true;
        }

        /// <summary>
        /// Runs the loop for the given time.
        /// </summary>
        public static void RunFor(TimeSpan time)
        {
            RunUntil(delegate { return false; }, time);
        }

        /// <summary>
        /// The file that the next OpenFileDialog or SaveFileDialog answers with.
        /// </summary>
        public static void NameNextFile(string path)
        {
            _nextFiles.Enqueue(path);
        }

        internal static string TakeNextFile()
        {
            if (_nextFiles.Count == 0)
            {
                return null;
            }
            return _nextFiles.Dequeue();
        }

        /// <summary>
        /// Clicks a button, link or check box as the user would; a disabled control ignores it.
        /// </summary>
        public static bool Click(ButtonBase button)
        {
            if (!button.IsEnabled)
            {
                return false;
            }
            Invoke(button.OnClick);
            return true;
        }

        public static void MouseDown(UIElement target, Point point, int clickCount = 1)
        {
            MouseButtonEventArgs args = new MouseButtonEventArgs();
            args.ClickCount = clickCount;
            Raise(target, point, "Down", args);
        }

        public static void MouseMove(UIElement target, Point point)
        {
            Raise(target, point, "Move", new MouseEventArgs());
        }

        public static void MouseUp(UIElement target, Point point)
        {
            Raise(target, point, "Up", new MouseButtonEventArgs());
        }

        /// <summary>
        /// The point is relative to the target; the event bubbles to its parents as in Silverlight.
        /// </summary>
        private static void Raise(UIElement target, Point point, string kind, MouseEventArgs args)
        {
            Point offset = OffsetOf(target);
            args.RootPoint = new Point(point.X + offset.X, point.Y + offset.Y);
            Invoke(delegate
            {
                MouseButtonEventArgs button = args as MouseButtonEventArgs;
                for (UIElement element = target; element != null; element = element.VisualParent)
                {
                    element.RaiseMouse(kind, args);
                    if (button != null && button.Handled)
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Where an element sits in page coordinates: the plain layout places children of a Canvas
        /// at Canvas.Left/Top and every other child at its parent's corner.
        /// </summary>
        internal static Point OffsetOf(UIElement element)
        {
            double x = 0.0;
            double y = 0.0;
            while (element != null)
            {
                if (element.VisualParent is Canvas)
                {
                    x += (double)element.GetValue(Canvas.LeftProperty);
                    y += (double)element.GetValue(Canvas.TopProperty);
                }
                element = element.VisualParent;
            }
            return new Point(x, y);
        }

        /// <summary>
        /// Runs a piece of UI work; an exception goes to Application.UnhandledException and, left
        /// unhandled, ends the run.
        /// </summary>
        internal static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (Application.Current == null || !Application.Current.RaiseUnhandled(ex))
                {
                    throw;
                }
            }
        }

        private static void Step()
        {
            DateTime now = DateTime.UtcNow;
            foreach (DispatcherTimer timer in Timers.ToArray())
            {
                if (Timers.Contains(timer) && timer.Due <= now)
                {
                    Invoke(timer.RaiseTick);
                }
            }
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            for (int i = 0; i < 1000; i++)
            {
                Action action = dispatcher.Dequeue();
                if (action == null)
                {
                    break;
                }
                Invoke(action);
            }
            if (now >= _nextFrame)
            {
                _nextFrame = now + FrameTime;
                Invoke(CompositionTarget.RaiseRendering);
                Layout();
            }
            else
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// The plain layout pass over the shown trees (the RootVisual and the open ChildWindows).
        /// </summary>
        private static void Layout()
        {
            List<FrameworkElement> visited = new List<FrameworkElement>();
            List<UIElement> roots = new List<UIElement>();
            if (Application.Current != null && Application.Current.RootVisual != null)
            {
                roots.Add(Application.Current.RootVisual);
            }
            roots.AddRange(Windows);
            foreach (UIElement root in roots)
            {
                Visit(root, true, visited);
            }
            foreach (FrameworkElement element in visited)
            {
                Invoke(element.RaiseLayoutUpdated);
            }
        }

        /// <summary>
        /// An element's size is its Width/Height where set, else an Image's source pixel size, else
        /// 0; it is 0 while it or a parent is Collapsed. Loaded is raised when it first joins a shown
        /// tree, SizeChanged when its size differs from the last pass.
        /// </summary>
        private static void Visit(UIElement element, bool shown, List<FrameworkElement> visited)
        {
            bool visible = shown && element.Visibility == Visibility.Visible;
            Size size = visible ? Renderer.BoxOf(element) : new Size(0, 0);
            FrameworkElement fe = element as FrameworkElement;
            if (!element.IsLoaded)
            {
                element.IsLoaded = true;
                if (fe != null)
                {
                    Invoke(fe.RaiseLoaded);
                }
            }
            if (size.Width != element.RenderSize.Width || size.Height != element.RenderSize.Height)
            {
                element.RenderSize = size;
                if (fe != null)
                {
                    Invoke(delegate { fe.RaiseSizeChanged(size); });
                }
            }
            if (fe != null)
            {
                visited.Add(fe);
            }
            foreach (UIElement child in new List<UIElement>(element.VisualChildren()))
            {
                Visit(child, visible, visited);
            }
        }
    }
}
