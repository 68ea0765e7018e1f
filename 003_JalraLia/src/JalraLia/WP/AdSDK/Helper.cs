/*
 * Builds the form-encoded body of an ad request and turns the server's XML reply into AdResponse
 * entries with display-ready HTML. AddUIParameters and AddNonUIParameters both append "key=value&"
 * pairs through addDataUI into a caller-owned StringBuilder, and each trims the final '&' itself.
 * Device and app identifiers are XOR-masked by Build_UID_map with a fresh random key,
 * RSA-encrypted by Encrypt, and sent together with that key. ParseAdResponse wraps each ad's
 * markup with PrepareAd, leaving a "$rm$" placeholder that InjectMRAIDJs later fills with the
 * scripts LoadJS caches in static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization.Json;
using Windows.Graphics.Display;
using System.Xml;
using System.Windows.Resources;
using System.Net;
using System.Text.RegularExpressions;
using RSA;
using RSA.PaddingProviders;
using Microsoft.Phone.Shell;

namespace JalraLia.WP.AdSDK
{
    internal partial class Helper
    {
        /// <summary>
        /// Script text cached by LoadJS. These fields stay null until the first load, and
        /// InjectMRAIDJs triggers that load only while MRAID_JS is null or empty.
        /// </summary>
        public static string MRAID_BRIDGE_JS = null;
        public static string MRAID_JS = null;
        /// <summary>
        /// Read by PrepareAd for interstitial viewports: DeviceWidth is used in portrait and
        /// DeviceHeight in landscape. Both stay 0 unless they are assigned.
        /// </summary>
        public static int DeviceHeight = 0;
        public static int DeviceWidth = 0;
        /// <summary>
        /// Serializes the synchronous setup of the hidden WebBrowser in GetUserAgent. The
        /// LoadCompleted callback runs later, outside this lock.
        /// </summary>
        private static volatile object syncRoot = new Object();
        public static string did = string.Empty;

        public static event AdRequestErrorHandler OnGenericError;
        public static event Action<string> OnUserAgentReceived;
        public static event Action<bool> OnFullScreenDisplaying;
        public static event Action<bool> OnFullScreenClosing;

        /// <summary>
        /// Subscribes the handler only while no handler is attached. The first caller's handler is
        /// kept and later calls do nothing, so repeated calls cannot stack duplicate subscriptions.
        /// </summary>
        public static void AssociateGenericError(AdRequestErrorHandler Helper_OnGenericError)
        {
            if (Helper.OnGenericError == null)
            {
                Helper.OnGenericError += Helper_OnGenericError;
            }
        }

        /// <summary>
        /// Returns the current orientation's offset from the device's native orientation, in steps
        /// of 90 degrees. On a landscape-native device, Portrait gives 90 and PortraitFlipped gives
        /// 270. On a portrait-native device, Landscape gives 270 and LandscapeFlipped gives 90. An
        /// unlisted orientation gets the same value as Landscape in each branch: 0 and 270
        /// respectively.
        /// </summary>
        internal static int CalculateRotationAngle()
        {
            int rotationAngle = 0;
            if (DisplayProperties.NativeOrientation == DisplayOrientations.Landscape)
            {
                DisplayOrientations displayOrientation = DisplayProperties.CurrentOrientation;
                switch (displayOrientation)
                {
                    case DisplayOrientations.Landscape:
                        rotationAngle = 0;
                        break;
                    case DisplayOrientations.Portrait:
                        rotationAngle = 90;
                        break;
                    case DisplayOrientations.LandscapeFlipped:
                        rotationAngle = 180;
                        break;
                    case DisplayOrientations.PortraitFlipped:
                        rotationAngle = 270;
                        break;
                    default:
                        rotationAngle = 0;
                        break;
                }
            }
            else
            {
                switch (DisplayProperties.CurrentOrientation)
                {
                    case DisplayOrientations.Landscape:
                        rotationAngle = 270;
                        break;
                    case DisplayOrientations.Portrait:
                        rotationAngle = 0;
                        break;
                    case DisplayOrientations.LandscapeFlipped:
                        rotationAngle = 90;
                        break;
                    case DisplayOrientations.PortraitFlipped:
                        rotationAngle = 180;
                        break;
                    default:
                        rotationAngle = 270;
                        break;
                }
            }
            return rotationAngle;
        }

        /// <summary>
        /// True only when the app declares the location capability and the request also allows
        /// location inquiry. Either one missing yields false.
        /// </summary>
        private static bool GPSWorkRequired(IMAdRequest imAdRequest)
        {

            bool gpsFeasible = false;
            if (CapabilityInfo.IsLocationCapability && imAdRequest.LocationInquiryAllowed)
            {
                gpsFeasible = true;
            }
            else
            {
                gpsFeasible = false;
            }
            return gpsFeasible;
        }

        /// <summary>
        /// Appends device, app and location fields to postDataUI, then drops the trailing '&amp;'.
        /// Because aid and the other device fields are appended unconditionally, the last character
        /// is always an '&amp;' left by addDataUI when the trim runs.
        /// </summary>
        internal static void AddUIParameters(IMAdRequest imAdRequest, DeviceInfo deviceInfo, ref StringBuilder postDataUI)
        {
            string deviceId = deviceInfo.DeviceUniqueID;
            SDKUtility.LogMessage(string.Format("Publisher device Id is: < {0} >", deviceId));

            StringBuilder uidmapStr = new StringBuilder();
            int rom;
            // Fills uidmapStr with the masked identifier map and returns, in rom, the random key
            // used for the masking. That same key is sent as u-id-key next to the encrypted map.
            Build_UID_map(ref uidmapStr, deviceId, deviceInfo.ApplicationInstanceId, imAdRequest, out rom);
            
            // The map is empty when there are no ID types, no device id and no AID; then none of
            // the three u-id fields is sent. Encrypt returns an empty string if encryption throws,
            // and that value is still sent as u-id-map.
            if (!((uidmapStr).ToString().Equals(string.Empty)))
            {
                string uidmap = string.Empty;
                uidmap = Encrypt((uidmapStr).ToString());
                addDataUI("u-id-map", (uidmap).ToString(), ref postDataUI);
                addDataUI("u-id-key", rom.ToString(), ref postDataUI);
                addDataUI("u-key-ver", "1", ref postDataUI);
            }

            addDataUI("aid", deviceInfo.ApplicationInstanceId, ref postDataUI);
            addDataUI("d-device-screen-size", deviceInfo.DeviceScreenSize, ref postDataUI);
            addDataUI("d-localization", deviceInfo.CurrentCulture, ref postDataUI);
            addDataUI("d-orientation", deviceInfo.DeviceScreenOrientation, ref postDataUI);
            addDataUI("d-devicename",  deviceInfo.DeviceName, ref postDataUI);
            addDataUI("u-appver", deviceInfo.ApplicationVersion, ref postDataUI);
            addDataUI("u-appdnm", deviceInfo.ApplicationName, ref postDataUI);
            addDataUI("u-appbid", deviceInfo.ApplicationId, ref postDataUI);
            // Fetch geo location if the publisher has explicitly allowed it (and if the capability is present).
            UserLatLong userLocation = DeviceHelper.GetGeoLocation();
           
            // An explicit LatLong on the request takes precedence over the device position. The
            // device position is sent only when GPSWorkRequired holds, a location object was
            // returned, and neither coordinate is NaN.
            if (imAdRequest.LatLong != null)
            {
                addDataUI("u-latlong", imAdRequest.LatLong.ToString(), ref postDataUI);
            }
            else if (GPSWorkRequired(imAdRequest) && userLocation != null
                && !double.IsNaN(userLocation.Lat) && !double.IsNaN(userLocation.Long))
            {
                // Even if we fail to get it, that is ok. We can proceed without location.
                addDataUI("u-latlong", string.Format("{0},{1}", userLocation.Lat.ToString(), userLocation.Long.ToString()), ref postDataUI);
            }
            // Network type is optional and is omitted when null or empty.
            string networkType = (deviceInfo.DeviceNetworkInfo);
            if (!(string.IsNullOrEmpty(networkType)))
                addDataUI("d-nettype", networkType, ref postDataUI);
            // Removes the last character, the '&' written by the final addDataUI call, e.g.
            // "aid=a&d-nettype=x&" becomes "aid=a&d-nettype=x".
            postDataUI = postDataUI.Remove(postDataUI.Length - 1, 1);

        }

        /// <summary>
        /// Appends the site id, fixed version and format fields, ad slot and refresh flag, then the
        /// caller's extra parameters. Targeting fields follow only when set: age and income above
        /// 0, non-empty strings, non-null values and non-zero enums. Parameter names from both
        /// dictionaries go in as given, and only their values are escaped.
        /// </summary>
        internal static void AddNonUIParameters(string AppId, int AdSize, string RefTag, string UserAgent,int RefreshInterval,
        IMAdRequest imAdRequest, ref StringBuilder postDataNonUI, Dictionary<string, string> AdditionalParameters = null)
        {
            addDataUI("mk-siteid", AppId, ref postDataNonUI);
            addDataUI("mk-version", "pr-SWPH-CTATD-20130726", ref postDataNonUI);
            addDataUI("mk-rel-version", "pr-SWPH-CTATD-20130726", ref postDataNonUI);
            addDataUI("format", "xhtml", ref postDataNonUI);
            addDataUI("mk-ads", "1", ref postDataNonUI);
            addDataUI("h-user-agent",UserAgent, ref postDataNonUI);
            addDataUI("mk-ad-slot", AdSize.ToString(), ref postDataNonUI);
            // A RefreshInterval of -1 sends "0". Any other value, including 0, sends "1".
            addDataUI("u-rt", (RefreshInterval==-1)?"0":"1", ref postDataNonUI);
            if (AdditionalParameters != null)
            {
                foreach (KeyValuePair<string, string> kvp in AdditionalParameters)
                {
                    addDataUI(kvp.Key, kvp.Value, ref postDataNonUI);
                }
            }
          
            if (imAdRequest.Age > 0)
            {
                addDataUI("u-age", (imAdRequest.Age).ToString(), ref postDataNonUI);
            }
            if (!string.IsNullOrEmpty(imAdRequest.AreaCode))
            {
                addDataUI("u-areaCode", imAdRequest.AreaCode, ref postDataNonUI);
            }
           
            if (imAdRequest.DateOfBirth != null)
            {
                // The date is sent as year, month and day separated by colons, not dashes.
                addDataUI("u-dateOfBirth", (imAdRequest.DateOfBirth.Value).ToString("yyyy:MM:dd"), ref postDataNonUI);
            }

            if (imAdRequest.Education !=0)
            {
                // Sends the value's string form behind a fixed prefix. The Ethnicity field below
                // uses the same pattern.
                addDataUI("u-education", string.Format("Edu_{0}", imAdRequest.Education), ref postDataNonUI);
            }

            if (imAdRequest.Ethnicity !=0)
            {
                addDataUI("u-ethnicity", string.Format("Eth_{0}", imAdRequest.Ethnicity), ref postDataNonUI);
            }
            
            // A non-zero Gender that is Male sends G_M. Every other non-zero value sends G_F.
            if (imAdRequest.Gender !=0)
            {
                if (imAdRequest.Gender == GenderType.Male)
                {
                    addDataUI("u-gender", "G_M", ref postDataNonUI);
                }
                else
                    addDataUI("u-gender", "G_F", ref postDataNonUI);
            }
            
            if (imAdRequest.Income > 0)
            {
                addDataUI("u-income", (imAdRequest.Income).ToString(), ref postDataNonUI);
            }
           
            if (imAdRequest.Interests.Count > 0)
            {
                // Joins interests with commas before escaping, so each comma reaches the body as
                // %2C. The Select is an identity projection.
                string interestList = string.Join(",", imAdRequest.Interests.Select(interest => interest).ToArray());
                addDataUI("u-interests", interestList, ref postDataNonUI);
            }
            
            if (imAdRequest.Location !=null)
            {
                addDataUI("u-location", imAdRequest.Location.ToString(), ref postDataNonUI);
            }
           
            if (!string.IsNullOrEmpty(imAdRequest.PostalCode))
            {
                addDataUI("u-postalCode", imAdRequest.PostalCode, ref postDataNonUI);
            }
            
            if (imAdRequest.Keywords!=null && imAdRequest.Keywords.Count>0)
            {
                string keywords = string.Join(",", imAdRequest.Keywords.Select(keyword => keyword).ToArray());
                addDataUI("p-keywords", keywords, ref postDataNonUI);
            }
            if (!string.IsNullOrEmpty(RefTag))
            {
                addDataUI("ref-tag", RefTag, ref postDataNonUI);
            }

            if (!string.IsNullOrEmpty(imAdRequest.SearchString))
            {
                addDataUI("p-type", imAdRequest.SearchString, ref postDataNonUI);
            }
            // Publisher-supplied parameters go last. A key that repeats an earlier name is
            // appended again rather than replacing it.
            if(imAdRequest.ParamsDictionary!=null && imAdRequest.ParamsDictionary.Count>0)
            {
                foreach (KeyValuePair<string, string> kvp in imAdRequest.ParamsDictionary)
                {
                    addDataUI(kvp.Key, kvp.Value, ref postDataNonUI);
                }
            }
            // mk-siteid and the fixed fields are always appended, so the last character removed
            // here is always an '&'.
            postDataNonUI = postDataNonUI.Remove(postDataNonUI.Length - 1, 1);
        }

        /// <summary>
        /// Writes "parameter=value&amp;" with only the value percent-encoded by
        /// Uri.EscapeDataString, which throws ArgumentNullException for a null value. The name is
        /// written raw, so callers must pass names that are already valid in a form body.
        /// </summary>
        private static void addDataUI(string parameter, string value, ref StringBuilder postDataUI)
        {
            postDataUI.Append(parameter);
            postDataUI.Append("=");
            postDataUI.Append(Uri.EscapeDataString(value));
            postDataUI.Append("&");
        }

     

        /// <summary>
        /// Wraps the ad markup from CDATA in a full HTML page. Rich-media ("rm") ads get a
        /// -ms-viewport rule and a "$rm$" placeholder in the head for InjectMRAIDJs; every other ad
        /// type gets a fixed-width meta viewport with scrolling and touch actions disabled.
        /// </summary>
        private static string PrepareAd(string adType, string width, string height, RMAdType rmAdType, string cdata)
        {
            string adData = string.Empty;
            string portraitScrollingWidth = string.Empty;
            // Convert.ToInt16 turns a null width into 0, so a missing width also takes this
            // branch. A non-numeric width throws, and ParseAdResponse reports that as a parsing
            // error. For example, width "300" becomes "320", while "480" stays "480".
            if (Convert.ToInt16(width) < 320)
            {
                portraitScrollingWidth = "320";
            }
            else
            {
                portraitScrollingWidth = width;
            }
            // The comparison ignores case here, but ParseAdResponse only passes the exact
            // lowercase type strings, so only "rm" reaches this branch.
            if (adType.ToLower().Equals("rm"))
            {
                if (rmAdType == RMAdType.INTERSTITIAL_AD)
                {
                    // Interstitials size the viewport to the whole screen, DeviceWidth in portrait
                    // and DeviceHeight in landscape, with zoom pinned at 1 so the page cannot be
                    // scaled.
                    adData = @"<!DOCTYPE html><html><head><meta content="" text/html, charset=utf-8 ""/> <style>@media all and (orientation:portrait) {@-ms-viewport {width:" + Helper.DeviceWidth.ToString() + "px;user-zoom: fixed; max-zoom: 1;min-zoom: 1;}} @media all and (orientation:landscape) {@-ms-viewport { width:" + Helper.DeviceHeight.ToString() + "px; user-zoom: fixed; max-zoom: 1; min-zoom: 1;}}</style>$rm$</head><body style=\"margin:0px;\">" + cdata + "</body></html>";
                }
                else
                {
                    // Inline rich-media ads use the ad's own width in portrait. In landscape they
                    // use the width raised to at least 320, with the ad's height in both
                    // orientations.
                    adData = @"<!DOCTYPE html><html><head><style>@media all and (orientation:portrait) {@-ms-viewport{width:" + width + "px; height:" + height + "px;}}@media all and (orientation:landscape) {@-ms-viewport{width:" + portraitScrollingWidth + "px; height:" + height + "px;}}</style> $rm$</head><body style=\"margin:0px;\">" + cdata + "</body></html>";
                }

            }
            else
            {
                // The braces around the CSS body rule are doubled so that string.Format emits
                // literal braces instead of treating them as placeholders. This page has no "$rm$"
                // placeholder.
                adData = string.Format("<!DOCTYPE html><html><head><style type='text/css'>body {{-ms-touch-action:none; }}</style><meta name=\"viewport\" content=\"width={0}, user-scalable=no, minimum-scale=1, maximum-scale=1\"/></head><body style=\"margin:0px;overflow:hidden;\">{1}</body></html>", width, cdata);
            }
            return adData;
        }

        /// <summary>
        /// Appends results to the caller's list and returns that same list. Only Ad elements whose
        /// type is exactly banner, text, search or rm are kept. When none match, a single NO_FILL
        /// entry is added. Any failure, including an Ad with no CDATA child (First throws), ends in
        /// one ERROR_IN_PARSING entry.
        /// </summary>
        internal static List<AdResponse> ParseAdResponse(string adResponse, ref List<AdResponse> adResponseData, RMAdType rmAdType)
        {
            try
            {
                XDocument xdoc = XDocument.Load(new StringReader(adResponse));
                // The query is lazy: Count() and the foreach each run it again, so PrepareAd runs
                // once per pass. Exceptions from the attributes, CDATA or PrepareAd surface inside
                // this try, at Count() or during the loop.
                var AdData = from ad in xdoc.Descendants("Ad")
                             let adType = (string)ad.Attribute("type")
                             where
                              adType != null &&
                               (adType.Equals("banner")
                               || adType.Equals("text")
                               || adType.Equals("search")
                               || adType.Equals("rm"))
                             let width = (string)ad.Attribute("width")
                             let height = (string)ad.Attribute("height")
                             let cdata = (from cdataNodes in ad.Nodes().OfType<XCData>() select cdataNodes.Value).First()
                             select new AdResponse
                             {
                                 AdType = adType,
                                 ActionType = (string)ad.Attribute("actionType"),
                                 ActionName = (string)ad.Attribute("actionName"),
                                 AdWidth = width,
                                 AdHeight = height,
                                 AdURL = (string)ad.Element("AdURL"),
                                 Data = PrepareAd(adType, width, height, rmAdType, cdata),
                                 AdResponseStatus = AdResponseStatus.SUCCESS
                             };
                // if no ads found, we will pass an empty object
                if (AdData.Count() == 0)
                {
                    AdResponse adResponseEmpty = new AdResponse();
                    adResponseEmpty.AdResponseStatus = AdResponseStatus.NO_FILL;
                    adResponseEmpty.ErrorDescription = "No Fill Response";
                    adResponseData.Add(adResponseEmpty);
                }
                else
                {
                    // add ads to the response list
                    foreach (var ad in AdData)
                        adResponseData.Add(ad);
                }
            }
            catch (XmlException xex)
            {
                // Malformed XML lands here. The entry's description carries the INTERNAL_ERROR
                // code name followed by the parser's message.
                SDKUtility.LogError(string.Format("Error: {0}, ErrorDesc: {1}", ErrorCode.INTERNAL_ERROR, string.Format("{0}: {1}", "Network error occured.", xex.Message)));
                AdResponse adResponseEmpty = new AdResponse();
                adResponseEmpty.AdResponseStatus = AdResponseStatus.ERROR_IN_PARSING;
                adResponseEmpty.ErrorDescription = ErrorCode.INTERNAL_ERROR.ToString() + string.Format(": JalraLia Ad Server has failed to return an ad due to: {0}", xex.Message);
                adResponseData.Add(adResponseEmpty);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("Error: {0}, ErrorDesc: {1}", ErrorCode.INTERNAL_ERROR, string.Format("{0}: {1}", "Network error occured.", ex.Message)));
                AdResponse adResponseEmpty = new AdResponse();
                adResponseEmpty.AdResponseStatus = AdResponseStatus.ERROR_IN_PARSING;
                adResponseEmpty.ErrorDescription = ErrorCode.INTERNAL_ERROR.ToString() + string.Format(": JalraLia Ad Server has failed to return an ad due to: {0}", ex.Message);
                adResponseData.Add(adResponseEmpty);
            }

            return adResponseData;
        }

        /// <summary>
        /// Delivers the browser user agent through OnUserAgentReceived, either right away from the
        /// value cached in application settings or later, once a hidden WebBrowser has loaded a
        /// page and run its printUA script. With no subscriber, the cached path delivers nothing.
        /// On the browser path the value is still stored, but the browser stays in the container.
        /// </summary>
        public static void GetUserAgent(System.Windows.Controls.Grid container)
        {
            

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains("JalraLia_UserAgent"))
            {
                object storedUserAgent = new object();
                if (OnUserAgentReceived != null)
                {
                    settings.TryGetValue("JalraLia_UserAgent", out storedUserAgent);
                    Helper.OnUserAgentReceived((string)storedUserAgent);
                }
            }
            else
            {
                lock (syncRoot)
                {
                        // The collapsed browser with scripting enabled is added to the caller's
                        // grid before navigation starts. The LoadCompleted handler then reads
                        // navigator.userAgent by evaluating printUA().
                        WebBrowser wb = new WebBrowser();
                        string UserAgent = string.Empty;
                        wb.Visibility = Visibility.Collapsed;
                        wb.IsScriptEnabled = true;
                        wb.Loaded += new RoutedEventHandler(wb_Loaded);                        
                        wb.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(
                            (object o, System.Windows.Navigation.NavigationEventArgs args) =>
                            {
                                UserAgent = (string)wb.InvokeScript("eval", new[] { "printUA()" });

                                // If the script returns nothing, the callback exits without
                                // caching, raising the event or removing the browser.
                                if (string.IsNullOrEmpty(UserAgent))
                                {
                                    SDKUtility.LogDebug("No userAgent received");
                                    return;
                                }

                                SDKUtility.LogDebug("Useragent received:" + UserAgent);
                                // Checked again because a concurrent call may have stored the
                                // value after this call's first check. IsolatedStorageSettings.Add
                                // throws if the key already exists.
                                if (!settings.Contains("JalraLia_UserAgent"))
                                {
                                    settings.Add("JalraLia_UserAgent", UserAgent);
                                }
                                if (OnUserAgentReceived != null)
                                {
                                    SDKUtility.LogDebug("Getting useragent.");
                                    // The browser is removed from the grid before the event is
                                    // raised, and only when a subscriber exists.
                                    container.Children.Remove(wb);
                                    wb = null;
                                    Helper.OnUserAgentReceived(UserAgent);
                                }
                            });

                        container.Children.Add(wb);
                        SDKUtility.LogDebug("Getting useragent from webview");
                        wb.NavigateToString(@"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.01 Transitional//EN"">
                                    <html>
                                    <head>
                                    <script language=""JavaScript"" type=""text/JavaScript"">
                                    function printUA() 
                                    {
                                        return navigator.userAgent;
                                    }
                                    </script>
                                    </head>
                                    <body></body>
                                    </html>");
                   
                    
                }
            }
        }
        private static void wb_Loaded(object sender, RoutedEventArgs e)
        {
            

        }



        /// <summary>
        /// Checks the networking, device-identity and web-browser-component capabilities in that
        /// order. The first one missing raises OnGenericError with DEVICECAPABILITY_ERROR, a null
        /// sender and the capability's name, then returns false, so one call reports at most one
        /// missing capability.
        /// </summary>
        public static bool CapabilityCheck()
        {
            IMAdViewErrorEventArgs args = null;
            if (!CapabilityInfo.IsNetworkingCapability)
            {
                args = new IMAdViewErrorEventArgs();
                args.ErrorCode = ErrorCode.DEVICECAPABILITY_ERROR;
                args.ErrorDescription = string.Format("{0} capability is not currently present. Please add the {0} capability.", "ID_CAP_NETWORKING");
                Helper.OnGenericError(null, args);
                return false;
            }
            if (!CapabilityInfo.IsDeviceIdentityCapability)
            {
                args = new IMAdViewErrorEventArgs();
                args.ErrorCode = ErrorCode.DEVICECAPABILITY_ERROR;
                args.ErrorDescription = string.Format("{0} capability is not currently present. Please add the {0} capability.", "ID_CAP_IDENTITY_DEVICE");
                Helper.OnGenericError(null, args);
                return false;
            }
            if (!CapabilityInfo.IsWebBrowserComponentCapability)
            {
                args = new IMAdViewErrorEventArgs();
                args.ErrorCode = ErrorCode.DEVICECAPABILITY_ERROR;
                args.ErrorDescription = string.Format("{0} capability is not currently present. Please add the {0} capability.", "ID_CAP_WEBBROWSERCOMPONENT");
                Helper.OnGenericError(null, args);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Derives screen dimensions from the host content size and the current page orientation.
        /// In portrait the smaller side is the width; in any other orientation the larger side is
        /// the width. The system tray's space is subtracted to give the usable area. For example, a
        /// 480x800 host gives actualHeight 768 in portrait with the tray shown, and 800x480 with
        /// actualWidth 728 in landscape.
        /// </summary>
        internal static ScreenSize GetScreenSize()
        {
            ScreenSize size = new ScreenSize();
            PhoneApplicationPage phoneApp = GetCurrentPage();
            


            // Only the three portrait values select this branch. Every other orientation is
            // treated as landscape.
            if (phoneApp.Orientation == PageOrientation.PortraitUp
            || phoneApp.Orientation == PageOrientation.PortraitDown
            || phoneApp.Orientation == PageOrientation.Portrait)
            {
                if (Application.Current.Host.Content.ActualHeight > Application.Current.Host.Content.ActualWidth)
                {
                    size.width = Application.Current.Host.Content.ActualWidth;
                    size.height = Application.Current.Host.Content.ActualHeight;
                }
                else
                {
                    size.width = Application.Current.Host.Content.ActualHeight;
                    size.height = Application.Current.Host.Content.ActualWidth;
                }
                if (SystemTray.IsVisible)
                {
                    // With the tray shown in portrait, it takes 32 off the top, so only the height
                    // shrinks.
                    size.actualHeight = size.height - 32;
                    size.actualWidth = size.width;
                }
                else
                {
                    size.actualHeight = size.height;
                    size.actualWidth = size.width;
                }
            }
            else
            {
                if (Application.Current.Host.Content.ActualHeight > Application.Current.Host.Content.ActualWidth)
                {
                    size.width = Application.Current.Host.Content.ActualHeight;
                    size.height = Application.Current.Host.Content.ActualWidth;
                }
                else
                {
                    size.width = Application.Current.Host.Content.ActualWidth;
                    size.height = Application.Current.Host.Content.ActualHeight;
                }
                if (SystemTray.IsVisible)
                {
                    size.actualHeight = size.height;
                    // In landscape the tray sits along a long side, so 72 comes off the width
                    // instead.
                    size.actualWidth = size.width - 72;
                }
                else
                {
                    size.actualHeight = size.height;
                    size.actualWidth = size.width;
                }
            }
            size.currentOrientation = phoneApp.Orientation;
            return size;
        }

        /// <summary>
        /// Serializes with DataContractJsonSerializer using the object's runtime type, not a
        /// declared type. A null object yields the text "null" rather than an empty string.
        /// </summary>
        public static string JSONSerialize(object obj)
        {
            if (obj == null)
                return "null";
            string retVal = string.Empty;
            using (MemoryStream stream1 = new MemoryStream())
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
                ser.WriteObject(stream1, obj);
                // The stream is rewound so the reader starts at the first byte written, not at the
                // end.
                stream1.Position = 0;
                using (StreamReader sr = new StreamReader(stream1))
                {
                    retVal = sr.ReadToEnd();
                }
                stream1.Dispose();
            }
            return retVal;
        }
        /// <summary>
        /// Encodes the JSON as UTF-8 bytes and reads a T from them. A null string makes
        /// Encoding.GetBytes throw ArgumentNullException.
        /// </summary>
        public static T JSONDeserialize<T>(string json)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var ser = new DataContractJsonSerializer(typeof(T));
                return (T)ser.ReadObject(stream);
            }
        }

        /// <summary>
        /// Builds a map of the form {LID:"…",SID:"…",O1:"…",IX:"…"} with unquoted names, appending
        /// each entry only when its source is present. Each value is XOR-masked with a new random
        /// key, which is returned in randomKey so the caller can send it. Entries appear in this
        /// order: the request's ID types, then the device id, then the AID.
        /// </summary>
        internal static void Build_UID_map(ref StringBuilder uidmapbuild, string deviceId, string AID, IMAdRequest imAdrequest, out int randomKey)
        {
            byte[] randomBytes = new byte[4];
            new RNGCryptoServiceProvider().GetBytes(randomBytes);
            // Clearing the sign bit keeps the key between 0 and int.MaxValue, so its decimal text
            // in XORKey has no minus sign. For example, random bits read as -5 become 2147483643.
            int romvalue = BitConverter.ToInt32(randomBytes, 0) & int.MaxValue;
            randomKey = romvalue;
            bool opentag = false;
            {

                if (imAdrequest.dictImIDTypes != null)
                {
                    if (!opentag)
                    {
                        uidmapbuild.Append("{");
                        opentag = true;
                    }
                    foreach (KeyValuePair<IMAdRequest.IMIDType, string> kvp in imAdrequest.dictImIDTypes)
                    {

                        // ID_LOGIN is written as LID and ID_SESSION as SID.
                        if (kvp.Key.Equals(IMAdRequest.IMIDType.ID_LOGIN))
                        {
                            uidmapbuild.Append("LID");
                        }
                        else if (kvp.Key.Equals(IMAdRequest.IMIDType.ID_SESSION))
                        {
                            uidmapbuild.Append("SID");
                        }
                        uidmapbuild.Append(":\"");
                        uidmapbuild.Append(XORKey(kvp.Value, romvalue));
                        uidmapbuild.Append("\",");
                    }
                   
                   
                }
                if (!string.IsNullOrEmpty(deviceId))
                {
                    if (!opentag)
                    {
                        uidmapbuild.Append("{");
                        opentag = true;
                    }
                    uidmapbuild.Append("O1");
                    uidmapbuild.Append(":\"");
                    uidmapbuild.Append(XORKey(deviceId, romvalue));
                    uidmapbuild.Append("\",");
                }

                if (!string.IsNullOrEmpty(AID))
                {
                    if (!opentag)
                    {
                        uidmapbuild.Append("{");
                        opentag = true;
                    }
                    uidmapbuild.Append("IX");
                    uidmapbuild.Append(":\"");
                    uidmapbuild.Append(XORKey(AID, romvalue));
                    uidmapbuild.Append("\",");
                }
                // Every entry ends in '",' so when anything was written the last character is a
                // comma. Replacing it with '}' closes the map, e.g. {O1:"x", becomes {O1:"x"}.
                if (uidmapbuild.Length > 0)
                {
                    uidmapbuild.Replace(",", "}", uidmapbuild.Length - 1, 1);
                }
            }
        }
        /// <summary>
        /// XORs each UTF-8 byte of the value with the ASCII digits of the key's decimal text,
        /// cycling through the digits, then Base64-encodes the result. Example: key 12 gives bytes
        /// 0x31 and 0x32, and value "AB" (0x41, 0x42) gives 0x70, 0x70, which encodes to "cHA=".
        /// </summary>
        private static string XORKey(String value, int RandomNumberValue)
        {
            byte[] valuebytes = Encoding.UTF8.GetBytes(value);
            byte[] XORbytes = Encoding.UTF8.GetBytes((RandomNumberValue).ToString());
            byte[] ResultBytes = new byte[valuebytes.Length];
            int i;
            for (i = 0; i < valuebytes.Length; i++)
            {
                ResultBytes[i] = (byte)(valuebytes[i] ^ XORbytes[i % XORbytes.Length]);
            }

            string ecodedString = Convert.ToBase64String(ResultBytes);

            return ecodedString;
        }

        /// <summary>
        /// Fills the "$rm$" placeholder in the prepared HTML. When the ad text mentions mraid.js in
        /// any case, the placeholder gets one inline script with the bridge code first and the main
        /// script second. When it does not, the placeholder is simply removed. IsMraidAd is set to
        /// true only in the first case and is never reset to false here.
        /// </summary>
        public static string InjectMRAIDJs(AdResponse AdData, ref bool IsMraidAd)
        {
            string InjectedData = string.Empty;
            if (string.IsNullOrEmpty(MRAID_JS))
            {
                LoadJS();
            }
            if (AdData.Data.ToLower().Contains("mraid.js"))
            {
                string s = "<script type='text/javascript' language='javascript'>" + MRAID_BRIDGE_JS + "\r\n" + MRAID_JS + @"</script>";
                InjectedData = AdData.Data.Replace("$rm$", s);
                // In this pattern '.' matches any character, so any seven-character run matching
                // mraid, one character and js is deleted, in any letter case.
                InjectedData = Regex.Replace(InjectedData, @"mraid.js", "", RegexOptions.IgnoreCase);
                IsMraidAd = true;
            }
            else
            {
                InjectedData = AdData.Data.Replace("$rm$", "");
            }
            return InjectedData;
        }

        /// <summary>
        /// Reads the two bundled script files from the assembly's resources into the static caches,
        /// main script first, then the bridge. Both must be present as resources for the load to
        /// complete.
        /// </summary>
        public static void LoadJS()
        {
            StreamResourceInfo resourceInfo = Application.GetResourceStream(new Uri(string.Format("/ElroFen;component/{0}", "jalralia_mraid_min.js"), UriKind.Relative));
            StreamReader readerJS = new StreamReader(resourceInfo.Stream);
            string str_MraidJS = readerJS.ReadToEnd();
            readerJS.Close();
            readerJS.Dispose();
            MRAID_JS = str_MraidJS;

            resourceInfo = Application.GetResourceStream(new Uri(string.Format("/ElroFen;component/{0}", "jalralia_mraid_bridge_min.js"), UriKind.Relative));
            readerJS = new StreamReader(resourceInfo.Stream);
            str_MraidJS = readerJS.ReadToEnd();
            readerJS.Close();
            readerJS.Dispose();
            MRAID_BRIDGE_JS = str_MraidJS;
        }

        /// <summary>
        /// Starts a background request to the URL and ignores the response, since no completion
        /// handler is attached. Only exceptions thrown synchronously, such as an invalid URL in the
        /// Uri constructor, are caught and logged.
        /// </summary>
        public static void SendAsyncPing(string asyncPingURL)
        {
            try
            {
                WebClient pingRequest = new WebClient();
                pingRequest.OpenReadAsync(new Uri(asyncPingURL), null);
            }
            catch (Exception exception)
            {
                SDKUtility.LogError(string.Format("Unable send Async Ping:Erro Code: {0}, ErrorDesc: {1}", ErrorCode.NETWORK_ERROR, exception.Message));
            }
        }
        /// <summary>
        /// Encrypts the UTF-8 bytes of the input with a fixed 512-bit RSA public key and no
        /// padding. The input is cut into 64-byte blocks, since 512 bits make 64 bytes. Each
        /// block's ciphertext is concatenated, and the whole is Base64-encoded. Any exception is
        /// logged and the method returns an empty string.
        /// </summary>
        internal static string Encrypt(string input)
        {
            string output = string.Empty;
            int blockSize = 64;
            int cryptLenght = 0;
            byte[] cryptogram = new byte[0];
            try
            {
                byte[] uidmapBytes = Encoding.UTF8.GetBytes(input);

                RSACrypto rsaCrypt = new RSACrypto(512);
                rsaCrypt.PaddingProvider = new NoPadding();

                rsaCrypt.FromXmlString(
             @"<RSAKeyValue><Modulus>wQ95aM/ix2rG8GUMh3gG1FFN5Y/COVktI4W85WCahLKg+9rymwVQXq0f3+89cgmsvzS10KgG3xgUfqnAM31rWw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");

                byte[] block = new byte[blockSize];

                byte[] encryptedBlock = null;

                // The bytes are copied one at a time. Each time the index reaches a multiple of
                // 64, the full block is encrypted before the next byte starts a fresh one. For 150
                // input bytes, blocks of 64 are flushed at indexes 64 and 128, and a 22-byte block
                // remains.
                for (cryptLenght = 0; cryptLenght < uidmapBytes.Length; cryptLenght++)
                {
                    if (cryptLenght > 0 && cryptLenght % blockSize == 0)
                    {
                        encryptedBlock = rsaCrypt.Encrypt(block);
                        byte[] encrypted = new byte[0];
                        Array.Resize<byte>(ref encrypted, encryptedBlock.Length);
                        Array.Copy(encryptedBlock, encrypted, encryptedBlock.Length);
                        int copySourcePosition = cryptogram.Length;
                        Array.Resize<byte>(ref cryptogram, cryptogram.Length + encrypted.Length);
                        Array.Copy(encrypted, 0, cryptogram, copySourcePosition, encrypted.Length);
                        int blockSizeArr = blockSize;
                        // The block that follows is shrunk to the number of bytes left, so the
                        // last block is not padded with zeros up to 64. In the 150-byte example,
                        // 128 + 64 exceeds 150, so the new block holds 22 bytes.
                        if (cryptLenght + blockSize > uidmapBytes.Length)
                        {
                            blockSizeArr = (uidmapBytes.Length) - cryptLenght;
                        }
                        block = new byte[blockSizeArr];
                    }

                    // Index modulo 64 is the byte's position within the current block. This works
                    // because every block starts at a multiple of 64.
                    block[cryptLenght % blockSize] = uidmapBytes[cryptLenght];
                }
                
                // The last block is never flushed inside the loop, so it is encrypted here and
                // appended after the earlier blocks.
                encryptedBlock = rsaCrypt.Encrypt(block);
                int copyPosition = cryptogram.Length;
                byte[] encryp = new byte[0];
                Array.Resize<byte>(ref encryp, encryptedBlock.Length);
                Array.Copy(encryptedBlock, encryp, encryptedBlock.Length);
                Array.Resize<byte>(ref cryptogram, cryptogram.Length + encryp.Length);
                Array.Copy(encryp, 0, cryptogram, copyPosition, encryp.Length);


                output = Convert.ToBase64String(cryptogram);

            }
            catch (Exception ex)
            {
                SDKUtility.LogError("Unable to encryt" + ex.Message);
                // Error occurred. 
            }

            return output;
        }

    }
}
