/*
 * Tests how a rich-media ad drives media playback, hears the phone being turned, gets its location
 * sent, and how Back unwinds a shown video. The base class serves an ad that records every event
 * named in the constructor. The local Heard runs a script in the ad, lets the clock advance, and
 * returns what the ad heard since it was last asked. Settings on Phone (MediaLength,
 * MediaFailures, Location, Rotate) set up the device before each step. Expected strings are each
 * event's name followed by its JSON-encoded arguments, joined with "; ".
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalraLia.StandIn;
using JalraLia.WP.AdSDK;
using JalraLiaTestApp;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;

public class JalraLiaMediaTests : RichMediaAdTests
{
    /// <summary>
    /// Only events of these names are recorded by the ad's script.
    /// </summary>
    public JalraLiaMediaTests() : base("mediaTracking mediaTimeUpdate audioVolumeChange videoVolumeChange mediaError error screenSizeChange " +
        "screenPositionChange orientationChange") { }

    private IMAdContainer LoadBanner()
    {
        // The base LoadBanner adds the view to the page and waits until the ad has loaded.
        var container = LoadBanner(new IMAdView(m_server.Sites.First(), IMAdView.JALRALIA_AD_UNIT_320X50));
        // Drains the startup events, so each test begins with an empty list.
        Heard(container);
        return container;
    }

    /// <summary>Runs the ad's script, lets the SDK act on what it sent and the clock run, and tells what the ad heard since last asked.</summary>
    private static string Heard(IMAdContainer container, string script = "", double seconds = 0)
    {
        // The script defaults to empty, so Heard(container) only advances the clock and drains the
        // list.
        JalraLiaTests.Eval(container, script);
        // Advancing the clock lets playback move on. With seconds set to 1, a playing clip reports
        // one mediaTimeUpdate.
        Phone.Run(TimeSpan.FromSeconds(seconds));
        // The list is swapped for an empty one, so each call returns only events heard since the
        // previous call.
        return JalraLiaTests.Eval(container, "var h = heard; heard = []; h.join('; ')");
    }

    private static IMMediaPlayer Player(IMAdContainer container)
    {
        // The player is the first child of the single StackPanel in the container's parent grid.
        return (IMMediaPlayer)((Grid)container.Parent).Children.OfType<StackPanel>().Single().Children[0];
    }

    [Fact]
    public void MediaCommandsDriveThePlayerAndTheAdHearsItsEvents()
    {
        var container = LoadBanner();
        // A banner in its default state refuses to play media and answers with an error event.
        Assert.Equal("error \"Unable to play media when Ad is in Default state.\",\"mraidview.playVideo\"",
            Heard(container, "mraid.playVideo('http://media.example/clip.mp4', {id: 'clip'})"));
        // After expanding, the media commands below are accepted.
        Heard(container, "mraid.expand()");
        // A 3-second length shows up as the last argument of mediaTimeUpdate: "song",1,3.
        Phone.MediaLength = TimeSpan.FromSeconds(3);
        Assert.Equal("mediaTracking \"play\",\"song\"; mediaTimeUpdate \"song\",1,3",
            Heard(container, "mraid.playAudio('http://media.example/song.mp3', {id: 'song'})", 1));
        // setAudioVolume takes a percentage: 40 is reported as 0.4.
        Assert.Equal("audioVolumeChange \"song\",0.9; audioVolumeChange \"song\",0.9; audioVolumeChange \"song\",0.4; mediaTracking \"pause\",\"song\"",
            Heard(container, "mraid.muteAudio('song'); mraid.unMuteAudio('song'); mraid.setAudioVolume('song', 40); mraid.muteAudio('song'); mraid.pauseAudio('song')"));
        // An empty URL replays the known "song" id. After seeking to 0 and running 3 seconds, it
        // reports seconds 1 and 2, then "ended".
        Assert.Equal("mediaTracking \"play\",\"song\"; mediaTimeUpdate \"song\",1,3; mediaTimeUpdate \"song\",2,3; mediaTracking \"ended\",\"song\"",
            Heard(container, "mraid.playAudio('', {id: 'song'}); mraid.seekAudio('song', 0)", 3));
        // A load failure set for this URL reaches the ad as mediaError for the "gone" id.
        Phone.MediaFailures["http://media.example/gone.mp3"] = "3100 network error";
        Assert.Equal("mediaError \"gone\",2", Heard(container, "mraid.playAudio('http://media.example/gone.mp3', {id: 'gone'})"));
        Heard(container, "mraid.playAudio('http://media.example/tune.mp3', {id: 'Tune'})");
        // The pause runs in the script before the clock advances, so only "pause" is heard and no
        // time update follows.
        Assert.Equal("mediaTracking \"pause\",\"Tune\"", Heard(container, "mraid.pauseAudio('Tune')", 1));

        // setVideoVolume takes a percentage as well: 30 is reported as 0.3.
        Assert.Equal("videoVolumeChange \"clip\",0.9; videoVolumeChange \"clip\",0.3; mediaTracking \"play\",\"clip\"",
            Heard(container, "mraid.playVideo('http://media.example/clip.mp4', {id: 'clip', audio: 'muted', width: 200, height: 100, top: 5, left: 7}); " +
                "mraid.unMuteVideo('clip'); mraid.setVideoVolume('clip', 30); mraid.muteVideo('clip')"));
        var player = Player(container);
        // The video's left and top become the left and top margins of the player's panel.
        Assert.Equal(new Thickness(7, 5, 0, 0), ((StackPanel)player.Parent).Margin);
        Assert.Equal(new[] { 200.0, 100 }, new[] { player.MediaLayoutRoot.Width, player.MediaLayoutRoot.Height });
        // Hiding pauses the video and collapses it. Showing makes it visible again, and closing
        // collapses it and forgets its id, so a later showVideo fails with "Invalid Media Id".
        Assert.Equal("mediaTracking \"pause\",\"clip\"", Heard(container, "mraid.hideVideo('clip')"));
        Assert.Equal(Visibility.Collapsed, player.MediaLayoutRoot.Visibility);
        Heard(container, "mraid.showVideo('clip')");
        Assert.Equal(Visibility.Visible, player.MediaLayoutRoot.Visibility);
        Heard(container, "mraid.closeVideo('clip')");
        Assert.Equal(Visibility.Collapsed, player.MediaLayoutRoot.Visibility);
        Assert.Equal("error \"Invalid Media Id\",\"mraidview.showVideo\"", Heard(container, "mraid.showVideo('clip')"));
    }

    [Fact]
    public void TurningThePhoneTellsTheAdItsSizePositionAndOrientationAndLaysOutExpandedAndInterstitialAds()
    {
        var container = LoadBanner();
        // Turned to LandscapeRight, the banner hears an 800x480 screen, its own unchanged 320x50
        // position, and an orientation of 90.
        Phone.Rotate(PageOrientation.LandscapeRight);
        Assert.Equal("screenSizeChange {\"height\":480,\"width\":800}; screenPositionChange {\"height\":50,\"width\":320,\"x\":0,\"y\":0}; orientationChange 90",
            Heard(container));
        Phone.Rotate(PageOrientation.PortraitUp);
        Heard(container, "mraid.expand()");
        Phone.Rotate(PageOrientation.LandscapeLeft);
        // Expanded and turned to LandscapeLeft, the ad hears a 480 high, 728 wide position and an
        // orientation of 270.
        Assert.Equal("screenSizeChange {\"height\":480,\"width\":800}; screenPositionChange {\"height\":480,\"width\":728,\"x\":0,\"y\":0}; orientationChange 270",
            Heard(container));
        // The expanded ad's grid is rotated 90 degrees to match LandscapeLeft.
        Assert.Equal(90, ((TransformGroup)((Grid)container.Parent).RenderTransform).Children.OfType<RotateTransform>().Single().Angle);

        JalraLiaTests.TrustStandInCa();
        // The phone is turned back upright before the interstitial loads.
        Phone.Rotate(PageOrientation.PortraitUp);
        var interstitial = new IMAdInterstitial(m_server.Sites.First());
        interstitial.LoadNewAd();
        JalraLiaTests.RunUntil(() => interstitial.State == States.READY);
        interstitial.ShowAd();
        // Drains the interstitial's startup events.
        Heard(interstitial.imAdContainer);
        Phone.Rotate(PageOrientation.LandscapeRight);
        // A shown interstitial fills the whole 800x480 screen.
        Assert.Equal("screenSizeChange {\"height\":480,\"width\":800}; screenPositionChange {\"height\":480,\"width\":800,\"x\":0,\"y\":0}; orientationChange 90",
            Heard(interstitial.imAdContainer));
        Assert.Equal(new[] { 800.0, 480 }, new[] { interstitial.GridContainer.Width, interstitial.GridContainer.Height });
        // For LandscapeRight, the interstitial's grid is sized 800x480 and rotated -90 degrees.
        Assert.Equal(-90, ((RotateTransform)interstitial.GridContainer.RenderTransform).Angle);
    }

    [Fact]
    public void TheWatchedPositionReachesTheRequestOnlyWithTheLocationCapabilityAndLocationInquiryAllowed()
    {
        // The position the phone reports to anything that watches it.
        Phone.Location = new GeoCoordinate(59.9, 10.75);
        Assert.False(CapabilityInfo.IsLocationCapability);
        // The app declares no location capability: the test adds it to the capabilities read from the manifest.
        var capabilities = (List<string>)typeof(CapabilityInfo).GetField("capabilities", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        var view = new IMAdView(m_server.Sites.First(), IMAdView.JALRALIA_AD_UNIT_320X50);
        m_page.LayoutRoot.Children.Add(view);
        var sent = new List<string>();
        // Each load records the "u-latlong" form value of the latest request, or null when the
        // request lacks it.
        view.OnAdRequestLoaded += (s, e) => sent.Add(m_server.Requests.Last().Form.GetValueOrDefault("u-latlong"));
        try
        {
            // Pairs of (capability present, inquiry allowed). Only the (true, true) case sends
            // "59.9,10.75".
            foreach (var (capability, allowed) in new[] { (false, true), (true, true), (true, false), (false, true) })
            {
                // Removed first, so the list never holds the capability twice.
                capabilities.Remove("ID_CAP_LOCATION");
                if (capability) capabilities.Add("ID_CAP_LOCATION");
                view.LoadNewAd(new IMAdRequest { LocationInquiryAllowed = allowed });
                // Counted after the request starts; the loaded event comes later through the
                // dispatcher.
                int count = sent.Count;
                JalraLiaTests.RunUntil(() => sent.Count > count);
            }
        }
        finally
        {
            capabilities.Remove("ID_CAP_LOCATION");
        }
        Assert.Equal(new[] { null, "59.9,10.75", null, null }, sent);
    }

    [Fact]
    public void BackDismissesAShownVideoBeforeTheAdAndAnInterstitialPlaysVideoOnlyOnceShown()
    {
        var container = LoadBanner();
        // Expanded and playing a video, the popup grid holds the container and the player's panel.
        Heard(container, "mraid.expand(); mraid.playVideo('http://media.example/clip.mp4', {id: 'clip'})");
        var popupGrid = (Grid)container.Parent;
        Assert.Equal(2, popupGrid.Children.Count);
        // The first Back removes only the player and leaves the expanded ad.
        Phone.Back();
        Assert.Equal(new UIElement[] { container }, popupGrid.Children);
        // The second Back collapses the ad, so its container is back inside the IMAdView.
        Phone.Back();
        Assert.IsType<IMAdView>(((FrameworkElement)container.Parent).Parent);

        // Expanded with a URL, the ad's player sits in the new container's own grid, and the ad's close takes it away.
        Heard(container, "mraid.expand('http://shop.example/more')");
        // A private field holds the container created for the URL expansion.
        var child = (IMAdContainer)typeof(IMAdContainer).GetField("adContainerExpandWithURL", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(container);
        JalraLiaTests.Eval(child, "mraid.playVideo('http://media.example/clip.mp4', {id: 'clip'})");
        Phone.Run(TimeSpan.FromSeconds(1));
        // That container's player goes into its own children rather than into the popup grid.
        Assert.Single(child.Children.OfType<StackPanel>());
        JalraLiaTests.Eval(child, "mraid.close()");
        Phone.Run(TimeSpan.FromSeconds(1));
        Assert.Empty(child.Children.OfType<StackPanel>());

        JalraLiaTests.TrustStandInCa();
        var interstitial = new IMAdInterstitial(m_server.Sites.First());
        interstitial.LoadNewAd();
        JalraLiaTests.RunUntil(() => interstitial.State == States.READY);
        // Drains the startup events of the loaded but not yet shown interstitial.
        Heard(interstitial.imAdContainer);
        // Before it is shown, the interstitial is in its default state and refuses to play video.
        Assert.Equal("error \"Unable to play media when Ad is in Default state.\",\"mraidview.playVideo\"",
            Heard(interstitial.imAdContainer, "mraid.playVideo('http://media.example/clip.mp4', {id: 'clip'})"));
        interstitial.ShowAd();
        // Once shown, the same command starts playback.
        Assert.Equal("mediaTracking \"play\",\"clip\"", Heard(interstitial.imAdContainer, "mraid.playVideo('http://media.example/clip.mp4', {id: 'clip'})"));
    }
}
