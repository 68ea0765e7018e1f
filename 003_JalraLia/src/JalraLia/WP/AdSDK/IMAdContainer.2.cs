/*
 * Closes an ad and sends MRAID events into the JavaScript of the ad's WebBrowser. OnCloseCommand
 * first removes any media player. If no visible player was dismissed, or closeCompletedAd is set,
 * it rolls an Expanded ad back: it restores the system tray and page orientation and unhooks the
 * back key, and for RICH_MEDIA ads it also puts the container back inline and reports the new
 * position and state. RaiseMraidEvent turns an EventType into a mraidview script string and passes
 * it to InvokeJS, which wraps WebBrowser.InvokeScript and only logs failures. The close path
 * shares CurrentAdState, expandablePopUp, engagementLevel, the back-key subscription and cy with
 * other members of this partial class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;

using System.Runtime.Serialization.Json;
using Microsoft.Phone.Shell;

namespace JalraLia.WP.AdSDK
{
    internal partial class IMAdContainer : Grid
    {
        /**
         * This function will deal with the stuff to be done while closing the current Ad, 
         * viz stopping the Media Player, adding the Ad back to the layout in case of close of MRAID ads.
         * */
        internal void OnCloseCommand(bool closeCompletedAd)
        {
            // Stays true unless a visible media player is closed; then this call only dismisses
            // the player and leaves the ad state alone, unless closeCompletedAd forces the rest.
            bool TransitionRequired = true;
            if (RichMediaAdType == RMAdType.RICH_MEDIA || RichMediaAdType == RMAdType.EXPAND_WITH_URL)
            {
                if (this.imMediaPlayer != null)
                {
                    // A visible player is switched back to inline before removal, and the ad-level
                    // transition is skipped; a hidden player is just removed.
                    if (this.imMediaPlayer.MediaPlayerVisible())
                    {
                        this.TogglingToInline();
                        this.RemoveMediaPlayer();
                        TransitionRequired = false;
                    }
                    else
                    {
                        this.RemoveMediaPlayer();
                    }
                }
                // Example: a visible player with closeCompletedAd false closes only the player;
                // the same call with closeCompletedAd true also collapses the expanded ad.
                if (TransitionRequired || closeCompletedAd)
                {
                    // Only the Expanded state has close work; Default, Hidden and Loading fall
                    // through with nothing done.
                    switch (this.CurrentAdState)
                    {
                        case AdState.Expanded:
                            // Setting the systemTray and Page Orientation to the state in which they were when the Ad was loaded.
                            SystemTray.IsVisible = this.InitialSystemTrayVisibility;
                            // Puts back the tray visibility and supported orientations that were
                            // recorded for the page, so the host page is not left in the expanded
                            // ad's settings.
                            page.SupportedOrientations = this.InitialPageSupportedOrientation;
                            // Detaches the back-key handler so the back key no longer reaches this
                            // ad after it has closed.
                            page.BackKeyPress -= page_BackKeyPress;

                            // EXPAND_WITH_URL ads skip this block: they get only the tray,
                            // orientation and back-key restore and the cy call.
                            if (this.RichMediaAdType == RMAdType.RICH_MEDIA)
                            {
                                // The popup is closed and the size taken from parentContainer
                                // before the ad is added back to parentContainer.LayoutRoot.
                                expandablePopUp.CloseAd(this);

                                this.Height = parentContainer.Height;
                                if (parentContainer.Width == 320)
                                {
                                    this.Width = (double)320;
                                }
                                else
                                {
                                    this.Width = parentContainer.Width;
                                }
                                expandablePopUp = null;
                                expandablePopUp = null;
                                // Adding the ad back into View.
                                parentContainer.LayoutRoot.Children.Add(this);

                                // Marks the ad inline again, clears the refresh/expand flag and
                                // lowers engagementLevel by one for this collapse.
                                this.CurrentAdState = AdState.Default;
                                IsAdRefreshOrExpandHappening = false;
                                engagementLevel--;
                                //Raising ScreenPosition and Default State to notify that the Ad is now, inline instead of expanded
                                string screenPositionToSend = Helper.JSONSerialize(new ScreenPosition() { x = currentAdCoordinates.X, y = currentAdCoordinates.Y, width = this.Width, height = this.Height });

                                // Only the screenPosition argument is used by the ScreenPosition
                                // case, so the AdState, placement and orientation values here have
                                // no effect. The JSON is inserted into the script without quotes,
                                // as an object literal.
                                this.RaiseMraidEvent(EventType.ScreenPosition, AdState.Loading, true, PlacementType.inline, 0, "", screenPositionToSend);
                                this.RaiseMraidEvent(EventType.StateChange, AdState.Default, true, PlacementType.inline);
                                // Replaces the text of the page's first stylesheet. Example: a
                                // parent of 480 by 80 gives "@-ms-viewport{width:480px;
                                // height:80px;}" for portrait, while landscape uses the ad's own
                                // width.
                                string scs = "document.styleSheets[0].ownerNode.innerHTML= '@media all and (orientation:portrait) {@-ms-viewport{width:" + parentContainer.Width.ToString() + "px; height:" + parentContainer.Height.ToString() + "px;}}@media all and (orientation:landscape) {@-ms-viewport{width:" + this.Width + "px}}'";
                                webBrowser.InvokeScript("eval", scs);
                            }
                            if (this.cy != null)
                                this.cy();
                            break;
                        case AdState.Default:
                            break;
                        case AdState.Hidden:
                            break;
                        case AdState.Loading:
                            break;
                    }
                }
            }
            else if (RichMediaAdType == RMAdType.INTERSTITIAL_AD)
            {
                // For interstitials, a visible player is removed and the transition is skipped, in
                // the same way as for rich media.
                if (this.imMediaPlayer != null)
                {
                    if (this.imMediaPlayer.MediaPlayerVisible())
                    {
                        this.RemoveMediaPlayer();
                        TransitionRequired = false;
                    }
                }
                // Closing an interstitial removes the player, unhooks the back key and calls cy
                // when it is set; it has no state or layout rollback.
                if (TransitionRequired || closeCompletedAd)
                {
                    this.RemoveMediaPlayer();
                    page.BackKeyPress -= page_BackKeyPress;
                    if (this.cy != null)
                        this.cy();
                }
            }

        }
        // Raising IMMRAID event to JalraLia SDK 
        // Raised when Device or Ad needs to inform something: For ex: An Ad having undergone a state change, or PlacementChange etc.
        /**
         * Mraid events raised to JavaScript
         * eventType = Type of event about which JS needs to be notified.
         * */
        public void RaiseMraidEvent(
                        EventType eventType,
                        AdState AdState = AdState.Loading,
                        bool ViewableChange = true,
                        PlacementType PlacementType = PlacementType.inline,
                        int orientation = 0,
                        string screenSize = "",
                        string screenPosition = "",
                        Dictionary<string, string> additionalParameters = null){
            // Everything is inside one try. A missing key in additionalParameters
            // (KeyNotFoundException) or a null dictionary is caught here, logged, and reported to
            // the script as a generic error.
            try
            {
                switch (eventType)
                {

                    case EventType.Ready:
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireReadyEvent('ready')"));
                        break;

                    case EventType.StateChange:
                        // The enum name is lowercased, so AdState.Expanded is sent as 'expanded'.
                        this.InvokeJS(webBrowser, "eval", string.Format("mraidview.fireStateChangeEvent('{0}')", Convert.ToString(AdState).ToLower()));
                        break;

                    case EventType.ViewableChange:
                        // The bool becomes an unquoted JS literal, true or false.
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireViewableChangeEvent({0})", ViewableChange.ToString().ToLower()));
                        break;

                    case EventType.PlacementChange:
                        // The enum name is sent unchanged, so PlacementType.inline is sent as
                        // 'inline'.
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.firePlacementChangeEvent('{0}')", Convert.ToString(PlacementType)));
                        break;

                    case EventType.OrientationChange:
                        // The integer is sent as a quoted string, for example '90'.
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireOrientationChangeEvent('{0}')", Convert.ToString(orientation)));
                        break;

                    case EventType.ScreenSize:
                        // screenSize is inserted without quotes, so it must be a JS expression
                        // such as a JSON object. The default "" produces
                        // fireScreenSizeChangeEvent() with no argument.
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireScreenSizeChangeEvent({0})", Convert.ToString(screenSize)));
                        break;

                    case EventType.ScreenPosition:
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireScreenPositionChangeEvent({0})", Convert.ToString(screenPosition)));
                        break;

                    // Play, Pause and Ended share one tracking call that reads the "type" and "id"
                    // keys.
                    case EventType.Play:
                    case EventType.Pause:
                    case EventType.Ended:
                       
                        InvokeJS(webBrowser,
                                "eval", string.Format("window.mraidview.fireMediaTrackingEvent('{0}','{1}')",
                                Convert.ToString(additionalParameters["type"]), Convert.ToString(additionalParameters["id"])));
                        
                        break;

                    // Needs the keys "id", "currentTime" and "duration".
                    case EventType.TimeUpdate:
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireMediaTimeUpdateEvent('{0}','{1}','{2}')",
                                Convert.ToString(additionalParameters["id"]),
                                Convert.ToString(additionalParameters["currentTime"]),
                                Convert.ToString(additionalParameters["duration"])));
                        break;

                    case EventType.AudioVolumeChange:
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireAudioVolumeChangeEvent('{0}','{1}')",
                                Convert.ToString(additionalParameters["id"]),
                                Convert.ToString(additionalParameters["volume"])));
                        break;

                    case EventType.VideoVolumeChange:
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireVideoVolumeChangeEvent('{0}','{1}')",
                                Convert.ToString(additionalParameters["id"]),
                                Convert.ToString(additionalParameters["volume"])));
                        break;

                    case EventType.MediaFailed:
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireMediaErrorEvent('{0}','{1}')",
                                Convert.ToString(additionalParameters["id"]),
                                Convert.ToString(additionalParameters["code"])));
                        break;
                    case EventType.GenericError:
                        // The action is given a "mraidview." prefix, so action "expand" is
                        // reported as 'mraidview.expand'.
                        this.InvokeJS(webBrowser, "eval", string.Format("window.mraidview.fireErrorEvent('{0}','mraidview.{1}')",
                                Convert.ToString(additionalParameters["message"]),
                                Convert.ToString(additionalParameters["action"])));
                        break;
                }
            }
            catch (Exception x){
                SDKUtility.LogError("Error occured while raising event " + eventType + ". Error Message = " + x.Message);
                // InvokeJS catches its own exceptions, so sending this fallback cannot throw out
                // of the catch block.
                InvokeJS(webBrowser, "eval", "mraidview.fireErrorEvent('Error Occured.','mraidview.RaiseMraidEvent')");
            }
        }

        /**
         * This function is used to invoke the javascript functions.
         * */
        private void InvokeJS(WebBrowser webView, string jsFunction, string param)
        {
            // InvokeScript takes its arguments as an array. Callers here always pass "eval", so
            // the single element is the script text that gets evaluated.
            string[] parameters = new string[1];
            parameters[0] = param;
            try
            {
                webView.InvokeScript(jsFunction, parameters);

            }
            catch (Exception e)
            {
                // Script failures are only logged; callers are not told whether the event reached
                // the page.
                SDKUtility.LogError("Error occured while invoking java script " + e.Message);
            }
        }

        // Function to handle setExpandProperties Request.
        // expProps contains all the expandable properties that need to be applied to the current ad.
        private void OnSetExpandProperties(ExpandProperties expProps)
        {
            // Replaces any earlier properties as a whole, with no merging or validation.
            this.ExpandProperties = expProps;
        }
    }
}
