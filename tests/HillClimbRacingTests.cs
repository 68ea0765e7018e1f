using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TouchAction = System.Windows.Input.TouchAction;
using FlurryWP8SDK;
using HillClimbRacing;
using HillClimbRacingComp;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using WindowsPhone.StandIn;
using Xunit;

public class HillClimbRacingTests
{
    private MainPage m_page;

    /// <summary>
    /// Null until something sets the first tile's back content; the agent test relies on that null
    /// when no messages file exists.
    /// </summary>
    private static string Tile { get { return ShellTile.ActiveTiles.First().BackContent; } }
    private Grid LayoutRoot { get { return (Grid)m_page.FindName("LayoutRoot"); } }
    private DrawingSurface Surface { get { return (DrawingSurface)m_page.FindName("DrawingSurface"); } }
    /// <summary>
    /// Null before the surface is live, as the Back test shows with run: false.
    /// </summary>
    private Direct3DInterop Engine { get { return (Direct3DInterop)Surface.ManipulationHandler; } }
    /// <summary>
    /// SingleOrDefault gives null before any ad view is added and throws if two are present, so
    /// ReloadAdView must replace the view rather than add a second one.
    /// </summary>
    private QualaTor.AdView AdView { get { return LayoutRoot.Children.OfType<QualaTor.AdView>().SingleOrDefault(); } }

    /// <summary>A fresh phone with the app started as the phone does: App, then its frame navigated to the manifest's page.</summary>
    private App Start(Action beforeNavigating = null, bool run = true)
    {
        // Deleting the folder keeps files from an earlier test, such as TileNotifications.txt or
        // saved settings, out of this one.
        string folder = Path.Combine(AppContext.BaseDirectory, "HillClimbRacingData");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Phone.Reset(folder);
        var app = new App();
        // Runs after App is built but before navigation, so what it sets (an old agent, the frame
        // counter, the scale factor) is already in place when the page starts.
        if (beforeNavigating != null) beforeNavigating();
        App.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        m_page = (MainPage)App.RootFrame.Content;
        // With run: false the queued startup work stays pending, so a test can act before the
        // surface is live.
        if (run) Phone.Run(TimeSpan.Zero);
        return app;
    }

    [Fact]
    public void StartAddsTheAdViewAlongTheBottomRenewsTheTileAgentAndTurnsTheFrameCounterOff()
    {
        // The agent added beforehand, with the description "old", makes the app remove it and add
        // its own; the log shows the test's add, the app's remove, then the app's add.
        var app = Start(() =>
        {
            ScheduledActionService.Add(new PeriodicTask("TileUpdateAgent") { Description = "old" });
            Application.Current.Host.Settings.EnableFrameRateCounter = true;
        });

        Assert.Same(app.RootVisual, App.RootFrame);
        Assert.IsType<LocalizedStrings>(app.Resources["LocalizedStrings"]);
        Assert.Equal(new object[] { 480.0, 80.0, VerticalAlignment.Bottom }, new object[] { AdView.Width, AdView.Height, AdView.VerticalAlignment });
        Assert.Equal(new[] { "ScheduledActionService: add TileUpdateAgent", "ScheduledActionService: remove TileUpdateAgent",
            "ScheduledActionService: add TileUpdateAgent" }, Phone.Handed.Take(3));
        Assert.Equal("Hill Climb Racing live tile updater.", ((PeriodicTask)ScheduledActionService.Find("TileUpdateAgent")).Description);
        Assert.False(app.Host.Settings.EnableFrameRateCounter);
    }

    [Fact]
    public void TheSurfaceCreatesOneEngineSizedToItselfAtTheScreensScale()
    {
        // A scale factor of 150 turns the 480 by 800 window into 720 by 1200 native pixels (480 ×
        // 1.5 and 800 × 1.5).
        Start(() => Application.Current.Host.Content.ScaleFactor = 150);
        var engine = Engine;

        Assert.Same(m_page, engine.Managed);
        Assert.Equal(new Windows.Foundation.Size(480, 800), engine.WindowBounds);
        Assert.Equal(new Windows.Foundation.Size(720, 1200), engine.NativeResolution);
        Assert.Equal(engine.NativeResolution, engine.RenderResolution);
        Assert.Same(engine.ContentProvider, Surface.ContentProvider);

        // Taking the surface out and putting it back must keep the same engine, not create a
        // second one.
        var surface = Surface;
        LayoutRoot.Children.Remove(surface);
        LayoutRoot.Children.Add(surface);
        Assert.Same(engine, surface.ManipulationHandler);
    }

