/*
 * Serves rich-media ads and checks the MRAID bridge between the ad's script and the SDK.
 * RichMediaAdTests opens the ad page and replaces the server's ads with one rich-media ad. That ad
 * registers a listener for each space-separated event name given to the constructor and pushes
 * what it hears into a global "heard" list. Eval runs the clock one second before and after
 * invoking a script, so messages already sent are handled and the script's effects land. Heard
 * drains the list, and LoadBanner waits for a banner to load. JalraLiaMraidTests checks the
 * injected bridge, the startup events, the handling of commands and malformed messages, and the
 * ad's logging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using JalraLia.StandIn;
using JalraLia.WP.AdSDK;
using JalraLiaTestApp;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;

/// <summary>A page on a fresh phone, served a rich-media ad that keeps every event of the given names it hears.</summary>
public abstract class RichMediaAdTests : IDisposable
{
    /// <summary>
    /// Stopped in Dispose.
    /// </summary>
    protected readonly AdServer m_server = new AdServer();
    protected readonly AdPage m_page;

    protected RichMediaAdTests(string events)
    {
        m_page = JalraLiaTests.OpenAdPage(m_server);
        m_server.Ads.Clear();
        // Each listener pushes the event name, a space, and its arguments as JSON joined by
        // commas. For example, "stateChange \"default\"", or "ready " with a trailing space when
        // there are no arguments.
        m_server.Ads.Add(new AdServer.Ad { Type = "rm", ActionName = "web", Target = "http://shop.example/", Markup =
            "<script src='mraid.js'></script><script>var heard = []; ('" + events + "').split(' ').forEach(function (e) { mraid.addEventListener(e, " +
            "function () { heard.push(e + ' ' + Array.prototype.map.call(arguments, function (a) { return JSON.stringify(a); }).join()); }); });</script>" });
    }

    public void Dispose()
    {
        m_server.Stop();
    }

    /// <summary>Runs a script in the ad, after and before the SDK acts on what the ad sent.</summary>
    private protected static string Eval(IMAdContainer container, string script)
    {
        // Runs the clock first so the SDK handles any message the ad already sent.
        Phone.Run(TimeSpan.FromSeconds(1));
        // The script runs in the container's first child, its WebBrowser. A null result converts
        // to an empty string.
        string result = Convert.ToString(((WebBrowser)container.Children[0]).InvokeScript("eval", script));
        // Runs the clock again so the script's effects and any events they raise take place.
        Phone.Run(TimeSpan.FromSeconds(1));
        return result;
    }

    /// <summary>
    /// Swaps the list for an empty one, so each call returns only what was heard since the last
    /// call.
    /// </summary>
    private protected static string Heard(IMAdContainer container) { return Eval(container, "var h = heard; heard = []; h.join('; ')"); }

    private protected IMAdContainer LoadBanner(IMAdView view)
    {
        m_page.LayoutRoot.Children.Add(view);
        bool loaded = false;
        // Subscribed before LoadNewAd, so the load cannot be missed.
        view.OnAdRequestLoaded += (s, e) => loaded = true;
        view.LoadNewAd();
        JalraLiaTests.RunUntil(() => loaded);
        return JalraLiaTests.Shown(view);
    }
}

public class JalraLiaMraidTests : RichMediaAdTests
{
    public JalraLiaMraidTests() : base("ready stateChange viewableChange placementChange orientationChange screenSizeChange screenPositionChange error") { }

    [Fact]
    public void RichMediaAdsGetTheBridgeAndHearTheirStartingState()
    {
        var container = LoadBanner(new IMAdView(m_server.Sites.First(), IMAdView.JALRALIA_AD_UNIT_320X50));
        // The saved page holds the injected window.mraidview object, and the ad's mraid.js source
        // is blanked.
        string page = ((WebBrowser)container.Children[0]).SaveToString();
        Assert.Contains("window.mraidview = {", page);
        Assert.Contains("<script src=''></script>", page);
        // A banner's startup order: screen size, its 320x50 position, orientation 0, the default
        // state, viewable true, inline placement, then ready.
        Assert.Equal("screenSizeChange {\"height\":800,\"width\":480}; screenPositionChange {\"height\":50,\"width\":320,\"x\":0,\"y\":0}; " +
            "orientationChange 0; stateChange \"default\"; viewableChange true; placementChange \"inline\"; ready ", Heard(container));

        JalraLiaTests.TrustStandInCa();
        var interstitial = new IMAdInterstitial(m_server.Sites.First());
        interstitial.LoadNewAd();
        JalraLiaTests.RunUntil(() => interstitial.State == States.READY);
        // A loaded but unshown interstitial hears a null-sized position and "interstitial"
        // placement, and it hears ready before the default state.
        Assert.Equal("screenSizeChange {\"height\":800,\"width\":480}; screenPositionChange {\"height\":null,\"width\":null,\"x\":0,\"y\":0}; " +
            "orientationChange 0; screenSizeChange {\"height\":800,\"width\":480}; placementChange \"interstitial\"; ready ; stateChange \"default\"",
            Heard(interstitial.imAdContainer));
        // Expanding an interstitial produces nothing the ad hears.
        Eval(interstitial.imAdContainer, "mraid.expand()");
        Assert.Equal("", Heard(interstitial.imAdContainer));
    }

    [Fact]
    public void CommandsReachTheirHandlersAndTheAdHearsTheOutcome()
    {
        var view = new IMAdView(m_server.Sites.First(), IMAdView.JALRALIA_AD_UNIT_320X50);
        var screens = new List<string>();
        view.OnShowAdScreen += (s, e) => screens.Add("show");
        view.OnDismissAdScreen += (s, e) => screens.Add("dismiss");
        view.OnLeaveApplication += (s, e) => screens.Add("leave");
        var container = LoadBanner(view);
        Heard(container);

        // The second expand has no effect. While expanded, the container is out of the view's
        // layout root, and the custom-close flag hides the close button.
        Eval(container, "mraid.setExpandProperties({ width: 300, height: 400 }); mraid.useCustomClose(true); mraid.expand(); mraid.expand()");
        Assert.DoesNotContain(container, view.LayoutRoot.Children);
        Assert.EndsWith("stateChange \"expanded\"", Heard(container));
        Assert.Equal(Visibility.Collapsed, container.closeButton.Visibility);
        // The expand properties become viewport widths: the width 300 for portrait and the height
        // 400 for landscape.
        Assert.Equal("@media all and (orientation:portrait) {@-ms-viewport{width:300px}}@media all and (orientation:landscape) {@-ms-viewport{width:400px}}",
            Eval(container, "document.styleSheets[0].ownerNode.innerHTML"));
        Eval(container, "mraid.close()");
        // Close puts the container back into the view, and the ad hears the banner's position
        // again and the default state.
        Assert.Contains(container, view.LayoutRoot.Children);
        Assert.EndsWith("screenPositionChange {\"height\":50,\"width\":320,\"x\":0,\"y\":0}; stateChange \"default\"", Heard(container));
        // Expanding with a URL raises "show"; the expand that follows raises nothing more.
        Eval(container, "mraid.expand('http://shop.example/more'); mraid.expand()");
        Assert.Equal(new[] { "show", "dismiss", "show" }, screens);
        // Back dismisses the URL expansion. The expand and close after it add another show and
        // dismiss.
        Phone.Back();
        Eval(container, "mraid.expand()");
        Eval(container, "mraid.close()");
        Assert.EndsWith("stateChange \"expanded\"; screenPositionChange {\"height\":50,\"width\":320,\"x\":0,\"y\":0}; stateChange \"default\"", Heard(container));
        Assert.Equal(new[] { "show", "dismiss", "show", "dismiss", "show", "dismiss" }, screens);

        // open shows an in-app screen. asyncPing only makes a GET request, and each of the four
        // other commands hands a task to the phone and raises "leave".
        Eval(container, "mraid.open('http://shop.example/sale'); mraid.asyncPing('http://track.example/ping'); mraid.sendMail('ads@shop.example', 'Hi', 'More'); " +
            "mraid.makeCall('5550100'); mraid.openExternal('http://shop.example/'); mraid.sendSMS('5550100', 'Hi')");
        Assert.Equal(new[] { "show", "dismiss", "show", "dismiss", "show", "dismiss", "show", "leave", "leave", "leave", "leave" }, screens);
        Assert.Equal(new[] { "EmailComposeTask: ads@shop.example: Hi: More", "PhoneCallTask: 5550100", "WebBrowserTask: http://shop.example/",
            "SmsComposeTask: 5550100: Hi" }, Phone.Handed);
        // The ping is the second request the server sees, after the ad request.
        JalraLiaTests.RunUntil(() => m_server.Requests.Count == 2);
        Assert.Equal("GET http://track.example/ping", m_server.Requests.Select(r => r.Method + " " + r.Url).Last());

        // Raw messages with missing, malformed, non-boolean or out-of-range data. Each one is
        // answered with an error event that names its command.
        Eval(container, "mraidview.send('phone'); mraidview.send('setExpandProperties', '{'); mraidview.send('useCustomClose', 'yes'); " +
            "mraidview.send('seekAudio', '{\"id\":\"a\",\"time\":3}')");
        Assert.Equal("error \"Invalid makeCall Properties\",\"mraidview.makeCall\"; error \"Invalid setExapandProperties Properties\",\"mraidview.setExpandProperties\"; " +
            "error \"Invalid data value. Boolean expected\",\"mraidview.customclose\"; " +
            "error \"Seek position value out of range. Accepted value is 0\",\"mraidview.seekAudio\"", Heard(container));

        // The ad's log is captured through a trace listener named "mraid". Debug level is on only
        // for this call; afterwards the level goes back to minimal and the listener is removed.
        var log = new StringWriter();
        Trace.Listeners.Add(new TextWriterTraceListener(log, "mraid"));
        SDKUtility.LogLevel = LogLevels.IMLogLevelDebug;
        Eval(container, "mraid.log('said by the ad')");
        SDKUtility.LogLevel = LogLevels.IMLogLevelMinimal;
        Trace.Listeners.Remove("mraid");
        Assert.Contains("said by the ad", log.ToString());
    }
}
