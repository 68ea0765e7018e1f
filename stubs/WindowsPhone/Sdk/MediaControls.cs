// Stands in for the phone platform: MediaElement, Slider and ProgressBar. The media element decodes nothing:
// opening a source reports it opened (length unknown, 0) on the dispatcher, and Play/Pause/Stop move its state.
using System;
using System.Windows.Media;

namespace System.Windows
{
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; set; }
    }
}

namespace System.Windows.Media
{
    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped }
}

namespace System.Windows.Controls
{
    public class MediaElement : FrameworkElement
    {
        private Uri source;

        public bool AutoPlay { get; set; } = true;
        public double Volume { get; set; } = 0.5;
        public bool IsMuted { get; set; }
        public MediaElementState CurrentState { get; private set; }
        public Duration NaturalDuration { get; private set; }
        public TimeSpan Position { get; set; }
        public bool CanPause { get { return CurrentState == MediaElementState.Playing; } }
        public bool CanSeek { get { return source != null; } }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler CurrentStateChanged;

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                Position = TimeSpan.Zero;
                SetState(value == null ? MediaElementState.Closed : MediaElementState.Opening);
                if (value == null) return;
                Dispatcher.BeginInvoke(() =>
                {
                    if (source != value) return;
                    if (MediaOpened != null) MediaOpened(this, new RoutedEventArgs { OriginalSource = this });
                    SetState(AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped);
                });
            }
        }

        public void Play() { if (source != null) SetState(MediaElementState.Playing); }
        public void Pause() { if (CanPause) SetState(MediaElementState.Paused); }
        public void Stop() { if (source != null) { Position = TimeSpan.Zero; SetState(MediaElementState.Stopped); } }

        private void SetState(MediaElementState state)
        {
            if (CurrentState == state) return;
            CurrentState = state;
            if (CurrentStateChanged != null) CurrentStateChanged(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Slider : Control
    {
        private double value;

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 10;
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Value
        {
            get { return value; }
            set
            {
                double old = this.value;
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (old != this.value && ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, this.value));
            }
        }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }
}
