// Stand-in for the Soma (Smaato) ad SDK's viewer. No ad service is reachable here: StartAds is answered on the
// dispatcher with AdError, unless a test sets DeliverAds, when NewAdAvailable reports an ad.
using System;
using System.Windows.Controls;
using WindowsPhone.StandIn;

namespace SOMAWP8
{
    public delegate void AdErrorHandler(object sender, string ErrorCode, string ErrorDescription);

    public class SomaAdViewer : Control
    {
        public static bool DeliverAds;
        private bool m_running;

        public int Adspace { get; set; }
        public int Pub { get; set; }
        public bool PopupAd { get; set; }
        public bool ShowErrors { get; set; }

        public event AdErrorHandler AdError;
        public event EventHandler AdClick;
        public event EventHandler NewAdAvailable;

        public void StartAds()
        {
            m_running = true;
            Phone.Hand("SomaAdViewer.StartAds");
            Dispatcher.BeginInvoke(() =>
            {
                if (!m_running) return;
                if (DeliverAds)
                {
                    if (NewAdAvailable != null) NewAdAvailable(this, EventArgs.Empty);
                }
                else if (AdError != null)
                {
                    AdError(this, "NO_AD_AVAILABLE", "No ad available.");
                }
            });
        }

        public void StopAds()
        {
            m_running = false;
            Phone.Hand("SomaAdViewer.StopAds");
        }
    }
}
