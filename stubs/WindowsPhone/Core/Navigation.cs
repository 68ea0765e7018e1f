// Stand-in for the phone's page navigation (Microsoft.Phone.Controls, System.Windows.Navigation): the frame finds a
// page class through its XAML's x:Class, creates it, raises Navigating (on the page's NavigationService) and shows it;
// Back asks the page first, then goes back or ends the app.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WindowsPhone.StandIn;

namespace Microsoft.Phone.Controls
{
    public partial class PhoneApplicationFrame : ContentControl
    {
        internal readonly Stack<PhoneApplicationPage> BackStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            NavigationService = new NavigationService();
        }

        internal NavigationService NavigationService { get; private set; }

        public bool CanGoBack { get { return BackStack.Count > 0; } }

        /// <summary>
        /// Navigation here completes synchronously and raises only Navigating; the platform
        /// navigates asynchronously and also raises Navigated and calls the pages' OnNavigatedFrom
        /// and OnNavigatedTo.
        /// </summary>
        public bool Navigate(Uri source)
        {
            string path = source.OriginalString.Split('?')[0].TrimStart('/');
            var assembly = Application.Current.GetType().Assembly;
            var info = Application.GetResourceStream(new Uri("/" + assembly.GetName().Name + ";component/" + path, UriKind.Relative));
            if (info == null) throw new InvalidOperationException("No page at " + source);
            string className;
            using (info.Stream) className = XamlLoader.ClassOf(info.Stream);
            if (!Leave(source, NavigationMode.New)) return false;
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(className, true));
            var old = Content as PhoneApplicationPage;
            if (old != null) BackStack.Push(old);
            Show(page, source);
            return true;
        }

        public void GoBack()
        {
            // When CanGoBack is false this returns quietly, where the platform's GoBack throws
            // InvalidOperationException.
            if (!CanGoBack || !Leave(BackStack.Peek().Source, NavigationMode.Back)) return;
            var page = BackStack.Pop();
            Show(page, page.Source);
        }

        /// <summary>The user presses the hardware Back key.</summary>
        internal void PressBack()
        {
            var page = Content as PhoneApplicationPage;
            var args = new CancelEventArgs();
            if (page != null) page.RaiseBackKeyPress(args);
            if (args.Cancel) return;
            if (CanGoBack) GoBack();
            else Application.Current.Terminate();
        }

        /// <summary>A launcher or chooser takes the user out of the app; when it is done the user comes back to the page.</summary>
        internal void LeaveForTask()
        {
            var page = Content as PhoneApplicationPage;
            if (page == null || page.Source == null) return;
            Leave(new Uri("app://external/"), NavigationMode.New);
            Dispatcher.BeginInvoke(() => Leave(page.Source, NavigationMode.Back));
        }

        private bool Leave(Uri target, NavigationMode mode)
        {
            var args = new NavigatingCancelEventArgs(target, mode);
            NavigationService.RaiseNavigating(args);
            return !args.Cancel;
        }

        private void Show(PhoneApplicationPage page, Uri source)
        {
            page.Source = source;
            page.NavigationService = NavigationService;
            Content = page;
        }
    }

    public partial class PhoneApplicationPage : UserControl
    {
        internal Uri Source;

        public NavigationService NavigationService { get; internal set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; } = PageOrientation.PortraitUp;

        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null) BackKeyPress(this, e);
        }

        internal void RaiseBackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }

        /// <summary>The phone turns: the page takes the new orientation and raises OrientationChanged.</summary>
        internal void Rotate(PageOrientation orientation)
        {
            Orientation = orientation;
            if (OrientationChanged != null) OrientationChanged(this, new OrientationChangedEventArgs());
        }
    }

    /// <summary>
    /// Lacks the platform's Landscape member; the other values match it.
    /// </summary>
    public enum PageOrientation { None = 0, Portrait = 1, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public partial class OrientationChangedEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    /// <summary>
    /// Only New and Back; the platform also has Forward, Refresh and Reset.
    /// </summary>
    public enum NavigationMode { New, Back }

    public partial class NavigationService
    {
        internal NavigationService() { }

        public event NavigatingCancelEventHandler Navigating;

        internal void RaiseNavigating(NavigatingCancelEventArgs e)
        {
            if (Navigating != null) Navigating(this, e);
        }
    }

    public partial class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }

    public partial class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
}

namespace WindowsPhone.StandIn
{
    public static partial class Phone
    {
        private static Microsoft.Phone.Controls.PhoneApplicationFrame Frame
        {
            get { return Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame; }
        }

        /// <summary>The user presses the hardware Back key.</summary>
        public static void Back() { Frame.PressBack(); }

        /// <summary>A launcher or chooser is shown: the phone is handed it and the user leaves the app for it and comes back.</summary>
        public static void ShowTask(string line)
        {
            Hand(line);
            var frame = Application.Current == null ? null : Frame;
            if (frame != null) frame.Dispatcher.BeginInvoke(frame.LeaveForTask);
        }

        /// <summary>The user turns the phone.</summary>
        public static void Rotate(Microsoft.Phone.Controls.PageOrientation orientation)
        {
            ((Microsoft.Phone.Controls.PhoneApplicationPage)Frame.Content).Rotate(orientation);
        }
    }
}
