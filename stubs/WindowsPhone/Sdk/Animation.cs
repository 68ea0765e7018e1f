// Stands in for the phone platform: storyboards and double animations. Begin sets the start value, and the
// dispatcher's clock sets each later value (To, or a key frame's value) when its time comes; nothing in between.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; private set; }
        public override string ToString() { return TimeSpan.ToString(); }
    }

    /// <summary>A property named directly or through its DependencyProperty.</summary>
    public class PropertyPath
    {
        public PropertyPath(object path)
        {
            DependencyProperty dp = path as DependencyProperty;
            Path = dp != null ? dp.Name : (string)path;
        }

        public string Path { get; private set; }
    }
}

namespace System.Windows.Media.Animation
{
    public partial class Timeline
    {
        internal DependencyObject Target;
        internal PropertyPath TargetProperty;

        public Duration Duration { get; set; }

        internal virtual void Run() { }

        /// <summary>Sets the target property to value now, or after the given time of the dispatcher's clock.</summary>
        internal void SetAt(TimeSpan time, double value)
        {
            if (time <= TimeSpan.Zero)
            {
                Target.GetType().GetProperty(TargetProperty.Path).SetValue(Target, value);
                return;
            }
            DispatcherTimer timer = new DispatcherTimer { Interval = time };
            timer.Tick += (sender, e) => { timer.Stop(); SetAt(TimeSpan.Zero, value); };
            timer.Start();
        }
    }

    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.Target = target; }
        public static void SetTargetProperty(Timeline timeline, PropertyPath path) { timeline.TargetProperty = path; }

        public void Begin()
        {
            foreach (Timeline child in Children) child.Run();
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }

        internal override void Run()
        {
            if (From.HasValue) SetAt(TimeSpan.Zero, From.Value);
            if (To.HasValue) SetAt(Duration.TimeSpan, To.Value);
        }
    }

    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public List<DoubleKeyFrame> KeyFrames { get; } = new List<DoubleKeyFrame>();

        internal override void Run()
        {
            foreach (DoubleKeyFrame frame in KeyFrames) SetAt(frame.KeyTime.TimeSpan, frame.Value);
        }
    }

    public class DoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }
        public KeyTime KeyTime { get; set; }
    }

    public class EasingDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) { return new KeyTime { TimeSpan = timeSpan }; }
    }
}
