// Stands in for the phone platform: the event types of the WebBrowser control.
using System;
using System.ComponentModel;

namespace Microsoft.Phone.Controls
{
    /// <summary>The string a page's script passed to window.external.notify.</summary>
    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string value) { Value = value; }
        public string Value { get; private set; }
    }

    /// <summary>A navigation the browser is about to make; a handler may cancel it.</summary>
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
