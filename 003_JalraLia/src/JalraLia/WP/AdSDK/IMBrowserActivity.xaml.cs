/*
 * Hosts an ad container as a full-screen in-app browser with close, refresh, back and forward
 * buttons. Construction hides the page's application bar and the system tray, builds the layout,
 * and subscribes to the container's events. When the container reports it has loaded, it navigates
 * to the URL from the CTA details and sizes itself for the current orientation. Each rendered page
 * is recorded in a history list, and back and forward replay entries from it. Close, or back on
 * the first page, raises DismissEmbeddedBrowser for the owner to handle, and Dispose undoes the
 * subscriptions and restores the application bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// This class is used to open browser of type Internal browser inside our application.
    /// We can close this browser by clicking close button and navigate among pages with 
    /// BACK and REFRESH Button.
    /// </summary>
    internal partial class IMBrowserActivity : UserControl
    {
        /// <summary>
        /// Host content size taken when the instance is created; used as-is in portrait and swapped
        /// for landscape.
        /// </summary>
        private double BoundHeight = System.Windows.Application.Current.Host.Content.ActualHeight;
        private double BoundWidth = System.Windows.Application.Current.Host.Content.ActualWidth;
        /// <summary>
        /// One-based position in historyList: the current page is historyList[historyIndex - 1],
        /// entries at or beyond historyIndex are forward history, and 0 means nothing has rendered
        /// yet.
        /// </summary>
        private int historyIndex = 0;
        List<string> historyList = new List<string>();
        /// <summary>
        /// Set by back and forward just before Navigate so that the next AdRendered does not edit
        /// the history; every render resets it.
        /// </summary>
        bool fromHistory = false;

        /// <summary>
        /// Makes FullAdRequestCompleted fire only for the first rendered page.
        /// </summary>
        bool fullyLoaded = false;
        internal CTADetails ctaDetails = null;

        string adDataURL = null;
        internal IMAdContainer imAdContainer;
        PhoneApplicationPage page = null;
        /// <summary>
        /// Tray visibility from before construction, kept so the tray state can be restored; the
        /// constructor hides the tray.
        /// </summary>
        internal bool InitialSystemTrayVisibility = false;
        BitmapImage historyForwardActive = null;
        BitmapImage historyForwardInActive = null;

        /// <summary>
        /// Records whether the constructor hid the application bar, so Dispose shows it again only
        /// in that case.
        /// </summary>
        bool wasApplicationBarVisible = false;

        /// <summary>
        /// Takes the current page from Helper and hides its visible application bar while the
        /// browser is shown.
        /// </summary>
        internal IMBrowserActivity()
        {
            InitializeComponent();
            page = Helper.GetCurrentPage();
            if (page.ApplicationBar != null && page.ApplicationBar.IsVisible)
            {
                wasApplicationBarVisible = true;
                page.ApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// The chained constructor runs first, so page is already set when the orientation handler
        /// is attached here.
        /// </summary>
        public IMBrowserActivity(CTADetails ctaDetails)
            : this()
        {
            this.ctaDetails = ctaDetails;
            this.adDataURL = ctaDetails.Url;

            if (page != null)
            {
                page.OrientationChanged += new EventHandler<OrientationChangedEventArgs>(page_OrientationChanged);
            }

            InitialSystemTrayVisibility = Microsoft.Phone.Shell.SystemTray.IsVisible;
            Microsoft.Phone.Shell.SystemTray.IsVisible = false;

            InitialiseTemplate();
        }

        /// <summary>
        /// The container starts at a fixed 480 by 756 and is resized by updateOrientationLayout
        /// once it reports that it has loaded.
        /// </summary>
        public void InitialiseTemplate()
        {
            imAdContainer = new IMAdContainer(ctaDetails.Parent, false) { isMraidCompatibilityRequired = ctaDetails.IsMraidCompatibilityRequired };
            imAdContainer.RichMediaAdType = RMAdType.IMBROWSERACTIVITY;
            imAdContainer.Height = 756;
            imAdContainer.Width = 480;
            Grid.SetRow(imAdContainer, 0);
            GridContainer.Children.Add(imAdContainer);

            this.BorderCloseAd.MouseLeftButtonUp += new MouseButtonEventHandler(borderCloseAd_MouseLeftButtonUp);
            this.BorderRefreshAd.MouseLeftButtonUp += new MouseButtonEventHandler(borderRefreshAd_MouseLeftButtonUp);
            this.BorderNavigateBack.MouseLeftButtonUp += new MouseButtonEventHandler(borderNavigateBack_MouseLeftButtonUp);
            this.BorderNavigateForward.MouseLeftButtonUp += new MouseButtonEventHandler(borderNavigateForward_MouseLeftButtonUp);

            this.GridIconContainer.Background = new ImageBrush()
            {
                ImageSource = new BitmapImage(new Uri(@"/ElroFen;component/Images/bkgrnd.png", UriKind.Relative)),
            };
            ImageCloseAd.Source = new BitmapImage(new Uri(@"/ElroFen;component/Images/close_icon.png", UriKind.Relative));
            ImageRefreshAd.Source = new BitmapImage(new Uri(@"/ElroFen;component/Images/refresh.png", UriKind.Relative));

            ImageNavigateBack.Source = new BitmapImage(new Uri(@"/ElroFen;component/Images/previous_arrow_active.png", UriKind.Relative));
            historyForwardActive = new BitmapImage(new Uri(@"/ElroFen;component/Images/next_arrow_active.png", UriKind.Relative));
            historyForwardInActive = new BitmapImage(new Uri(@"/ElroFen;component/Images/next_arrow_inactive.png", UriKind.Relative));
            // Forward starts inactive because no page is yet ahead of the current one.
            ImageNavigateForward.Source = historyForwardInActive;


            imAdContainer.OnAdContainerLoaded += new IMAdContainer.ControlLoaded(imAdContainer_OnAdContainerLoaded);
            imAdContainer.OnNavigating += new System.Action(imAdContainer_OnNavigating);
            imAdContainer.AdRendered += new IMAdContainer.WebBrowserLoaded(imAdContainer_AdRendered);
            // The progress bar stays indeterminate until the first AdRendered hides it.
            ProgressBarAd.IsIndeterminate = true;
            ProgressBarAd.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Raises FullAdRequestCompleted on the first render, then records the page unless it came
        /// from back or forward. Example: with history [A,B,C] and index 3, back sets index 2 and
        /// shows B without changing the list; if the user then opens D, index 2 is below the count
        /// of 3 and entry 1 is B, not D, so [C] is removed, D is added and the result is [A,B,D]
        /// with index 3.
        /// </summary>
        void imAdContainer_AdRendered(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (!fullyLoaded && FullAdRequestCompleted != null)
            {
                FullAdRequestCompleted();
            }

            fullyLoaded = true;
            if (!fromHistory)
            {
                // A non-empty list implies historyIndex is at least 1, so historyIndex - 1 below
                // is a valid index.
                if ((historyList.Count > 0))
                {
                    if (historyIndex < historyList.Count)
                    {
                        // A render of the page that is already current, such as after refresh,
                        // leaves the history unchanged; a new page discards the forward entries.
                        if (!(historyList[historyIndex - 1].Equals(e.Uri.AbsoluteUri)))
                        {
                            historyList.RemoveRange(historyIndex, historyList.Count - historyIndex);
                            historyList.Add(e.Uri.AbsoluteUri);
                            historyIndex++;
                        }
                    }
                    else if (!(historyList[historyList.Count - 1]).Equals(e.Uri.AbsoluteUri))
                    {
                        historyList.Add(e.Uri.AbsoluteUri);
                        historyIndex++;
                    }
                }
                else
                {
                    historyList.Add(e.Uri.AbsoluteUri);
                    historyIndex++;
                }
                updateHistoryImages();
            }
            fromHistory = false;
            ProgressBarAd.IsIndeterminate = false;
            ProgressBarAd.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Each new navigation inside the container shows the progress bar again until AdRendered
        /// hides it.
        /// </summary>
        void imAdContainer_OnNavigating()
        {
            ProgressBarAd.IsIndeterminate = true;
            ProgressBarAd.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Navigation waits for this event, so the container is ready before the first URL is sent
        /// to it.
        /// </summary>
        void imAdContainer_OnAdContainerLoaded(object sender, EventArgs e)
        {
            imAdContainer.Navigate(adDataURL);
            updateOrientationLayout();
        }

        /// <summary>
        /// This function is use to dispose all the variables and unsubscribing events 
        /// used by IMBrowserActivity
        /// </summary>
        public void Dispose()
        {
            if (page != null)
            {
                page.OrientationChanged -= new EventHandler<OrientationChangedEventArgs>(page_OrientationChanged);
                if (wasApplicationBarVisible)
                {
                    page.ApplicationBar.IsVisible = true;
                }
            }
            if (this.BorderCloseAd != null)
            {
                this.BorderCloseAd.MouseLeftButtonUp -= new MouseButtonEventHandler(borderCloseAd_MouseLeftButtonUp);
            }
            if (this.BorderRefreshAd != null)
            {
                this.BorderRefreshAd.MouseLeftButtonUp -= new MouseButtonEventHandler(borderRefreshAd_MouseLeftButtonUp);
            }
            if (this.BorderNavigateBack != null)
            {
                this.BorderNavigateBack.MouseLeftButtonUp -= new MouseButtonEventHandler(borderNavigateBack_MouseLeftButtonUp);
            }
            if (this.BorderNavigateForward != null)
            {
                this.BorderNavigateForward.MouseLeftButtonUp -= new MouseButtonEventHandler(borderNavigateForward_MouseLeftButtonUp);
            }
            if (imAdContainer != null)
            {
                imAdContainer.OnAdContainerLoaded -= new IMAdContainer.ControlLoaded(imAdContainer_OnAdContainerLoaded);
                imAdContainer.OnNavigating -= new System.Action(imAdContainer_OnNavigating);
                imAdContainer.AdRendered -= new IMAdContainer.WebBrowserLoaded(imAdContainer_AdRendered);
            }

            historyList.Clear();
        }

        /// <summary>
        /// This event is use to event for change of orientation.
        /// </summary>
        void page_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            updateOrientationLayout();
        }

        /// <summary>
        /// This functions is used to update microbrowser layout and GridContainer
        /// as per orientation.
        /// </summary>
        void updateOrientationLayout()
        {
            Microsoft.Phone.Shell.SystemTray.IsVisible = false;
            // A new transform is assigned on each call, so an earlier rotation angle never adds to
            // the new one.
            RotateTransform rotateTransform = new RotateTransform();
            {
                // Check for orientation
                if (page.Orientation == PageOrientation.PortraitUp)
                {
                    rotateTransform.Angle = 0;
                    GridContainer.RenderTransform = rotateTransform;
                    GridContainer.Height = BoundHeight;
                    GridContainer.Width = BoundWidth;
                    imAdContainer.Width = BoundWidth;
                    imAdContainer.Height = BoundHeight - 44;

                    if (Microsoft.Phone.Shell.SystemTray.IsVisible)
                    {
                        GridContainer.Height = BoundHeight - 32;
                        imAdContainer.Height = BoundHeight - 32 - 44;
                        GridContainer.Margin = new Thickness(0, 32, 0, 0);
                    }
                    else
                    {
                        GridContainer.Margin = new Thickness(0, 0, 0, 0);
                    }
                }
                else if (page.Orientation == PageOrientation.LandscapeLeft)
                {
                    // The grid is rotated a quarter turn, so its width and height swap relative to
                    // the portrait bounds.
                    rotateTransform.Angle = 90;
                    GridContainer.RenderTransform = rotateTransform;
                    GridContainer.Height = BoundWidth;
                    GridContainer.Width = BoundHeight;
                    imAdContainer.Width = BoundHeight;
                    imAdContainer.Height = BoundWidth - 44;

                    if (Microsoft.Phone.Shell.SystemTray.IsVisible)
                    {
                        GridContainer.Width = BoundHeight - 72;
                        imAdContainer.Width = BoundHeight - 72;

                        // The rotated grid's origin is mapped into root visual coordinates, and
                        // the margin uses that offset to place the grid on screen.
                        var transform = GridContainer.TransformToVisual(System.Windows.Application.Current.RootVisual);
                        var p = transform.Transform(new Point(0, 0));

                        GridContainer.Margin = new Thickness(p.X, -p.Y + 72, 0, 0);
                    }
                    else
                    {
                        var transform = GridContainer.TransformToVisual(System.Windows.Application.Current.RootVisual);
                        var p = transform.Transform(new Point(0, 0));

                        GridContainer.Margin = new Thickness(p.X, -p.Y, 0, 0);
                    }
                }
                else if (page.Orientation == PageOrientation.LandscapeRight)
                {
                    // Landscape right uses a 270-degree rotation, so the signs of the offsets
                    // differ from the landscape left case.
                    rotateTransform.Angle = 270;
                    GridContainer.RenderTransform = rotateTransform;
                    GridContainer.Height = BoundWidth;
                    GridContainer.Width = BoundHeight;
                    imAdContainer.Width = BoundHeight;
                    imAdContainer.Height = BoundWidth - 44;

                    if (Microsoft.Phone.Shell.SystemTray.IsVisible)
                    {
                        GridContainer.Width = BoundHeight - 72;
                        imAdContainer.Width = BoundHeight - 72;

                        var transform = GridContainer.TransformToVisual(System.Windows.Application.Current.RootVisual);
                        var p = transform.Transform(new Point(0, 0));
                        GridContainer.Margin = new Thickness(-p.X + 32, p.Y + 64, 0, 0);
                    }
                    else
                    {

                        var transform = GridContainer.TransformToVisual(System.Windows.Application.Current.RootVisual);
                        var p = transform.Transform(new Point(0, 0));
                        GridContainer.Margin = new Thickness(-p.X, p.Y, 0, 0);
                    }
                }

            }
        }

        /*
         * For setting history navigate images on basis of navigation
         */
        void updateHistoryImages()
        {
            if (historyIndex < historyList.Count)
            {
                ImageNavigateForward.Source = historyForwardActive;
            }
            else
            {
                ImageNavigateForward.Source = historyForwardInActive;
            }
        }
        /*
         * Click events of Close , Refresh , Back , Forward button
         */
        void borderCloseAd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing is left to the owner, which receives the same CTA details that opened the
            // browser.
            if (DismissEmbeddedBrowser != null)
            {
                DismissEmbeddedBrowser(ctaDetails);
            }
        }
        internal event Action<CTADetails> DismissEmbeddedBrowser;

        /// <summary>
        /// Reloads the current entry without setting fromHistory; AdRendered then sees the current
        /// URL again and leaves the history as it is.
        /// </summary>
        void borderRefreshAd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (historyIndex > 0)
                imAdContainer.Navigate(historyList[historyIndex - 1]);
        }
        /*
         * For checking back operations
         */
        void borderNavigateBack_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Back steps through the history only when an earlier page exists; on the first page
            // it closes the browser instead.
            if (historyIndex > 1)
            {
                historyIndex--;
                fromHistory = true;

                // After the decrement, historyIndex - 1 points to the previous page, and
                // fromHistory keeps AdRendered from recording it again.
                imAdContainer.Navigate(historyList[historyIndex - 1]);
                updateHistoryImages();
            }
            else if (DismissEmbeddedBrowser != null)
            {
                DismissEmbeddedBrowser(ctaDetails);
            }
        }
        /*
          * For checking forward operations
          */
        void borderNavigateForward_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Forward moves to the next stored entry; the list is left as it is, so later forward
            // steps remain available.
            if (historyIndex < historyList.Count)
            {
                historyIndex++;
                fromHistory = true;

                imAdContainer.Navigate(historyList[historyIndex - 1]);
                updateHistoryImages();
            }
        }

        /// <summary>
        /// Raised once, when the first page has rendered.
        /// </summary>
        internal event Action FullAdRequestCompleted;
    }
}
