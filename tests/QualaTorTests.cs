using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using QualaTor;
using WindowsPhone.StandIn;
using Xunit;

public class QualaTorTests : IDisposable
{
    private readonly AdView m_view;
    private readonly Grid m_layoutRoot;

    public QualaTorTests()
    {
        Phone.Reset();
        var frame = new PhoneApplicationFrame();
        new Application().RootVisual = frame;
        m_view = new AdView();
        frame.Content = new PhoneApplicationPage { Content = m_view };
        // The view's content is the grid that the networks' controls join and leave.
        m_layoutRoot = (Grid)m_view.Content;
    }

    public void Dispose()
    {
        Microsoft.Advertising.Mobile.UI.AdControl.DeliverAds = false;
        SOMAWP8.SomaAdViewer.DeliverAds = false;
        Inneractive.Ad.InneractiveAd.DeliverAds = false;
        Inneractive.Ad.InneractiveAd.DeliverDefaultAd = false;
        GoogleAds.AdView.DeliverAds = false;
    }

    private int Count(string line) { return Phone.Handed.Count(h => h == line); }

    [Fact]
    public void FailedNetworksRotateAndTheFirstRestartsAfterTheInterval()
    {
        m_view.Start();
        // The second Start adds nothing: the list at 376 holds a single round.
        m_view.Start();
        Phone.Run(TimeSpan.FromSeconds(1));
        // Each failing network is suspended or stopped before the next one starts, and the round
        // ends at the fourth network without wrapping round at once.
        Assert.Equal(new[] { "AdControl.Resume", "AdControl.Refresh", "AdControl.Suspend", "SomaAdViewer.StartAds",
            "SomaAdViewer.StopAds", "InneractiveAd: ad request", "GoogleAds.AdView.LoadAd" }, Phone.Handed);

        Phone.Run(TimeSpan.FromSeconds(28));
        Assert.Equal(1, Count("AdControl.Resume"));
        // The first network restarts between 29 and 31 seconds after the first round.
        Phone.Run(TimeSpan.FromSeconds(2));
        Assert.Equal(2, Count("AdControl.Resume"));
        // Back on the first network with no ad yet, it asks again, so its failure moves the rotation on.
        Assert.Equal(2, Count("SomaAdViewer.StartAds"));

        m_view.Stop();
        // After Stop, two simulated minutes bring no further restart.
        Phone.Run(TimeSpan.FromSeconds(120));
        Assert.Equal(2, Count("AdControl.Resume"));
        Assert.Equal(3, Count("AdControl.Suspend"));
    }

    [Fact]
    public void AFailureFromANetworkNoLongerCurrentIsIgnored()
    {
        SOMAWP8.SomaAdViewer.DeliverAds = true;
        m_view.Start();
        Phone.Run(TimeSpan.FromSeconds(1));
        var microsoft = m_layoutRoot.Children.OfType<Microsoft.Advertising.Mobile.UI.AdControl>().Single();
        // The first network's refresh fails, but the rotation is already resting on the second
        // network, which delivered.
        microsoft.Refresh();
        Phone.Run(TimeSpan.FromSeconds(1));
        // The stale failure neither stops the current network nor removes it from the grid.
        Assert.Equal(0, Count("SomaAdViewer.StopAds"));
        Assert.Contains(m_layoutRoot.Children, c => c is SOMAWP8.SomaAdViewer);
    }

    [Fact]
    public void MicrosoftShowsItselfAndRefreshesEveryMinuteOnceAnAdHasArrived()
    {
        Microsoft.Advertising.Mobile.UI.AdControl.DeliverAds = true;
        var control = m_layoutRoot.Children.OfType<Microsoft.Advertising.Mobile.UI.AdControl>().Single();
        // The first network's control sits collapsed in the grid until Start.
        Assert.Equal(Visibility.Collapsed, control.Visibility);
        m_view.Start();
        Assert.Equal(Visibility.Visible, control.Visibility);
        Phone.Run(TimeSpan.FromSeconds(59));
        // The refresh made on Start; the next falls due at the 60-second mark.
        Assert.Equal(1, Count("AdControl.Refresh"));
        Phone.Run(TimeSpan.FromSeconds(62));
        // At 121 seconds the refreshes at 60 and 120 have been added.
        Assert.Equal(3, Count("AdControl.Refresh"));
        m_view.Stop();
        Assert.Equal(Visibility.Collapsed, control.Visibility);
        Assert.Equal(1, Count("AdControl.Suspend"));
        Phone.Run(TimeSpan.FromSeconds(120));
        // Stop collapses and suspends the control, and its refreshes end.
        Assert.Equal(3, Count("AdControl.Refresh"));
    }

    [Fact]
    public void SomaInneractiveAndAdmobJoinTheGridWhileCurrent()
    {
        SOMAWP8.SomaAdViewer.DeliverAds = true;
        m_view.Start();
        Phone.Run(TimeSpan.FromSeconds(1));
        Assert.Contains(m_layoutRoot.Children, c => c is SOMAWP8.SomaAdViewer);
        m_view.Stop();
        Assert.DoesNotContain(m_layoutRoot.Children, c => c is SOMAWP8.SomaAdViewer);
        Assert.Equal(1, Count("SomaAdViewer.StopAds"));

        // A default ad from Inneractive counts as received: the rotation stays there.
        SOMAWP8.SomaAdViewer.DeliverAds = false;
        Inneractive.Ad.InneractiveAd.DeliverDefaultAd = true;
        m_view.Start();
        Phone.Run(TimeSpan.FromSeconds(1));
        Assert.Contains(m_layoutRoot.Children, c => c is Inneractive.Ad.InneractiveAd);
        // The rotation stays on the third network, so the fourth is never asked.
        Assert.Equal(0, Count("GoogleAds.AdView.LoadAd"));

        GoogleAds.AdView.DeliverAds = true;
        Inneractive.Ad.InneractiveAd.DeliverDefaultAd = false;
        // Stop and Start run the rotation again: the second and third fail and the fourth
        // delivers.
        m_view.Stop();
        m_view.Start();
        Phone.Run(TimeSpan.FromSeconds(1));
        // The third network's control has left the grid once the rotation moved past it.
        Assert.DoesNotContain(m_layoutRoot.Children, c => c is Inneractive.Ad.InneractiveAd);
        Assert.Contains(m_layoutRoot.Children, c => c is GoogleAds.AdView);
        m_view.Stop();
        Assert.DoesNotContain(m_layoutRoot.Children, c => c is GoogleAds.AdView);
    }

    [Fact]
    public void DummyNetworkShowsItsControlAndReportsASwitchTap()
    {
        var grid = new Grid();
        var network = new DummyAdNetwork();
        int failures = 0;
        network.AdRequestFailed += n => failures++;
        network.Init(grid);
        // Init adds exactly one control to the grid, collapsed until Start.
        var control = (DummyAdControl)grid.Children.Single();
        Assert.Equal(Visibility.Collapsed, control.Visibility);
        network.Start();
        Assert.Equal(Visibility.Visible, control.Visibility);
        // A tap on the switch area reports one failure; a tap on the crash area throws a plain
        // Exception.
        control.SwitchRect.RaiseTap();
        Assert.Equal(1, failures);
        Assert.Throws<Exception>(() => control.CrashRect.RaiseTap());
        network.Stop();
        Assert.Equal(Visibility.Collapsed, control.Visibility);
    }
}
