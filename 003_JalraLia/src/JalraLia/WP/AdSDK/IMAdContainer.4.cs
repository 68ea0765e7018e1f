/*
 * Closes embedded-browser popups, signals actions that leave the app, hooks page navigation,
 * builds the close button and decides whether media may play. CloseEmbeddedBrowser pops the latest
 * call-to-action entry from this container's stack or, when it has none, from its parent's. It
 * then unwinds that entry's browser and popup and calls DequeueCTARequest. A flag guards the
 * navigation hook, so repeated attach or detach calls neither subscribe twice nor remove a handler
 * that was never added.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;

namespace JalraLia.WP.AdSDK
{
    internal partial class IMAdContainer : Grid
    {

        #region Private Methods

        
        /// <summary>
        /// Expects at least one stacked entry, since Pop on an empty stack throws. The count is
        /// read after popping, so zero means the last open browser is closing.
        /// </summary>
        private void CloseEmbeddedBrowser()
        {
            CTADetails ctaObject;
            int ctaStackCount;

            // A null local stack means this instance uses its parent container's stack, reached
            // through dynamic binding.
            if (this.ctaStack == null)
            {
                ctaObject = ((dynamic)this.parentContainer).ctaStack.Pop();
                ctaStackCount = ((dynamic)this.parentContainer).ctaStack.Count;
            }
            else
            {
                ctaObject = this.ctaStack.Pop();
                ctaStackCount = this.ctaStack.Count;
            }

            if (ctaObject.embeddedBrowser != null && ctaObject.Popup != null)
            {

                // The page's back-key handler is removed only once no browsers remain. A new
                // delegate built from the same target and method compares equal, so the removal
                // matches the earlier subscription.
                if (ctaStackCount == 0)
                {
                    dynamic o = ((dynamic)ctaObject.Parent).page;

                    EventHandler<System.ComponentModel.CancelEventArgs> backKeyPressEventHandler = new EventHandler<System.ComponentModel.CancelEventArgs>(page_BackKeyPress);

                    o.BackKeyPress -= backKeyPressEventHandler;
                }

                // Handlers are removed before Dispose so the disposed browser no longer calls back
                // into this container.
                ctaObject.embeddedBrowser.DismissEmbeddedBrowser -= WebCTAClosed;
                ctaObject.embeddedBrowser.FullAdRequestCompleted -= embeddedBrowserAd_FullAdRequestCompleted;
                ctaObject.embeddedBrowser.Dispose();
                // Puts the system tray back to the visibility the browser recorded, and this is
                // read before the browser reference is cleared below.
                SystemTray.IsVisible = ctaObject.embeddedBrowser.InitialSystemTrayVisibility;
                ctaObject.Popup.IsOpen = false;
                ctaObject.Popup.Child = null;
                ctaObject.Popup = null;
                ctaObject.embeddedBrowser = null;
                // Each close lowers both counters by one.
                engagementLevel--;
                IMBrowserActivityCount--;

                // The popped entry's own settings decide the follow-up steps below.
                if (ctaObject.StartTimerRequired && cy != null)
                {
                    cy();
                }

                // Clears the queued-popup flag only for entries that were opened through the
                // queue, before the next request is dequeued.
                if (ctaObject.IsQueuingRequired)
                {
                    isQueingPopupOpened = false;
                }
                DequeueCTARequest();
            }
        }

        void embeddedBrowserAd_FullAdRequestCompleted()
        {
            
        }

       

        /// <summary>
        /// Matching is case-insensitive through ToLower, so "SMS" and "sms" both match. Any action
        /// outside the seven listed raises nothing, and a null name throws.
        /// </summary>
        void RaiseLeaveApplicationEvent(string adDataActionName)
        {
            switch (adDataActionName.ToLower())
            {
                case "call":
                case "sms":
                case "appstore":
                case "onopenexternalcommand":
                case "onsendmail":
                case "video":
                case "map":
                    if (de != null)
                    {
                        de();
                    }
                    break;
            }
        }

        void AttachNavigationServiceEvent()
        {
            if (!this.isNavigationEventAttached && this.page != null)
            {
                this.page.NavigationService.Navigating += NavigationService_Navigating;
                this.isNavigationEventAttached = true;
            }
        }

        void DetachNavigationServiceEvent()
        {
            if (this.isNavigationEventAttached && this.page != null)
            {
                this.page.NavigationService.Navigating -= NavigationService_Navigating;
                this.isNavigationEventAttached = false;
            }
        }

        void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri.ToString().Equals("app://external/"))
            {
                if (this.isMediaPlayerAdded)
                {
                    this.imMediaPlayer.SaveState();
                }
            }
            else
            {
                if (this.isMediaPlayerAdded)
                {
                    this.imMediaPlayer.RestoreState();
                }
            }

            // Subscribers are told about every navigation, after the media state has been handled.
            if (this.OnPageNavigationOccured != null)
                this.OnPageNavigationOccured(sender, e);
        }

        #endregion

        #region Public Properties

        public RMAdType RichMediaAdType { get; set; }

        VideoProperties videoProperties { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Built collapsed, as a 75 by 75 hit area in the top-right corner. ShowHideCloseButton
        /// decides when it appears.
        /// </summary>
        private void AddCloseButton()
        {
            closeButton = new Border();
            closeButton.Height = 75;
            closeButton.Width = 75; ;
            closeButton.Margin = new Thickness(0, 0, 0, 0);
            closeButton.VerticalAlignment = VerticalAlignment.Top;
            closeButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            closeButton.MouseLeftButtonUp += new MouseButtonEventHandler(this.CloseButton_Click);
            closeButton.Visibility = Visibility.Collapsed;

            ImageBrush blueColorBrush = new ImageBrush();
            blueColorBrush.ImageSource = new BitmapImage(new Uri("/ElroFen;component/Images/close_button.png", UriKind.Relative));

            Image closeButtonImage = new Image();
            closeButtonImage.Source = blueColorBrush.ImageSource;
            closeButton.Child = closeButtonImage;

            this.Children.Add(closeButton);
        }

        internal void ShowHideCloseButton()
        {
            // When the ad supplies its own close control, the built-in button stays hidden.
            if (ExpandProperties.useCustomClose)
            {
                closeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                closeButton.Visibility = Visibility.Visible;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            OnCloseCommand(true);
        }

        /// <summary>
        /// True only while an interstitial's parent reports ACTIVE, or while a NONE,
        /// EXPAND_WITH_URL or IMBROWSERACTIVITY ad is expanded. Any other type or state returns
        /// false.
        /// </summary>
        private bool CanPlayMedia()
        {
            if (RichMediaAdType == RMAdType.INTERSTITIAL_AD)
            {
                if (((dynamic)this.parentContainer).currentInterstitialAdState == States.ACTIVE)
                {
                    return true;
                }
            }
            else if (RichMediaAdType == RMAdType.NONE ||
                   RichMediaAdType == RMAdType.EXPAND_WITH_URL ||
                   RichMediaAdType == RMAdType.IMBROWSERACTIVITY)
            {
                if (this.CurrentAdState == AdState.Expanded)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
}

}
