/*
 * Fetches one full-screen ad over the network, renders its markup in a hosted container and later
 * shows it in a popup over the whole app. LoadNewAd checks the state and the device, then LoadAd
 * gets a user agent, which is cached in a static property shared by every instance. SendAdRequest
 * then posts form parameters through a fresh NetworkManager. AdResponseReceived parses the reply,
 * adds script to "rm" ads and calls RenderAd, which navigates the container to the markup and
 * starts a 50-second render timer. A completed render moves the state to READY and raises
 * OnAdRequestLoaded, after which ShowAd moves it to ACTIVE and CloseAd returns it to INIT.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Threading;
namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// This class is used to load and show the interstitial ads form JalraLia.
    /// </summary>
    public partial class IMAdInterstitial : UserControl
    {
        #region Variables
        private const int minRefreshIntervalBetweenRequests = 20;
        /// <summary>
        /// Request settings sent with each load; LoadNewAd(IMAdRequest) replaces them with the
        /// Clone of a non-null argument, and a null argument keeps the previous settings.
        /// </summary>
        private IMAdRequest imAdRequest = new IMAdRequest();
        /// <summary>
        /// Set to the current time when a response arrives and again when the ad renders;
        /// DisplayError resets it to DateTime.MinValue.
        /// </summary>
        private DateTime lastAdResponseTime = DateTime.MinValue;
        /// <summary>
        /// ShowAd assigns a new Popup on every show; CloseAd acts only while the current one is
        /// open.
        /// </summary>
        internal Popup interstitialPopUp = new Popup();
        /// <summary>
        /// Shared buffer that the Helper parameter methods append to; SendAdRequest empties it
        /// after each read so the UI and non-UI parameter sets come out as separate strings.
        /// </summary>
        StringBuilder postData = new StringBuilder();

        #endregion

        #region Public Events

        /// <summary>
        /// Raised from IMAdContainer_AdRendered only when the markup finished rendering before the
        /// render timer fired; the ad is then READY for ShowAd.
        /// </summary>
        public event EventHandler OnAdRequestLoaded;

        /// <summary>
        /// An event handler method that serves as a delegate reference to the custom method that is invoked when the SDK fails to get an ad for the current ad request.
        /// </summary>
        public delegate void IMInterstitialAdRequestErrorHandler(object sender, IMAdInterstitialErrorEventArgs e);
        /// <summary>
        /// IMInterstitialAdRequestErrorHandler event handler handles the OnAdRequestFailed event that gets raised when IMAdInterstitial fails to fetch an ad for the current ad request.
        /// </summary>
        public event IMInterstitialAdRequestErrorHandler OnAdRequestFailed;
        /// <summary>
        /// OnShowAdScreen fires after ShowAd opens the popup, OnDismissAdScreen after CloseAd hides
        /// it, and OnLeaveApplication is forwarded from the container.
        /// </summary>
        public event EventHandler OnShowAdScreen;
        public event EventHandler OnDismissAdScreen;
        public event EventHandler OnLeaveApplication;

        #endregion

        #region Private and Internal Variables

        /// <summary>
        /// Created in Init only outside design mode, so it stays null in the designer; it holds the
        /// web content that is loaded, rendered and shown.
        /// </summary>
        internal IMAdContainer imAdContainer;
        /// <summary>
        /// First entry of the parsed response; RenderAd and IMAdContainer_AdRendered read its
        /// AdType to decide whether the "rm" handling applies.
        /// </summary>
        internal AdResponse adData;
        private string siteIdValue;

        /// <summary>
        /// Moves INIT to LOADING in LoadNewAd, to READY when rendered, to ACTIVE in ShowAd, and
        /// back to INIT on any error or close.
        /// </summary>
        internal States currentInterstitialAdState;
        /// <summary>
        /// Replaced by a new instance for every request; StopLoading aborts only the most recent
        /// one.
        /// </summary>
        private NetworkManager networkManager;
        private DeviceNotification deviceNotification;
        private ExpandProperties extendedProperties = null;
        /// <summary>
        /// Created lazily by StartAdRenderTimer and set to null on every stop, so each start after
        /// a stop builds a new timer with a new Tick subscription.
        /// </summary>
        private DispatcherTimer adRenderTimer;
        private bool _isAdRenderTimedOut;

        #endregion

        #region Public Methods

         /// <summary>
         /// Wires the container and sets the state to INIT; DeviceHelper.Attach is matched by
         /// Detach in the finalizer. The host size is read through BeginInvoke, so it runs later on
         /// the UI dispatcher, not during construction.
         /// </summary>
         internal IMAdInterstitial()
        {
            this.InitializeComponent();
            Init();
            currentInterstitialAdState = States.INIT;
            DeviceHelper.Attach();
            this.Dispatcher.BeginInvoke(() =>
            {
                Helper.DeviceHeight = (int)Application.Current.Host.Content.ActualHeight;
                Helper.DeviceWidth = (int)Application.Current.Host.Content.ActualWidth;
            });
        }

        /// <summary>
        /// This constructor is used to create an instance of the IMAdInterstitial class when a valid AppId is provided by the consumer.
        /// </summary>
        /// <param name="AppId">Parameter that identifies the application requesting the ad. This value is provided to the app developer by JalraLia </param>
        public IMAdInterstitial(string AppId) :this()
        {
            // A null or empty id throws before any request can be made; the public AppId setter
            // can still change the value afterwards.
            if (!string.IsNullOrEmpty(AppId))
            {
                this.siteIdValue = AppId;
            }
            else
            {
                throw new InvalidValueException("MSGAppId:Cannot load ad because appId is null. Please provide a valid appId.");
            }
        }

        #endregion

        #region Private Initialisation Methods

        /// <summary>
        /// Private method to initialise IMAdview.
        /// </summary>
        private void Init()
        {
            Loaded += IMAdInterstitial_Loaded;
            Unloaded += IMAdInterstitial_Unloaded;
            
            // In the designer no container is built and none of its events are wired.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                imAdContainer = new IMAdContainer(this,false);
                imAdContainer.Name = "firstImAdContainer";
                imAdContainer.OnAdContainerLoaded += new IMAdContainer.ControlLoaded(imAdContainer_OnAdContainerLoaded);
                imAdContainer.AdRendered += new IMAdContainer.WebBrowserLoaded(IMAdContainer_AdRendered);
                imAdContainer.OnDismissFullAdScreen += new Action(ImAdContainer_OnDismissFullAdScreen);
                imAdContainer.OnLeaveApplication += new Action(ImAdContainer_OnLeaveApplication);
                imAdContainer.OnPageNavigationOccured += new Action<object, NavigatingCancelEventArgs>(NavigationService_Navigating);
                imAdContainer.RichMediaAdType = RMAdType.INTERSTITIAL_AD;
                // Placing the container in GridContainer makes it the visible content of this
                // control, which ShowAd later puts inside the popup.
                this.GridContainer.Children.Add(imAdContainer);
            }
        }

        /// <summary>
        /// The render timer is stopped and the event forwarded only when at least one handler is
        /// attached.
        /// </summary>
        void ImAdContainer_OnLeaveApplication()
        {
            if (this.OnLeaveApplication != null)
            {
                StopAdRenderTimer();
                this.OnLeaveApplication(this, new EventArgs());
            }
        }

        void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            
            if (e.Uri.ToString().Equals("app://external/"))
            {
                StopAdRenderTimer();
            }
            if (e.NavigationMode.ToString().ToLower().Equals("new"))
            {
                StopAdRenderTimer();
            }
        }


        void ImAdContainer_OnDismissFullAdScreen()
        {

            // A dismiss request from the container goes through the same path as any close, so the
            // state, tray and MRAID events are restored in one place.
            CloseAd();
        }
        
        

        /// <summary>
        /// Helper Generic error Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Helper_OnGenericError(object sender, IMAdViewErrorEventArgs e)
        {
            // Routing through DisplayError puts the state back to INIT, so a later LoadNewAd is
            // accepted again.
            DisplayError(e.ErrorCode, e.ErrorDescription);
        }

        /// <summary>
        /// Preprocess ad request.
        /// </summary>
        private void LoadAd()
        {

            // Location lookup starts only as far as the request's LocationInquiryAllowed flag
            // permits.
            DeviceHelper.StartGeoService(imAdRequest.LocationInquiryAllowed);

            // UserAgent is static, so only the first load in the process asks Helper for it;
            // removing SendAdRequest before adding it keeps repeated loads from subscribing it
            // twice.
            if (String.IsNullOrEmpty(IMAdInterstitial.UserAgent))
            {
                SDKUtility.LogDebug("GetUserAgent request.");
                Helper.OnUserAgentReceived -= SendAdRequest;
                Helper.OnUserAgentReceived += new Action<string>(SendAdRequest);
                Helper.GetUserAgent(GridContainer);
            }
            else
            {
                SendAdRequest(UserAgent);
            }
        }

        /// <summary>
        /// Method to be triggered when an ad response is succesfully received.
        /// </summary>
        /// <param name="msg"></param>
        private void AdResponseReceived(string msg)
        {
            // Records the arrival time even if the reply later turns out to be empty or a no-fill.
            lastAdResponseTime = DateTime.Now;
            SDKUtility.LogDebug(string.Format("AdResponse. [{0}]", msg));

            List<AdResponse> responseArray = new List<AdResponse>();

            // A null or empty reply is reported as NO_FILL, the same as a server no-fill.
            if (!string.IsNullOrEmpty(msg))
            {
                // Only the first parsed entry is used; any others are dropped with the list below.
                Helper.ParseAdResponse(msg, ref responseArray, RMAdType.INTERSTITIAL_AD);
                this.adData = responseArray[0];
                if (this.adData != null)
                {
                    // NO_FILL maps to ErrorCode.NO_FILL and NONE to INTERNAL_ERROR with the
                    // parser's description; any other status goes on to rendering.
                    if (this.adData.AdResponseStatus == AdResponseStatus.NO_FILL)
                    {
                        DisplayError(ErrorCode.NO_FILL, "No Inventory for the specified parameters.");
                    }
                    else if (this.adData.AdResponseStatus == AdResponseStatus.NONE)
                    {
                        DisplayError(ErrorCode.INTERNAL_ERROR, this.adData.ErrorDescription);
                    }
                    else
                    {
                        // ParseAdResponse lets through only these four ad types; any other
                        // arrives as NO_FILL above.
                        switch (this.adData.AdType.ToLower())
                        {
                            case "text":
                            case "banner":
                            case "search":
                                RenderAd();
                            break;

                            case "rm":
                                Boolean isMraidAd = false;

                                // The markup is replaced by the version with MRAID script, and the
                                // ref flag reports whether the ad uses MRAID.
                                this.adData.Data = Helper.InjectMRAIDJs(adData,ref isMraidAd);
                                this.IsMraidAd = isMraidAd;
                                RenderAd();
                            break;
                        }
                    }

                    responseArray.Clear();
                    responseArray = null;
                }

            }
            else
            {
                DisplayError(ErrorCode.NO_FILL, "No Inventory for the specified parameters.");
            }
        }

        private void RenderAd()
        {
            // Cleared before each render so a timeout from an earlier attempt cannot make
            // IMAdContainer_AdRendered ignore this one.
            this.IsAdRenderTimedOut = false;
            // Runs on the UI dispatcher because the container is a UI element; the timer starts
            // right after navigation begins, so it measures render time only.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (adData.AdType.ToLower().Equals("rm"))
                {
                    imAdContainer.isMraidCompatibilityRequired = true;
                }

                imAdContainer.NavigateToString(this.adData.Data);
                StartAdRenderTimer();
            });
        }

        /// <summary>
        /// Network failures follow the same reset-and-report path as parse failures.
        /// </summary>
        private void AdRequestFailed(ErrorCode code, string description)
        {
            DisplayError(code, description);
        }

        /// <summary>
        /// The state and timestamp are reset even when no one listens for OnAdRequestFailed, so a
        /// new LoadNewAd is accepted after any failure.
        /// </summary>
        private void DisplayError(ErrorCode errorCode, string description)
        {
            this.currentInterstitialAdState = States.INIT;
            this.lastAdResponseTime = DateTime.MinValue;
            if (this.OnAdRequestFailed != null)
            {
                RaiseErrorEvent(errorCode, description);
            }
        }

        #endregion

        #region Private UI Methods
        
        
        /// <summary>
        /// Does nothing unless the popup is open, so a second dismiss is ignored. The steps close
        /// the popup, detach this control, tell the ad it is hidden and not viewable, and then
        /// raise OnDismissAdScreen. Exceptions are swallowed, but the finally block still restores
        /// the tray and the INIT state.
        /// </summary>
        private void CloseAd()
        {
            if (interstitialPopUp.IsOpen)
            {
                try
                {
                    interstitialPopUp.IsOpen = false;

                    // Detaching this control lets the next ShowAd make it the child of a new
                    // Popup, since an element can have only one parent.
                    interstitialPopUp.Child = null;
                    SDKUtility.LogDebug("InterstitialAd.CloseAd CurrentState:: " + currentInterstitialAdState);
                    this.CurrentAdState = AdState.Hidden;
                    imAdContainer.RaiseMraidEvent(EventType.StateChange, AdState.Hidden, true, PlacementType.inline, 0, "", "", null);
                    imAdContainer.RaiseMraidEvent(EventType.ViewableChange, AdState.Loading, false, PlacementType.inline, 0, "", "", null);
                    this.currentInterstitialAdState = States.INIT;
                    SDKUtility.LogDebug("InterstitialAd CurrentState:: " + currentInterstitialAdState);
                    if (this.OnDismissAdScreen != null)
                    {
                        this.OnDismissAdScreen(this, new EventArgs());
                    }
                }
                catch (Exception)
                {            
                }
                finally
                {
                    // Restores the tray visibility that ShowAd saved before hiding it.
                    SystemTray.IsVisible = this.InitialSystemTrayVisibility;
                    this.currentInterstitialAdState = States.INIT;
                }

            }
        }



        #endregion
             
        #region Private Utility methods

        /// <summary>
        /// Checks for subscribers itself, so LoadNewAd can call it directly as well as through
        /// DisplayError.
        /// </summary>
        private void RaiseErrorEvent(ErrorCode errorCode, string errorDescription)
        {
            IMAdInterstitialErrorEventArgs args = new IMAdInterstitialErrorEventArgs();
            args.ErrorCode = errorCode;
            args.ErrorDescription = errorDescription;
            SDKUtility.LogDebug(String.Format("ErrorEvent:: ErrorCode: [{0}], Description: [{1}]", errorCode.ToString(), errorDescription));
            if (this.OnAdRequestFailed != null)
            {
                this.OnAdRequestFailed(this, args);
            }
        }

        /// <summary>
        /// Removes itself from the static Helper event first, so a user-agent callback sends at
        /// most one request per subscription; the received value then fills the static cache.
        /// </summary>
        private void SendAdRequest(string obj)
        {
            Helper.OnUserAgentReceived -= this.SendAdRequest;
            SDKUtility.LogDebug(String.Format("UserAgent: [{0}]", obj));
            UserAgent = obj;
            string showAdUrl = "https://adserver.example/showad.asm";

            // After the UI parameters are appended, the buffer is read and then cut from position
            // 0 by its own length; a buffer holding "a=1&b=2" (7 characters) is emptied, so the
            // next append starts clean.
            Helper.AddUIParameters(imAdRequest, DeviceHelper.GetDeviceInfo(), ref postData);
            string sUIParams = postData.ToString();
            postData.Remove(0, sUIParams.Length);

            Dictionary<string, string> smartParams = new Dictionary<string, string>();
            // Extra parameters for the non-UI set; this one marks the request as an interstitial.
            smartParams.Add("adtype", "int");

            // Adds the app id, cached user agent and request settings to the emptied buffer, which
            // is then read and emptied the same way.
            Helper.AddNonUIParameters(this.AppId,14, string.Empty, UserAgent, -1, this.imAdRequest, ref postData, smartParams);
            string sNonUIParams = postData.ToString();
            postData.Remove(0, sNonUIParams.Length);

            // Joins the two sets with "&": "x=1" and "y=2" give "x=1&y=2".
            PostData = String.Format("{0}&{1}", sUIParams, sNonUIParams);
            sUIParams = null;
            sNonUIParams = null;
            // Each request gets its own NetworkManager, whose success and failure callbacks lead
            // to AdResponseReceived or AdRequestFailed.
            networkManager = new NetworkManager();
            networkManager.OnAdResponseReceived += new NetworkManager.AdRequestSuccessHandler(AdResponseReceived);
            networkManager.OnAdRequestFailed += new NetworkManager.AdRequestFailedHandler(AdRequestFailed);
            Dictionary<string, string> headers = new Dictionary<string, string>(3);
            // The site id travels as a header as well as through the posted parameters.
            headers.Add("x-tordelor-siteid", this.siteIdValue);

            SDKUtility.LogDebug("Sending Ad Request [" + PostData + "]");
            networkManager.GetAd(showAdUrl, PostData, headers);
            SDKUtility.LogDebug("Sent Ad Request");
        }

        #endregion
        
        private void imAdContainer_OnAdContainerLoaded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when the container finishes loading the markup. If the render timer already
        /// fired, the error was reported and nothing more is raised.
        /// </summary>
        void IMAdContainer_AdRendered(object sender, NavigationEventArgs e)
        {
            if (this.IsAdRenderTimedOut)
            {
                StopAdRenderTimer();
                return; //don't raise anything since No Ad message already raised.
            }
            StopAdRenderTimer();
            // Only a render completed before the timeout makes the ad READY, which ShowAd
            // requires.
            this.currentInterstitialAdState = States.READY;
            this.CurrentAdState = AdState.Default;
            this.lastAdResponseTime = DateTime.Now;

            // MRAID ads are told, in this order, the screen size as JSON, the interstitial
            // placement, that they are ready, and that their state is default.
            if (adData.AdType.ToLower().Equals("rm"))
            {
                object screenSize = Helper.GetScreenSize();
                string screenSizeJson = Helper.JSONSerialize(screenSize);
                imAdContainer.RaiseMraidEvent(EventType.ScreenSize, AdState.Loading, true, PlacementType.inline, 0, screenSizeJson, "", null);

                imAdContainer.RaiseMraidEvent(EventType.PlacementChange, AdState.Loading, true, PlacementType.interstitial, 0, "", "", null);
                imAdContainer.RaiseMraidEvent(EventType.Ready, AdState.Default, true, PlacementType.inline, 0, "", "", null);
                imAdContainer.RaiseMraidEvent(EventType.StateChange, AdState.Default, true, PlacementType.inline, 0, "", "", null);
            }

            if (this.OnAdRequestLoaded != null)
            {
                this.OnAdRequestLoaded(this, new EventArgs());
            }
        }

        void IMAdInterstitial_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        void IMAdInterstitial_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region Public Methods

        /// <summary>
        /// A null argument keeps the request settings from the previous load.
        /// </summary>
        public void LoadNewAd(IMAdRequest IMAdRequest)
        {   
            if (IMAdRequest != null)
            { 
                this.imAdRequest = IMAdRequest.Clone();
            }
            LoadNewAd();
        }
        /// <summary>
        /// Accepts INIT and READY, so a loaded but unshown ad can be replaced; LOADING or ACTIVE
        /// gives AD_DOWNLOAD_IN_PROGRESS with the state unchanged. An exception anywhere here is
        /// reported as INTERNAL_ERROR and resets the state to INIT.
        /// </summary>
        public void LoadNewAd()
        {
            try
            { 
                if (currentInterstitialAdState == States.INIT || currentInterstitialAdState == States.READY)
                {
                    currentInterstitialAdState = States.LOADING;
                    this.CurrentAdState = AdState.Loading;
                    
                    // A failed capability check reaches only this instance, as a failure that
                    // returns the state to INIT; no request is sent. The static event holds the
                    // handler just for the check, so it keeps no discarded instance alive.
                    Helper.OnGenericError += new AdRequestErrorHandler(Helper_OnGenericError);
                    bool isCapable = Helper.CapabilityCheck();
                    // Removing a new delegate instance works because delegates match by target and
                    // method, so the handler added above is the one removed.
                    Helper.OnGenericError -= new AdRequestErrorHandler(Helper_OnGenericError);
                    if (isCapable)
                    {
                        LoadAd();
                    }
                }
                else
                {
                    SDKUtility.LogDebug(string.Format("IMAdInterstitial.LoadNewAd:: Error: [{0}] , Description: [{1}]", ErrorCode.AD_DOWNLOAD_IN_PROGRESS, "MSGAdDownload:Ad download in progress. Your request cannot be processed at this time. Try again later."));
                    RaiseErrorEvent(ErrorCode.AD_DOWNLOAD_IN_PROGRESS, "MSGAdDownload:Ad download in progress. Your request cannot be processed at this time. Try again later.");
                }
            }
            catch (Exception)
            {
                SDKUtility.LogError(string.Format("IMAdInterstitial.LoadNewAd.Exception:: Error: [{0}] , Description: [{1}]", ErrorCode.INTERNAL_ERROR, "Network error occured."));
                DisplayError(ErrorCode.INTERNAL_ERROR, "Network error occured.");
            }
        }

        internal int CurrentOrientationAngle { get; set; }
        /// <summary>
        /// State of the PhoneAd.
        /// </summary>
        public States State
        {
            get
            {
                return currentInterstitialAdState;
            }
        }

        /// <summary>
        /// Reads and writes the same field that the constructor checks and that SendAdRequest sends
        /// as the site header.
        /// </summary>
        public string AppId
        {
            get
            {
                return this.siteIdValue;
            }
            set
            {
                this.siteIdValue = value;
            }
        }

        /// <summary>
        /// Works only in READY. It saves and hides the system tray, sizes a new popup and the grid
        /// to the host content, makes this control the popup's child, moves to ACTIVE and then
        /// raises OnShowAdScreen.
        /// </summary>
        public void ShowAd()
        {
            if (State == States.READY)
            {
                SDKUtility.LogDebug(String.Format("IMAdInterstitial CurrentState: {0}", currentInterstitialAdState.ToString()));
                InitialSystemTrayVisibility = Microsoft.Phone.Shell.SystemTray.IsVisible;
                Microsoft.Phone.Shell.SystemTray.IsVisible = false;

                this.imAdContainer.isInterstitialAdShowed = true;
                this.imAdContainer.SubscribePageBackKey();


                // A new popup for each show; CloseAd detached this control from the previous one.
                interstitialPopUp = new Popup();
                interstitialPopUp.Height = Application.Current.Host.Content.ActualHeight;
                interstitialPopUp.Width = Application.Current.Host.Content.ActualWidth;
                this.GridContainer.Height = Application.Current.Host.Content.ActualHeight;
                this.GridContainer.Width = Application.Current.Host.Content.ActualWidth;
                interstitialPopUp.Child = this;
                interstitialPopUp.IsOpen = true;
                this.imAdContainer.ShowHideCloseButton();
                currentInterstitialAdState = States.ACTIVE;
                imAdContainer.HandleDeviceOrientationForInterstitial();
                if (OnShowAdScreen != null)
                {
                    OnShowAdScreen(this, new EventArgs());
                }
            }
            else
            {
                // In any other state the error is raised directly and the state is left unchanged.
                SDKUtility.LogError(String.Format("ShowAd. Description: [{0}]", "Interstitial ad must be in the Ready state to be displayed. Please check the state of the interstitial ad before calling this method."));
                if (OnAdRequestFailed != null)
                {
                    OnAdRequestFailed(this, new IMAdInterstitialErrorEventArgs { ErrorCode = ErrorCode.INTERNAL_ERROR, ErrorDescription = "Interstitial ad must be in the Ready state to be displayed. Please check the state of the interstitial ad before calling this method." });
                }
            }
        }

        internal bool IsMraidAd
        {
            get;
            set;
        }

        internal AdState CurrentAdState
        {
            get;
            set;
        }

        private VideoProperties videoProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Aborts the latest network request and cancels the pending render timeout.
        /// </summary>
        public void StopLoading()
        {
            if (networkManager != null)
            {
                networkManager.AbortRequest();
            }
            StopAdRenderTimer();

        }

        #endregion

        #region Properties

        /// <summary>
        /// Read and written under a lock so the timer's Tick and the render callback see one
        /// consistent value. The ref flag makes Monitor.Exit run only when Enter actually took the
        /// lock.
        /// </summary>
        private bool IsAdRenderTimedOut
        {
            get 
            { 
                bool is_lock_taken = false;
                bool retVal;
                try
                {
                    Monitor.Enter(renderSyncLock, ref is_lock_taken);
                    retVal = _isAdRenderTimedOut;
                }
                finally
                {
                    if (is_lock_taken)
                    {
                        Monitor.Exit(renderSyncLock);
                    }
                }

                return retVal;
            }
            set 
            {  
                bool is_lock_taken = false;
                try
                {
                    Monitor.Enter(renderSyncLock, ref is_lock_taken);
                    _isAdRenderTimedOut = value;
                }
                finally
                {
                    if (is_lock_taken)
                    {
                        Monitor.Exit(renderSyncLock);
                    }
                }
            }
        }

        /// <summary>
        /// Static, so every instance shares this one lock for its timeout flag.
        /// </summary>
        private static Object renderSyncLock = new Object();

        /// <summary>
        /// Static, so the user agent fetched by any instance is reused by all later requests in the
        /// process.
        /// </summary>
        private static String UserAgent { get; set; }
        private String PostData { get; set; }

        /// <summary>
        /// Saved by ShowAd before it hides the tray and restored by CloseAd.
        /// </summary>
        private bool InitialSystemTrayVisibility { get; set; }

        #endregion
        #region Private Utility Methods

        /// <summary>
        /// Restarts the full 50-second wait (TimeSpan 0 h, 0 min, 50 s) on every call by stopping
        /// before starting; the timer is built on first use.
        /// </summary>
        private void StartAdRenderTimer()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                if (this.adRenderTimer == null)
                {
                    this.adRenderTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 50) };
                    this.adRenderTimer.Tick += new EventHandler(AdRenderTimer_Tick);

                }
                this.adRenderTimer.Stop();

                this.adRenderTimer.Start();
            });
        }

        /// <summary>
        /// The outer check skips dispatching when no timer exists. The inner check is needed
        /// because another queued stop may already have cleared the field.
        /// </summary>
        private void StopAdRenderTimer()
        {
            if (this.adRenderTimer != null)
            {
                this.Dispatcher.BeginInvoke(() =>
                    {
                        if( this.adRenderTimer != null )
                        {
                            this.adRenderTimer.Stop();
                            this.adRenderTimer = null;
                        }
                    });
            }
        }

        /// <summary>
        /// The flag is set before the error is reported, so a render that completes afterwards is
        /// ignored by IMAdContainer_AdRendered; the error then resets the state to INIT.
        /// </summary>
        private void AdRenderTimer_Tick(object sender, object e)
        {
            this.IsAdRenderTimedOut = true;

            StopAdRenderTimer();

            DisplayError(ErrorCode.NETWORK_ERROR, "Ad rendering timed out.");
        }
        #endregion

        #region Destructor
        /// <summary>
        /// The finalizer detaches the device helper attached in the constructor. The generic-error
        /// handler is subscribed only during LoadNewAd's capability check, so none is left here.
        /// </summary>
        ~IMAdInterstitial()
        {
            DeviceHelper.Detach();
        }
        #endregion

    }
}
