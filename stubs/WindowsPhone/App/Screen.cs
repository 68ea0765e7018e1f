// Stands in for looking at the phone's screen: the element tree under the root visual, one line per element
// (type, name, visibility, size).
using System.Collections.Generic;
using System.Windows;

namespace WindowsPhone.StandIn
{
    public static partial class Phone
    {
        public static List<string> Screen()
        {
            var lines = new List<string>();
            Describe(Application.Current.RootVisual, "", lines);
            return lines;
        }

        private static void Describe(UIElement element, string indent, List<string> lines)
        {
            if (element == null) return;
            var fe = element as FrameworkElement;
            lines.Add(indent + element.GetType().Name + (fe != null && fe.Name != null ? " " + fe.Name : "") + " " + element.Visibility
                + (fe != null ? " " + fe.ActualWidth + "x" + fe.ActualHeight : ""));
            foreach (var child in element.TreeChildren) Describe(child, indent + "  ", lines);
        }
    }
}
