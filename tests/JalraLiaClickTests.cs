/*
 * Tests what a banner or an interstitial ad does when it is tapped, searched, followed or
 * dismissed. Each test opens the ad page on a fresh AdServer and adds an IMAdView whose events are
 * recorded as short strings in m_events. The test then drives the dispatcher through Phone.Run and
 * Next. It checks the recorded events, the click requests the server received, the tasks handed to
 * the phone in Phone.Handed, and the popup and system tray state. Next waits for the event list to
 * grow, so it should only be called after a step that raises an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JalraLia.StandIn;
using JalraLia.WP.AdSDK;
using JalraLiaTestApp;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WindowsPhone.StandIn;
using Xunit;

public class JalraLiaClickTests : IDisposable
{
    /// <summary>
    /// Stopped in Dispose. One test also stops it partway through so that the next click request
    /// fails.
    /// </summary>
    private readonly AdServer m_server = new AdServer();
    /// <summary>
    /// The page returned by OpenAdPage sits in this frame. Tests use the frame to navigate away,
    /// and Banner uses its Content to reach the AdPage.
    /// </summary>
    private readonly PhoneApplicationFrame m_frame;
    /// <summary>
    /// Holds events in the order they were raised: "loaded", "show", "dismiss", "leave", or the
    /// failure's ErrorCode name.
    /// </summary>
    private readonly List<string> m_events = new List<string>();

    public JalraLiaClickTests()
    {
        m_frame = (PhoneApplicationFrame)JalraLiaTests.OpenAdPage(m_server).Parent;
    }

    public void Dispose() { m_server.Stop(); }

    private IMAdView Banner()
    {
        // Every banner in these tests uses the first site and the 320x50 unit.
        var view = new IMAdView(m_server.Sites.First(), IMAdView.JALRALIA_AD_UNIT_320X50);
        view.OnAdRequestLoaded += (s, e) => m_events.Add("loaded");
        // A failure is logged by its error code name, so a failed click shows up as
        // "INTERNAL_ERROR".
        view.OnAdRequestFailed += (s, e) => m_events.Add(e.ErrorCode.ToString());
        view.OnShowAdScreen += (s, e) => m_events.Add("show");
        view.OnDismissAdScreen += (s, e) => m_events.Add("dismiss");
        view.OnLeaveApplication += (s, e) => m_events.Add("leave");
        ((AdPage)m_frame.Content).LayoutRoot.Children.Add(view);
        return view;
    }

    /// <summary>Runs the dispatcher until the next event arrives and returns it.</summary>
    private string Next(int seconds = 0)
    {
        // The count is taken before running, so an event raised earlier cannot satisfy the wait.
        int count = m_events.Count;
        // The clock is advanced by the given seconds first. For example, Next(60) lets a timed
        // refresh fire before the wait begins.
        Phone.Run(TimeSpan.FromSeconds(seconds));
        JalraLiaTests.RunUntil(() => m_events.Count > count);
        // Returns only the newest event; other events raised in the same run stay in m_events.
        return m_events.Last();
    }

    private List<string> Clicks()
    {
        // Keeps only the query string of each click request. For example, a tap request yields
        // "u-tap-o=10,20".
        return m_server.Requests.Where(r => r.Url.Contains("/click/")).Select(r => r.Url.Split('?')[1]).ToList();
    }

    private static void Tap(IMAdView view)
    {
        // Taps at x 10, y 20 in the shown container, which is why every tap click carries
        // "u-tap-o=10,20".
        JalraLiaTests.Eval(JalraLiaTests.Shown(view), "tap({ clientX: 10, clientY: 20 })");
    }

    [Fact]
    public void TapSendsTheClickAndOpensTheLandingTargetByItsActionName()
    {
        // The markup of the first banner ad and the first search ad is saved before the list is
        // cleared, so the rebuilt ads can reuse it.
        string banner = m_server.Ads.First(ad => ad.Type == "banner").Markup, search = m_server.Ads.First(ad => ad.Type == "search").Markup;
        m_server.Ads.Clear();
        foreach (string[] ad in new[] { new[] { "web", "http://shop.example/sale" }, new[] { "search", "http://search.example/results" },
            new[] { "call", "tel://5550100" }, new[] { "call", "tel:5550101" }, new[] { "sms", "sms://5550100|Hi" }, new[] { "sms", " sms:5550101|Yo" }, new[] { "mail", "ads@shop.example|Sale|Today" },
            new[] { "map", "http://maps.example/?q=shop" }, new[] { "appstore", "zune://navigate/?appID=42" },
            new[] { "video", "http://media.example/sale.mp4" }, new[] { "download", "http://shop.example/app" } })
        {
            // Only the "search" action gets the search type and markup; every other ad is a
            // banner.
            m_server.Ads.Add(new AdServer.Ad { Type = ad[0] == "search" ? "search" : "banner", ActionName = ad[0], Target = ad[1],
                Markup = ad[0] == "search" ? search : banner });
        }
        var view = Banner();
        var opened = new List<string>();
        // The expected lists below assume the ads are served in the order they were added.
        for (int i = 0; i < m_server.Ads.Count; i++)
        {
            view.LoadNewAd();
            Assert.Equal("loaded", Next());
            // Index 1 is the search ad. It is driven by the ad's search function instead of a tap,
            // and its click carries "u-searchedQuery=hill%20climb".
            if (i == 1) JalraLiaTests.Eval(JalraLiaTests.Shown(view), "search('hill climb')"); else Tap(view);
            // Only the web and search actions open an in-app screen. Every other action hands off
            // to the phone and raises "leave", so the loop moves on.
            if (Next() != "show") continue;
            // The top of ctaStack is the screen this click just opened.
            var cta = JalraLiaTests.Shown(view).ctaStack.Peek();
            opened.Add(cta.Popup.IsOpen + " " + cta.embeddedBrowser.ctaDetails.Url);
            // Back closes the screen and raises "dismiss" at once; the next line checks this
            // without running the dispatcher.
            Phone.Back();
            Assert.Equal("dismiss", m_events.Last());
        }
        Assert.Equal(new[] { "True http://shop.example/sale", "True http://search.example/results" }, opened);
        Assert.Equal(new[] { "PhoneCallTask: 5550100", "PhoneCallTask: 5550101", "SmsComposeTask: 5550100: Hi", "SmsComposeTask: 5550101: Yo", "EmailComposeTask: ads@shop.example: Sale: Today",
            "WebBrowserTask: http://maps.example/?q=shop", "MarketplaceDetailTask: 42", "MediaPlayerLauncher: http://media.example/sale.mp4",
            "WebBrowserTask: http://shop.example/app" }, Phone.Handed);
        Assert.Equal(9, m_events.Count(e => e == "leave"));
        // Eleven clicks in total: one tap, the search, then nine more taps.
        Assert.Equal(new[] { "u-tap-o=10,20", "u-searchedQuery=hill%20climb" }.Concat(Enumerable.Repeat("u-tap-o=10,20", 9)), Clicks());
    }

    [Fact]
    public void ASecondTapWhileAClickIsUnderWayIsRefusedAndAFailedClickRaisesOnAdRequestFailed()
    {
        // Only text ads remain. Their click hands off a phone call to 5550100.
        m_server.Ads.RemoveAll(ad => ad.Type != "text");
        var view = Banner();
        view.LoadNewAd();
        Next();
        Tap(view);
        // The second tap comes while the first click is still under way; only one click request
        // reaches the server.
        Tap(view);
        Assert.Equal("leave", Next());
        Assert.Single(Clicks());
        // With the server stopped, the next click request fails and raises "INTERNAL_ERROR", and
        // no second task is handed off.
        m_server.Stop();
        Tap(view);
        Assert.Equal("INTERNAL_ERROR", Next());
        Assert.Equal("PhoneCallTask: 5550100", Phone.Handed.Single());
    }

    [Fact]
    public void InAppBrowserHoldsRefreshWalksItsHistoryAndCloseOrBackDismissIt()
    {
        m_server.Ads.RemoveAll(ad => ad.Type != "banner");
        var view = Banner();
        view.LoadNewAd();
        Next();
        Tap(view);
        Assert.Equal("show", Next());
        var cta = JalraLiaTests.Shown(view).ctaStack.Peek();
        var popup = cta.Popup;
        IMBrowserActivity activity = cta.embeddedBrowser;
        // The first child of the in-app browser's container is its WebBrowser.
        var browser = (WebBrowser)activity.imAdContainer.Children[0];
        var pages = new List<string>();
        browser.Navigating += (s, e) => pages.Add(e.Uri.AbsoluteUri);
        browser.Navigate(new Uri("http://shop.example/shoes")); // a link followed in the landing page
        Phone.Run(TimeSpan.FromSeconds(1));
        // Back, forward, then refresh. These give the recorded pages after "shoes": the landing
        // page "summer-sale", then "shoes", then "shoes" again.
        foreach (var button in new[] { activity.BorderNavigateBack, activity.BorderNavigateForward, activity.BorderRefreshAd })
        {
            button.RaiseMouseLeftButtonUp();
            Phone.Run(TimeSpan.FromSeconds(1));
        }
        // For 120 seconds with the landing screen open, no second ad request is made: the refresh
        // is held.
        Phone.Run(TimeSpan.FromSeconds(120));
        Assert.Equal(new[] { "http://shop.example/shoes", "http://shop.example/summer-sale", "http://shop.example/shoes", "http://shop.example/shoes" }, pages);
        // While the screen is open, the popup is open and the system tray is hidden.
        Assert.Equal(new[] { true, false }, new[] { popup.IsOpen, SystemTray.IsVisible });
        Assert.Single(m_server.Requests, r => r.Url.EndsWith("showad.asm"));

        // The close button dismisses at once and brings the system tray back.
        activity.BorderCloseAd.RaiseMouseLeftButtonUp();
        Assert.Equal(new[] { false, true }, new[] { popup.IsOpen, SystemTray.IsVisible });
        Assert.Equal("dismiss", m_events.Last());
        // Once the screen is dismissed, the refresh resumes and loads a new ad within 60 seconds.
        Assert.Equal("loaded", Next(60));
        Tap(view);
        Assert.Equal("show", Next());
        // Back dismisses the screen the same way, and the refresh resumes afterwards.
        Phone.Back();
        Assert.Equal(new[] { "dismiss", "loaded" }, new[] { m_events.Last(), Next(60) });
    }

    [Fact]
    public void NavigationInsideTheAdGoesToTheSystemBrowserAndRefreshWaitsWhileThePageIsLeft()
    {
        var view = Banner();
        view.LoadNewAd();
        Next();
        // The ad's own browser, as opposed to an in-app landing browser.
        var browser = (WebBrowser)JalraLiaTests.Shown(view).Children[0];
        // Saved so the content after the navigation can be compared with it.
        string ad = browser.SaveToString();
        browser.Navigate(new Uri("http://shop.example/elsewhere")); // a link in the ad
        // The navigation is handed to the system browser: "leave" is raised and the ad's content
        // stays unchanged.
        Assert.Equal(new[] { "leave", ad }, new[] { Next(), browser.SaveToString() });
        Assert.Equal("WebBrowserTask: http://shop.example/elsewhere", Phone.Handed.Single());

        // While the frame is on another page, 120 seconds pass with no refresh request.
        m_frame.Navigate(new Uri("/JalraLiaPage.xaml", UriKind.Relative));
        Phone.Run(TimeSpan.FromSeconds(120));
        Assert.Single(m_server.Requests);
        // Returning to the page makes the refresh load again within 60 seconds.
        Phone.Back();
        Assert.Equal("loaded", Next(60));
        Assert.Equal(2, m_server.Requests.Count);

        // An ad that arrives while the page is left is not shown, and the refresh loads again on return.
        view.LoadNewAd();
        // The page is left right after the request, so the response arrives while the page is
        // away.
        m_frame.Navigate(new Uri("/JalraLiaPage.xaml", UriKind.Relative));
        Phone.Run(TimeSpan.FromSeconds(120));
        Phone.Back();
        Assert.Equal("loaded", Next(60));
        // The ad that arrived while the page was away raised no "loaded"; only the return did.
        Assert.Equal(new[] { "loaded", "leave", "loaded", "loaded" }, m_events);
    }

    [Fact]
    public void LeavingTheAdPageByBackStopsItsRefresh()
    {
        m_frame.Navigate(new Uri("/JalraLiaPage.xaml", UriKind.Relative));
        var view = Banner();
        view.LoadNewAd();
        Next();
        // Back takes the frame off the page holding the view. Over the next 120 seconds, no
        // request follows the first one.
        Phone.Back();
        Phone.Run(TimeSpan.FromSeconds(120));
        Assert.Single(m_server.Requests);
    }

    [Fact]
    public void InterstitialShowsFullScreenUntilItsCloseButtonBackOrTheAdsCloseDismissIt()
    {
        // Called before any interstitial load in these tests.
        JalraLiaTests.TrustStandInCa();
        m_server.Ads.RemoveAll(ad => ad.Type != "rm");
        var interstitial = new IMAdInterstitial(m_server.Sites.First());
        interstitial.OnAdRequestLoaded += (s, e) => m_events.Add("loaded");
        interstitial.OnShowAdScreen += (s, e) => m_events.Add("show");
        interstitial.OnDismissAdScreen += (s, e) => m_events.Add("dismiss");
        IMAdContainer container = interstitial.imAdContainer;
        // Each way of dismissing runs a full load, show and dismiss cycle, so the same
        // interstitial has to be reusable after each one.
        foreach (Action dismiss in new Action[] { container.closeButton.RaiseMouseLeftButtonUp, Phone.Back, () => JalraLiaTests.Eval(container, "mraid.close()") })
        {
            interstitial.LoadNewAd();
            Assert.Equal("loaded", Next());
            interstitial.ShowAd();
            Phone.Run(TimeSpan.FromSeconds(1));
            // Once shown, the state is ACTIVE, the popup is open, the system tray is hidden, the
            // ad is viewable and the close button is visible.
            Assert.Equal(new object[] { "show", States.ACTIVE, true, false, "True", Visibility.Visible },
                new object[] { m_events.Last(), interstitial.State, interstitial.interstitialPopUp.IsOpen, SystemTray.IsVisible,
                    JalraLiaTests.Eval(container, "mraid.isViewable()"), container.closeButton.Visibility });
            dismiss();
            Phone.Run(TimeSpan.FromSeconds(1));
            // After dismissal, the state is back to INIT, the tray shows again, and the ad hears
            // that it is hidden and not viewable.
            Assert.Equal(new object[] { "dismiss", States.INIT, false, true, "hidden false" },
                new object[] { m_events.Last(), interstitial.State, interstitial.interstitialPopUp.IsOpen, SystemTray.IsVisible,
                    JalraLiaTests.Eval(container, "mraid.getState() + ' ' + mraid.isViewable()") });
        }
        // No way of dismissing, Back included, ends the application.
        Assert.False(Application.Current.IsTerminated);
    }
}
