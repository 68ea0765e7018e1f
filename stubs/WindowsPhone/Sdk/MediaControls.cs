// Stands in for the phone platform: MediaElement, Slider and ProgressBar. The media element decodes nothing: a source
// opens on the dispatcher with the stand-in length (Phone.MediaLength), or fails with the text a test gives it in
// Phone.MediaFailures; the position runs with the dispatcher's clock while playing, and MediaEnded comes at the end.
// State changes are reported on the dispatcher, as the phone does.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Threading;
using WindowsPhone.StandIn;

namespace WindowsPhone.StandIn
{
    public static partial class Phone
    {
        internal static readonly TimeSpan DefaultMediaLength = TimeSpan.FromSeconds(30);

        /// <summary>The length of each media source the phone opens.</summary>
        public static TimeSpan MediaLength { get; set; } = DefaultMediaLength;

        /// <summary>Media sources (by address) that fail to open, with the error text the player reports.</summary>
        public static readonly Dictionary<string, string> MediaFailures = new Dictionary<string, string>();
    }
}

namespace System.Windows
{
    /// <summary>
    /// These args carry no OldValue or NewValue here, unlike the platform's, so ValueChanged
    /// handlers can read only the slider itself.
    /// </summary>
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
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
        private readonly DispatcherTimer end = new DispatcherTimer();
        private Uri source;
        private bool opened, playAsked;
        private TimeSpan position, playedFrom;

        static MediaElement()
        {
            Phone.Resets.Add(() => { Phone.MediaLength = Phone.DefaultMediaLength; Phone.MediaFailures.Clear(); });
        }

        public MediaElement()
        {
            end.Tick += (s, e) =>
            {
                Stop();
                if (MediaEnded != null) MediaEnded(this, new RoutedEventArgs());
            };
        }

        public bool AutoPlay { get; set; } = true;
        public double Volume { get; set; } = 0.5;
        public bool IsMuted { get; set; }
        public MediaElementState CurrentState { get; private set; }
        public Duration NaturalDuration { get; private set; }
        /// <summary>
        /// True for any opened source here; on the phone they depend on the media that was opened.
        /// </summary>
        public bool CanPause { get { return opened; } }
        public bool CanSeek { get { return opened; } }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler CurrentStateChanged;

        public TimeSpan Position
        {
            get { return CurrentState == MediaElementState.Playing ? position + Phone.Now - playedFrom : position; }
            set
            {
                position = value;
                if (CurrentState == MediaElementState.Playing) PlayFrom();
            }
        }

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                opened = playAsked = false;
                SetState(value == null ? MediaElementState.Closed : MediaElementState.Opening);
                position = TimeSpan.Zero;
                if (value == null) return;
                Dispatcher.BeginInvoke(() =>
                {
                    if (!ReferenceEquals(source, value)) return;
                    string failure;
                    if (Phone.MediaFailures.TryGetValue(value.OriginalString, out failure))
                    {
                        SetState(MediaElementState.Closed);
                        if (MediaFailed != null) MediaFailed(this, new ExceptionRoutedEventArgs { ErrorException = new Exception(failure) });
                        return;
                    }
                    opened = true;
                    NaturalDuration = new Duration(Phone.MediaLength);
                    if (MediaOpened != null) MediaOpened(this, new RoutedEventArgs());
                    SetState(AutoPlay || playAsked ? MediaElementState.Playing : MediaElementState.Stopped);
                });
            }
        }

        public void Play()
        {
            if (opened) SetState(MediaElementState.Playing);
            else playAsked = source != null;
        }

        public void Pause() { if (CurrentState == MediaElementState.Playing) SetState(MediaElementState.Paused); }

        public void Stop()
        {
            if (!opened) return;
            SetState(MediaElementState.Stopped);
            position = TimeSpan.Zero;
        }

        private void PlayFrom()
        {
            playedFrom = Phone.Now;
            end.Interval = NaturalDuration.TimeSpan - position;
            end.Start();
        }

        /// <summary>The state changes now; listeners hear of it on the dispatcher, unless it has changed again by then.</summary>
        private void SetState(MediaElementState state)
        {
            if (CurrentState == state) return;
            position = Position;
            end.Stop();
            CurrentState = state;
            if (state == MediaElementState.Playing) PlayFrom();
            Dispatcher.BeginInvoke(() =>
            {
                if (CurrentState == state && CurrentStateChanged != null) CurrentStateChanged(this, new RoutedEventArgs());
            });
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
                if (old != this.value && ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>());
            }
        }
    }

    /// <summary>
    /// Only IsIndeterminate is kept; the platform's ProgressBar also has a Minimum, Maximum and
    /// Value range.
    /// </summary>
    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }
}
