// Stands in for the phone platform: the launchers the ad SDK opens. Show() hands the task to the phone (a line in
// Phone.Handed), which takes the user out of the app and back.
using System;

namespace Microsoft.Phone.Tasks
{
    public class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public void Show() { WindowsPhone.StandIn.Phone.ShowTask("PhoneCallTask: " + PhoneNumber); }
    }

    public class SmsComposeTask
    {
        public string To { get; set; }
        public string Body { get; set; }
        public void Show() { WindowsPhone.StandIn.Phone.ShowTask("SmsComposeTask: " + To + ": " + Body); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() { WindowsPhone.StandIn.Phone.ShowTask("EmailComposeTask: " + To + ": " + Subject + ": " + Body); }
    }

    public class WebBrowserTask
    {
        public string URL { get; set; }
        public void Show() { WindowsPhone.StandIn.Phone.ShowTask("WebBrowserTask: " + URL); }
    }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public void Show() { WindowsPhone.StandIn.Phone.ShowTask("MarketplaceDetailTask: " + ContentIdentifier); }
    }

    [Flags]
    public enum MediaPlaybackControls { Pause = 1, Stop = 2 }

    public class MediaPlayerLauncher
    {
        public MediaPlaybackControls Controls { get; set; }
        public Uri Media { get; set; }
        public void Show() { WindowsPhone.StandIn.Phone.ShowTask("MediaPlayerLauncher: " + Media); }
    }
}
