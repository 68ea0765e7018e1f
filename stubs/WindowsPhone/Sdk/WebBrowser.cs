// Stands in for the phone platform: a placeholder WebBrowser (runs no script) until the Jint one lands.
using System;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class WebBrowser : Control
    {
        public bool IsScriptEnabled { get; set; }
        public event EventHandler<NotifyEventArgs> ScriptNotify;
        public event LoadCompletedEventHandler LoadCompleted;
        public event EventHandler<NavigatingEventArgs> Navigating;

        public void NavigateToString(string html)
        {
            Dispatcher.BeginInvoke(() => { if (LoadCompleted != null) LoadCompleted(this, new NavigationEventArgs(null, NavigationMode.New)); });
        }

        public void Navigate(Uri uri)
        {
            if (Navigating != null) Navigating(this, new NavigatingEventArgs(uri));
            if (ScriptNotify != null) ScriptNotify(this, new NotifyEventArgs(null));
        }

        public object InvokeScript(string scriptName, params string[] args) { return null; }
    }
}
