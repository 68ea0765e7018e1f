/*
 * Holds the ad code's fixed values as compile-time constants: request field names and their fixed
 * values, error message texts, a small HTML page, a JSON script snippet, CSS style templates with
 * placeholder tokens, and a few layout numbers. Being const, each value is built into the code
 * that references it when that code is compiled, so a change here needs that code rebuilt.
 * ExpandablePopup reads SystemTrayHeight and SystemTrayLandscapeWidth to keep an expanded ad clear
 * of the system tray.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Device.Location;
using System.Runtime.Serialization.Json;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;

namespace JalraLia.WP.AdSDK
{
        internal class AdStrings
        {
                /// <summary>
                /// An absolute HTTP address; as a const it cannot be changed at run time.
                /// </summary>
                public const string AdServerLiveURL = "http://i.w.adserver.example/showad.asm";
                
                public const string XMkhojSiteIDHeader = "x-mkhoj-siteid"; /// HTTP Header.
                
                /// HTTP POST PARAM values
                public const string RequestActivity = "requestactivity";
                /// <summary>
                /// Pairs with FormatValue further down, which gives "xhtml" as this field's value.
                /// </summary>
                public const string Format = "format";   
                public const string MkSiteID = "mk-siteid";//Variable 
                /// <summary>
                /// Pairs with MkVersionValue further down.
                /// </summary>
                public const string MkVersion = "mk-version";
                public const string MKRelVersion = "mk-rel-version";
                public const string MkAdSlot = "mk-ad-slot"; //Variable
                /// <summary>
                /// Pairs with MkAdsValue, the text "1".
                /// </summary>
                public const string MkAds = "mk-ads";
                public const string MkAPlacement = "mk-placement";
                public const string RequestContentLength = "content-length";    
               
                /// public Device Info
                public const string DeviceScreenSize = "d-device-screen-size";
                public const string DeviceScreenOrientation = "d-orientation";
               
                /// Application Package
                public const string AppPackageID = "u-appbid";
                public const string AppPackageVersion = "u-appver";
                public const string AppPackageName = "u-appdnm";
                
                public const string TapOrigin = "u-tap-o";
                public const string MKCarrier = "mk-carrier";
                /// <summary>
                /// Separators of the application/x-www-form-urlencoded format named by
                /// ContentTypeValue, where each pair is written key=value and pairs are joined with
                /// &amp;; for example format=xhtml&amp;mk-ads=1.
                /// </summary>
                public const string StringAmpersand = "&";
                public const string StringEquals = "=";
                public const string AppInstanceId = "aid";
                /// <summary>
                /// Differs in letters and case from AppInstanceIdKey further down, so the two name
                /// different stored entries.
                /// </summary>
                public const string AppInstanceIdLocalStorageKey = "JalraLia_Aid";
                
                public const string IX = "IX";

               
                /// <summary>
                /// Keys starting with u- carry user values and keys starting with d- carry device
                /// values, the same prefixes the device and application groups above use.
                /// </summary>
                public const string UID = "u-id";
                public const string UAge = "u-age";
                public const string UGender = "u-gender";
                public const string ULocation = "u-location";
                public const string UInterests = "u-interests";
                public const string UPostalCode = "u-postalCode";
                public const string UAreaCode = "u-areaCode";
                public const string UDateOfBirth = "u-dateOfBirth";
                public const string UIncome = "u-income";
                public const string ULatLong = "u-latlong";
                public const string UEducation = "u-education";
                public const string UEthnicity = "u-ethnicity";
                public const string DLocalization = "d-localization";
                public const string DDeviceManufactureName = "d-deviceManufactureName";
                public const string DDeviceName = "d-devicename";
                public const string DDeviceID = "d-deviceID";
                public const string DDeviceFirmwareVersion = "d-deviceFirmwareVersion";
                public const string DDeviceHardwareVersion = "d-deviceHardwareVersion";
                public const string DDeviceTotalMemory = "d-deviceTotalMemory";
                public const string DNetType = "d-nettype";
                public const string PType = "p-type"; // Used for Publisher level targeting.
                public const string PKeywords= "p-keywords"; // Used for Publisher level targeting.
                public const string HUserAgent = "h-user-agent";  /// HTTP Header
                public const string RefTag = "ref-tag"; //Reference Tag Param
                public const string AdType = "adtype";
                public const string InterstitialAd = "int";

                public const string RefreshType = "u-rt";
                public const string UIDVersion = "u-id-ver";
                /// <summary>
                /// Kept as text rather than a number because every value in the form body is text.
                /// </summary>
                public const string UIDVersionDefaultValue = "1";
                public const string UIDMap = "u-id-map";
                public const string ODN1 =  "O1";
                public const string SESSION_ID =  "SID";
                public const string LOGIN_ID =  "LID";
                
                public const string UID_KEY_VER = "u-key-ver";
                /// <summary>
                /// Value text for UID_KEY_VER, again a string, not an int.
                /// </summary>
                public const string UID_KEY_VER_VALUE = "2";
                public const string UID_KEY = "u-id-key";
                public const string GLOBAL_ID =  "GID";

               
                /// HTTP POST PARAM values ENDS
                public const string AppInstanceIdKey="Jalralia_AppId";
                public const string ErrorMessage_InvalidIMIdValue = "Invalid IMIDValue. Please provide a valid IMIDValue.";
                public const string ContentTypeValue = "application/x-www-form-urlencoded";
                public const string MethodValue = "POST";
                public const string FormatValue = "xhtml";
                public const string MkAdsValue = "1";
                /// <summary>
                /// Holds the same text as HUserAgentValue on the next line, so both send one
                /// identical tag.
                /// </summary>
                public const string MkVersionValue = "pr-SWPH-CTATD-20130726";
                public const string HUserAgentValue = "pr-SWPH-CTATD-20130726";
                public const string SDKVersion = "2.0.3";
                public const string RealIPTestValue = "x-real-ip";
                
                /// <summary>
                /// The 20 is only wording; nothing in this class enforces any interval.
                /// </summary>
                public const string ErrorMessage_InvalidRefreshInterval = "MSGRefresh:Ad cannot be refreshed now, as the minimum refresh interval is 20.";
                public const string ErrorMessage_AdServerFailure = "Network error occured.";
                /// <summary>
                /// Starts with " : " so it reads correctly when appended after other text.
                /// </summary>
                public const string ErrorMessage_RequestTimedOut = " : Request timed out";
                /// <summary>
                /// Both {0} slots take the same argument in string.Format, so a name N gives "N
                /// capability is not currently present. Please add the N capability."
                /// </summary>
                public const string ErrorMessage_CapabilityNotPresent = "{0} capability is not currently present. Please add the {0} capability.";
                public const string ErrorMessage_RefreshBeforeCreation = "The ad cannot be refreshed until it has been created first. Please call CreateAd() before calling RefreshAd().";
                public const string ErrorMessage_InvalidSiteId = "AppId is invalid. ";
                public const string ErrorMessaage_InvalidRefTag = "Multiple AdView objects are currently running and not all of these running AdViews have RefTag property set. Please set the RefTag property on each AdView that will be running at the same time."; 
                public const string ErrorMessage_SameRefTag = "RefTag should be different for each IMAdView control.";
                /// <summary>
                /// This and the next few messages start with a MSG tag and a colon, which sets them
                /// apart from the untagged messages.
                /// </summary>
                public const string ErrorMessage_InvalidAdSlot = "MSGAdSlot:Please provide a valid 'adSlot' attribute in the 'com.jalralia.androidsdk.IMAdView' tag of layout XML. For example, adSlot=yourAddSlot";
                public const string ErrorMessage_InvalidSiteID = "MSGAppId:Cannot load ad because appId is null. Please provide a valid appId.";
                public const string ErrorMessage_DownloadProgress = "MSGAdDownload:Ad download in progress. Your request cannot be processed at this time. Try again later.";
                public const string ErrorMessage_AdClickInProgress = "MSGAdClick:Ad click in progress. Your request cannot be processed at this time. Please try again later.";
                public const string ErrorMessage_NoFill = "No Inventory for the specified parameters.";
                public const string ErrorMessage_ShowBeforeLoad = "Interstitial ad must be in the Ready state to be displayed. Please check the state of the interstitial ad before calling this method.";
                public const string ErrorMessage_ErrorOpeningPopUp = "An error occured while Opening Ad.";
                public const string ErrorMessage_ErrorLoadingAd = "An error occured while loading Ad.";
                public const string ErrorMessage_InvalidAdSize = "Invalid AdSize. Please provide a valid AdSize.";
                public const string ErrorMessage_AdCannotBeLoaded = "Ad cannot be loaded as minimum interval between LoadAd request is 20.";
                public const string ErrorMessage_AdRenderTimeOut = "Ad rendering timed out.";
			    /// <summary>
			    /// A minimal HTML 4.01 page whose script defines printUA, which returns
			    /// navigator.userAgent; the body is empty, so a browser showing it renders nothing.
			    /// </summary>
			    public const string html = 
                    "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">\r\n" +
                    "                                    <html>\r\n" +
                    "                                    <head>\r\n" +
                    "                                    <script language=\"JavaScript\" type=\"text/JavaScript\">\r\n" +
                    "                                    function printUA() \r\n" +
                    "                                    {\r\n" +
                    "                                        return navigator.userAgent;\r\n" +
                    "                                    }\r\n" +
                    "                                    </script>\r\n" +
                    "                                    </head>\r\n" +
                    "                                    <body></body>\r\n" + 
                    "                                    </html>";

                /// <summary>
                /// Script that runs at once and assigns a new object to window.JSON: stringify
                /// joins array items in brackets, and stringifyArg writes numbers and booleans
                /// bare, skips object members whose value is null, writes functions as an empty
                /// string and quotes strings after escaping backslashes and double quotes.
                /// </summary>
                public const string JSONStringify = "(function(){var a=window.JSON={};a.stringify=function(c){var e=\"[\";var b=c.length;" +
                    "var d;if(typeof b==\"undefined\"){return a.stringifyArg(c)}for(d=0;d<c.length;d++){if(d>0){e=e+\",\"}e=e+a.stringifyArg(c[d])}e=e+\"]\";return e};a.stringifyArg=function(b){var f,e,h,d,g,c;e=typeof b;f=\"\";if((e==\"number\")||(e==\"boolean\")){f=f+b}else{if(b instanceof Array){f=f+\"[\"+b+\"]\"}else{if(b instanceof Object){h=true;f=f+\"{\";for(d in b){if(b[d]!==null){if(!h){f=f+\",\"}f=f+'\"'+d+'\":';g=typeof b[d];if((g==\"number\")||(g==\"boolean\")){f=f+b[d]}else{if((typeof b[d])==\"function\"){f=f+'\"\"'}else{if(b[d] instanceof Object){f=f+this.stringify(b[d])}else{f=f+'\"'+b[d]+'\"'}}}h=false}}f=f+\"}\"}else{c=b.replace(/\\\\/g,\"\\\\\\\\\");c=c.replace(/\"/g,'\\\\\"');f=f+'\"'+c+'\"'}}}return f}})();";

                /// <summary>
                /// The placeholder token includes its '#', so the replacement must bring its own:
                /// putting "#FF0000" in place of "#BGCOLOR1" gives "background: #FF0000
                /// !important;".
                /// </summary>
                public const string TEMPLATE_BG_COLOR_SOLID = "<style> #im_c { background: #BGCOLOR1 !important;} </style>";
                /// <summary>
                /// Needs both tokens replaced, #BGCOLOR1 for the top (0%) and #BGCOLOR2 for the
                /// bottom (100%); -ms-linear-gradient is the vendor-prefixed CSS form read by
                /// Internet Explorer's engine.
                /// </summary>
                public const string TEMPLATE_BG_COLOR_GRADIENT = "<style> #im_c {background: -ms-linear-gradient(top,#BGCOLOR1 0%,#BGCOLOR2 100%);} </style>";
                /// <summary>
                /// Closing body tag text to look for in ad HTML.
                /// </summary>
                public const string TEMPLATE_STRING_TO_SEARCH_IN_HTML = "</body>";
                public const string TEMPLATE_TEXT_COLOR = "<style> #im_text {color:#TEXTCOLOR !important;} </style>";
                public const string PLACEHOLDER_TEXT_COLOR = "#TEXTCOLOR";
                public const string PLACEHOLDER_BG_COLOR_SOLID = "#BGCOLOR1";
                public const string PLACEHOLDER_BG_COLOR_GRADIENT = "#BGCOLOR2";
                public const string PLACEHOLDER_BG_COLOR_CODE = "#60656F";

                public const string ErrorMessage_ClickResponse = "Unable to get click response";
                /// <summary>
                /// Subtracted from the screen height in portrait, so with an 800-high screen a
                /// visible tray leaves 768 for the ad.
                /// </summary>
                internal const int SystemTrayHeight = 32;
                /// <summary>
                /// Subtracted from the long screen side in landscape, where the tray sits at the
                /// side: 800 - 72 = 728.
                /// </summary>
                internal const int SystemTrayLandscapeWidth = 72;
                internal const string UserAgentKey = "JalraLia_UserAgent";
                internal const string DesignModeAdContent = "JalraLia Ad Control";
                internal const int AdRequestTimeOutInterval = 60000;
        }
}
