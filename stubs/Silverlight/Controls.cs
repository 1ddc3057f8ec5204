// Stand-in of the Silverlight host: the controls of System.Windows.Controls that src/ and its XAML use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        private UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Silverlight throws when the element already has a parent; this stub just moves it to the
        /// new owner and leaves it in the old collection.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            UIElement.Adopt(_owner, item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].VisualParent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
            {
                item.VisualParent = null;
            }
            base.ClearItems();
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            return Children;
        }
    }

    public class RowDefinition
    {
        public object Height { get; set; }
    }

    public class ColumnDefinition
    {
        public object Width { get; set; }
    }

    public class Grid : Panel
    {
        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(0.0);
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get
            {
                return _child;
            }
            set
            {
                // As with panel children, an element that already has a parent is taken over here,
                // where Silverlight throws.
                UIElement.Adopt(this, value);
                _child = value;
            }
        }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            if (_child == null)
            {
                return new UIElement[0];
            }
            return new UIElement[] { _child };
        }
    }

    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// A plain flag: unlike Silverlight, setting it to false does not disable the elements
        /// inside this control.
        /// </summary>
        public bool IsEnabled { get; set; }
    }

    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get
            {
                return _content;
            }
            set
            {
                UIElement.Adopt(this, value as UIElement);
                _content = value;
            }
        }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            UIElement element = _content as UIElement;
            if (element == null)
            {
                return new UIElement[0];
            }
            return new UIElement[] { element };
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class Label : ContentControl
    {
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// What a click does; the host's input API calls it.
        /// </summary>
        protected internal virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        protected internal override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
            {
                System.Windows.Browser.HtmlPage.Window.Navigate(NavigateUri, TargetName);
            }
        }
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; }

        protected internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RangeBase : Control
    {
        private double _value;

        public RangeBase()
        {
            Maximum = 1.0;
        }

        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                double old = _value;
                // Changing Minimum or Maximum later does not clamp the value again here, unlike
                // Silverlight's RangeBase, which coerces Value when either limit moves.
                _value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (old != _value && ValueChanged != null)
                {
                    // The event arguments carry only the new value, while Silverlight's also give
                    // the old one.
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(_value));
                }
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public class Slider : RangeBase
    {
        public Slider()
        {
            Maximum = 10.0;
        }
    }

    public class ProgressBar : RangeBase
    {
        public ProgressBar()
        {
            Maximum = 100.0;
        }
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextBox : Control
    {
        private string _text = "";

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                string old = _text;
                _text = value ?? "";
                if (old != _text && TextChanged != null)
                {
                    TextChanged(this, new TextChangedEventArgs());
                }
            }
        }

        public event TextChangedEventHandler TextChanged;
    }

    public class PasswordBox : Control
    {
        public PasswordBox()
        {
            Password = "";
        }

        public string Password { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            Text = "";
        }

        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public Image()
        {
            Stretch = Stretch.Uniform;
        }

        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class WebBrowser : FrameworkElement
    {
    }

    /// <summary>
    /// A window over the page: Show adds it to the shown trees, DialogResult closes it.
    /// </summary>
    public class ChildWindow : ContentControl
    {
        private bool? _dialogResult;

        public string Title { get; set; }

        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                // Silverlight raises a cancellable Closing event before Closed; this stub has no
                // Closing, so closing can't be refused.
                Close();
            }
        }

        public event EventHandler Closed;

        public void Show()
        {
            if (!SilverlightHost.Windows.Contains(this))
            {
                SilverlightHost.Windows.Add(this);
            }
        }

        public void Close()
        {
            if (SilverlightHost.Windows.Remove(this) && Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// No tooltip is shown, so nothing is kept.
    /// </summary>
    public static class ToolTipService
    {
        /// <summary>
        /// The value is discarded, whereas Silverlight keeps it as an attached property and shows
        /// it on hover.
        /// </summary>
        public static void SetToolTip(DependencyObject element, object value)
        {
        }
    }

    /// <summary>
    /// The file the user picked; the host names it before the dialog opens.
    /// </summary>
    public class DialogFileInfo
    {
        private string _path;

        internal DialogFileInfo(string path)
        {
            _path = path;
        }

        public string Name
        {
            get { return Path.GetFileName(_path); }
        }

        public FileStream OpenRead()
        {
            return File.OpenRead(_path);
        }

        internal FileStream OpenReadWrite()
        {
            return new FileStream(_path, FileMode.Create, FileAccess.ReadWrite);
        }
    }

    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public DialogFileInfo File { get; private set; }

        /// <summary>
        /// Answers with the file the host named for the next dialog, or cancels when none is named.
        /// </summary>
        public bool? ShowDialog()
        {
            string path = SilverlightHost.TakeNextFile();
            if (path == null)
            {
                return false;
            }
            File = new DialogFileInfo(path);
            return true;
        }
    }

    public class SaveFileDialog
    {
        private DialogFileInfo _file;

        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }

        /// <summary>
        /// DefaultExt, Filter and FilterIndex are ignored; the host's path is used exactly as
        /// named.
        /// </summary>
        public bool? ShowDialog()
        {
            string path = SilverlightHost.TakeNextFile();
            if (path == null)
            {
                return false;
            }
            _file = new DialogFileInfo(path);
            return true;
        }

        public Stream OpenFile()
        {
            // Without a successful ShowDialog the field is null, so this fails with a null
            // reference, not Silverlight's InvalidOperationException.
            return _file.OpenReadWrite();
        }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
    }

    public class Rectangle : Shape
    {
    }

    public class Ellipse : Shape
    {
    }
}
