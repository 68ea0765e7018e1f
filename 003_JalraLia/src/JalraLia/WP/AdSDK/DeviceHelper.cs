/*
 * Gathers device, application, network and location details through static members whose state
 * every caller shares. Location comes from one GeoCoordinateWatcher: StartGeoService creates it,
 * its position events overwrite one shared UserLatLong, and a use count kept by Attach and Detach
 * decides when Detach stops it. GetDeviceInfo builds one DeviceInfo, fills the identity fields on
 * the first call only, and refreshes screen size, network type and orientation on every call.
 * Network type is looked up on a thread-pool thread, so each call returns the value stored by an
 * earlier lookup and raises NetworkInterfaceTypeFound when the new one is ready.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Xml.Linq;

using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Windows.Phone.System.Analytics;

namespace JalraLia.WP.AdSDK
{
    internal class DeviceHelper
    {
        //Reference counting to make sure we do not run geoWatcher forever
        static volatile int users = 0;
        /// <summary>
        /// Created at most once by StartGeoService and cleared only by Detach once the use count
        /// drops to zero or below.
        /// </summary>
        static System.Device.Location.GeoCoordinateWatcher geoWatcher = null;
        static double movementThreashold = 1000; // In Meters
        /// <summary>
        /// NaN means no position has arrived yet; this one instance is changed in place and handed
        /// out by GetGeoLocation.
        /// </summary>
        static UserLatLong location = new UserLatLong { Lat = Double.NaN, Long = Double.NaN };
        /// <summary>
        /// Holds the last result of the background network lookup; it stays empty until the first
        /// lookup finishes.
        /// </summary>
        static string networkType = String.Empty;
        static DeviceInfo deviceInformation = null;
        static string applicationInstanceId;
        /// <summary>
        /// Shared out target for every DeviceExtendedProperties lookup below, so each read
        /// overwrites the value left by the previous one.
        /// </summary>
        static object deviceManufacturerName = null;
        static string deviceScreenOrientation = string.Empty;

        /// <summary>
        /// Does nothing when the user has not enabled GPS or when a watcher already exists. Without
        /// permission the watcher is still kept but never started, so later calls skip creation
        /// until Detach clears it.
        /// </summary>
        public static void StartGeoService(bool hasUserEnabledGPS)
        {
            if (hasUserEnabledGPS)
            {
                try
                {
                    if (geoWatcher == null)
                    {
                        geoWatcher = new System.Device.Location.GeoCoordinateWatcher(System.Device.Location.GeoPositionAccuracy.Default);
                        // Request Geo Location manager to resume the system if it was idle
                        if (geoWatcher.Permission == System.Device.Location.GeoPositionPermission.Granted)
                        {
                            // Start the event at only bigger distance changes (ie. 1000 Meters) so that
                            // the app performance does not suffer by getting location at every change
                            geoWatcher.MovementThreshold = movementThreashold;
                            geoWatcher.StatusChanged += OnGPSStatusChanged;
                            geoWatcher.PositionChanged += OnGPSPositionChanged;
                            geoWatcher.Start();
                        }
                        else
                        {
                            SDKUtility.LogError("DeviceHelper::StartGeoService. No permission to start location service");
                        }
                    }
                }
                catch (UnauthorizedAccessException) //Microsoft provides Location Absolute Permission but does not provide a method to check
                {
                    SDKUtility.LogError("No permission to start location service");
                }
            }
        }

        private static void OnGPSPositionChanged(object sender, System.Device.Location.GeoPositionChangedEventArgs<System.Device.Location.GeoCoordinate> e)
        {
            // GPS position has changed update the location at regular intervals
            UpdateGeoLocation(e.Position.Location.Latitude, e.Position.Location.Longitude);
        }

        /// <summary>
        /// Example: two Attach calls and then one Detach leave the count at 1 and the watcher
        /// running; a second Detach brings the count to 0, stops the watcher and drops it, so the
        /// next StartGeoService creates a fresh one.
        /// </summary>
        public static void Detach()
        {
            users--;
            if (users <= 0)
            {
                if (geoWatcher != null)
                {
                    geoWatcher.Stop();
                    geoWatcher = null;
                }
            }
        }

        /// <summary>
        /// Only counts a user; starting the watcher is left to StartGeoService.
        /// </summary>
        public static void Attach()
        {
            users++;
        }

        private static void OnGPSStatusChanged(object sender, System.Device.Location.GeoPositionStatusChangedEventArgs e)
        {
            // Each status case only breaks, so positions reach the helper through
            // OnGPSPositionChanged alone.
            switch (e.Status)
            {
                case System.Device.Location.GeoPositionStatus.Disabled:
                    break;
                case System.Device.Location.GeoPositionStatus.Initializing:
                    break;
                case System.Device.Location.GeoPositionStatus.NoData:
                    break;
                case System.Device.Location.GeoPositionStatus.Ready:
                    // Should be able to get the location early enough. We might have to get the station info based on location eventually.
                    break;
            }
        }

        static private void UpdateGeoLocation(double latitude, double longitude)
        {
            // Writes into the shared instance instead of replacing it, so a UserLatLong obtained
            // earlier from GetGeoLocation shows the new values.
            location.Lat = latitude;
            location.Long = longitude;
        }

        public static UserLatLong GetGeoLocation()
        {
            // Returns the shared object itself; both fields read NaN until the first position
            // event.
            return location;
        }

        public static DeviceInfo GetDeviceInfo()
        {
            if (deviceInformation == null)
            {
                deviceInformation = new DeviceInfo();
                deviceInformation.DeviceName = GetDeviceName;
                deviceInformation.DeviceManufacturer = GetDeviceManufacturer;
                deviceInformation.DeviceUniqueID = GetDeviceUniqueID;
                deviceInformation.ApplicationId = GetApplicationId;
                deviceInformation.ApplicationName = GetApplicationName;
                deviceInformation.ApplicationVersion = GetApplicationVersion;
                deviceInformation.CurrentCulture = GetCurrentCulture;
                deviceInformation.ApplicationInstanceId = GetApplicationInstanceId();

            }
            // These three can change while the app runs, so they are refreshed on every call,
            // unlike the cached identity fields above.
            deviceInformation.DeviceScreenSize = GetDeviceScreenSize;
            // Returns the previous lookup's result, which is empty on the very first call; the
            // fresh value comes later through NetworkInterfaceTypeFound.
            deviceInformation.DeviceNetworkInfo = GetNetworkInterfaceType();
            deviceInformation.DeviceScreenOrientation = GetDeviceScreenOrientation;

            return deviceInformation;
        }
        #region DeviceInfo

        /// <summary>
        /// Resolution of the device, which is based on the device type - WXGA, ....
        /// Since we are restricting this SDK to phones only those devices which have screens <800 * 480 pixels are not supported
        /// </summary>
        /// 
        private static string GetDeviceScreenSize
        {
            get
            {
                // Width and height of the app's root content, e.g. "480*800"; double.ToString
                // follows the current culture, which affects fractional sizes.
                return System.Windows.Application.Current.Host.Content.ActualWidth.ToString() + "*" + System.Windows.Application.Current.Host.Content.ActualHeight.ToString();
            }
        }

        private static string GetDeviceScreenOrientation
        {
            get
            {
                //Fetch the orientation of the device from the application page rather then device itself since we are sending the additional orientation
                //Support to the server for easier targetting of the ads over the device
                {   
                    // Each read resets the backing field to "1", so the fallback is portrait-up
                    // whatever value the setter stored.
                    deviceScreenOrientation = "1";
                    Microsoft.Phone.Controls.PhoneApplicationPage page = Helper.GetCurrentPage();
                    if(page != null)
                    {
                        // Example: LandscapeLeft becomes "LANDSCAPELEFT" and maps to "3"; a name
                        // not listed here, or no current page, falls back to "1".
                        switch (page.Orientation.ToString().ToUpper())
                        {
                            case "PORTRAITUP":
                                return "1";
                            case "PORTRAITDOWN":
                                return "2";
                            case "LANDSCAPELEFT":
                                return "3";
                            case "LANDSCAPERIGHT":
                                return "4";
                        }
                    }
                    return deviceScreenOrientation;
                }
            }
            
            set
            {
                deviceScreenOrientation = value;
            }
        }

        /// <summary>
        /// Product ID of the application read from WMAppManifest.xml
        /// </summary>
        /// 
        private static string GetApplicationId
        {
            get
            {
                using (var stream = TitleContainer.OpenStream("WMAppManifest.xml"))
                {
                    var appManifest = XElement.Load(stream);
                    var id = appManifest.Descendants("App")
                        .Select(app => app.Attribute("ProductID").Value).FirstOrDefault();


                    // An empty or missing ProductID falls back to Guid.Empty as text. Otherwise
                    // the value is reparsed, which drops braces and lowercases the hex digits; a
                    // value that is not a GUID throws FormatException.
                    return string.IsNullOrEmpty(id)
                        ? Guid.Empty.ToString()
                        : new Guid(id).ToString();
                }
            }
        }

        /// <summary>
        /// This is the root space
        /// </summary>
        private static string GetApplicationName
        {
            get
            {
                return System.Windows.Application.Current.GetType().Assembly.FullName.Split(',')[0].Trim();
            }
        }

        private static string GetApplicationFullName
        {
            get
            {
                return System.Windows.Application.Current.GetType().Assembly.FullName.ToString();
            }
        }

        private static string GetApplicationVersion
        {
            get
            {
                var version = System.Windows.Application.Current.GetType().Assembly.FullName.Split(',')[1].Trim();
                return version.Split('=')[1];
            }
        }

        private static string GetDeviceManufacturer
        {
            get
            {
                // A missing key gives an empty string; a value that is present but not a string
                // gives null through the as cast.
                if (!DeviceExtendedProperties.TryGetValue("DeviceManufacturer", out deviceManufacturerName))
                {
                    return string.Empty;
                }
                return deviceManufacturerName as string;
            }
        }
            
        private static string GetDeviceName
        {
            get
            {
                if (!DeviceExtendedProperties.TryGetValue("DeviceName", out deviceManufacturerName))
                {
                    return string.Empty;
                }
                return deviceManufacturerName as string;
            }
        }

        private static string GetDeviceUniqueID
        {
            get
            {
                if (!DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out deviceManufacturerName))
                {
                    return string.Empty;
                }
                // The identifier is stored as bytes and returned as Base64 text.
                return Convert.ToBase64String(deviceManufacturerName as byte[]);
            }
        }

        private static string GetDeviceFirmwareVersion
        {
            get
            {
                if (!DeviceExtendedProperties.TryGetValue("DeviceFirmwareVersion", out deviceManufacturerName))
                {
                    return string.Empty;
                }
                return deviceManufacturerName as string;
            }
        }

        private static string GetDeviceHardwareVersion
        {
            get
            {
                if (!DeviceExtendedProperties.TryGetValue("DeviceHardwareVersion", out deviceManufacturerName))
                {
                    return string.Empty;
                }
                return deviceManufacturerName as string;
            }
        }

        private static long GetDeviceTotalMemory
        {
            get
            {
                return (long)DeviceExtendedProperties.GetValue("DeviceTotalMemory");
            }
        }

        private static string GetCurrentCulture
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture.Name;
            }
        }

        private static string GetApplicationInstanceId()
        {
            return HostInformation.PublisherHostId;
        }

        /// <summary>
        /// Raised on the thread-pool thread that did the lookup, not on the UI thread, so handlers
        /// that touch UI must dispatch to it.
        /// </summary>
        public static event Action<string> NetworkInterfaceTypeFound;
        
        private static string GetNetworkInterfaceType()
        {
            // The lookup runs on a thread-pool thread, so this method returns the stored value at
            // once without waiting for the result.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((o) =>
            {
                var networkInterfaceType = NetworkInterface.NetworkInterfaceType;
                var typeString = string.Empty;
                switch (networkInterfaceType)
                {
                    // Ethernet and Wi-Fi report as "wifi"; every other type, including None,
                    // reports as "carrier".
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.Wireless80211:
                        typeString = "wifi";
                        break;
                    case NetworkInterfaceType.None:
                    case NetworkInterfaceType.MobileBroadbandGsm:
                    case NetworkInterfaceType.MobileBroadbandCdma:
                    default:
                        typeString = "carrier";
                        break;
                }
                networkType = typeString.ToString();
                if (NetworkInterfaceTypeFound != null)
                {
                    NetworkInterfaceTypeFound(typeString);
                }
            }));
            return networkType;
        }
        #endregion

    }
}
