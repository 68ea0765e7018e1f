// Stands in for the phone platform: the system tray and a page's application bar.
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        static SystemTray() { WindowsPhone.StandIn.Phone.Resets.Add(() => IsVisible = true); }

        /// <summary>Whether the tray (32 px at the top in portrait) is shown.</summary>
        public static bool IsVisible { get; set; } = true;
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
    }
}

namespace Microsoft.Phone.Controls
{
    public partial class PhoneApplicationPage
    {
        public IApplicationBar ApplicationBar { get; set; }
    }
}
