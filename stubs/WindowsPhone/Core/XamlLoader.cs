// Stand-in for the phone platform's XAML reader (Application.LoadComponent): builds the element tree of a component
// from its embedded XAML by reflection: elements, attributes, attached properties, property elements, content,
// x:Name, event attributes wired to the component's methods and {StaticResource} from the application's resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "Microsoft.Phone.Controls",
        };

        public static void Load(object component, Stream xaml)
        {
            var root = XDocument.Load(xaml).Root;
            var scope = new Dictionary<string, object>();
            var fe = component as FrameworkElement;
            if (fe != null) fe.NameScope = scope;
            Fill(component, root, component, scope);
        }

        /// <summary>The class a XAML document declares with x:Class.</summary>
        public static string ClassOf(Stream xaml)
        {
            return (string)XDocument.Load(xaml).Root.Attribute(XName.Get("Class", XamlNs));
        }

        private static object Create(XElement element, object component, Dictionary<string, object> scope)
        {
            var instance = Activator.CreateInstance(ResolveType(element.Name));
            Fill(instance, element, component, scope);
            return instance;
        }

        private static void Fill(object target, XElement element, object component, Dictionary<string, object> scope)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration) continue;
                string ns = attribute.Name.NamespaceName;
                string name = attribute.Name.LocalName;
                if (name == "Name" && (ns == XamlNs || ns == ""))
                {
                    Register(target, attribute.Value, scope);
                    continue;
                }
                if (ns != "") continue; // x:Class and the designer (d:) and compatibility (mc:) attributes
                int dot = name.IndexOf('.');
                if (dot > 0)
                {
                    // Only unprefixed attached properties reach here, since prefixed attributes
                    // were skipped above, so the owner is looked up in the presentation
                    // namespaces; an owner without a public static Set method leaves the attribute
                    // ignored.
                    SetAttached(target, ResolveType(XName.Get(name.Substring(0, dot), Presentation)), name.Substring(dot + 1), attribute.Value);
                    continue;
                }
                var evt = type.GetEvent(name);
                if (evt != null)
                {
                    var method = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, component, method));
                    continue;
                }
                var property = type.GetProperty(name);
                if (property == null) continue; // a look-only property the stand-in does not keep
                property.SetValue(target, Convert(attribute.Value, property.PropertyType));
            }

            foreach (var child in element.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    var property = type.GetProperty(local.Substring(dot + 1));
                    var dictionary = property.GetValue(target) as IDictionary;
                    if (dictionary != null)
                    {
                        foreach (var e in child.Elements()) dictionary[(string)e.Attribute(XName.Get("Key", XamlNs))] = Create(e, component, scope);
                        continue;
                    }
                    var items = child.Elements().Select(e => Create(e, component, scope)).ToList();
                    var list = property.GetValue(target) as IList;
                    if (list != null && !property.CanWrite)
                        foreach (var item in items) list.Add(item);
                    else
                        property.SetValue(target, items.FirstOrDefault());
                    continue;
                }
                AddContent(target, Create(child, component, scope));
            }
            // Text content is kept only for a TextBlock without child elements; on any other
            // element it is dropped.
            if (!element.HasElements && element.Value.Trim().Length > 0 && target is TextBlock)
                ((TextBlock)target).Text = element.Value.Trim();
        }

        private static void AddContent(object target, object item)
        {
            if (target is Panel) ((Panel)target).Children.Add((UIElement)item);
            else if (target is UserControl) ((UserControl)target).Content = (UIElement)item;
            else if (target is ContentControl) ((ContentControl)target).Content = item;
            else if (target is Border) ((Border)target).Child = (UIElement)item;
            else if (target is Popup) ((Popup)target).Child = (UIElement)item;
            else throw new InvalidOperationException(target.GetType().Name + " takes no content");
        }

        private static void Register(object target, string name, Dictionary<string, object> scope)
        {
            var fe = target as FrameworkElement;
            if (fe != null) fe.Name = name;
            scope[name] = target;
        }

        private static void SetAttached(object target, Type owner, string name, string value)
        {
            var setter = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
            if (setter == null) return;
            setter.Invoke(null, new[] { target, Convert(value, setter.GetParameters()[1].ParameterType) });
        }

        private static Type ResolveType(XName name)
        {
            IEnumerable<string> namespaces = PresentationNamespaces;
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
                namespaces = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var candidate in namespaces)
                {
                    var type = assembly.GetType(candidate + "." + name.LocalName);
                    if (type != null) return type;
                }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        internal static object Convert(string text, Type type)
        {
            // Only {StaticResource key} markup is understood, and the key is looked up only in the
            // application's resources, not in elements' resources; other markup such as {Binding}
            // reaches the conversions below as plain text.
            if (text.StartsWith("{StaticResource "))
            {
                string key = text.Substring("{StaticResource ".Length).TrimEnd('}').Trim();
                return Application.Current.Resources[key];
            }
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type == typeof(double)) return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Thickness))
            {
                var parts = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                return parts.Length == 1 ? new Thickness(parts[0]) : new Thickness(parts[0], parts[1], parts[2], parts[3]);
            }
            if (type == typeof(GridLength))
            {
                if (text == "Auto") return new GridLength(1, GridUnitType.Auto);
                if (text.EndsWith("*")) return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
            }
            if (typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush(Color.Parse(text));
            if (typeof(ImageSource).IsAssignableFrom(type)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