    [Fact]
    public void TouchFramesReachTheEngine()
    {
        Start();
        // Each touch is logged as "id action x,y", so id 7 going down at 10,20 reads "7 Down
        // 10,20".
        Phone.ReportTouch(7, TouchAction.Down, 10, 20);
        Phone.ReportTouch(7, TouchAction.Move, 15, 25);
        Phone.ReportTouch(7, TouchAction.Up, 15, 25);

        Assert.Equal(new[] { "7 Down 10,20", "7 Move 15,25", "7 Up 15,25" }, Engine.Touches.Select(t => t.ToString()));
    }

    [Fact]
    public void BackGoesToTheEngineOnceItExistsAndEndsTheAppBefore()
    {
        // The page is shown before its surface is live: Back is the page's usual one and ends the app.
        var app = Start(run: false);
        Phone.Back();
        Assert.True(app.IsTerminated);
        Assert.Null(Surface.ManipulationHandler);

        // Once the surface is live, Back reaches the engine, and the terminate count stays at the
        // single one from the first Back.
        Phone.Run(TimeSpan.Zero);
        Phone.Back();
        Assert.Equal(1, Engine.BackPresses);
        Assert.Equal(1, Phone.Handed.Count(h => h == "Application.Terminate"));
    }

    [Fact]
    public void MessageBoxesAndRatingAnswerAsTheUserChose()
    {
        Start();
        Engine.Managed.ShowMessageBox("Title", "Text");
        Phone.Run(TimeSpan.Zero);
        // Answer 0 (the first button) opens the review launcher, answer 1 adds nothing after the
        // Guide line, and the last call, with no answer queued, logs only the Guide line.
        Phone.DialogAnswers.Enqueue(0);
        Engine.Managed.AskForRating("Rate", "Like it?", "Yes", "No");
        Phone.Run(TimeSpan.Zero);
        Phone.DialogAnswers.Enqueue(1);
        Engine.Managed.AskForRating("Rate", "Like it?", "Yes", "No");
        Phone.Run(TimeSpan.Zero);
        Engine.Managed.AskForRating("Rate", "Like it?", "Yes", "No");
        Phone.Run(TimeSpan.Zero);

        // Skip(1) passes over the one entry logged before these calls.
        Assert.Equal(new[] { "MessageBox: Title: Text", "Guide: Rate: Like it? [Yes, No]", "Launcher: zune:reviewapp",
            "Guide: Rate: Like it? [Yes, No]", "Guide: Rate: Like it? [Yes, No]" }, Phone.Handed.Skip(1));
    }

    [Fact]
    public void APurchaseReachesTheStoreAndTheEngineGetsItsUnpaidAnswer()
    {
        Start();
        string answer = null;
        Engine.Managed.RequestProductPurchaseAsync("coins", true, (op, status) => answer = status + " '" + op.GetResults() + "'");
        Phone.Run(TimeSpan.Zero);

        Assert.Contains("Store: purchase coins", Phone.Handed);
        Assert.Equal("Completed ''", answer);
    }

    [Fact]
    public void ShowAdsStartsOrStopsTheViewEvenBeforeItExistsAndReloadReplacesIt()
    {
        Start(run: false);
        Assert.Null(AdView);
        // The calls go through IManagedInterface on the page while the surface is not yet live, so
        // ShowAds(true) must take effect before any view exists.
        IManagedInterface engine = m_page;
        engine.ShowAds(true);
        Phone.Run(TimeSpan.Zero);
        var first = AdView;
        Assert.Equal(Visibility.Visible, first.Visibility);
        Assert.Contains("AdControl.Resume", Phone.Handed);

        engine.ReloadAdView();
        Phone.Run(TimeSpan.Zero);
        Assert.NotSame(first, AdView);
        Assert.Equal(Visibility.Visible, AdView.Visibility);

        engine.ShowAds(false);
        Phone.Run(TimeSpan.Zero);
        Assert.Equal(Visibility.Collapsed, AdView.Visibility);
        Assert.Contains("AdControl.Suspend", Phone.Handed);
    }

