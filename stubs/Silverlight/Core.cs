// Stand-in of the Silverlight host: the core types of System.Windows (values, dependency objects,
// elements, the application) that src/ calls, run on .NET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// Negative sizes are accepted here, while Silverlight's Rect constructor throws for a
        /// negative width or height.
        /// </summary>
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public double Left
        {
            get { return X; }
        }

        public double Top
        {
            get { return Y; }
        }
    }

    public struct Thickness
    {
        public Thickness(double uniform)
        {
            Left = uniform;
            Top = uniform;
            Right = uniform;
            Bottom = uniform;
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    /// <summary>
    /// A property key with its default value; values live in each DependencyObject.
    /// </summary>
    public class DependencyProperty
    {
        internal object DefaultValue;

        internal DependencyProperty(object defaultValue)
        {
            DefaultValue = defaultValue;
        }
    }

    public class DependencyObject
    {
        private Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value))
            {
                return value;
            }
            return dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // The value is stored as given, with no type check against the property and no change
            // notification, unlike Silverlight.
            _values[dp] = value;
        }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; private set; }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class UIElement : DependencyObject
    {
        private Visibility _visibility = Visibility.Visible;
        internal UIElement VisualParent;
        internal bool IsLoaded;
        internal Size RenderSize;

        public UIElement()
        {
            Opacity = 1.0;
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set { _visibility = value; }
        }

        public double Opacity { get; set; }
        public Geometry Clip { get; set; }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public Effect Effect { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        /// <summary>
        /// The host routes each mouse event to the element it names, so capture changes nothing.
        /// </summary>
        public bool CaptureMouse()
        {
            // Silverlight can return false, for example when another element already holds the
            // capture.
            return true;
        }

        public void ReleaseMouseCapture()
        {
        }

        /// <summary>
        /// The elements drawn inside this one, in drawing order.
        /// </summary>
        internal virtual IEnumerable<UIElement> VisualChildren()
        {
            return new UIElement[0];
        }

        /// <summary>
        /// Only the element named gets the event: nothing bubbles to parents as Silverlight's mouse
        /// events do, and MouseEnter and MouseLeave are never raised.
        /// </summary>
        internal void RaiseMouse(string name, MouseEventArgs e)
        {
            if (name == "Down" && MouseLeftButtonDown != null)
            {
                MouseLeftButtonDown(this, (MouseButtonEventArgs)e);
            }
            else if (name == "Up" && MouseLeftButtonUp != null)
            {
                MouseLeftButtonUp(this, (MouseButtonEventArgs)e);
            }
            else if (name == "Move" && MouseMove != null)
            {
                MouseMove(this, e);
            }
        }

        internal static void Adopt(UIElement parent, UIElement child)
        {
            if (child != null)
            {
                child.VisualParent = parent;
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
            Resources = new ResourceDictionary();
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public Cursor Cursor { get; set; }
        public ResourceDictionary Resources { get; set; }

        public double ActualWidth
        {
            get { return RenderSize.Width; }
        }

        public double ActualHeight
        {
            get { return RenderSize.Height; }
        }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        /// <summary>
        /// Looks the name up in the name scope of this element or of the nearest parent that has one.
        /// </summary>
        public object FindName(string name)
        {
            UIElement element = this;
            while (element != null)
            {
                FrameworkElement fe = element as FrameworkElement;
                if (fe != null && fe.NameScope != null)
                {
                    object found;
                    if (fe.NameScope.TryGetValue(name, out found))
                    {
                        return found;
                    }
                }
                // A name missing from the nearest scope is also looked for in outer scopes,
                // whereas Silverlight searches only the namescope the element belongs to.
                element = element.VisualParent;
            }
            return null;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
        }

        internal void RaiseSizeChanged(Size current)
        {
            if (SizeChanged != null)
            {
                SizeChanged(this, new SizeChangedEventArgs { NewSize = current });
            }
        }

        internal void RaiseLayoutUpdated()
        {
            if (LayoutUpdated != null)
            {
                LayoutUpdated(this, EventArgs.Empty);
            }
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Application
    {
        private static Application _current;

        public Application()
        {
            _current = this;
            Resources = new ResourceDictionary();
        }

        public static Application Current
        {
            get { return _current; }
        }

        public ResourceDictionary Resources { get; set; }
        public UIElement RootVisual { get; set; }

        public bool IsRunningOutOfBrowser
        {
            // Fixed at false, so code on the out-of-browser path never runs under this stub.
            get { return false; }
        }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Reads the embedded XAML named by a "/Assembly;component/file.xaml" URI onto the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            int split = path.IndexOf(";component/", StringComparison.Ordinal);
            string resourceName = path.Substring(split + ";component/".Length);
            Assembly assembly = component.GetType().Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                XamlReader.Load(stream, component);
            }
        }

        /// <summary>
        /// The application's content files, read from the folder the application assembly lies in.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // Files are read from disk next to the assembly instead of from the application
            // package, and the content type is passed as null.
            string folder = Path.GetDirectoryName(Current.GetType().Assembly.Location);
            string file = Path.Combine(folder, uriResource.OriginalString.TrimStart('/'));
            if (!File.Exists(file))
            {
                return null;
            }
            return new StreamResourceInfo(new MemoryStream(File.ReadAllBytes(file)), null);
        }

        internal void RaiseStartup()
        {
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs());
            }
        }

        internal void RaiseExit()
        {
            if (Exit != null)
            {
                Exit(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hands an exception from a handler to UnhandledException; false when it stays unhandled.
        /// </summary>
        internal bool RaiseUnhandled(Exception ex)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null)
            {
                UnhandledException(this, args);
            }
            return args.Handled;
        }
    }

    public class Deployment
    {
        private static Deployment _current = new Deployment();
        private Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return _current; }
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }

    public enum MessageBoxResult
    {
        OK
    }

    /// <summary>
    /// Records and prints each message instead of showing a browser dialog.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            SilverlightHost.Messages.Add(messageBoxText);
            Console.WriteLine("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
