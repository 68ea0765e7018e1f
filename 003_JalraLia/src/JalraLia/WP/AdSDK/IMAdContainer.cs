/*
 * Hosts a script-enabled WebBrowser inside a Grid to show ad markup, and routes the page's script
 * notifications either to an MRAID command handler (when MRAID compatibility is required) or out
 * through OnCommandReceived. NavigateToString marks the ad as Loading and creates the command
 * handler once, wiring its commands to handlers in this partial class and to an orientation
 * notifier. An expand command moves this container, or a new container that navigates to a given
 * URL, into an ExpandablePopup, after recording the system tray visibility and the page's
 * supported orientations. The objIsEngaged lock and IsAdRefreshOrExpandHappening stop a second
 * expand from starting while one is active. Loaded and Unloaded attach and detach the navigation
 * service events.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

#endregion

namespace JalraLia.WP.AdSDK
{
    internal partial class IMAdContainer : Grid
    {
        /// <summary>
        /// Accessed dynamically: on an expand without a URL, its LayoutRoot.Children is used to
        /// remove this container. For a container created by an expand with a URL, the parent is
        /// the expanding container.
        /// </summary>
        private dynamic parentContainer;
        private WebBrowser webBrowser;
        internal PhoneApplicationPage page;
        private MraidCommandHandler mraidCommandHandler;
        /// <summary>
        /// Top-left of this container relative to the root visual, captured at expand time and
        /// handed to the ExpandablePopup.
        /// </summary>
        private Point currentAdCoordinates;
        private ExpandablePopup expandablePopUp;
        /// <summary>
        /// Set when an expand completes; the next MRAID Loaded event reports the Expanded state,
        /// increments engagementLevel and clears the flag, so the report is sent once per expand.
        /// </summary>
        internal bool isExpanded;

        internal bool isInterstitialAdShowed;
        private DeviceNotification deviceNotification;
        /// <summary>
        /// Second container used when expand is given a URL; cleared in
        /// adContainer_OnDismissFullAdScreen.
        /// </summary>
        private IMAdContainer adContainerExpandWithURL;
        private bool isNavigationEventAttached;
        internal Action<object, NavigatingCancelEventArgs> OnPageNavigationOccured;
        internal AdRenderTimeOut AdRenderTimedOut;
        internal Stack<CTADetails> ctaStack;
        internal Border closeButton;
        private StackPanel MP;
        private IMMediaPlayer imMediaPlayer;
        private bool isMediaPlayerAdded;
        private bool isMediaEventSubscribed;

        /// <summary>
        /// Expand proceeds only from Default. NavigateToString sets Loading, a successful expand
        /// sets Expanded, and dismissing the URL container returns it to Default.
        /// </summary>
        private AdState CurrentAdState { get; set; }
        internal bool InitialSystemTrayVisibility { get; set; }
        internal SupportedPageOrientation InitialPageSupportedOrientation { get; set; }

        /// <summary>
        /// Read and set only while holding objIsEngaged in the expand path; reset to false when the
        /// URL container's full screen is dismissed.
        /// </summary>
        [DefaultValue(false)]
        internal bool IsAdRefreshOrExpandHappening { get; set; }

        [DefaultValue(false)]
        internal bool isMraidCompatibilityRequired { get; set; }

        internal event Action OnShowFullAdScreen;

        internal event Action OnDismissFullAdScreen;

        internal event WebBrowserLoaded AdRendered;

        internal event Action OnNavigating;

        internal event ControlLoaded OnAdContainerLoaded;

        internal event Action<string> OnCommandReceived;

        internal event Action OnLeaveApplication;


        /// <summary>
        /// Keeps the last serialized position, so if the transform throws, the previous value
        /// (initially empty) is sent again.
        /// </summary>
        private string screenPosition = string.Empty;
        /// <summary>
        /// Read by PrepareViewPort and the expand path, and passed to the ExpandablePopup.
        /// </summary>
        private ExpandProperties ExpandProperties = new ExpandProperties();
        internal object objIsEngaged = new object();


        internal IMAdContainer(Object parent, Boolean isMraidCompatibilityRequired)
        {
            parentContainer = parent;
            this.isMraidCompatibilityRequired = isMraidCompatibilityRequired;
            webBrowser = new WebBrowser();
            webBrowser.IsScriptEnabled = true;
            webBrowser.IsHitTestVisible = true;
            // Script must stay enabled: ScriptNotify and the InvokeScript call in the expand path
            // both depend on it.
            Children.Add(webBrowser);
            Loaded += IMAdContainer_Loaded;
            Unloaded += IMAdContainer_Unloaded;
            webBrowser.ScriptNotify += WebBrowser_ScriptNotify;
            // Added after the browser, so the close button comes later in the Grid's children and
            // draws above the ad.
            AddCloseButton();
        }

        #region AdContainer Events

        private void IMAdContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // Looked up again on every load, because expanding can re-parent this container into a
            // popup on the current page.
            page = Helper.GetCurrentPage();

            AttachNavigationServiceEvent();

            // After an expand without a URL, this container is loaded again inside the popup; this
            // tells the creative its position and that it is now expanded.
            if (isExpanded && isMraidCompatibilityRequired)
            {
                UpdateAndRaisePositionChangeEvent();
                RaiseMraidEvent(EventType.StateChange, AdState.Expanded, true, PlacementType.inline, 0, "", "", null);
                engagementLevel++;
                isExpanded = false;
            }

            if (isInterstitialAdShowed && isMraidCompatibilityRequired)
            {
                RaiseMraidEvent(EventType.ViewableChange, AdState.Loading, true, PlacementType.inline, 0, "", "", null);
            }

            // Note: We are raising this event for Both Normal AD and IM Interstitial AD
            if ((OnAdContainerLoaded != null))
                OnAdContainerLoaded(this, new EventArgs());
        }


        private void WebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            SDKUtility.LogDebug("Ad container recieved script notification" + e.Value);

            if (isMraidCompatibilityRequired)
            {
                // Relies on NavigateToString having created the handler through
                // SubScribeMRaidEvents before the page sends notifications.
                mraidCommandHandler.HandleCommand(e.Value, webBrowser);
            }
            else if (OnCommandReceived != null)
            {
                OnCommandReceived(e.Value);
            }
        }

        private void IMAdContainer_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachNavigationServiceEvent();
        }

        #endregion

        internal void NavigateToString(String stringToNavigate)
        {
            // Removing each handler before adding it keeps a single subscription across repeated
            // NavigateToString calls.
            webBrowser.LoadCompleted -= WebBrowser_NavigatingToStringLoadCompleted;
            webBrowser.LoadCompleted += WebBrowser_NavigatingToStringLoadCompleted;
            webBrowser.Navigating -= webBrowser_NavigatingToThirdPartyAd;
            webBrowser.Navigating += webBrowser_NavigatingToThirdPartyAd;

            if (isMraidCompatibilityRequired)
            {
                // Set before loading, so an expand command cannot act until the state later
                // becomes Default.
                CurrentAdState = AdState.Loading;
                SubScribeMRaidEvents();
            }

            webBrowser.NavigateToString(stringToNavigate);
        }

        private void SubScribeMRaidEvents()
        {
            // The null check means handlers are wired once per container; later loads reuse the
            // same handler.
            if ((mraidCommandHandler == null) && (isMraidCompatibilityRequired))
            {
                mraidCommandHandler = new MraidCommandHandler();
                mraidCommandHandler.OnExpandCommand += OnExpandCommand;

                // Only IMBROWSERACTIVITY ads route the close command to CloseEmbeddedBrowser;
                // every other type uses CloseRichMediaCreative.
                if (!RichMediaAdType.Equals(RMAdType.IMBROWSERACTIVITY))
                    mraidCommandHandler.OnCloseCommand += CloseRichMediaCreative;
                else
                    mraidCommandHandler.OnCloseCommand += CloseEmbeddedBrowser;

                mraidCommandHandler.OnSetExpandProperties += OnSetExpandProperties;
                mraidCommandHandler.OnOpenCommand += OnOpenCommand;
                mraidCommandHandler.OnUseCustomClose += OnUseCustomClose;
                mraidCommandHandler.OnSendMail += OnSendMail;
                mraidCommandHandler.OnAsyncPing += OnAsyncPing;
                mraidCommandHandler.OnOpenExternalCommand += OnOpenExternalCommand;
                mraidCommandHandler.OnPlayAudio += OnPlayAudio;
                mraidCommandHandler.OnPauseAudio += OnPauseAudio;
                mraidCommandHandler.OnSeekAudio += OnSeekAudio;
                mraidCommandHandler.OnMuteAudio += OnMuteAudio;
                mraidCommandHandler.OnUnMuteAudio += OnUnMuteAudio;
                mraidCommandHandler.OnSetAudioVolume += OnSetAudioVolume;
                mraidCommandHandler.OnPlayVideo += OnPlayVideo;
                mraidCommandHandler.OnPauseVideo += OnPauseVideo;
                mraidCommandHandler.OnCloseVideo += OnCloseVideo;
                mraidCommandHandler.OnHideVideo += OnHideVideo;
                mraidCommandHandler.OnShowVideo += OnShowVideo;
                mraidCommandHandler.OnSeekVideo += OnSeekVideo;
                mraidCommandHandler.OnMuteVideo += OnMuteVideo;
                mraidCommandHandler.OnUnMuteVideo += OnUnMuteVideo;
                mraidCommandHandler.OnSetVideoVolume += OnSetVideoVolume;
                mraidCommandHandler.OnMakeCall += OnMakeCall;
                mraidCommandHandler.OnSendSMS += OnSendSMS;

                // The orientation notifier exists only in MRAID mode, created together with the
                // command handler.
                deviceNotification = new DeviceNotification();
                deviceNotification.OrientationChanged += DeviceNotification_OrientationChanged;
            }
        }

        /// <summary>
        /// Both branches send the new screen size, then the position, then the orientation angle,
        /// in the same order. Interstitials first relayout themselves; other ads let an open expand
        /// popup adjust first.
        /// </summary>
        private void DeviceNotification_OrientationChanged(int DeviceOrientationAngle)
        {
            string screenSize = Helper.JSONSerialize(Helper.GetScreenSize());
            if (RichMediaAdType == RMAdType.INTERSTITIAL_AD)
            {
                HandleDeviceOrientationForInterstitial();
                RaiseMraidEvent(EventType.ScreenSize, AdState.Loading, true, PlacementType.inline, 0, screenSize, "", null);
                UpdateAndRaisePositionChangeEvent();
                RaiseMraidEvent(EventType.OrientationChange, AdState.Loading, true, PlacementType.inline, DeviceOrientationAngle, "", "", null);
            }
            else
            {
                if (expandablePopUp != null)
                    expandablePopUp.OnOrientationChanged(deviceNotification.CurrentOrientation);

                SDKUtility.LogDebug(string.Format("Current_SizeChanged Screen Size: [{0}] Mraid Rotation Angle:[{1}] ", screenSize, DeviceOrientationAngle));
                RaiseMraidEvent(EventType.ScreenSize, AdState.Loading, true, PlacementType.inline, 0, screenSize, "", null);
                UpdateAndRaisePositionChangeEvent();
                RaiseMraidEvent(EventType.OrientationChange, AdState.Loading, true, PlacementType.inline, DeviceOrientationAngle, "", "", null);
            }
        }

        internal void UpdateAndRaisePositionChangeEvent()
        {
            SDKUtility.LogDebug("Raising screen position change event");
            try
            {
                // Maps the browser's top-left corner into root coordinates; a browser placed 728
                // pixels down the screen gives x 0, y 728. The width and height come from this
                // container, not the browser.
                GeneralTransform gt = webBrowser.TransformToVisual(Application.Current.RootVisual);
                var screenLocationCoordinates = gt.Transform(new Point(0.0, 0.0));

                screenPosition = Helper.JSONSerialize(new ScreenPosition()
                {
                    x = screenLocationCoordinates.X,
                    y = screenLocationCoordinates.Y,
                    width = Width,
                    height = Height
                });
            }
            catch (Exception)
            {
            }

            SDKUtility.LogDebug(String.Format("Screen position {0}", screenPosition));
            RaiseMraidEvent(EventType.ScreenPosition, AdState.Loading, true, PlacementType.inline, 0, "", screenPosition, null);
        }

        /// <summary>
        /// Builds a script that rewrites the first stylesheet with viewport widths for portrait and
        /// landscape.
        /// </summary>
        private string PrepareViewPort()
        {
            double minAppRectHeight = Application.Current.Host.Content.ActualHeight;
            double minAppRectWidth = Application.Current.Host.Content.ActualWidth;

            int viewPortHeight = 0;
            int viewPortWidth = 0;

            // Falls back to the device size when the expand height is not positive or does not fit
            // the app content. With content 800 high, a height of 300 is used as 300, while 0 or
            // 800 gives Helper.DeviceHeight.
            if ((ExpandProperties.height <= 0) || (ExpandProperties.height >= minAppRectHeight))
            {
                viewPortHeight = Helper.DeviceHeight;
            }
            else
            {
                viewPortHeight = (int)ExpandProperties.height;
            }
            if ((ExpandProperties.width <= 0) || (ExpandProperties.width >= minAppRectWidth))
            {
                viewPortWidth = Helper.DeviceWidth;
            }
            else
            {
                viewPortWidth = (int)ExpandProperties.width;
            }
            // Landscape uses the height value as the viewport width, because the screen axes swap
            // when the device rotates.
            string viewport = "document.styleSheets[0].ownerNode.innerHTML= '@media all and (orientation:portrait) {@-ms-viewport{width:" + viewPortWidth + "px}}" + "@media all and (orientation:landscape) {@-ms-viewport{width:" + viewPortHeight + "px}}'";
            return viewport;
        }

        /// <summary>
        /// Expands only inline ads in the Default state; all other states fall through to the empty
        /// cases below.
        /// </summary>
        private void OnExpandCommand(string URL)
        {
            if (RichMediaAdType == RMAdType.INTERSTITIAL_AD)
            {
                SDKUtility.LogError("Cannot expand an Interstitial Ad");
                return;
            }

            switch (CurrentAdState)
            {
                case AdState.Default:
                    // The lock together with the flag makes a second expand arriving during an
                    // active one only log a message.
                    lock (objIsEngaged)
                    {
                        if (!IsAdRefreshOrExpandHappening)
                        {
                            IsAdRefreshOrExpandHappening = true;
                            if (OnShowFullAdScreen != null)
                                OnShowFullAdScreen();

                            GeneralTransform gt = TransformToVisual(Application.Current.RootVisual);
                            currentAdCoordinates = gt.Transform(new Point(0.0, 0.0));

                            // Recorded, together with the supported orientations below, on this
                            // container and copied to a URL container.
                            InitialSystemTrayVisibility = SystemTray.IsVisible;

                            if (page == null)
                                page = Helper.GetCurrentPage();

                            InitialPageSupportedOrientation = page.SupportedOrientations;

                            // This is a custom property  which we have added, in order to keep track of the orientations supported during Expanding the ad
                            if (ExpandProperties.lockOrientation)
                            {
                                // Compared in lower case; any value other than landscape locks the
                                // page to portrait.
                                if (ExpandProperties.orientation.ToLower().Equals("landscape"))
                                    page.SupportedOrientations = SupportedPageOrientation.Landscape;
                                else
                                    page.SupportedOrientations = SupportedPageOrientation.Portrait;
                            }
                            else
                                page.SupportedOrientations = (SupportedPageOrientation.Portrait | SupportedPageOrientation.Landscape);

                            // With no URL, this container itself is taken out of its parent and
                            // hosted by the popup. The viewport script runs before the popup is
                            // built.
                            if (String.IsNullOrEmpty(URL))
                            {
                                SubscribePageBackKey();
                                bool isRemoved = ((dynamic)parentContainer).LayoutRoot.Children.Remove(this);
                                webBrowser.InvokeScript("eval", new[] { PrepareViewPort() });
                                expandablePopUp = new ExpandablePopup(this, ExpandProperties, currentAdCoordinates);
                            }
                            else
                            {
                                // With a URL, a new MRAID container is created with this as its
                                // parent, shares the page and recorded settings, handles the back
                                // key itself, and forwards its full screen and leave events here.
                                adContainerExpandWithURL = new IMAdContainer(this, true);
                                adContainerExpandWithURL.page = page;
                                adContainerExpandWithURL.RichMediaAdType = RMAdType.EXPAND_WITH_URL;
                                adContainerExpandWithURL.isMraidCompatibilityRequired = true;
                                adContainerExpandWithURL.InitialPageSupportedOrientation = InitialPageSupportedOrientation;
                                adContainerExpandWithURL.InitialSystemTrayVisibility = InitialSystemTrayVisibility;
                                adContainerExpandWithURL.page.BackKeyPress += adContainerExpandWithURL.page_BackKeyPress;
                                adContainerExpandWithURL.OnLeaveApplication += adContainer_OnLeaveApplication;
                                adContainerExpandWithURL.OnShowFullAdScreen += adContainer_OnShowFullAdScreen;
                                adContainerExpandWithURL.OnDismissFullAdScreen += adContainer_OnDismissFullAdScreen;
                                adContainerExpandWithURL.Navigate(URL);
                                expandablePopUp = new ExpandablePopup(adContainerExpandWithURL, ExpandProperties, currentAdCoordinates);
                            }
                            // Whichever container the popup holds, its close is handled by
                            // CloseRichMediaCreative on this container.
                            expandablePopUp.OnAdClose += CloseRichMediaCreative;
                            CurrentAdState = AdState.Expanded;
                            isExpanded = true;
                        }
                        else
                            SDKUtility.LogDebug("MSGAdDownload:Ad download in progress. Your request cannot be processed at this time. Try again later.");
                    }
                    break;

                case AdState.Loading:
                case AdState.Expanded:
                case AdState.Hidden:
                default:
                    break;
            }
        }

        /// <summary>
        /// Closes the popup and clears both references, then resets the state and the busy flag so
        /// a later expand can run, and finally notifies listeners.
        /// </summary>
        private void adContainer_OnDismissFullAdScreen()
        {
            if (expandablePopUp != null)
                expandablePopUp.CloseAd(this);

            expandablePopUp = null;
            adContainerExpandWithURL = null;
            CurrentAdState = AdState.Default;
            IsAdRefreshOrExpandHappening = false;

            if (OnDismissFullAdScreen != null)
                OnDismissFullAdScreen();
        }

        /// <summary>
        /// Forwards the URL container's full screen notice to this container's own listeners.
        /// </summary>
        private void adContainer_OnShowFullAdScreen()
        {
            if (OnShowFullAdScreen != null)
                OnShowFullAdScreen();
        }

        /// <summary>
        /// Forwards the URL container's leave notice, so listeners of this container learn when the
        /// user leaves the app.
        /// </summary>
        private void adContainer_OnLeaveApplication()
        {
            if (OnLeaveApplication != null)
                OnLeaveApplication();
        }
    }
}
