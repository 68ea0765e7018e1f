// Stand-in for the phone's WebBrowser control (Microsoft.Phone.Controls): no DOM, no network. A page's scripts run in
// the Jint engine with navigator.userAgent, window.external.notify (raises ScriptNotify on the dispatcher) and a
// document whose style sheets are the page's <style> elements; InvokeScript calls into the same engine.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Jint;

namespace Microsoft.Phone.Controls
{
    public partial class WebBrowser : Control
    {
        public const string UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows Phone 8.0; Trident/6.0; IEMobile/10.0; ARM; Touch; StandIn; StandInPhone)";

        private Engine m_engine;
        private string m_html = "";

        public WebBrowser()
        {
            m_engine = NewPage("");
        }

        public bool IsScriptEnabled { get; set; }

        public event EventHandler<NotifyEventArgs> ScriptNotify;
        public event EventHandler<NavigatingEventArgs> Navigating;
        public event LoadCompletedEventHandler LoadCompleted;

        public void NavigateToString(string html)
        {
            m_engine = NewPage(m_html = html);
            if (IsScriptEnabled)
            {
                foreach (Match script in Regex.Matches(html, "<script\\b[^>]*>(.*?)</script\\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    try { m_engine.Execute(script.Groups[1].Value); }
                    catch (Jint.Runtime.JavaScriptException e) { Debug.WriteLine("WebBrowser: script error: " + e.Message); }
                }
            }
            RaiseLoadCompleted(null);
        }

        /// <summary>Raises Navigating; not cancelled, it shows an empty page (nothing is loaded from the network).</summary>
        public void Navigate(Uri uri)
        {
            var args = new NavigatingEventArgs(uri);
            if (Navigating != null) Navigating(this, args);
            if (args.Cancel) return;
            m_engine = NewPage(m_html = "");
            RaiseLoadCompleted(uri);
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            return m_engine.Invoke(scriptName, args).ToObject();
        }

        /// <summary>The page shown: the string it was given (a page navigated to by URI is empty here).</summary>
        public string SaveToString()
        {
            return m_html;
        }

        private Engine NewPage(string html)
        {
            var engine = new Engine();
            engine.SetValue("external", new { notify = new Action<string>(value => Dispatcher.BeginInvoke(() =>
            {
                if (ScriptNotify != null) ScriptNotify(this, new NotifyEventArgs(value));
            })) });
            engine.SetValue("navigator", new { userAgent = UserAgent });
            var styles = Regex.Matches(html, "<style\\b[^>]*>(.*?)</style\\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                .Select(style => "{ ownerNode: { innerHTML: " + JsonSerializer.Serialize(style.Groups[1].Value) + " } }");
            engine.Execute("var window = this; var document = { styleSheets: [" + string.Join(", ", styles) + "] };");
            return engine;
        }

        /// <summary>The page finishes loading after the UI work already queued, as a real page load takes a while.</summary>
        private void RaiseLoadCompleted(Uri uri)
        {
            Dispatcher.BeginInvoke(() => Dispatcher.BeginInvoke(() =>
            {
                if (LoadCompleted != null) LoadCompleted(this, new NavigationEventArgs(uri));
            }));
        }
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string value) { Value = value; }
        public string Value { get; private set; }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }
}

namespace System.Windows.Navigation
{
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}