    [Fact]
    public void TileMessagesAreSavedAndOneGoesOnTheTileUnderTheMutex()
    {
        Start();
        // The tile is written off the dispatcher, so the test waits up to 5000 ms for it instead
        // of calling Phone.Run.
        Engine.Managed.UpdateTileMessages(new[] { "one", "two" });
        Assert.True(SpinWait.SpinUntil(() => Tile != null, 5000));
        // Holding the mutex the app uses for the file makes sure the read does not overlap a
        // write; which message goes on the tile is not fixed.
        using (var mutex = new Mutex(false, "HillClimbRacing.TileMutex"))
        {
            mutex.WaitOne();
            Assert.Equal("one\ntwo", File.ReadAllText(Path.Combine(Phone.AppDataFolder, "TileNotifications.txt")));
            mutex.ReleaseMutex();
        }
        Assert.Contains(Tile, new[] { "one", "two" });
    }

    [Fact]
    public void TrackPageLogsEachKindOfPageAsItsEvent()
    {
        Start();
        // URLs that match a known shape become events with fields; the restart URL, a stage start
        // without a vehicle and "menu" are logged unchanged.
        foreach (var url in new[] { "stage/3/start/jeep", "stage/3/level_complete/7", "upgrade/engine/4", "more/games",
            "iap/buy/coins", "stage/3/restart/1", "stage/3/start", "menu" })
            Engine.Managed.TrackPage(url);

        Assert.Equal(new[] { "stage_start stage=3 vehicle=jeep", "level_complete stage=3 level=7", "upgrade_purchased name=engine level=4",
            "more event=games", "iap event=buy/coins", "stage/3/restart/1", "stage/3/start", "menu" }, Api.Events);
    }

    [Fact]
    public void ShareLinkAndShareImageHandTheirSharesOn()
    {
        Start();
        var image = Path.Combine(Phone.AppDataFolder, "shot.png");
        File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
        Engine.Managed.ShareLink("Title", "Message", "http://example.com/hcr");
        Engine.Managed.ShareImage(image);

        // The shared image is first saved to the picture library under a fixed name, and its bytes
        // must stay 1, 2, 3.
        var saved = Path.Combine(Phone.AppDataFolder, "Saved Pictures", "Hill Climb Racing Result.jpg");
        Assert.Equal(new[] { "ShareLinkTask: Title: Message http://example.com/hcr", "MediaLibrary: saved Hill Climb Racing Result",
            "ShareMediaTask: " + saved }, Phone.Handed.Skip(1));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(saved));
    }

    [Fact]
    public void SettingsAreKeptAndSavedOnFlush()
    {
        Start();
        var engine = Engine.Managed;
        // A missing key gives an empty string, and the settings file appears only after
        // FlushSettings.
        Assert.Equal("", engine.GetValueForKey("best"));
        engine.SetValueForKey("best", "100");
        engine.SetValueForKey("best", "250");
        Assert.Equal("250", engine.GetValueForKey("best"));
        Assert.False(File.Exists(Path.Combine(Phone.AppDataFolder, "__ApplicationSettings")));
        engine.FlushSettings();
        Assert.True(File.Exists(Path.Combine(Phone.AppDataFolder, "__ApplicationSettings")));
    }

    [Fact]
    public void TheEngineReadsTheLanguageAndCanEndTheApp()
    {
        var app = Start();
        var culture = Thread.CurrentThread.CurrentUICulture;
        // "de-AT" must give only the language part, "de"; the finally block restores the thread's
        // culture so later tests are unaffected.
        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-AT");
        try { Assert.Equal("de", Engine.Managed.GetDeviceLanguage()); }
        finally { Thread.CurrentThread.CurrentUICulture = culture; }
        Engine.Managed.Terminate();
        Assert.True(app.IsTerminated);
    }

    [Fact]
    public void TheAgentPutsAFileMessageOnTheTileAndLeavesTheTileWithoutAFile()
    {
        Start();
        // With no messages file the agent completes and leaves the tile null; after the file is
        // written, one of its lines goes on the tile.
        ScheduledActionService.LaunchForTest("TileUpdateAgent", TimeSpan.Zero);
        Phone.Run(TimeSpan.FromSeconds(1));
        Assert.Null(Tile);
        Assert.Equal("ScheduledTaskAgent: TileUpdateAgent complete", Phone.Handed.Last());

        File.WriteAllText(Path.Combine(Phone.AppDataFolder, "TileNotifications.txt"), "one\ntwo");
        ScheduledActionService.LaunchForTest("TileUpdateAgent", TimeSpan.Zero);
        Phone.Run(TimeSpan.FromSeconds(1));
        Assert.Contains(Tile, new[] { "one", "two" });
        Assert.Equal("ScheduledTaskAgent: TileUpdateAgent complete", Phone.Handed.Last());
    }
}
