// Stand-in for the phone platform's controls (System.Windows.Controls, .Primitives, .Shapes): panels keep their
// Children; Border, Popup, ContentControl and UserControl keep their one child. Nothing is measured or drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public partial class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement m_owner;

        internal UIElementCollection(UIElement owner) { m_owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item.TreeParent != null) throw new InvalidOperationException("Element is already the child of another element.");
            base.InsertItem(index, item);
            m_owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            m_owner.Release(item);
        }
    }

    public partial class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> TreeChildren { get { return Children; } }
    }

    public partial class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = new DependencyProperty("Row", typeof(Grid));
        public static readonly DependencyProperty ColumnProperty = new DependencyProperty("Column", typeof(Grid));
        public static readonly DependencyProperty ColumnSpanProperty = new DependencyProperty("ColumnSpan", typeof(Grid));

        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }
        public static void SetColumn(UIElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static void SetColumnSpan(UIElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    public partial class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
    }

    public partial class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    public partial class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty("Left", typeof(Canvas));
        public static readonly DependencyProperty TopProperty = new DependencyProperty("Top", typeof(Canvas));
        public static readonly DependencyProperty ZIndexProperty = new DependencyProperty("ZIndex", typeof(Canvas));

        public static void SetLeft(UIElement element, double value) { element.SetValue(LeftProperty, value); }
        public static void SetTop(UIElement element, double value) { element.SetValue(TopProperty, value); }
    }

    /// <summary>
    /// Horizontal is the only value here, so a new StackPanel's Orientation is Horizontal, while on
    /// the platform it defaults to Vertical.
    /// </summary>
    public enum Orientation { Horizontal }

    public partial class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public partial class Border : FrameworkElement
    {
        private UIElement m_child;
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }

        public UIElement Child
        {
            get { return m_child; }
            set { Release(m_child); m_child = value; Adopt(value); }
        }

        internal override IEnumerable<UIElement> TreeChildren { get { return new[] { m_child }; } }
    }

    public partial class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        /// <summary>
        /// A new TextBlock's FontSize is 0 here, while the platform gives it a nonzero default
        /// size.
        /// </summary>
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public partial class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public partial class Control : FrameworkElement
    {
        public Brush Background { get; set; }
    }

    public partial class ContentControl : Control
    {
        private object m_content;

        public object Content
        {
            get { return m_content; }
            set { Release(m_content as UIElement); m_content = value; Adopt(value as UIElement); }
        }

        /// <summary>
        /// Content that is not a UIElement, such as a string, adds no element to the tree here,
        /// whereas the platform shows it through its template as a generated text element.
        /// </summary>
        internal override IEnumerable<UIElement> TreeChildren { get { return new[] { m_content as UIElement }; } }
    }

    public partial class UserControl : Control
    {
        private UIElement m_content;

        public UIElement Content
        {
            get { return m_content; }
            set { Release(m_content); m_content = value; Adopt(value); }
        }

        internal override IEnumerable<UIElement> TreeChildren { get { return new[] { m_content }; } }
    }
}

namespace System.Windows.Controls.Primitives
{
    public partial class Popup : FrameworkElement
    {
        private UIElement m_child;
        private bool m_isOpen;

        public UIElement Child
        {
            get { return m_child; }
            set { Release(m_child); m_child = value; Adopt(value); }
        }

        public bool IsOpen
        {
            get { return m_isOpen; }
            set
            {
                if (m_isOpen == value) return;
                m_isOpen = value;
                if (m_child == null) return;
                if (value) m_child.RaiseLoadedLater(); else m_child.RaiseUnloadedTree();
            }
        }

        internal override IEnumerable<UIElement> TreeChildren { get { return new[] { m_child }; } }
    }
}

namespace System.Windows.Shapes
{
    public partial class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }
    }
}
