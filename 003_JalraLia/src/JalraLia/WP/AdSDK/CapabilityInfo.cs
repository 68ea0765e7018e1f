/*
 * Tells whether the app's manifest declares a given capability. The first query of any property
 * opens WMAppManifest.xml through TitleContainer and collects the Name attribute of every
 * Capability element into a list. Every later query checks that same list without reading the file
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// The capabilities the app declares in its WMAppManifest.xml, read once.
    /// </summary>
    internal static class CapabilityInfo
    {
        /// <summary>
        /// Null until the first HasCapability call fills it. A Capability element with no Name
        /// attribute adds a null entry, because the string cast of a missing attribute gives null.
        /// </summary>
        private static List<string> capabilities;

        internal static bool IsNetworkingCapability { get { return HasCapability("ID_CAP_NETWORKING"); } }
        internal static bool IsDeviceIdentityCapability { get { return HasCapability("ID_CAP_IDENTITY_DEVICE"); } }
        internal static bool IsWebBrowserComponentCapability { get { return HasCapability("ID_CAP_WEBBROWSERCOMPONENT"); } }
        internal static bool IsLocationCapability { get { return HasCapability("ID_CAP_LOCATION"); } }
        internal static bool IsPhoneDialerCapability { get { return HasCapability("ID_CAP_PHONEDIALER"); } }

        private static bool HasCapability(string name)
        {
            if (capabilities == null)
            {
                using (var stream = TitleContainer.OpenStream("WMAppManifest.xml"))
                {
                    capabilities = XElement.Load(stream).Descendants("Capability")
                        .Select(capability => (string)capability.Attribute("Name")).ToList();
                }
            }
            // List.Contains compares exactly and with case, so "id_cap_networking" would not match
            // "ID_CAP_NETWORKING".
            return capabilities.Contains(name);
        }
    }
}
