// The JalraLia SDK's example: a page with a banner (IMAdView) loads an ad from the stand-in ad server, reached through
// the proxy setting, and the example prints the outcome and the ad the banner's container shows.
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using JalraLia.StandIn;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;

namespace JalraLiaBanner
{
    public class App : Application
    {
        public static void Main()
        {
            var server = new AdServer();
            // Start with no port binds a free loopback port and returns its number. Making it the
            // default proxy sends every WebRequest there, whatever host the SDK names.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Start());
            Phone.Reset();
            var frame = new PhoneApplicationFrame();
            // The frame has to be RootVisual before the ad loads, because Helper.GetCurrentPage
            // finds the page through Application.Current.RootVisual.
            new App().RootVisual = frame;
            frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));

            var banner = ((MainPage)frame.Content).Banner;
            // Whichever result event fires first sets done. Both handlers are attached before
            // LoadNewAd so that no early result is missed.
            bool done = false;
            banner.OnAdRequestLoaded += (sender, e) => { done = true; Console.WriteLine("OnAdRequestLoaded"); };
            banner.OnAdRequestFailed += (sender, e) => { done = true; Console.WriteLine("OnAdRequestFailed: {0}: {1}", e.ErrorCode, e.ErrorDescription); };
            // The loop after this line advances Phone in one-second steps until an event sets done
            // or Phone.Now reaches 30 seconds.
            banner.LoadNewAd();
            while (!done && Phone.Now < TimeSpan.FromSeconds(30)) Phone.Run(TimeSpan.FromSeconds(1));

            // Only browsers whose saved content is not empty are printed, so containers that were
            // never filled are skipped.
            foreach (var browser in Descendants(banner).OfType<WebBrowser>().Where(b => b.SaveToString().Length > 0))
                Console.WriteLine("The container shows:\n" + browser.SaveToString());
            server.Stop();
        }

        /// <summary>
        /// Flattens the tree by following only Panel children and UserControl content, so any other
        /// element ends its branch. Direct children come first, then each child's descendants in
        /// turn.
        /// </summary>
        private static UIElement[] Descendants(UIElement element)
        {
            var panel = element as Panel;
            var control = element as UserControl;
            var children = panel != null ? panel.Children.ToArray() : control != null && control.Content != null ? new[] { control.Content } : new UIElement[0];
            return children.Concat(children.SelectMany(Descendants)).ToArray();
        }
    }
}
