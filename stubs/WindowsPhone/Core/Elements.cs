// Stand-in for the phone platform's element tree (System.Windows, Silverlight): properties kept in plain fields or a
// dictionary, parents and children, Loaded/Unloaded when an element joins or leaves the tree under the root visual or an
// open Popup. No layout and no rendering: ActualWidth/ActualHeight is Width/Height where set, else the parent's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public partial class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> m_values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        public void SetValue(DependencyProperty dp, object value)
        {
            // Unlike Silverlight, whose SetValue stores into the property system without calling
            // the CLR property, this sets a same-named writable property by reflection when this
            // object is of the owner type, else keeps the value in a dictionary.
            var property = GetType().GetProperty(dp.Name);
            if (property != null && property.CanWrite && dp.OwnerType.IsInstanceOfType(this))
                property.SetValue(this, value);
            else
                m_values[dp] = value;
        }
    }

    public partial class DependencyProperty
    {
        internal DependencyProperty(string name, Type ownerType) { Name = name; OwnerType = ownerType; }
        public string Name { get; private set; }
        public Type OwnerType { get; private set; }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    /// <summary>
    /// Only NoWrap exists here; the platform also has Wrap, and a Wrap attribute makes the loader's
    /// Enum.Parse throw.
    /// </summary>
    public enum TextWrapping { NoWrap }

    public partial struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public partial struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public partial class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public partial class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;
        public Transform RenderTransform { get; set; }
        public Projection Projection { get; set; }
        public bool IsHitTestVisible { get; set; } = true;

        public event EventHandler<GestureEventArgs> Tap;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>The element's parent in the tree (a panel, a content holder or a Popup).</summary>
        internal DependencyObject TreeParent;

        internal virtual IEnumerable<UIElement> TreeChildren { get { return Enumerable.Empty<UIElement>(); } }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            // Identity whatever the two elements' positions, unlike Silverlight, which maps
            // between their coordinate spaces.
            return new GeneralTransform();
        }

        /// <summary>The user taps the element: Tap is raised on it.</summary>
        public void RaiseTap()
        {
            if (Tap != null) Tap(this, new GestureEventArgs());
        }

        /// <summary>The user lifts the finger that touched the element: MouseLeftButtonUp is raised on it.</summary>
        public void RaiseMouseLeftButtonUp()
        {
            if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, new MouseButtonEventArgs());
        }

        internal bool IsLive
        {
            get
            {
                DependencyObject node = this;
                while (node != null)
                {
                    if (Application.Current != null && ReferenceEquals(node, Application.Current.RootVisual)) return true;
                    var popup = node as Popup;
                    if (popup != null && popup.IsOpen && !ReferenceEquals(popup, this)) return true;
                    var element = node as UIElement;
                    node = element == null ? null : element.TreeParent;
                }
                return false;
            }
        }

        /// <summary>Sets the parent of a child joining this element; Loaded follows on the dispatcher, as after a layout pass.</summary>
        internal void Adopt(UIElement child)
        {
            if (child == null) return;
            child.TreeParent = this;
            child.RaiseLoadedLater();
        }

        internal void RaiseLoadedLater()
        {
            Dispatcher.BeginInvoke(() => { if (IsLive) RaiseLoadedTree(); });
        }

        internal void Release(UIElement child)
        {
            if (child == null || !ReferenceEquals(child.TreeParent, this)) return;
            bool wasLive = child.IsLive;
            child.TreeParent = null;
            if (wasLive) child.RaiseUnloadedTree();
        }

        internal void RaiseLoadedTree()
        {
            var fe = this as FrameworkElement;
            if (fe != null) fe.OnLoaded();
            foreach (var child in TreeChildren.ToList()) if (child != null) child.RaiseLoadedTree();
        }

        internal void RaiseUnloadedTree()
        {
            foreach (var child in TreeChildren.ToList()) if (child != null) child.RaiseUnloadedTree();
            var fe = this as FrameworkElement;
            if (fe != null) fe.OnUnloaded();
        }
    }

    public partial class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public string Name { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public Style Style { get; set; }
        public DependencyObject Parent { get { return TreeParent; } }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;

        public double ActualWidth
        {
            get { return Actual(Width, e => e.ActualWidth, Application.Current == null ? 0 : Application.Current.Host.Content.ActualWidth); }
        }

        public double ActualHeight
        {
            get { return Actual(Height, e => e.ActualHeight, Application.Current == null ? 0 : Application.Current.Host.Content.ActualHeight); }
        }

        private double Actual(double own, Func<FrameworkElement, double> parentSize, double screen)
        {
            // Silverlight reports the size from the last layout pass, 0 before any; here a set
            // size wins, and a Popup's child or the root visual takes the host's size.
            if (!double.IsNaN(own)) return own;
            if (TreeParent is Popup || (Application.Current != null && ReferenceEquals(this, Application.Current.RootVisual))) return screen;
            var parent = TreeParent as FrameworkElement;
            return parent != null ? parentSize(parent) : 0;
        }

        public object FindName(string name)
        {
            object found;
            for (UIElement node = this; node != null; node = node.TreeParent as UIElement)
            {
                var fe = node as FrameworkElement;
                // Beyond Silverlight, which looks only in the XAML namescope, a name found in no
                // enclosing scope is searched for by Name through this element's subtree.
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found)) return found;
            }
            return FindInTree(this, name);
        }

        private static object FindInTree(UIElement node, string name)
        {
            var fe = node as FrameworkElement;
            if (fe != null && fe.Name == name) return fe;
            foreach (var child in node.TreeChildren)
            {
                if (child == null) continue;
                var found = FindInTree(child, name);
                if (found != null) return found;
            }
            return null;
        }

        internal void OnLoaded()
        {
            if (Loaded != null) Loaded(this, new RoutedEventArgs());
            // LayoutUpdated is raised once with each Loaded here; on the platform it follows every
            // layout pass.
            if (LayoutUpdated != null) LayoutUpdated(this, EventArgs.Empty);
        }

        internal void OnUnloaded()
        {
            if (Unloaded != null) Unloaded(this, new RoutedEventArgs());
        }
    }

    public partial class Style
    {
    }

    public partial class ResourceDictionary : Dictionary<object, object>
    {
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public partial struct GridLength
    {
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }
}

namespace System.Windows.Input
{
    public partial class GestureEventArgs : RoutedEventArgs
    {
    }

    public partial class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public partial class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Documents
{
    /// <summary>Placeholder: a file imports this namespace and uses nothing in it.</summary>
    public class TextElement : DependencyObject
    {
    }
}

namespace System.Windows.Ink
{
    /// <summary>Placeholder: a file imports this namespace and uses nothing in it.</summary>
    public class Stroke : DependencyObject
    {
    }
}
