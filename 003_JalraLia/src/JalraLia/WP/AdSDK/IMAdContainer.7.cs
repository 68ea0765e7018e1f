using System;
using System.Windows.Controls;
namespace JalraLia.WP.AdSDK
{
    internal partial class IMAdContainer : Grid
    {
        /// <summary>
        /// Raised when an ad does not finish rendering in time, carrying the error code and a
        /// readable description.
        /// </summary>
        internal delegate void AdRenderTimeOut(ErrorCode errorCode, String description);
        internal delegate void ControlLoaded(object sender, EventArgs e);
        internal delegate void WebBrowserLoaded(object sender, System.Windows.Navigation.NavigationEventArgs e);

        // The show, dismiss, rendered, navigating and leave paths raise the declared events under these names.
        private Action cx => OnShowFullAdScreen;
        private Action cy => OnDismissFullAdScreen;
        private WebBrowserLoaded cz => AdRendered;
        private Action da => OnNavigating;
        private Action de => OnLeaveApplication;
    }
}
