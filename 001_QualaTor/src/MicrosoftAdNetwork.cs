/*
 * Shows a 480x80 Microsoft ad banner at the bottom of a host grid and refreshes it with its own
 * 60-second timer rather than the control's auto-refresh. Init must run first, since it creates
 * the timer and control and adds the control to the grid. Start shows and resumes the banner, and
 * Stop stops the timer, suspends the banner and hides it. The timer runs once per ad: each tick
 * stops it and requests a new ad, and only a successful AdRefreshed starts it again.
 */
namespace QualaTor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Microsoft.Advertising;
    using Microsoft.Advertising.Mobile.UI;

    internal class MicrosoftAdNetwork : IAdNetwork
    {
        private const string ApplicationId = "YOUR_APPLICATION_ID";
        private const string AdUnitId = "YOUR_AD_UNIT_ID";

        private AdControl m_control;
        private DispatcherTimer m_refreshTimer;
        /// <summary>
        /// Set true on the first successful refresh and never cleared; it decides whether Start
        /// waits for the timer or requests an ad at once.
        /// </summary>
        private bool m_hasAd = false;

        public void Init(Grid layoutRoot)
        {
            m_refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(60) };
            m_refreshTimer.Tick += RefreshTimerTick;

            m_control = new AdControl(ApplicationId, AdUnitId, true)
            {
                Width = 480,
                Height = 80,
                VerticalAlignment = VerticalAlignment.Bottom,
                CountryOrRegion = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName,
                IsAutoRefreshEnabled = false, // use my own refresh logic
                Visibility = Visibility.Collapsed
            };

            m_control.ErrorOccurred += ControlErrorOccurred;
            m_control.AdRefreshed += ControlAdRefreshed;

            // Add to host.
            layoutRoot.Children.Add(m_control);
        }

        public void Start()
        {
            m_control.Visibility = Visibility.Visible;
            m_control.Resume();

            // Before the first ad arrives, a request is made here and AdRefreshed starts the timer.
            if (m_hasAd) m_refreshTimer.Start();
            else m_control.Refresh();
        }

        public void Stop()
        {
            m_refreshTimer.Stop();
            m_control.Suspend();
            m_control.Visibility = Visibility.Collapsed;
        }

        private void RefreshTimerTick(object sender, EventArgs e)
        {
            // Stopping before the request keeps ticks from stacking while a request is pending,
            // and ControlAdRefreshed restarts the full 60 seconds after each ad.
            m_refreshTimer.Stop();
            m_control.Refresh();
        }

        private void ControlAdRefreshed(object sender, EventArgs e)
        {
            m_hasAd = true;
            m_refreshTimer.Start();
        }

        private void ControlErrorOccurred(object sender, AdErrorEventArgs args)
        {
            // No retry is scheduled, so the timer stays stopped until a later Start or a
            // successful refresh.
            if (AdRequestFailed != null) AdRequestFailed(this);
        }

        public event AdRequestFailedHandler AdRequestFailed;
    }
}
