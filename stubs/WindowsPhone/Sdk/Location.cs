// Stands in for the phone platform: the location service. A watcher always has permission and reports,
// on the dispatcher, the position the host or a test puts in Phone.Location.
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;

namespace WindowsPhone.StandIn
{
    public static partial class Phone
    {
        private static GeoCoordinate location;

        /// <summary>A new run of the phone: no position, and the last run's watchers are gone.</summary>
        internal static void ForgetLocation()
        {
            location = null;
            GeoCoordinateWatcher.Started.Clear();
        }

        /// <summary>The phone's position; started watchers report each one set.</summary>
        public static GeoCoordinate Location
        {
            get { return location; }
            set
            {
                location = value;
                foreach (GeoCoordinateWatcher watcher in GeoCoordinateWatcher.Started.ToArray())
                    watcher.Report();
            }
        }
    }
}

namespace System.Device.Location
{
    /// <summary>
    /// Only Default is defined here; the platform's enum also has High.
    /// </summary>
    public enum GeoPositionAccuracy { Default }
    public enum GeoPositionPermission { Granted }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location) { Location = location; }
        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinateWatcher
    {
        internal static readonly List<GeoCoordinateWatcher> Started = new List<GeoCoordinateWatcher>();

        static GeoCoordinateWatcher() { WindowsPhone.StandIn.Phone.Resets.Add(WindowsPhone.StandIn.Phone.ForgetLocation); }

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }

        /// <summary>
        /// Fixed at Granted here; on the phone it follows the user's location setting and can be
        /// Denied.
        /// </summary>
        public GeoPositionPermission Permission { get { return GeoPositionPermission.Granted; } }
        /// <summary>
        /// Kept but ignored: every position set is reported, while the phone's watcher skips moves
        /// smaller than this threshold.
        /// </summary>
        public double MovementThreshold { get; set; }
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start()
        {
            Started.Add(this);
            Report();
        }

        public void Stop()
        {
            Started.Remove(this);
        }

        internal void Report()
        {
            GeoCoordinate location = WindowsPhone.StandIn.Phone.Location;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (!Started.Contains(this)) return;
                if (StatusChanged != null)
                    StatusChanged(this, new GeoPositionStatusChangedEventArgs(location == null ? GeoPositionStatus.NoData : GeoPositionStatus.Ready));
                if (location != null && PositionChanged != null)
                    PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(new GeoPosition<GeoCoordinate>(location)));
            });
        }
    }
}
