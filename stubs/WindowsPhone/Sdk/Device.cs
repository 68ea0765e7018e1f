// Stands in for the phone platform: the device facts the ad SDK reads (network type, publisher host id,
// display orientation, design mode, imported-only namespaces), fixed as on a phone held upright on Wi-Fi.
using System.Windows;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None, Ethernet, Wireless80211, MobileBroadbandGsm, MobileBroadbandCdma }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType { get { return NetworkInterfaceType.Wireless80211; } }
    }
}

namespace Windows.Phone.System.Analytics
{
    public static class HostInformation
    {
        public static string PublisherHostId { get { return "5c1e9a4b7d2f40e3a6b8c0d1e2f3a4b5"; } }
    }
}

namespace Windows.Graphics.Display
{
    public enum DisplayOrientations { Landscape = 1, Portrait = 2, LandscapeFlipped = 4, PortraitFlipped = 8 }

    public static class DisplayProperties
    {
        public static DisplayOrientations NativeOrientation { get { return DisplayOrientations.Portrait; } }
        public static DisplayOrientations CurrentOrientation { get { return DisplayOrientations.Portrait; } }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(DependencyObject element) { return false; }
    }
}

namespace Windows.UI.Core
{
    public class VisibilityChangedEventArgs
    {
        public bool Visible { get; set; }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class MarketplacePlaceholder { }
}

namespace System.Windows.Browser
{
    public class BrowserPlaceholder { }
}
