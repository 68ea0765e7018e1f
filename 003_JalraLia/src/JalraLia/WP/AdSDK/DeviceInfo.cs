using System;
using System.Windows;
using System.Device.Location;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Xna.Framework;
using Microsoft.Phone.Controls;

using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// Filled by DeviceHelper.GetDeviceInfo. Screen size, network and orientation are refreshed on
    /// every call, and the rest is set once.
    /// </summary>
    internal class DeviceInfo
    {
        /// <summary>
        /// Screen resolution of the device
        /// </summary>
        public string DeviceScreenSize { get; set; }

        /// <summary>
        /// This is a code, not a name. "1" is portrait up, "2" portrait down, "3" landscape left
        /// and "4" landscape right. "1" is also used when no page is available.
        /// </summary>
        public string DeviceScreenOrientation { get; set; }
        /// <summary>
        /// Publisher host id of the application
        /// </summary>
        public string ApplicationInstanceId { get; set; }
        /// <summary>
        /// Product ID given in WMAppManifest
        /// </summary>
        public string ApplicationId { get; set; }

        /// <summary>
        /// Name of the application's root assembly
        /// </summary>
        public string ApplicationName { get; set; }
        /// <summary>
        /// Version of the application's root assembly
        /// </summary>
        public string ApplicationVersion { get; set; }
        /// <summary>
        /// Name given at the time of generation by the manufacturer
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// Device UDID
        /// </summary>
        public string DeviceUniqueID { get; set; }
        /// <summary>
        /// Locale used in the device eg: en-us,fr
        /// </summary>
        public string CurrentCulture { get; set; }
        /// <summary>
        /// device network status: wifi vs carrier
        /// </summary>
        public string DeviceNetworkInfo { get; set; }
        /// <summary>
        /// To further identify the device eg:HTC,Samsung
        /// </summary>
        public string DeviceManufacturer { get; set; }
    }
}
