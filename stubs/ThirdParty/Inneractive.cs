// Stand-in for the Inneractive ad SDK's control. It asks for an ad when it joins the page; no ad service is reachable
// here, so the answer on the dispatcher is AdFailed, unless a test sets DeliverAds (AdReceived) or
// DeliverDefaultAd (DefaultAdReceived).
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using WindowsPhone.StandIn;

namespace Inneractive.Ad
{
    public delegate void InneractiveAdEventHandler(object sender);

    public class InneractiveAd : Control
    {
        public static bool DeliverAds;
        public static bool DeliverDefaultAd;
        private bool m_shown;

        public enum IaAdType { IaAdType_Banner }

        public enum IaOptionalParams { }

        public InneractiveAd(string appId, IaAdType adType, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            Loaded += (sender, e) =>
            {
                m_shown = true;
                Phone.Hand("InneractiveAd: ad request");
                Dispatcher.BeginInvoke(Answer);
            };
            Unloaded += (sender, e) => m_shown = false;
        }

        public event InneractiveAdEventHandler AdReceived;
        public event InneractiveAdEventHandler DefaultAdReceived;
        public event InneractiveAdEventHandler AdFailed;

        private void Answer()
        {
            if (!m_shown) return;
            var handler = DeliverAds ? AdReceived : DeliverDefaultAd ? DefaultAdReceived : AdFailed;
            if (handler != null) handler(this);
        }
    }
}
