/*
 * Requests ads over the network and shows each one in one of two alternating web-browser
 * containers inside a phone user control. A request starts from LoadNewAd or a refresh-timer tick
 * and goes through LoadAd, which validates it. If no user agent is cached yet, LoadAd waits for
 * Helper to deliver one; SendAdRequest then builds the POST body and sends it through a
 * NetworkManager. AdResponseReceived parses the reply and branches on status and ad type. RenderAd
 * loads the hidden container and starts a 60-second render watchdog, and imAdContainer_AdRendered
 * shows that container, animates it, raises OnAdRequestLoaded and restarts the refresh timer.
 * Errors funnel through DisplayError and RaiseError, which clear adRequestInProgress and raise
 * OnAdRequestFailed on the dispatcher. Clicks on ads other than rich media pass the one-at-a-time
 * gate in HandleAdClick, fetch a landing URL and launch it through the current container.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using Microsoft.Phone.Controls;
using System.Xml.Linq;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// Defines IMAdView. <para />
    /// Handles the Ad Rendering. Makes requests to the ad server to get ads.
    /// </summary>
    public partial class IMAdView : UserControl
    {
        /// <summary>
        /// Specifies the ad refresh time interval, when Ad refreshing is turned off.
        /// </summary>
        public const int REFRESH_INTERVAL_OFF = -1;

        #region AdSize constants
        /*************** AdSize constants *************/
        /// <summary>Refer AdSize.</summary>
        [Obsolete("This is deprecated")]
        public const int JALRALIA_AD_UNIT_320X48 = 9;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_300X250 = 10;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_728x90 = 11;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_468x60 = 12;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_120x600 = 13;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_320X50 = 15;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_480x75 = 21;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_500x130 = 27;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_292x60 = 28;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_250x250 = 29;

        /// <summary>Refer AdSize.</summary>
        public const int JALRALIA_AD_UNIT_250x125 = 30;
        #endregion

        /// <summary>
        /// Holds one of the AdSize constants; the AdSize setter also resizes the control to match.
        /// </summary>
        private int adSize;
        /// <summary>
        /// Applied to every rendered ad except the first, which always fades out.
        /// </summary>
        private IMAdAnimationType animationType;
        /// <summary>
        /// Text ads apply these four colour strings only when they match #RGB or #RRGGBB. A solid
        /// background and a gradient are exclusive: each setter clears the other.
        /// </summary>
        private string adTextForeColor;
        private string adTextBackColor;
        private string adTextTopColor;
        private string adTextBottomColor;
        /// <summary>
        /// The two containers take turns: a new ad loads into the hidden one while the other may
        /// still show the previous ad.
        /// </summary>
        private IMAdContainer firstIMAdcontainer;
        private IMAdContainer secondIMAdContainer;
        /// <summary>
        /// Set only when a container reports that it has rendered, so it stays null until the first
        /// ad appears.
        /// </summary>
        private IMAdContainer currentIMAdContainer;
        /// <summary>
        /// Set by LoadNewAd so that Loaded does not also start the refresh timer; cleared when an
        /// ad renders or when rendering is skipped off the page.
        /// </summary>
        private bool isDynamicallyLoaded = false;
        /// <summary>
        /// Blocks overlapping requests. LoadAd sets it; a render, DisplayError,
        /// Helper_OnGenericError or skipping off the page clears it.
        /// </summary>
        internal bool adRequestInProgress = false;

        /// <summary>
        /// Created lazily and set back to null on stop, so each start after a stop builds a timer
        /// with the current refreshInterval.
        /// </summary>
        private DispatcherTimer adRefreshTimer;
        /// <summary>
        /// Replaced for every ad request and every click, so StopLoading aborts whichever request
        /// was created last.
        /// </summary>
        private NetworkManager networkManager;
        /// <summary>
        /// The last parsed response, read later by RenderAd and by the click handlers.
        /// </summary>
        internal AdResponse adData = null;
        /// <summary>
        /// Only ever 0 or 1. HandleAdClick sets it to 1, and click responses, click errors, leaving
        /// the app, dismissing full screen and navigation reset it.
        /// </summary>
        private int clickCount;
        internal PhoneApplicationPage page;
        /// <summary>
        /// Watchdog that reports a failure if the container has not rendered within 60 seconds of
        /// navigation.
        /// </summary>
        private DispatcherTimer adRenderTimer;

        #region user specified Ad parameters
        private string appId = string.Empty;
        private IMAdRequest imAdRequest = new IMAdRequest();
        /// <summary>
        /// Seconds between refreshes; REFRESH_INTERVAL_OFF (-1) disables refreshing.
        /// </summary>
        private int refreshInterval = 60;
        #endregion
        /// <summary>
        /// False after a forward navigation away from the page; while false, the refresh timer does
        /// not start and ads are not navigated into containers.
        /// </summary>
        private bool onCurrentPage = true;
        /// <summary>
        /// Reusable scratch buffer that SendAdRequest empties after each read.
        /// </summary>
        private StringBuilder postData = new StringBuilder();
        /// <summary>
        /// Stamped when a response arrives or a render is dispatched, and reset to
        /// DateTime.MinValue on errors and cleanup.
        /// </summary>
        private DateTime lastAdResponseTime = DateTime.MinValue;
        /// <summary>
        /// While true, the next rendered ad uses FADE_OUT regardless of AnimationType.
        /// </summary>
        internal bool isFirstAdCall = true;
        /// <summary>
        /// Chooses the target of the next render: true sends the ad to secondIMAdContainer, false
        /// sends it to firstIMAdcontainer.
        /// </summary>
        private bool firstBrowserVisible = true;

        /// <summary>
        /// Static, so every view shares one click lock even though each view keeps its own
        /// clickCount.
        /// </summary>
        private static object objSyncClick = new object();
        /// <summary>
        /// Static flag shared by all views; back navigation clears it.
        /// </summary>
        internal static bool IsCTAInProgress = false;
        /// <summary>
        /// Static lock that guards _isAdRenderTimedOut for every view.
        /// </summary>
        private static object renderSyncLock = new object();

        #region Events
        /// <summary>
        /// Raised when an ad has been loaded and rendered.
        /// </summary>
        public event EventHandler OnAdRequestLoaded;

        /// <summary>
        /// Raised when an ad request fails.
        /// </summary>
        public event AdRequestErrorHandler OnAdRequestFailed;

        /// <summary>
        /// Raised when the ad is shown in full screen.
        /// </summary>
        public event EventHandler OnShowAdScreen;

        /// <summary>
        /// Raised when the full screen ad is dismissed.
        /// </summary>
        public event EventHandler OnDismissAdScreen;

        /// <summary>
        /// Raised when the user leaves the application through the ad.
        /// </summary>
        public event EventHandler OnLeaveApplication;
        #endregion

        /// <summary>
        /// IMAdView Constructor
        /// </summary>
        public IMAdView()
        {
            // Must come before Init, because Init adds the containers to LayoutRoot, which this
            // call creates.
            InitializeComponent();
            Init();
            // Deferred through the dispatcher so the host content size is read after the current
            // work completes; the values go into static Helper fields that all views share.
            this.Dispatcher.BeginInvoke(() =>
            {
                Helper.DeviceHeight = (int)Application.Current.Host.Content.ActualHeight;
                Helper.DeviceWidth = (int)Application.Current.Host.Content.ActualWidth;
            });
        }

        /// <summary>Overloaded Constructor</summary>
        /// <param name="AppId">Publisher's ID</param>
        /// <param name="AdSize">Size of the Ad</param>
        public IMAdView(string AppId, int AdSize)
            : this()
        {
            // Goes through the property setters, so an AdSize of zero or less throws after AppId
            // has already been stored.
            this.AppId = AppId;
            this.AdSize = AdSize;
        }

        /// <summary>
        /// Call this method to load a new ad dynamically. You need not call this method if you have specified the RefreshInterval. <para />
        /// </summary>
        public void LoadNewAd()
        {
            // The flag is set even when the capability check fails and no ad is loaded.
            isDynamicallyLoaded = true;
            if (Helper.CapabilityCheck())
            {
                LoadAd();
            }
        }

        /// <summary>
        /// Call this method to load a new ad. You need not call this method if you have specified the RefreshInterval. <para />
        /// </summary>
        /// <param name="imAdRequest">IMAdRequest containing targeting parameters.</param>
        public void LoadNewAd(IMAdRequest imAdRequest)
        {

            // A null request keeps the current targeting; otherwise the stored request becomes a
            // clone of the argument.
            if (imAdRequest != null)
            {
                this.imAdRequest = imAdRequest.Clone();
            }
            LoadNewAd();
        }

        /// <summary>
        /// Call this method to stop loading Ads.
        /// </summary>
        public void StopLoading()
        {
            SDKUtility.LogDebug("Stopping Ad loading");
            // Only the network request is aborted; the refresh and render timers keep their state.
            if (networkManager != null)
            {
                networkManager.AbortRequest();
            }
        }

        /// <summary>
        /// Publisher's ID.
        /// </summary>
        public string AppId
        {
            get { return appId; }
            set { appId = value; }
        }

        /// <summary>
        /// Reference tag sent with the ad request.
        /// </summary>
        public string RefTag { get; set; }

        /// <summary>
        /// Size of the Ad. Use one of the AdSize constants.
        /// </summary>
        public int AdSize
        {
            get { return adSize; }
            set
            {
                adSize = value;
                // Positive values resize the control, and unknown codes fall back to 320x50. Zero
                // or negative throws InvalidDataException.
                if (value > 0)
                {
                    OnAdSizePropertyChanged(adSize);
                }
                else
                {
                    throw new InvalidDataException("Invalid Ad Size provided");
                }
            }
        }

        /// <summary>
        /// IMAdRequest containing targeting parameters.
        /// </summary>
        public IMAdRequest IMAdRequest
        {
            get { return imAdRequest; }
            set
            {
                // A null assignment is ignored, so the property never holds null through this
                // setter.
                if (value != null)
                {
                    imAdRequest = value.Clone();
                }
            }
        }

        /// <summary>
        /// Ad refresh interval in seconds. The minimum is 20, REFRESH_INTERVAL_OFF turns refreshing off.
        /// </summary>
        [DefaultValue(60)]
        public int RefreshInterval
        {
            get { return refreshInterval; }
            // RefreshIntervalErrorCode validates the value. For example, 10 keeps the previous
            // interval, -5 becomes -1 and 30 is stored unchanged.
            set { RefreshIntervalErrorCode(value); }
        }

        /// <summary>
        /// Set this property to specify the type of Ad animation.
        /// </summary>
        [DefaultValue(IMAdAnimationType.NONE)]
        public IMAdAnimationType AnimationType
        {
            get { return animationType; }
            set { animationType = value; }
        }

        /// <summary>
        /// Specifies the Ad Text color.
        /// </summary>
        public string AdTextColor
        {
            get { return adTextForeColor; }
            set { adTextForeColor = value; }
        }

        /// <summary>
        /// Specifies the Ad Background color. <para />
        /// Use this setter to set a solid ad background color.
        /// </summary>
        public string AdBackgroundColor
        {
            get { return adTextBackColor; }
            set
            {
                // Clearing the gradient pair makes GetNavigationString take its solid-colour
                // branch.
                adTextBackColor = value;
                adTextTopColor = null;
                adTextBottomColor = null;
            }
        }

        /// <summary>
        /// Specifies the Ad Background color from Top to Bottom. <para />
        /// Use this setter to set a linear gradient ad background color
        /// </summary>
        /// <param name="TopColor">Starting color of the gradient range.</param>
        /// <param name="BottomColor">Ending color of the gradient range.</param>
        public void SetAdBackgroundGradientColor(string TopColor, string BottomColor)
        {
            // The gradient is applied only when both colours pass ValidateColor; otherwise the
            // cleared solid colour cannot act as a fallback.
            adTextTopColor = TopColor;
            adTextBottomColor = BottomColor;
            adTextBackColor = null;
        }

        #region Properties
        /// <summary>
        /// This property would be true if the ad response type was RichMedia and the ad contained mraid calls.
        /// </summary>
        private bool IsMraidAd { get; set; }

        private static string UserAgent { get; set; }

        private string PostData { get; set; }

        #endregion

        #region Private Methods
        //Does the refresh interval validity stuff
        private void RefreshIntervalErrorCode(int refreshInterval)
        {
            // Values 0 to 19 are rejected and the previous interval stays in place. The rejection
            // is logged, and in the designer it throws so the mistake shows at design time.
            if (refreshInterval > -1 && refreshInterval < 20)
            {
                SDKUtility.LogError("MSGRefresh:Ad cannot be refreshed now, as the minimum refresh interval is 20.");
                if (DesignerProperties.GetIsInDesignMode(this))
                {
                    throw new InvalidValueException("MSGRefresh:Ad cannot be refreshed now, as the minimum refresh interval is 20.");
                }
                SDKUtility.LogError(string.Format("ErrorCode: {0} ErrorDesc: {1}", ErrorCode.INTERNAL_ERROR, "Invalid refresh interval value. Value set to last correct value"));
            }
            else if (refreshInterval < -1)
            {
                // Any value below -1 is normalised to REFRESH_INTERVAL_OFF.
                this.refreshInterval = -1;
            }
            else
            {
                this.refreshInterval = refreshInterval;
            }
        }

        // Adjust the Width and height based on size passed.
        private void OnAdSizePropertyChanged(int adSize)
        {
            // Any code not listed, including the deprecated 9 and the 320x50 constant 15, takes
            // the 320x50 default.
            switch (adSize)
            {
                case JALRALIA_AD_UNIT_300X250:
                    this.Width = 300;
                    this.Height = 250;
                    break;
                case JALRALIA_AD_UNIT_728x90:
                    this.Width = 728;
                    this.Height = 90;
                    break;
                case JALRALIA_AD_UNIT_468x60:
                    this.Width = 468;
                    this.Height = 60;
                    break;
                case JALRALIA_AD_UNIT_120x600:
                    this.Width = 120;
                    this.Height = 600;
                    break;
                case JALRALIA_AD_UNIT_480x75:
                    this.Width = 480;
                    this.Height = 75;
                    break;
                case JALRALIA_AD_UNIT_500x130:
                    this.Width = 500;
                    this.Height = 130;
                    break;
                case JALRALIA_AD_UNIT_292x60:
                    this.Width = 292;
                    this.Height = 60;
                    break;
                case JALRALIA_AD_UNIT_250x250:
                    this.Width = 250;
                    this.Height = 250;
                    break;
                case JALRALIA_AD_UNIT_250x125:
                    this.Width = 250;
                    this.Height = 125;
                    break;

                //Default to 320 x 50 AdSize
                default:
                    this.Width = 320;
                    this.Height = 50;
                    break;
            }
        }

        private void Init()
        {
            // Subscribes to Helper's static error event. Loaded repeats this because Unloaded
            // removes it.
            Helper.AssociateGenericError(new AdRequestErrorHandler(Helper_OnGenericError));

            // When the capability check fails, no handlers are attached and no containers are
            // created, so the view stays empty.
            if (Helper.CapabilityCheck())
            {
                this.LayoutUpdated += IMAdView_LayoutUpdated;
                this.Loaded += IMAdView_Loaded;
                this.Unloaded += IMAdView_Unloaded;
                // Design mode only sizes the control, so no containers or device hooks are created
                // there.
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    // Both containers start collapsed with zero size until RenderAd sizes one.
                    // Adding the second one first places firstIMAdcontainer later in the child
                    // order.
                    InstantiateIMAdContainer(ref firstIMAdcontainer, false, "FirstIMAdContainer");
                    InstantiateIMAdContainer(ref secondIMAdContainer, false, "SecondIMAdContainer");
                    LayoutRoot.Children.Add(secondIMAdContainer);
                    LayoutRoot.Children.Add(firstIMAdcontainer);
                    // Paired with DeviceHelper.Detach in the finalizer.
                    DeviceHelper.Attach();
                }
            }
        }

        /// <summary>
        /// Releases the click gate and resumes refreshing once the full-screen ad closes;
        /// StartAdRefreshTimer still does nothing if refreshing is off or the view is off its page.
        /// </summary>
        private void IMAdcontainer_OnDismissFullAdScreen()
        {
            //dismiss the expanded state.
            clickCount = 0;
            StartAdRefreshTimer();
            if (OnDismissAdScreen != null)
            {
                OnDismissAdScreen(this, new EventArgs());
            }
        }

        private void iMAdcontainer_OnShowFullAdScreen()
        {
            // Refreshing pauses so the ad is not replaced while it is shown full screen.
            StopAdRefreshTimer();
            // Call the Event Handler.
            if (OnShowAdScreen != null)
            {
                OnShowAdScreen(this, new EventArgs());
            }
        }

        /// <summary>
        /// Event handler for Loaded event of the ad view. <para />
        /// Starts the ad refresh timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IMAdView_Loaded(object sender, RoutedEventArgs e)
        {
            // LayoutUpdated exists only for design-time sizing, so it is removed on the first
            // load.
            this.LayoutUpdated -= IMAdView_LayoutUpdated;
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // A black brush with alpha 1 of 255, almost fully transparent.
                this.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
                Helper.AssociateGenericError(new AdRequestErrorHandler(Helper_OnGenericError));
                onCurrentPage = true;
                // Records the hosting page for this view; RenderAd falls back to the same lookup
                // if it is still null.
                page = Helper.GetCurrentPage();

                // A view loaded through LoadNewAd skips the timer here; imAdContainer_AdRendered
                // or DisplayError starts it after that request ends.
                if (refreshInterval != REFRESH_INTERVAL_OFF && !isDynamicallyLoaded)
                {
                    if (Helper.CapabilityCheck())
                    {
                        StartAdRefreshTimer();
                    }
                }
            }
        }

        /// <summary>
        /// OnUnload, stop ad
        /// </summary>
        private void IMAdView_Unloaded(object sender, RoutedEventArgs e)
        {
            // The static event would keep this view alive; Loaded associates it again.
            Helper.OnGenericError -= Helper_OnGenericError;
            StopAdRefreshTimer();
            StopAdRenderTimer();
        }

        /// <summary>
        /// Design-time mirror of OnAdSizePropertyChanged that keeps the preview at the chosen unit
        /// size.
        /// </summary>
        private void IMAdView_LayoutUpdated(object sender, object e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                switch (this.adSize)
                {
                    case JALRALIA_AD_UNIT_300X250:
                        this.Width = 300;
                        this.Height = 250;
                        break;
                    case JALRALIA_AD_UNIT_728x90:
                        this.Width = 728;
                        this.Height = 90;
                        break;
                    case JALRALIA_AD_UNIT_468x60:
                        this.Width = 468;
                        this.Height = 60;
                        break;
                    case JALRALIA_AD_UNIT_120x600:
                        this.Width = 120;
                        this.Height = 600;
                        break;
                    case JALRALIA_AD_UNIT_480x75:
                        this.Width = 480;
                        this.Height = 75;
                        break;
                    case JALRALIA_AD_UNIT_500x130:
                        this.Width = 500;
                        this.Height = 130;
                        break;
                    case JALRALIA_AD_UNIT_292x60:
                        this.Width = 292;
                        this.Height = 60;
                        break;
                    case JALRALIA_AD_UNIT_250x250:
                        this.Width = 250;
                        this.Height = 250;
                        break;
                    case JALRALIA_AD_UNIT_250x125:
                        this.Width = 250;
                        this.Height = 125;
                        break;

                    //Default to 320 x 50 AdSize
                    default:
                        this.Width = 320;
                        this.Height = 50;
                        break;
                }
            }
        }

        private void LoadAd()
        {
            // ValidateRequest raises its own failure event, so a rejected request just ends here.
            if (ValidateRequest())
            {
                // The geo service starts according to the request's location permission.
                DeviceHelper.StartGeoService(imAdRequest.LocationInquiryAllowed);
                // Refreshing stops while a request is in flight; a render, a render timeout or
                // DisplayError restarts it.
                StopAdRefreshTimer();
                adRequestInProgress = true;

                // The user agent is static and cached for all views. The first request gets it
                // asynchronously through LayoutRoot. Unsubscribing before subscribing keeps
                // repeated calls from stacking handlers.
                if (string.IsNullOrEmpty(UserAgent))
                {
                    Helper.OnUserAgentReceived -= SendAdRequest;
                    Helper.OnUserAgentReceived += SendAdRequest;
                    Helper.GetUserAgent(LayoutRoot);
                }
                else
                {
                    SendAdRequest(UserAgent);
                }
            }
        }

        /// <summary>
        /// Makes call to the ad server to get an Ad
        /// </summary>
        private async void SendAdRequest(string obj)
        {
            // The handler removes itself, so each Helper callback sends exactly one request.
            Helper.OnUserAgentReceived -= SendAdRequest;
            SDKUtility.LogDebug(string.Format("UserAgent: [{0}]", obj));

            // The cached value is reused by later requests and by the click request header.
            UserAgent = obj;
            string url = "http://ads.example/showad.asm";

            // postData serves as scratch space: each Helper call appends its parameters, then the
            // text is copied out and the buffer emptied, so the two segments never mix.
            Helper.AddUIParameters(imAdRequest, DeviceHelper.GetDeviceInfo(), ref postData);
            string uiPostData = postData.ToString();
            postData.Remove(0, uiPostData.Length);

            Helper.AddNonUIParameters(AppId, adSize, RefTag, UserAgent, refreshInterval, imAdRequest, ref postData, null);
            string nonUiPostData = postData.ToString();
            postData.Remove(0, nonUiPostData.Length);

            // Joins the two segments with '&'; for example "a=1" and "b=2" become "a=1&b=2".
            PostData = string.Format("{0}&{1}", uiPostData, nonUiPostData);
            uiPostData = null;
            nonUiPostData = null;

            // A fresh manager per request; its success and failure events go to AdResponseReceived
            // and DisplayError.
            networkManager = new NetworkManager();
            networkManager.OnAdResponseReceived += AdResponseReceived;
            networkManager.OnAdRequestFailed += DisplayError;
            Dictionary<string, string> headers = new Dictionary<string, string>(3);
            // The site header carries the publisher id from appId.
            headers.Add("x-mkhoj-siteid", appId);

            SDKUtility.LogDebug(string.Format("Sending Ad Request [{0}]", PostData));
            networkManager.GetAd(url, PostData, headers);
            SDKUtility.LogDebug("Sent Ad Request");
        }

        /// <summary>
        /// Parse the Ad Response
        /// </summary>
        /// <param name="msg"></param>
        private void AdResponseReceived(string msg)
        {
            lastAdResponseTime = DateTime.Now;
            SDKUtility.LogDebug(string.Format("AdResponse [{0}]", msg));

            List<AdResponse> adResponse = new List<AdResponse>();
            if (!string.IsNullOrEmpty(msg))
            {
                // Parsed as an expandable rich-media type, and only the first parsed entry is
                // used.
                Helper.ParseAdResponse(msg, ref adResponse, RMAdType.EXPANDABLE_AD);
                adData = adResponse[0];
                adResponse.Clear();

                if (adData != null)
                {
                    // NO_FILL and BAD responses go through DisplayError, which ends the request
                    // and restarts the refresh timer.
                    if (adData.AdResponseStatus == AdResponseStatus.NO_FILL)
                    {
                        DisplayError(ErrorCode.NO_FILL, "No Inventory for the specified parameters.");
                    }
                    else if (adData.AdResponseStatus == AdResponseStatus.BAD)
                    {
                        DisplayError(ErrorCode.INTERNAL_ERROR, adData.ErrorDescription);
                    }
                    else
                    {
                        // The type is compared in lower case; any type other than these four
                        // matches no case, so no render starts.
                        switch (adData.AdType.ToLower())
                        {
                            // For text ads the colour styles are written into adData.Data before
                            // rendering.
                            case "text":
                                UpdateNavigationStringForTextAds();
                                RenderAd();
                                break;

                            case "banner":
                            case "search":
                                RenderAd();
                                break;

                            // Helper injects the MRAID script and reports through the ref flag
                            // whether the ad uses MRAID. RenderAd hands that flag to the target
                            // container.
                            case "rm":
                                bool isMraidAd = false;
                                adData.Data = Helper.InjectMRAIDJs(adData, ref isMraidAd);
                                IsMraidAd = isMraidAd;
                                RenderAd();
                                break;
                        }
                        adResponse.Clear();
                        adResponse = null;
                    }
                }
            }
            else
            {
                // An empty or null reply is treated the same as a server NO_FILL.
                DisplayError(ErrorCode.NO_FILL, "No Inventory for the specified parameters.");
            }
        }

        /// <summary>
        /// Uses WebBrowserContainer to navigate to AdURl. 
        /// </summary>
        private void RenderAd()
        {
            string navigationString = string.Empty;

            // Reset before each render so a timeout from an earlier ad does not make
            // imAdContainer_AdRendered discard this one.
            IsAdRenderTimedOut = false;

            // All container work runs on the UI thread, and the lambda reads adData and the flags
            // when it runs, not when it is queued.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (page == null)
                {
                    page = Helper.GetCurrentPage();
                }

                // Off the page, the request is closed here and the containers are left untouched,
                // though firstBrowserVisible still flips below.
                if (!onCurrentPage)
                {
                    // Off its page the ad is not rendered, so the request ends here, as when an
                    // ad renders: the refresh starts again when the view is loaded on return.
                    adRequestInProgress = false;
                    isDynamicallyLoaded = false;
                    if (currentIMAdContainer != null)
                        currentIMAdContainer.IsAdRefreshOrExpandHappening = false;
                }

                // Alternation example: the first response loads the second container and sets the
                // flag to false; the next loads the first container and sets it back to true.
                if (firstBrowserVisible)
                {
                    if (onCurrentPage)
                    {
                        GetNavigationString(adData, ref navigationString);
                        secondIMAdContainer.isMraidCompatibilityRequired = this.IsMraidAd;
                        // The container takes the control's height, and its width is raised to at
                        // least 320. A 300x250 unit, for example, gives a 320-wide, 250-high
                        // container.
                        secondIMAdContainer.Height = Height;

                        #region Bug Fix for Unexpected Closing of WebBrowser
                        if (Width < 320)
                        {
                            secondIMAdContainer.Width = 320;
                        }
                        else
                        {
                            secondIMAdContainer.Width = Width;
                        }
                        #endregion

                        // The watchdog starts right after navigation begins;
                        // imAdContainer_AdRendered stops it, otherwise AdRenderTimer_Tick reports
                        // a timeout.
                        secondIMAdContainer.NavigateToString(navigationString);
                        //Set Render Timer
                        StartAdRenderTimer();
                    }
                    // The first container is collapsed at once, before the second has rendered; in
                    // the other branch nothing is hidden until imAdContainer_AdRendered runs.
                    firstIMAdcontainer.Visibility = Visibility.Collapsed;
                    firstBrowserVisible = false;
                }
                else
                {
                    if (onCurrentPage)
                    {
                        GetNavigationString(adData, ref navigationString);

                        firstIMAdcontainer.isMraidCompatibilityRequired = this.IsMraidAd;
                        firstIMAdcontainer.Height = Height;

                        #region Bug Fix for Unexpected Closing of WebBrowser
                        if (Width < 320)
                        {
                            firstIMAdcontainer.Width = 320;
                        }
                        else
                        {
                            firstIMAdcontainer.Width = Width;
                        }
                        #endregion

                        firstIMAdcontainer.NavigateToString(navigationString);
                        //Set Render Timer
                        StartAdRenderTimer();
                    }
                    firstBrowserVisible = true;
                }
            });
            // Stamped when the render is queued, not when it finishes.
            lastAdResponseTime = DateTime.Now;
        }

        /// <summary>
        /// Creates an object of IMAdContainer, a WebBrowser container, wires events 
        /// </summary>
        /// <param name="imAdContainer"></param>
        /// <param name="isMraidCompatibilityRequired"></param>
        /// <param name="name"></param>
        private void InstantiateIMAdContainer(ref IMAdContainer imAdContainer, bool isMraidCompatibilityRequired, string name)
        {
            try
            {
                // Each container gets a reference back to this view.
                imAdContainer = new IMAdContainer(this,false);
                imAdContainer.Name = name;
                // Zero size and collapsed keeps an unused container from taking space or showing
                // until RenderAd sizes it.
                imAdContainer.Width = 0;
                imAdContainer.Height = 0;
                imAdContainer.Margin = new Thickness(0, 0, 0, 0);
                imAdContainer.Visibility = Visibility.Collapsed;
                // Both containers share these handlers, and each handler uses the sender or the
                // current container to know which one fired.
                imAdContainer.OnAdContainerLoaded += imAdContainer_OnAdContainerLoaded;
                imAdContainer.AdRendered += imAdContainer_AdRendered;
                imAdContainer.OnCommandReceived += imAdContainer_OnCommandReceived;
                imAdContainer.OnLeaveApplication += imAdContainer_OnLeaveApplication;
                imAdContainer.OnShowFullAdScreen += iMAdcontainer_OnShowFullAdScreen;
                imAdContainer.OnDismissFullAdScreen += IMAdcontainer_OnDismissFullAdScreen;
                imAdContainer.OnPageNavigationOccured += NavigationService_Navigating;
            }
            catch (Exception)
            {
                // A creation failure is reported through DisplayError, which also tries to start
                // the refresh timer.
                DisplayError(ErrorCode.INTERNAL_ERROR, "An error occured while loading Ad.");
            }
        }

        private void imAdContainer_OnLeaveApplication()
        {
            // Releases the click gate, then raises the public event on the dispatcher.
            clickCount = 0;
            this.Dispatcher.BeginInvoke(() =>
            {
                if (OnLeaveApplication != null)
                    OnLeaveApplication(this, new EventArgs());
            });
        }


        private void imAdContainer_OnCommandReceived(string command)
        {
            // Rich-media ads handle their own clicks; every other type arrives here with a JSON
            // tap command.
            if (!adData.AdType.ToLower().Equals("rm"))
            {
                string url = string.Empty;
                string searchString = string.Empty;
                string tapData = string.Empty;

                try
                {
                    
                        // Only the first click passes until clickCount is reset by a response, an
                        // error or navigation.
                        if (HandleAdClick())
                        {


                            AdTapData tapXY =
                                Helper.JSONDeserialize<AdTapData>(
                                    command);
                            // Search ads send the typed query, data-escaped; for example "red
                            // shoes" becomes AdURL?u-searchedQuery=red%20shoes.
                            if (adData.AdType.ToLower() == "search")
                            {
                                searchString = tapXY.SearchValue;
                                url =
                                    string.Format("{0}?u-searchedQuery={1}", adData.AdURL,
                                                  Uri.EscapeDataString(searchString));
                            }
                            else
                            {
                                // Other ads send the tap origin as "x,y"; for example 10 and 20
                                // give AdURL?u-tap-o=10,20, since EscapeUriString leaves the comma
                                // as it is.
                                tapData = string.Format("{0},{1}", tapXY.TapOriginX,
                                                        tapXY.TapOriginY);
                                url = string.Format("{0}?{1}={2}", adData.AdURL,
                                                    "u-tap-o", Uri.EscapeUriString(tapData));
                            }

                            SDKUtility.LogDebug(string.Format("ClickURL {0}", url));


                            // This replaces the field, so StopLoading now aborts the click request
                            // instead of the ad request.
                            networkManager = new NetworkManager();
                            networkManager.OnAdClickResponseReceived += networkManager_OnAdClickResponseReceived;
                            networkManager.OnAdClickResponseError += networkManager_OnAdClickResponseError;

                            Dictionary<string, string> headers = new Dictionary<string, string>();
                            // The click request carries the user agent cached by SendAdRequest.
                            headers.Add("user-agent", UserAgent);
                            networkManager.GetClickResponse(url, headers);
                        }
                        else
                        {
                            // A second click while one is pending is only logged; no event is
                            // raised.
                            SDKUtility.LogError(
                                string.Format("Error Code: {0} Error Message: {1}: ",
                                              ErrorCode.AD_CLICK_IN_PROGRESS,
                                              "MSGAdClick:Ad click in progress. Your request cannot be processed at this time. Please try again later."));
                        }
                }
                catch (Exception e)
                {
                    // Any exception from parsing or sending releases the click gate and reports a
                    // failure through DisplayError.
                    SDKUtility.LogError(
                        string.Format(
                            "Unable to get landing URL. Error Code: [{0}] Error Description: [{1}] Details: [{2}]",
                            ErrorCode.INTERNAL_ERROR, "An error occured while Opening Ad.", e.Message));
                    clickCount = 0;
                    DisplayError(ErrorCode.INTERNAL_ERROR, "An error occured while Opening Ad.");
                }
            }
        }

        private void networkManager_OnAdClickResponseError(ErrorCode errorCode, string description)
        {
            // Both handlers are removed so this manager reports to the view only once.
            clickCount = 0;
            networkManager.OnAdClickResponseReceived -= networkManager_OnAdClickResponseReceived;
            networkManager.OnAdClickResponseError -= networkManager_OnAdClickResponseError;
            SDKUtility.LogError(string.Format("LandingUrlRequestFailed:: Error Code: [{0}] Error Desc:[{1}]", errorCode.ToString(), description));
            DisplayError(ErrorCode.INTERNAL_ERROR, "An error occured while Opening Ad.");

        }

        private void networkManager_OnAdClickResponseReceived(string message)
        {
            SDKUtility.LogError(string.Format("LandingUrlReceived:: LandingURL: [{0}] ", message));
            clickCount = 0;
            networkManager.OnAdClickResponseReceived -= networkManager_OnAdClickResponseReceived;
            networkManager.OnAdClickResponseError -= networkManager_OnAdClickResponseError;
            // A non-empty landing URL stops refreshing and is launched through the current
            // container with the lower-cased action name; an empty one is reported as an error.
            if (!string.IsNullOrEmpty(message))
            {
                StopAdRefreshTimer();
                currentIMAdContainer.LaunchCTA(message, adData.ActionName.ToLower(), true);
            }
            else
            {
                DisplayError(ErrorCode.INTERNAL_ERROR, "An error occured while Opening Ad.");
            }
        }

        /// <summary>
        /// Call this method immediately on Ad Click to prevent multiple clicks.
        /// </summary>
        /// <returns>If true, further click processing can be continued.</returns>
        private bool HandleAdClick()
        {
            // Check for all the Constraints for checking whether a Ad is clickable ?
            //1. If ClickCount == 0
                //Notify server regarding the Ad Click and launch browser to landing page.
                    // After doing the required stuff make ClickCount == 1
            //Else
                //Cannot Process any further on Ad Click since already 1 request is under process.
            bool blClickStatus = false;
            try
            {
                // Compare-and-set under the static lock. For two quick taps, the first sees 0,
                // sets it to 1 and gets true; the second gets false until clickCount is reset.
                lock (objSyncClick)
                {
                    if (clickCount == 0)
                    {
                        clickCount = 1;
                        blClickStatus = true;
                    }
                    else
                    {
                        blClickStatus = false;
                    }
                }
            }
            catch(Exception ex)
            {
                blClickStatus = false;
                }
            return blClickStatus;
        }


        private void imAdContainer_AdRendered(object sender, NavigationEventArgs e)
        {
            
            // Cleared first, so a render that arrives after a timeout still ends the request.
            adRequestInProgress = false;
            isDynamicallyLoaded = false;


            // A late render after a timeout is dropped and the container is not shown, since the
            // timeout already raised an error.
            if (IsAdRenderTimedOut)
            {
                StopAdRenderTimer();
                return;
            }

            StopAdRenderTimer();

            // The sender becomes the current container, which later clicks, refresh ticks and
            // error handlers use.
            currentIMAdContainer = sender as IMAdContainer;

            SDKUtility.LogDebug(string.Format("IMAdView::IMAdContainer_AdRendered {0}", currentIMAdContainer.Name));
            // The rendered container is resized with the same height and 320-minimum width rule as
            // in RenderAd.
            currentIMAdContainer.Height = Height;

            #region Bug Fix for Unexpected Closing of WebBrowser
            if (Width < 320)
            {
                currentIMAdContainer.Width = 320;
            }
            else
            {
                currentIMAdContainer.Width = Width;
            }
            #endregion
            
            {
                // Both are hidden first, so exactly one container, the one just rendered, ends up
                // visible.
                firstIMAdcontainer.Visibility = Visibility.Collapsed;
                secondIMAdContainer.Visibility = Visibility.Collapsed;
                currentIMAdContainer.Visibility = Visibility.Visible;
            }

            // The first ad always fades out; later ads use the configured AnimationType through
            // GetAnimationData.
            if (!isFirstAdCall)
            {
                AdAnimation.Animate(currentIMAdContainer, GetAnimationData());
            }
            else
            {
                isFirstAdCall = false;
                AdAnimation.Animate(currentIMAdContainer, new AnimationData { AdAnimationType = IMAdAnimationType.FADE_OUT });
            }

            if (OnAdRequestLoaded != null)
            {
                OnAdRequestLoaded(this, new EventArgs());
            }

            // Cleared again after the subscribers have run. Releasing the container's engagement
            // flag lets the next refresh tick load.
            adRequestInProgress = false;
            isDynamicallyLoaded = false;
            if (currentIMAdContainer != null)
                currentIMAdContainer.IsAdRefreshOrExpandHappening = false;

            //Start the ad refresh timer.
            StartAdRefreshTimer();
        }

        private void imAdContainer_OnAdContainerLoaded(object sender, EventArgs e)
        {


            Debug.WriteLine("Loaded Container: ***************");
        }
        #region Misc
        private AnimationData GetAnimationData()
        {
            return new AnimationData
            {
                AdAnimationType = animationType
            };
        }

        /// <summary>
        /// Inserts style blocks before the last &lt;/body&gt;. A valid text colour such as "#333"
        /// colours #im_text. A valid top and bottom pair becomes a gradient on #im_c; otherwise a
        /// valid solid colour is used.
        /// </summary>
        private void UpdateNavigationStringForTextAds()
        {
            int isIndex = -1;
            string data = adData.Data;
            if (adData.AdType.ToLower().Equals("text"))
            {
                if (ValidateColor(adTextForeColor))
                {
                    isIndex = data.LastIndexOf("</body>");
                    data = data.Insert(isIndex, "<style> #im_text {color:#TEXTCOLOR !important;} </style>");
                    data = data.Replace("#TEXTCOLOR", adTextForeColor);
                }

                if (ValidateColor(adTextTopColor) && ValidateColor(adTextBottomColor))
                {
                    isIndex = data.LastIndexOf("</body>");
                    data = data.Insert(isIndex, "<style> #im_c {background: -ms-linear-gradient(top,#BGCOLOR1 0%,#BGCOLOR2 100%);} </style>");
                    data = data.Replace("#BGCOLOR1", adTextTopColor);
                    data = data.Replace("#BGCOLOR2", adTextBottomColor);
                }
                else if (ValidateColor(adTextBackColor))
                {
                    isIndex = data.LastIndexOf("</body>");
                    data = data.Insert(isIndex, "<style> #im_c { background: #BGCOLOR1 !important;} </style>");
                    data = data.Replace("#BGCOLOR1", adTextBackColor);
                }
                adData.Data = data;
            }
        }

        private bool ValidateColor(string inputColor)
        {
            // Accepts '#' followed by three or six hex digits: "#abc" and "#1A2B3C" pass, while
            // "1A2B3C" and "#abcd" fail.
            Regex regEx = new Regex(@"^\#([a-fA-F0-9]{6}|[a-fA-F0-9]{3})$");
            bool isValid = false;
            // Null or empty colours are treated as not set, so no style is injected for them.
            if (String.IsNullOrEmpty(inputColor))
            {
                isValid = false;
            }
            else
            {
                isValid = regEx.IsMatch(inputColor);
            }
            return isValid;
        }

        #endregion

        /// <summary>
        /// Make Error Event
        /// </summary>
        /// <param name="errorCode">Refer to ErrorCode enum for possible error codes</param>
        /// <param name="description">Description of the error</param>
        private void DisplayError(ErrorCode errorCode, string description)
        {
            SDKUtility.LogError(string.Format("Error occured while processing. Error code: [{0}], Error description: [{1}]", errorCode, description));
            // Ends the request, then starts the refresh timer so the view retries after the
            // interval.
            adRequestInProgress = false;
            lastAdResponseTime = DateTime.MinValue;
            // RaiseError checks for subscribers again on the dispatcher, because they may change
            // before the call runs.
            if (OnAdRequestFailed != null)
            {
                RaiseError(errorCode, description);
            }
            //Start ad refreshing timer.
            StartAdRefreshTimer();
        }

        /// <summary>
        /// Validate AppId, AdSize and check if an ad request is already in progress.
        /// </summary>
        /// <returns>If no errors, return true, else return false.</returns>
        private bool ValidateRequest()
        {
            bool isSuccess = false;
            // Each failing branch overwrites this default code. Checks run in order: empty AppId,
            // negative size, then a request already in progress.
            ErrorCode errorCode = ErrorCode.NO_FILL;
            string errorMessage = string.Empty;

            if (String.IsNullOrEmpty(AppId))
            {
                errorCode = ErrorCode.INVALID_REQUEST;
                errorMessage = "AppId is invalid. ";
                // Configuration errors also stop refreshing, so the view does not retry until
                // LoadNewAd or a later timer start; an in-progress request leaves the timer alone.
                StopAdRefreshTimer();
            }
            else if (adSize < 0)
            {
                errorCode = ErrorCode.INVALID_REQUEST;
                errorMessage = "Invalid AdSize. Please provide a valid AdSize.";
                StopAdRefreshTimer();
            }
            else if (!adRequestInProgress)
            {
                isSuccess = true;
            }
            else if (adRequestInProgress)
            {
                errorCode = ErrorCode.AD_DOWNLOAD_IN_PROGRESS;
                errorMessage = "MSGAdDownload:Ad download in progress. Your request cannot be processed at this time. Try again later.";
            }

            // Show error message if request is not valid
            if (!isSuccess)
            {
                SDKUtility.LogError(string.Format("Invalid Request. Error code: [{0}], Error description: [{1}]", errorCode, errorMessage));
                // Unlike DisplayError, this raises the failure without restarting the refresh
                // timer.
                RaiseError(errorCode, errorMessage);
            }

            return isSuccess;
        }

        /// <summary>
        /// Ad refresh timer tick. This initiates refresh.
        /// </summary>
        private void adRefreshTimer_Tick(object sender, object e)
        {
            if (currentIMAdContainer != null)
            {
                // The container's lock and engagement flag keep a refresh from replacing an ad
                // that is expanding or being clicked. The flag set here is cleared by a render,
                // RaiseError or the off-page path in RenderAd.
                lock (currentIMAdContainer.objIsEngaged)
                {
                    if (!currentIMAdContainer.IsAdRefreshOrExpandHappening)
                    {
                        currentIMAdContainer.IsAdRefreshOrExpandHappening = true;
                        LoadAd();
                    }
                    else
                    {
                        SDKUtility.LogDebug("MSGAdClick:Ad click in progress. Your request cannot be processed at this time. Please try again later.");
                    }
                }
            }
            else
            {
                // Before any ad has rendered, there is no container to check, so the tick loads
                // directly.
                LoadAd();
            }
        }

        /// <summary>
        /// Start auto-ad refreshing timer
        /// </summary>
        private void StartAdRefreshTimer()
        {
            // Does nothing when refreshing is off or the view is off its page. The timer is built
            // on the UI thread with the interval current at that moment; for example, 60 gives one
            // minute.
            if (refreshInterval != REFRESH_INTERVAL_OFF && onCurrentPage)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    if (adRefreshTimer == null)
                    {
                        adRefreshTimer = new DispatcherTimer();
                        adRefreshTimer.Interval = new TimeSpan(0, 0, refreshInterval);
                        adRefreshTimer.Tick += adRefreshTimer_Tick;
                    }
                    adRefreshTimer.Start();
                });
            }
        }

        /// <summary>
        /// Stop auto-ad refreshing timer
        /// </summary>
        private void StopAdRefreshTimer()
        {
            // The outer check skips the dispatch when there is no timer. The inner check repeats
            // it on the UI thread because the field may have changed before the lambda runs.
            if (adRefreshTimer != null)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    if (adRefreshTimer != null)
                    {
                        adRefreshTimer.Stop();
                        adRefreshTimer = null;
                    }
                });
            }
        }

        /// <summary>
        /// Since Event handlers should be raised from main thread, 
        /// this method ensures that Event handler for OnAdRequestFailed is called from the main thread.
        /// </summary>
        private void RaiseError(ErrorCode errorCode, string description)
        {
            // Releases the container's engagement flag so a later refresh tick can load again.
            if (currentIMAdContainer != null)
                currentIMAdContainer.IsAdRefreshOrExpandHappening = false;

            IMAdViewErrorEventArgs IMAdViewErrorEventArgs = new IMAdViewErrorEventArgs();
            IMAdViewErrorEventArgs.ErrorCode = errorCode;
            IMAdViewErrorEventArgs.ErrorDescription = description;

            
               // Raised on the UI thread; the subscriber check is repeated there because handlers
               // may be removed before the lambda runs.
               this.Dispatcher.BeginInvoke(() =>
                   {
                       if (OnAdRequestFailed != null)
                           OnAdRequestFailed(this, IMAdViewErrorEventArgs);
                   });

            return;
        }

        /// <summary>
        /// Applies the same colour styling as UpdateNavigationStringForTextAds but returns the
        /// result through the ref argument and leaves adData unchanged. Non-text ads get
        /// adData.Data as it is.
        /// </summary>
        private void GetNavigationString(AdResponse adData, ref string navigationString)
        {
            int isIndex = -1;
            navigationString = adData.Data;

            if (adData.AdType.ToLower().Equals("text"))
            {
                if (ValidateColor(adTextForeColor))
                {
                    isIndex = navigationString.LastIndexOf("</body>");
                    navigationString = navigationString.Insert(isIndex, "<style> #im_text {color:#TEXTCOLOR !important;} </style>");
                    navigationString = navigationString.Replace("#TEXTCOLOR", adTextForeColor);
                }

                if (ValidateColor(adTextTopColor) && ValidateColor(adTextBottomColor))
                {
                    isIndex = navigationString.LastIndexOf("</body>");
                    navigationString = navigationString.Insert(isIndex, "<style> #im_c {background: -ms-linear-gradient(top,#BGCOLOR1 0%,#BGCOLOR2 100%);} </style>");
                    navigationString = navigationString.Replace("#BGCOLOR1", adTextTopColor);
                    navigationString = navigationString.Replace("#BGCOLOR2", adTextBottomColor);
                }
                else if (ValidateColor(adTextBackColor))
                {
                    isIndex = navigationString.LastIndexOf("</body>");
                    navigationString = navigationString.Insert(isIndex, "<style> #im_c { background: #BGCOLOR1 !important;} </style>");
                    navigationString = navigationString.Replace("#BGCOLOR1", adTextBackColor);
                }
            }

        }

        /// <summary>
        /// Handles errors from Helper's static event: it clears the request and engagement state
        /// and raises the failure, but does not restart refreshing.
        /// </summary>
        private void Helper_OnGenericError(object sender, IMAdViewErrorEventArgs e)
        {
            SDKUtility.LogError(string.Format("Error code: [{0}] Error description: [{1}]", e.ErrorCode, e.ErrorDescription));
            adRequestInProgress = false;
            if (currentIMAdContainer != null)
                currentIMAdContainer.IsAdRefreshOrExpandHappening = false;
            lastAdResponseTime = DateTime.MinValue;
            RaiseError(e.ErrorCode, e.ErrorDescription);
        }

        /// <summary>
        /// Handles Navigation in IMAdView,
        /// says user navigated to a new app page, or clicked ad and came to ad again etc.
        /// </summary>
        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Any navigation reported by a container releases the click gate.
            clickCount = 0;

            // Leaving for an external target stops the render watchdog, so no timeout is reported
            // while the app is away.
            if (e.Uri.ToString().Equals("app://external/"))
            {
                StopAdRenderTimer();
            }

            // The navigation mode is matched by its lower-cased enum name: "new" is a forward
            // navigation that triggers CleanUp, and "back" from anything other than the external
            // target resumes the view.
            if (e.NavigationMode.ToString().ToLower().Equals("new"))
            {
                CleanUp(false);
            }
            else if (e.NavigationMode.ToString().ToLower().Equals("back") && !e.Uri.ToString().Equals("app://external/"))
            {
                IsCTAInProgress = false;
                onCurrentPage = true;
                // Refreshing resumes only when the static engagement level on IMAdContainer is
                // zero.
                if (IMAdContainer.engagementLevel == 0)
                {
                    StartAdRefreshTimer();
                }
            }
        }

        /// <summary>
        /// Used to cleanup while leaving the ad.
        /// </summary>
        private void CleanUp(bool leaving)
        {
            // With onCurrentPage false, StartAdRefreshTimer and RenderAd do nothing until Loaded
            // or a back navigation sets it again.
            onCurrentPage = false;
            StopAdRenderTimer();
            StopAdRefreshTimer();
            lastAdResponseTime = DateTime.MinValue;
        }

        internal void RemoveImAdContainer(System.Windows.Controls.Grid imAdContainer)
        {
            // Removes the given grid only if it is currently a child of LayoutRoot; other grids
            // are ignored.
            if (imAdContainer != null && this.LayoutRoot.Children.Contains(imAdContainer))
            {
                this.LayoutRoot.Children.Remove(imAdContainer);
            }
        }

        #region

        private void StartAdRenderTimer()
        {
            // The watchdog is created lazily on the UI thread with a fixed 60-second interval;
            // stopping sets it back to null, so each start builds a new one.
            this.Dispatcher.BeginInvoke(() =>
                {
                    if (adRenderTimer == null)
                    {
                        adRenderTimer = new DispatcherTimer();
                        adRenderTimer.Interval = new TimeSpan(0, 0, 60);
                        adRenderTimer.Tick += AdRenderTimer_Tick;
                    }
                    adRenderTimer.Start();
                });
        }

        private void StopAdRenderTimer()
        {
            if (adRenderTimer != null)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    if (adRenderTimer != null)
                    {
                        adRenderTimer.Stop();
                        adRenderTimer = null;
                    }
                });
            }
        }

        private void AdRenderTimer_Tick(object sender, object e)
        {
            // The flag is set before anything else, so an imAdContainer_AdRendered that arrives
            // later drops its ad. The timeout is reported as NETWORK_ERROR through DisplayError,
            // which restarts refreshing.
            IsAdRenderTimedOut = true;
            StopAdRenderTimer();
            DisplayError(ErrorCode.NETWORK_ERROR, "Ad rendering timed out.");
        }

        private bool _isAdRenderTimedOut = false;
        /// <summary>
        /// Written and read from different callbacks, so access goes through the static
        /// renderSyncLock. Monitor.Enter with lockTaken ensures Exit runs only if the lock was
        /// actually acquired.
        /// </summary>
        private bool IsAdRenderTimedOut
        {
            get
            {
                bool lockTaken = false;
                bool isLoadRejected;
                try
                {
                    Monitor.Enter(renderSyncLock, ref lockTaken);
                    isLoadRejected = _isAdRenderTimedOut;

                }
                finally
                {
                    if (lockTaken) Monitor.Exit(renderSyncLock);
                }
                return (isLoadRejected);
            }
            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(renderSyncLock, ref lockTaken);
                    _isAdRenderTimedOut = value;

                }
                finally
                {
                    if (lockTaken) Monitor.Exit(renderSyncLock);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Detaches the device helper and removes the generic error handler.
        /// </summary>
        ~IMAdView()
        {
            // Undoes DeviceHelper.Attach from Init and drops the static error subscription, in
            // case Unloaded never ran.
            DeviceHelper.Detach();
            Helper.OnGenericError -= Helper_OnGenericError;
        }
    }
}
