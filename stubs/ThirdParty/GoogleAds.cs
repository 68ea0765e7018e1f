// Stand-in for the Google AdMob SDK's banner view. No ad service is reachable here: LoadAd is answered on the
// dispatcher with FailedToReceiveAd, unless a test sets DeliverAds, when ReceivedAd reports an ad.
using System;
using System.Windows.Controls;
using WindowsPhone.StandIn;

namespace GoogleAds
{
    public enum AdFormats { Banner }

    public class AdRequest
    {
        public bool ForceTesting { get; set; }
    }

    public class AdEventArgs : EventArgs
    {
    }

    public class AdErrorEventArgs : AdEventArgs
    {
    }

    public class AdView : Control
    {
        public static bool DeliverAds;

        public AdFormats Format { get; set; }
        public string AdUnitID { get; set; }

        public event EventHandler<AdEventArgs> ReceivedAd;
        public event EventHandler<AdErrorEventArgs> FailedToReceiveAd;

        public void LoadAd(AdRequest request)
        {
            Phone.Hand("GoogleAds.AdView.LoadAd");
            Dispatcher.BeginInvoke(() =>
            {
                if (Parent == null) return;
                if (DeliverAds)
                {
                    if (ReceivedAd != null) ReceivedAd(this, new AdEventArgs());
                }
                else if (FailedToReceiveAd != null)
                {
                    FailedToReceiveAd(this, new AdErrorEventArgs());
                }
            });
        }
    }
}
