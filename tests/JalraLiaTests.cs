using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using JalraLia.StandIn;
using JalraLia.WP.AdSDK;
using JalraLiaTestApp;
using Microsoft.Phone.Controls;
using RSA;
using RSA.PaddingProviders;
using WindowsPhone.StandIn;
using Xunit;

public class JalraLiaTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own server, started in
    /// the constructor and stopped in Dispose.
    /// </summary>
    private readonly AdServer m_server = new AdServer();
    private readonly AdPage m_page;

    public JalraLiaTests()
    {
        m_page = OpenAdPage(m_server);
    }

    /// <summary>A fresh phone whose app shows the ad page, with the SDK's URLs pointed at the started ad server.</summary>
    internal static AdPage OpenAdPage(AdServer server)
    {
        Phone.Reset();
        Proxy(server.Start());
        var frame = new PhoneApplicationFrame();
        new App().RootVisual = frame;
        frame.Navigate(new Uri("/JalraLiaPage.xaml", UriKind.Relative));
        // The cast throws if navigation left any other page in the frame.
        return (AdPage)frame.Content;
    }

    public void Dispose() { m_server.Stop(); }

    /// <summary>The interstitial's https request is served under the stand-in ad server's own certificate authority.</summary>
    internal static void TrustStandInCa()
    {
        var ca = X509Certificate2.CreateFromPem(File.ReadAllText(AdServer.CaFile));
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
        {
            var trust = new X509Chain();
            trust.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            trust.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            trust.ChainPolicy.CustomTrustStore.Add(ca);
            return trust.Build(new X509Certificate2(certificate));
        };
    }

    /// <summary>
    /// Replaces the default proxy for all later requests; tests call it mid-test to send the SDK's
    /// next request to a Serve listener instead.
    /// </summary>
    private static void Proxy(int port) { WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port); }

    /// <summary>Runs the dispatcher a second at a time, so replies from the network get in, until done.</summary>
    internal static void RunUntil(Func<bool> done) { for (int i = 0; i < 100 && !done(); i++) Phone.Run(TimeSpan.FromSeconds(1)); }

    private IMAdView Banner(string appId)
    {
        // The 320x50 unit; the form at 119 shows it sends ad slot 15.
        var view = new IMAdView(appId, IMAdView.JALRALIA_AD_UNIT_320X50);
        m_page.LayoutRoot.Children.Add(view);
        return view;
    }

    internal static IMAdContainer Shown(IMAdView view)
    {
        // Single throws unless exactly one container is visible, so every use also checks that the
        // two containers are never shown together.
        return view.LayoutRoot.Children.OfType<IMAdContainer>().Single(c => c.Visibility == Visibility.Visible);
    }

    internal static string Eval(IMAdContainer container, string script)
    {
        // The container's first child is taken as its WebBrowser, and eval runs the script inside
        // the loaded ad; Convert.ToString turns a null result into an empty string.
        return Convert.ToString(((WebBrowser)container.Children[0]).InvokeScript("eval", script));
    }

    /// <summary>A server that answers every request with the body, or never when it is null.</summary>
    private static int Serve(string body)
    {
        // Port 0 lets the system choose a free port, read back at 101.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            // The loop never ends, and the thread is a background thread, so it does not keep the
            // test process alive.
            while (true)
            {
                var client = listener.AcceptTcpClient();
                // Reads a single request of up to 64 KiB. With a null body it neither answers nor
                // closes, so the SDK's request hangs until aborted, which the failure test relies
                // on.
                if (client.GetStream().Read(new byte[65536]) == 0 || body == null) continue;
                client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body));
                client.Close();
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    [Fact]
    public void BannerLoadsFromTheAdServerAndTheRefreshLoadsTheNextIntoTheOtherContainer()
    {
        string site = m_server.Sites.First();
        var view = Banner(site);
        var shown = new List<string>();
        view.OnAdRequestLoaded += (s, e) => shown.Add(Shown(view).Name);
        // A failure is recorded as its code, so it shows up as a mismatch in the final assertion
        // instead of a timeout.
        view.OnAdRequestFailed += (s, e) => shown.Add(e.ErrorCode.ToString());
        view.LoadNewAd();
        RunUntil(() => shown.Count == 1);

        var request = m_server.Requests.Single();
        // Method, URL and site header are joined into one string, so one assertion checks all
        // three.
        Assert.Equal("POST http://ads.example/showad.asm " + site, request.Method + " " + request.Url + " " + request.Headers["x-mkhoj-siteid"]);
        Assert.Equal("application/x-www-form-urlencoded", request.Headers["Content-Type"]);
        Assert.Equal(WebBrowser.UserAgent, request.Form["h-user-agent"]);
        Assert.Equal(new[] { site, "15", "480*800", "1", "6c05c2b3-7cdf-4fed-ba95-f85a30b3d9ec" },
            new[] { "mk-siteid", "mk-ad-slot", "d-device-screen-size", "d-orientation", "u-appbid" }.Select(key => request.Form[key]));
        // The id map is RSA-encrypted in 64-byte blocks (see the test at 266), so its length is a
        // multiple of 64.
        Assert.Equal(0, Convert.FromBase64String(request.Form["u-id-map"]).Length % 64);
        Assert.Equal("function", Eval(Shown(view), "typeof tap"));
        Assert.Equal("[1,true,{\"a\":{\"b\":2}},\"x\"]", Eval(Shown(view), "JSON.stringify([1, true, {a: {b: 2}}, 'x'])"));

        // Sixty simulated seconds let the refresh timer fire; RunUntil then waits for the second
        // reply.
        Phone.Run(TimeSpan.FromSeconds(60));
        RunUntil(() => shown.Count == 2);
        // The first ad lands in the second container and the refresh in the first, so loads
        // alternate between the two.
        Assert.Equal(new[] { "SecondIMAdContainer", "FirstIMAdContainer" }, shown);
        Assert.Equal(2, m_server.Requests.Count);
    }

    [Fact]
    public void FailuresRaiseOnAdRequestFailedWithTheirCodeAndStopLoadingAbortsTheRequest()
    {
        var codes = new List<ErrorCode>();
        var view = Banner("unknown-site");
        view.OnAdRequestFailed += (s, e) => codes.Add(e.ErrorCode);
        view.LoadNewAd();
        RunUntil(() => codes.Count == 1);
        // From here the proxy points at a listener answering any request with a body that is not
        // XML, which the SDK reports as INTERNAL_ERROR.
        Proxy(Serve("no xml here"));
        view.LoadNewAd();
        RunUntil(() => codes.Count == 2);
        // This listener never answers, so the first LoadNewAd stays pending and the second one
        // fails with AD_DOWNLOAD_IN_PROGRESS.
        Proxy(Serve(null));
        view.LoadNewAd();
        view.LoadNewAd();
        RunUntil(() => codes.Count == 3);
        // Aborting the still-pending request raises NETWORK_ERROR.
        view.StopLoading();
        RunUntil(() => codes.Count == 4);
        // An empty AppId fails before any request with INVALID_REQUEST; the codes are asserted in
        // the order raised.
        view.AppId = "";
        view.LoadNewAd();
        RunUntil(() => codes.Count == 5);
        Assert.Equal(new[] { ErrorCode.NO_FILL, ErrorCode.INTERNAL_ERROR, ErrorCode.AD_DOWNLOAD_IN_PROGRESS, ErrorCode.NETWORK_ERROR,
            ErrorCode.INVALID_REQUEST }, codes);
    }

    [Fact]
    public void AdSizeSetsTheSizeAndRefreshIntervalKeepsItsMinimumAndOff()
    {
        var view = new IMAdView("site", IMAdView.JALRALIA_AD_UNIT_300X250);
        Assert.Equal(new[] { 300.0, 250 }, new[] { view.Width, view.Height });
        // Zero is not a known ad unit and throws.
        Assert.Throws<InvalidDataException>(() => view.AdSize = 0);

        view.RefreshInterval = 30;
        // A value of 19 is refused and 30 kept, while a negative value switches refreshing off.
        view.RefreshInterval = 19;
        Assert.Equal(30, view.RefreshInterval);
        view.RefreshInterval = -7;
        Assert.Equal(IMAdView.REFRESH_INTERVAL_OFF, view.RefreshInterval);
    }

    [Fact]
    public void TargetingFieldsAndRefTagReachThePostBody()
    {
        var view = Banner(m_server.Sites.First());
        view.RefTag = "summer";
        var request = new IMAdRequest
        {
            Age = 34, Gender = GenderType.Female, Education = EducationType.MastersDegree, Ethnicity = EthnicityType.Asian, Income = 52000,
            Interests = { "cars", "golf" }, Keywords = { "racing", "hills" }, Location = new UserLocation { City = "Oslo", State = "Oslo", Country = "NO" },
            LatLong = new UserLatLong { Lat = 59.9, Long = 10.75 }, PostalCode = "0150", AreaCode = "22", DateOfBirth = new DateTime(1990, 4, 5),
            SearchString = "hill climb", ParamsDictionary = new Dictionary<string, string> { { "x-extra", "1" } },
        };
        request.AddIDType(IMAdRequest.IMIDType.ID_LOGIN, "login-1");
        request.AddIDType(IMAdRequest.IMIDType.ID_SESSION, "session-1");
        view.LoadNewAd(request);
        // Waits for the request rather than the load, since only the POST body is checked.
        RunUntil(() => m_server.Requests.Count == 1);
        var form = m_server.Requests[0].Form;
        // Examples of the mapping: Female becomes G_F, lists are joined with commas, the location
        // becomes City-State-Country, the birth date becomes 1990:04:05, SearchString goes under
        // p-type, and each ParamsDictionary entry appears under its own key.
        Assert.Equal(new[] { "34", "G_F", "Edu_MastersDegree", "Eth_Asian", "52000", "cars,golf", "racing,hills", "Oslo-Oslo-NO", "59.9,10.75",
            "0150", "22", "1990:04:05", "hill climb", "1", "summer" },
            new[] { "u-age", "u-gender", "u-education", "u-ethnicity", "u-income", "u-interests", "p-keywords", "u-location", "u-latlong",
                "u-postalCode", "u-areaCode", "u-dateOfBirth", "p-type", "x-extra", "ref-tag" }.Select(key => form[key]));
        // 192 bytes is three 64-byte RSA blocks, enough for the two added ids plus the device ids.
        Assert.Equal(192, Convert.FromBase64String(form["u-id-map"]).Length);
    }

    [Fact]
    public void TextAdsTakeTheColoursAndTheNextAdRunsTheAnimation()
    {
        m_server.Ads.RemoveAll(ad => ad.Type != "text");
        var view = Banner(m_server.Sites.First());
        view.AdTextColor = "#FF0000";
        view.SetAdBackgroundGradientColor("#000", "#fff");
        view.AnimationType = IMAdAnimationType.SLIDE_IN_LEFT;
        var loaded = new List<IMAdContainer>();
        var start = new List<string>();
        view.OnAdRequestLoaded += (s, e) =>
        {
            loaded.Add(Shown(view));
            // Captures opacity and slide offset at the moment of loading; with no
            // TranslateTransform the offset is empty, which gives "0 ".
            start.Add(Shown(view).Opacity + " " + (Shown(view).RenderTransform as TranslateTransform)?.X);
        };
        view.LoadNewAd();
        RunUntil(() => loaded.Count == 1);
        string styles = Eval(loaded[0], "document.styleSheets.map(function (s) { return s.ownerNode.innerHTML; }).join()");
        Assert.Contains("#im_text {color:#FF0000 !important;}", styles);
        Assert.Contains("#im_c {background: -ms-linear-gradient(top,#000 0%,#fff 100%);}", styles);

        // After this, the next ad's styles keep the text rule but carry no #im_c rule.
        view.AdBackgroundColor = "red";
        Phone.Run(TimeSpan.FromSeconds(60));
        RunUntil(() => loaded.Count == 2);
        // One more second lets both animations finish before their end values are read.
        Phone.Run(TimeSpan.FromSeconds(1));
        // The first ad starts fully transparent, and the second starts opaque and 320 to the left,
        // the unit's width.
        Assert.Equal(new[] { "0 ", "1 -320" }, start);
        Assert.Equal(new[] { 1.0, 0.0 }, new[] { loaded[0].Opacity, ((TranslateTransform)loaded[1].RenderTransform).X });
        styles = Eval(loaded[1], "document.styleSheets.map(function (s) { return s.ownerNode.innerHTML; }).join()");
        Assert.Contains("#im_text", styles);
        Assert.DoesNotContain("#im_c", styles);
    }

    [Fact]
    public void InterstitialLoadsToReadyWhileNoFillFailsAndShowAdBeforeReadyShowsNothing()
    {
        TrustStandInCa();
        var interstitial = new IMAdInterstitial("unknown-site");
        var events = new List<string>();
        interstitial.OnAdRequestLoaded += (s, e) => events.Add("loaded " + interstitial.State);
        interstitial.OnAdRequestFailed += (s, e) => events.Add(e.ErrorCode + " " + interstitial.State);
        interstitial.ShowAd();
        // ShowAd before any ad is ready leaves the popup closed.
        Assert.False(interstitial.interstitialPopUp.IsOpen);
        interstitial.LoadNewAd();
        // For an unknown site two failures arrive, INTERNAL_ERROR then NO_FILL, and neither leaves
        // INIT.
        RunUntil(() => events.Count == 2);
        interstitial.AppId = m_server.Sites.First();
        interstitial.LoadNewAd();
        RunUntil(() => events.Count == 3);
        Assert.Equal(new[] { "INTERNAL_ERROR INIT", "NO_FILL INIT", "loaded READY" }, events);
        var request = m_server.Requests.Last();
        // The interstitial uses an https host, a different site header, ad slot 14 and adtype int.
        Assert.Equal("https://adserver.example/showad.asm " + interstitial.AppId + " 14 int",
            request.Url + " " + request.Headers["x-tordelor-siteid"] + " " + request.Form["mk-ad-slot"] + " " + request.Form["adtype"]);
    }

    /// <summary>
    /// Without inlining, the interstitial stays a local of this frame, so nothing in the caller's
    /// frame still refers to it when it collects.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private WeakReference UsedInterstitial()
    {
        var interstitial = new IMAdInterstitial(m_server.Sites.First());
        interstitial.LoadNewAd();
        RunUntil(() => interstitial.State == States.READY);
        return new WeakReference(interstitial);
    }

    [Fact]
    public void AnInterstitialNoLongerReferencedIsCollected()
    {
        TrustStandInCa();
        var interstitial = UsedInterstitial();
        // Two rounds of collection and finalizers, so objects freed only by a finalizer are also
        // reclaimed.
        for (int i = 0; i < 2; i++) { GC.Collect(); GC.WaitForPendingFinalizers(); }
        Assert.False(interstitial.IsAlive);
    }

    /// <summary>
    /// Reads the bytes as an unsigned big-endian number, the order the block checks at 293 use.
    /// </summary>
    private static BigInteger Big(byte[] bytes) { return new BigInteger(bytes, true, true); }

    [Fact]
    public void IdMapIsXorCodedThenRsaEncryptedIn64ByteBlocks()
    {
        var request = new IMAdRequest();
        request.AddIDType(IMAdRequest.IMIDType.ID_LOGIN, "player-login");
        request.AddIDType(IMAdRequest.IMIDType.ID_SESSION, "session-4711");
        var map = new StringBuilder();
        int key;
        Helper.Build_UID_map(ref map, "ZGV2aWNlLWlk", "aid-42", request, out key);
        // The XOR pad is the UTF-8 digits of the returned key, e.g. key 123 gives '1','2','3', and
        // byte i of each decoded value is XORed with pad[i % 3].
        byte[] xor = Encoding.UTF8.GetBytes(key.ToString());
        var ids = Regex.Matches(map.ToString(), "(\\w+):\"([^\"]+)\"").Select(m => m.Groups[1].Value + "=" + Encoding.UTF8.GetString(
            Convert.FromBase64String(m.Groups[2].Value).Select((b, i) => (byte)(b ^ xor[i % xor.Length])).ToArray()));
        // Login and session ids come out as LID and SID, and the two device arguments as O1 and
        // IX, all in this order.
        Assert.Equal(new[] { "LID=player-login", "SID=session-4711", "O1=ZGV2aWNlLWlk", "IX=aid-42" }, ids);
        Assert.Matches("^\\{.*\"\\}$", map.ToString());

        byte[] plain = Encoding.UTF8.GetBytes(map.ToString());
        // Encrypt's output is the plaintext length rounded up to whole 64-byte blocks: 130 bytes
        // gives (130+63)/64*64 = 192.
        Assert.Equal((plain.Length + 63) / 64 * 64, Convert.FromBase64String(Helper.Encrypt(map.ToString())).Length);

        using (var keys = System.Security.Cryptography.RSA.Create(512))
        {
            var priv = keys.ExportParameters(true);
            // With no padding, each block of up to 64 bytes is raised to the public exponent as a
            // plain number, so raising the cipher to D mod n must give the block back.
            var crypto = new RSACrypto(512) { PaddingProvider = new NoPadding() };
            crypto.FromXmlString(keys.ToXmlString(false));
            for (int at = 0; at < plain.Length; at += 64)
            {
                // The last block is shorter than 64 bytes and is encrypted as it stands.
                byte[] block = plain.Skip(at).Take(64).ToArray(), cipher = crypto.Encrypt(block);
                Assert.Equal(64, cipher.Length);
                Assert.Equal(block, BigInteger.ModPow(Big(cipher), Big(priv.D), Big(priv.Modulus)).ToByteArray(true, true));
            }
        }
    }

    [Fact]
    public void LogLevelLetsThroughTheCategoriesAtOrAboveIt()
    {
        var log = new StringWriter();
        var listener = new TextWriterTraceListener(log);
        // Trace listeners and the log level are process-wide, so both are reset in finally.
        Trace.Listeners.Add(listener);
        try
        {
            foreach (var level in new[] { LogLevels.IMLogLevelDebug, LogLevels.IMLogLevelMinimal, LogLevels.IMLogLevelError, LogLevels.IMLogLevelNone })
            {
                SDKUtility.LogLevel = level;
                SDKUtility.LogDebug("x");
                SDKUtility.LogInfo("x");
                SDKUtility.LogCritical("x");
                SDKUtility.LogError("x");
            }
        }
        finally
        {
            SDKUtility.LogLevel = LogLevels.IMLogLevelMinimal;
            Trace.Listeners.Remove(listener);
        }
        // The sixth space-separated field of each line is the category. Debug lets all four
        // through, Minimal drops DEBUG, Error lets only ERROR through (not CRITICAL), and None
        // prints nothing.
        Assert.Equal("DEBUG INFO CRITICAL ERROR INFO CRITICAL ERROR ERROR",
            string.Join(" ", log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(' ')[5])));
    }
}

namespace JalraLiaTestApp
{
    public class App : Application { }

    public partial class AdPage
    {
        public AdPage() { InitializeComponent(); }
    }
}
