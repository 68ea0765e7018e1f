// Stands in for the phone platform's DrawingSurface (it keeps the content provider and manipulation handler it is
// given; nothing is drawn) and touch input (Touch.FrameReported, raised when the host or a test reports a touch
// frame through Phone.ReportTouch).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public partial class DrawingSurface : FrameworkElement
    {
        public object ContentProvider { get; private set; }
        public object ManipulationHandler { get; private set; }

        public void SetContentProvider(object provider) { ContentProvider = provider; }
        public void SetManipulationHandler(object handler) { ManipulationHandler = handler; }
    }
}

namespace System.Windows.Input
{
    public enum TouchAction { Down = 1, Move = 2, Up = 3 }

    public sealed class TouchDevice
    {
        public int Id { get; internal set; }
    }

    public sealed class TouchPoint
    {
        public TouchAction Action { get; internal set; }
        public Point Position { get; internal set; }
        public TouchDevice TouchDevice { get; internal set; }
    }

    public sealed class TouchFrameEventArgs : EventArgs
    {
        private readonly TouchPoint[] m_points;

        internal TouchFrameEventArgs(TouchPoint[] points) { m_points = points; }

        /// <summary>The frame's points relative to an element: with no layout every element starts at the screen's corner.</summary>
        public IEnumerable<TouchPoint> GetTouchPoints(UIElement relativeTo)
        {
            return m_points;
        }
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public static class Touch
    {
        static Touch() { WindowsPhone.StandIn.Phone.Resets.Add(() => FrameReported = null); }

        public static event TouchFrameEventHandler FrameReported;

        internal static void Report(TouchFrameEventArgs e)
        {
            if (FrameReported != null) FrameReported(null, e);
        }
    }
}

namespace WindowsPhone.StandIn
{
    public static partial class Phone
    {
        /// <summary>A finger touches the screen at (x, y): a touch frame with that one point is reported.</summary>
        public static void ReportTouch(int id, TouchAction action, double x, double y)
        {
            Touch.Report(new TouchFrameEventArgs(new[] { new TouchPoint { Action = action, Position = new Point(x, y), TouchDevice = new TouchDevice { Id = id } } }));
        }
    }
}
