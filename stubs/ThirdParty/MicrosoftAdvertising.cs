// Stand-in for the Microsoft Advertising SDK's ad control, its automatic refresh off: Refresh requests an ad, Resume
// and Suspend only let the answers through or hold them. No ad service is reachable here: each ad request is
// answered on the dispatcher with ErrorOccurred, unless a test sets DeliverAds, when AdRefreshed reports an ad.
using System;
using System.Windows.Controls;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : Control
    {
        public static bool DeliverAds;
        private bool m_suspended;

        public AdControl(string applicationId, string adUnitId, bool isAutoRefreshEnabled)
        {
        }

        public string CountryOrRegion { get; set; }
        public bool IsAutoRefreshEnabled { get; set; }

        public event EventHandler<Microsoft.Advertising.AdErrorEventArgs> ErrorOccurred;
        public event EventHandler AdRefreshed;

        public void Resume()
        {
            m_suspended = false;
            WindowsPhone.StandIn.Phone.Hand("AdControl.Resume");
        }

        public void Suspend()
        {
            m_suspended = true;
            WindowsPhone.StandIn.Phone.Hand("AdControl.Suspend");
        }

        public void Refresh()
        {
            WindowsPhone.StandIn.Phone.Hand("AdControl.Refresh");
            Request();
        }

        private void Request()
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (m_suspended) return;
                if (DeliverAds)
                {
                    if (AdRefreshed != null) AdRefreshed(this, EventArgs.Empty);
                }
                else if (ErrorOccurred != null)
                {
                    ErrorOccurred(this, new Microsoft.Advertising.AdErrorEventArgs());
                }
            });
        }
    }
}
