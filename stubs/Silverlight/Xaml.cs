// Stand-in of the Silverlight host: reads a XAML page at run time onto its component, as
// Application.LoadComponent does in Silverlight.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    internal class XamlReader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] FrameworkNamespaces = new string[]
        {
            "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Effects", "System.Windows"
        };

        private object _component;
        private Dictionary<string, object> _names = new Dictionary<string, object>();
        private List<IDictionary> _resources = new List<IDictionary>();

        internal static void Load(Stream stream, object component)
        {
            XamlReader reader = new XamlReader();
            reader._component = component;
            XElement root = XDocument.Load(stream).Root;
            reader.Apply(root, component);
            FrameworkElement element = component as FrameworkElement;
            if (element != null)
            {
                element.NameScope = reader._names;
            }
        }

        private object Create(XElement element)
        {
            object value = Activator.CreateInstance(ResolveType(element.Name.NamespaceName, element.Name.LocalName, element));
            Apply(element, value);
            return value;
        }

        private void Apply(XElement element, object target)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    continue;
                }
                string ns = attribute.Name.NamespaceName;
                string local = attribute.Name.LocalName;
                if (ns == XamlNamespace)
                {
                    if (local == "Name")
                    {
                        _names[attribute.Value] = target;
                    }
                    continue;
                }
                if (ns.Length > 0)
                {
                    continue;
                }
                if (local.Contains("."))
                {
                    SetAttached(element, target, local, attribute.Value);
                }
                else
                {
                    SetMember(target, local, attribute.Value);
                }
            }
            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                if (local.Contains("."))
                {
                    SetPropertyElement(target, local.Substring(local.IndexOf('.') + 1), child);
                }
                else
                {
                    AddContent(target, Create(child));
                }
            }
        }

        private void SetPropertyElement(object target, string name, XElement element)
        {
            PropertyInfo property = target.GetType().GetProperty(name);
            object current = property.GetValue(target);
            IDictionary dictionary = current as IDictionary;
            IList list = current as IList;
            foreach (XElement child in element.Elements())
            {
                object value = Create(child);
                if (dictionary != null)
                {
                    XAttribute key = child.Attribute(XName.Get("Key", XamlNamespace)) ?? child.Attribute(XName.Get("Name", XamlNamespace));
                    dictionary[key.Value] = value;
                    if (!_resources.Contains(dictionary))
                    {
                        _resources.Add(dictionary);
                    }
                }
                else if (list != null)
                {
                    list.Add(value);
                }
                else
                {
                    property.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// Only panels, borders, content controls and lists named Children or GradientStops take
        /// content here, and a child under any other parent is dropped without notice; Silverlight
        /// places content through the type's content property and reports a parent that takes none.
        /// </summary>
        private static void AddContent(object target, object child)
        {
            if (target is Panel)
            {
                ((Panel)target).Children.Add((UIElement)child);
            }
            else if (target is Border)
            {
                ((Border)target).Child = (UIElement)child;
            }
            else if (target is ContentControl)
            {
                ((ContentControl)target).Content = child;
            }
            else
            {
                foreach (PropertyInfo property in target.GetType().GetProperties())
                {
                    IList list = property.GetValue(target) as IList;
                    if (list != null && (property.Name == "Children" || property.Name == "GradientStops"))
                    {
                        list.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// An attribute such as Grid.Row or Canvas.Left, set through the owner's static XxxProperty field.
        /// </summary>
        private void SetAttached(XElement element, object target, string name, string text)
        {
            int dot = name.IndexOf('.');
            Type owner = ResolveType(element.GetDefaultNamespace().NamespaceName, name.Substring(0, dot), element);
            FieldInfo field = owner.GetField(name.Substring(dot + 1) + "Property", BindingFlags.Public | BindingFlags.Static);
            // An attached attribute whose owner has no matching property field is skipped here,
            // where Silverlight's parser raises an error.
            if (field == null)
            {
                return;
            }
            DependencyProperty property = (DependencyProperty)field.GetValue(null);
            ((DependencyObject)target).SetValue(property, ConvertValue(text, property.DefaultValue.GetType()));
        }

        /// <summary>
        /// An event is hooked to the component's method of that name; a property is converted and
        /// set; any other attribute (one that only places or styles an element) is left out.
        /// </summary>
        private void SetMember(object target, string name, string text)
        {
            EventInfo eventInfo = target.GetType().GetEvent(name);
            if (eventInfo != null)
            {
                MethodInfo method = _component.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, _component, method));
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            // An attribute that names neither an event nor a writable property is skipped here,
            // while Silverlight's parser fails on an unknown attribute.
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, ConvertValue(text, property.PropertyType));
            }
        }

        private object ConvertValue(string text, Type type)
        {
            // StaticResource is the only markup extension read, and its key is looked up in every
            // dictionary met so far in document order and then in the application's, with no walk
            // up the element tree as in Silverlight.
            if (text.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                return FindResource(text.Substring(16).TrimEnd('}').Trim());
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                type = underlying;
            }
            if (type == typeof(double))
            {
                return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(Thickness))
            {
                double[] parts = ParseNumbers(text);
                if (parts.Length == 1)
                {
                    return new Thickness(parts[0]);
                }
                if (parts.Length == 2)
                {
                    return new Thickness(parts[0], parts[1], parts[0], parts[1]);
                }
                return new Thickness(parts[0], parts[1], parts[2], parts[3]);
            }
            if (type == typeof(Point))
            {
                double[] parts = ParseNumbers(text);
                return new Point(parts[0], parts[1]);
            }
            // Types with no case above, such as brushes and colours, get the raw text here, where
            // Silverlight would run the type's converter.
            return text;
        }

        private static double[] ParseNumbers(string text)
        {
            string[] parts = text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] numbers = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                numbers[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
            }
            return numbers;
        }

        private object FindResource(string key)
        {
            foreach (IDictionary dictionary in _resources)
            {
                if (dictionary.Contains(key))
                {
                    return dictionary[key];
                }
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The presentation namespaces map to the framework's namespaces here; a clr-namespace names
        /// its CLR namespace, looked up here and in the component's assembly.
        /// </summary>
        private Type ResolveType(string xmlNamespace, string name, XElement context)
        {
            string[] namespaces = FrameworkNamespaces;
            if (xmlNamespace.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                // Any assembly part after the semicolon is dropped, so only this stub's assembly
                // and the component's are searched, unlike Silverlight, which loads the named
                // assembly.
                string clr = xmlNamespace.Substring(14);
                int semicolon = clr.IndexOf(';');
                namespaces = new string[] { semicolon < 0 ? clr : clr.Substring(0, semicolon) };
            }
            Assembly[] assemblies = new Assembly[] { typeof(XamlReader).Assembly, _component.GetType().Assembly };
            foreach (string ns in namespaces)
            {
                foreach (Assembly assembly in assemblies)
                {
                    Type type = assembly.GetType(ns + "." + name);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML type " + name + " in " + context.Name.LocalName);
        }
    }
}
