/*
 * Runs the ad's web view and the actions its content asks for: opening URLs, toggling a custom
 * close button, and handing mail, call and SMS requests to the platform launcher. Load-completed
 * handlers inject script into the page. Non-MRAID content gets a small JSON helper. MRAID content
 * gets the bridge and MRAID scripts plus the initial state, viewable, placement and ready events.
 * Click-to-action requests are routed by action name. Embedded-browser requests go through
 * ctaQueue under the static ctaGuard lock. DequeueCTARequest shows the oldest one in a Popup and
 * pushes it onto the parent's ctaStack, which the back-key handler and the dismiss callback later
 * use to close it.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace JalraLia.WP.AdSDK
{
    internal partial class IMAdContainer : Grid
    {
        private void OnOpenCommand(string url)
        {
            // Passes false for both timer and queuing, so this request skips the open-popup check
            // and is dequeued at once.
            this.LaunchEmbeddedBrowser(url,false,false);
        }

        private void OnUseCustomClose(bool useCustomClose)
        {
            // The flag must be stored before ShowHideCloseButton runs, so the button is shown or
            // hidden using the new value.
            this.ExpandProperties.useCustomClose = useCustomClose;
            this.ShowHideCloseButton();
        }

        private void OnSendMail(String mailParams)
        {
            // The leave-application event is raised before the launcher hands control to another
            // app. The call and SMS handlers below follow the same order.
            RaiseLeaveApplicationEvent(JalraLiaAdEventTypes.onsendmail.ToString());
            LauncherHelper.LaunchCTA(mailParams, "mail");
        }

        private void OnAsyncPing(String url)
        {
            Helper.SendAsyncPing(url);
        }

        private void OnMakeCall(String callParams)
        {
            RaiseLeaveApplicationEvent(JalraLiaAdEventTypes.call.ToString());
            LauncherHelper.LaunchCTA(callParams, "call");
        }

        private void OnSendSMS(String smsParams)
        {
            RaiseLeaveApplicationEvent(JalraLiaAdEventTypes.sms.ToString());
            LauncherHelper.LaunchCTA(smsParams, "sms");
        }

        private void webBrowser_NavigatingToThirdPartyAd(object sender, NavigatingEventArgs e)
        {
            // Cancelling keeps the third-party page out of the ad's own browser, and its URI opens
            // in the external browser instead.
            e.Cancel = true;
            RaiseLeaveApplicationEvent(JalraLiaAdEventTypes.onopenexternalcommand.ToString());
            LauncherHelper.LaunchCTA(e.Uri.OriginalString, "externalbrowser");
        }

        private void webBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            if (this.da != null)
            {
                this.da();
            }
        }

        private void WebBrowser_NavigatingToStringLoadCompleted(object sender, NavigationEventArgs e)
        {
                // The handler detaches itself and the Navigating handler, so it runs once per
                // content load.
                this.webBrowser.LoadCompleted -= new LoadCompletedEventHandler(this.WebBrowser_NavigatingToStringLoadCompleted);
            this.webBrowser.Navigating -= new EventHandler<NavigatingEventArgs>(this.webBrowser_Navigating);
            if (page == null)
            {
                // The page is resolved lazily here. DequeueCTARequest later hooks its
                // BackKeyPress.
                page = Helper.GetCurrentPage();
            }

            if (!isMraidCompatibilityRequired)
            {
                // Defines window.JSON with a stringify that handles numbers, booleans, arrays and
                // objects. It skips null members, writes functions as empty strings, and escapes
                // backslashes and quotes in strings.
                string jsonExpression = "(function(){var a=window.JSON={};a.stringify=function(c){var e=\"[\";var b=c.length;var d;if(typeof b==\"undefined\"){return a.stringifyArg(c)}for(d=0;d<c.length;d++){if(d>0){e=e+\",\"}e=e+a.stringifyArg(c[d])}e=e+\"]\";return e};a.stringifyArg=function(b){var f,e,h,d,g,c;e=typeof b;f=\"\";if((e==\"number\")||(e==\"boolean\")){f=f+b}else{if(b instanceof Array){f=f+\"[\"+b+\"]\"}else{if(b instanceof Object){h=true;f=f+\"{\";for(d in b){if(b[d]!==null){if(!h){f=f+\",\"}f=f+'\"'+d+'\":';g=typeof b[d];if((g==\"number\")||(g==\"boolean\")){f=f+b[d]}else{if((typeof b[d])==\"function\"){f=f+'\"\"'}else{if(b[d] instanceof Object){f=f+this.stringify(b[d])}else{f=f+'\"'+b[d]+'\"'}}}h=false}}f=f+\"}\"}else{c=b.replace(/\\\\/g,\"\\\\\\\\\");c=c.replace(/\"/g,'\\\\\"');f=f+'\"'+c+'\"'}}}return f}})();";
                this.webBrowser.InvokeScript("eval", jsonExpression);
            }
            else
            {
                RaiseInitialMraidEvents();
            }

            if (isMraidCompatibilityRequired && this.RichMediaAdType == RMAdType.INTERSTITIAL_AD)
            {
                // MRAID interstitials are stretched to the full height of the host content.
                this.Height = (double)Application.Current.Host.Content.ActualHeight;
            }

            if (this.cz != null)
            {
                this.cz(this, e);
            }
        }

        private void RaiseInitialMraidEvents()
        {
            // The current orientation is pushed first, so the content knows its layout before the
            // state events arrive.
            this.DeviceNotification_OrientationChanged(this.deviceNotification.DeviceOrientationAngle);

            //re-raising the state change event in the content js after applying the js code from the 
            //adunit.
            if (this.RichMediaAdType == RMAdType.NON_INTERSTITIAL_AD)
            {
                // A fresh ExpandProperties discards settings made before this point, such as
                // useCustomClose.
                this.ExpandProperties = new ExpandProperties();
                this.CurrentAdState = AdState.Default;
                this.RaiseMraidEvent(EventType.StateChange, this.CurrentAdState, true, PlacementType.inline, 0);
                this.RaiseMraidEvent(EventType.ViewableChange, AdState.Loading, true, PlacementType.inline, 0);
                this.RaiseMraidEvent(EventType.PlacementChange, AdState.Loading, true, PlacementType.inline, 0);
                this.RaiseMraidEvent(EventType.Ready, AdState.Loading, true, PlacementType.inline, 0);
            }
        }

        internal void Navigate(String URL)
        {
            // Removing each handler before adding it keeps exactly one subscription, even when
            // Navigate is called repeatedly. Removing a handler that isn't attached has no effect.
            this.webBrowser.LoadCompleted -= new LoadCompletedEventHandler(this.WebBrowser_NavigatingToURLLoadCompleted);
            this.webBrowser.Navigating -= new EventHandler<NavigatingEventArgs>(this.webBrowser_Navigating);
            this.webBrowser.LoadCompleted += new LoadCompletedEventHandler(this.WebBrowser_NavigatingToURLLoadCompleted);
            this.webBrowser.Navigating += new EventHandler<NavigatingEventArgs>(this.webBrowser_Navigating);
            if (page == null)
            {
                page = Helper.GetCurrentPage();
            }
            // RelativeOrAbsolute lets the same call accept both relative and absolute URLs.
            this.webBrowser.Navigate(new Uri(URL, UriKind.RelativeOrAbsolute));
        }

        private void WebBrowser_NavigatingToURLLoadCompleted(object sender, NavigationEventArgs e)
        {
            // Unlike the content-load handler, this one stays subscribed. Navigate detaches it
            // before attaching it again.
            if (isMraidCompatibilityRequired)
            {
                try
                {
                    // The MRAID script is loaded on first need and reused after that.
                    if (string.IsNullOrEmpty(Helper.MRAID_JS))
                    {
                        Helper.LoadJS();
                    }
                    // The bridge script comes first in the same eval, ahead of the MRAID script.
                    this.webBrowser.InvokeScript("eval", Helper.MRAID_BRIDGE_JS + "\r\n" + Helper.MRAID_JS);
                    this.SubScribeMRaidEvents();
                    this.DeviceNotification_OrientationChanged(this.deviceNotification.DeviceOrientationAngle);
                    this.RaiseMraidEvent(EventType.Ready, AdState.Loading, true, PlacementType.inline, 0);
                    this.RaiseMraidEvent(EventType.PlacementChange, AdState.Loading, true, PlacementType.interstitial, 0);
                    this.RaiseMraidEvent(EventType.StateChange, AdState.Default, true, PlacementType.inline, 0);
                    this.RaiseMraidEvent(EventType.ViewableChange, AdState.Loading, true, PlacementType.inline, 0);
                }
                catch (Exception)
                {
                }
                // The state becomes Expanded even when the injection above threw, because the
                // catch block ignores the exception.
                this.CurrentAdState = AdState.Expanded;
            }

            if (this.cz != null)
            {
                this.cz(this, e);
            }

        }


        /// <summary>
        /// Matches the lowercased action name. For example, "Web" and "SEARCH" both open the
        /// embedded browser with queuing. "call" needs the dialer capability. "sms", "video", "map"
        /// and "appstore" raise the leave event with the action name. "mail" uses the onsendmail
        /// event. Any other name falls through to the external browser.
        /// </summary>
        internal void LaunchCTA(String clickURL, String actionName, Boolean startTimerRequired = true)
        {
            SDKUtility.LogDebug(String.Format("Launching CTA: [{0}]", actionName));

            if (actionName.ToLower().Equals("web") || actionName.ToLower().Equals("search"))
            {
                LaunchEmbeddedBrowser(clickURL, startTimerRequired, true);
            }
            else if (actionName.ToLower().Equals("call"))
            {
               if (CapabilityInfo.IsPhoneDialerCapability)
                {
                    // Capability present launch CTA
                    RaiseLeaveApplicationEvent(actionName);
                    LauncherHelper.LaunchCTA(clickURL, actionName);
                }
                else
                {
                    // Without the capability, no event is raised and nothing is launched; only an
                    // error is logged.
                    SDKUtility.LogError(String.Format("{0} capability is not currently present. Please add the {0} capability.", "ID_CAP_PHONEDIALER"));
                }
            }else if (actionName.ToLower().Equals("sms") 
                || actionName.ToLower().Equals("video")
                || actionName.ToLower().Equals("map"))
            {
                RaiseLeaveApplicationEvent(actionName);
                LauncherHelper.LaunchCTA(clickURL, actionName);
            }
            else if (actionName.ToLower().Equals("appstore"))
            {
                RaiseLeaveApplicationEvent(actionName);
                LauncherHelper.LaunchCTA(clickURL, actionName);
            }
            else if (actionName.ToLower().Equals("mail"))
            {
                RaiseLeaveApplicationEvent(JalraLiaAdEventTypes.onsendmail.ToString());
                LauncherHelper.LaunchCTA(clickURL, actionName);
            }else {
                RaiseLeaveApplicationEvent(JalraLiaAdEventTypes.onopenexternalcommand.ToString());
                LauncherHelper.LaunchCTA(clickURL, "externalbrowser");
            }
        }

        private void LaunchEmbeddedBrowser(String adURL, Boolean startTimerRequired, Boolean isQueingRequired)
        {
            // The enqueue and any popup creation run later on the UI thread, so this method
            // returns before the browser appears.
            this.Dispatcher.BeginInvoke(() =>
            {
                // The count names the browser control in ShowEmbedded. For example, after two
                // earlier requests this one becomes "IMB3".
                IMBrowserActivityCount++;
                CTADetails ctaDtl;

                lock (ctaGuard)
                {

                    ctaDtl = new CTADetails()
                    {
                        AdType = string.Empty,
                        Parent = this,
                        Url = adURL,
                        embeddedBrowser = null,
                        IsMraidCompatibilityRequired = this.isMraidCompatibilityRequired,
                        StartTimerRequired = startTimerRequired,
                        IsQueuingRequired = isQueingRequired
                    };
                    // The enqueue happens under ctaGuard, the same lock the closing paths take.
                    ctaQueue.Enqueue(ctaDtl);
                }

                // Queued requests wait while a queuing popup is open. A non-queued request
                // dequeues at once, but Dequeue takes the head of the queue, which may be an
                // earlier waiting request.
                if (isQueingRequired)
                {
                    if (!isQueingPopupOpened)
                    {
                        DequeueCTARequest();
                    }
                }
                else
                {
                    DequeueCTARequest();
                }
            });
        }

        private void DequeueCTARequest()
        {
            CTADetails ctaDtl = null;
            // An empty queue leaves ctaDtl null, and the method returns without doing anything.
            if (ctaQueue.Count > 0)
            {
                ctaDtl = ctaQueue.Dequeue();
            }

            if (ctaDtl == null)
            {
                return;
            }
            // The page is bound dynamically, so BackKeyPress is resolved at run time on whatever
            // object Helper.GetCurrentPage returned.
            dynamic currentPage = ctaDtl.Parent.page;
            EventHandler<System.ComponentModel.CancelEventArgs> backButtonEventHandler = new EventHandler
                <System.ComponentModel.CancelEventArgs>(page_BackKeyPress);

            // The back key is hooked before the popup opens, so a back press can close the newest
            // embedded browser.
            currentPage.BackKeyPress += backButtonEventHandler;
            ShowEmbedded(ctaDtl);

            if (this.cx != null)
            {
                this.cx();
            }
        }

        private void page_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When an embedded browser is on the stack and no other handler has cancelled the
            // press, the press is consumed and the browser is closed under the lock.
            if (ctaStack != null && ctaStack.Count > 0 && !e.Cancel)
            {
                lock (ctaGuard)
                {
                    e.Cancel = true;
                    this.CloseEmbeddedBrowser();
                }
            }
            else if (this.RichMediaAdType == RMAdType.INTERSTITIAL_AD || this.RichMediaAdType == RMAdType.EXPAND_WITH_URL || this.RichMediaAdType == RMAdType.NON_INTERSTITIAL_AD)
            {
                // With an empty stack, back on an interstitial, expand-with-URL or inline
                // rich-media ad closes the creative with false. For any other ad type the press is
                // left alone.
                if (!e.Cancel)
                {
                    e.Cancel = true;
                    OnCloseCommand(false);
                }
            }
        }

        private void CloseRichMediaCreative()
        {
            this.OnCloseCommand(true);
        }


        private void PushCTA(CTADetails ctaDtl)
        {
            // The stack is created lazily; its top is always the most recently shown popup.
            if (ctaStack == null)
            {
                ctaStack = new Stack<CTADetails>();
            }
            ctaStack.Push(ctaDtl);
        }

        private static void ShowEmbedded(CTADetails ctaDtl)
        {
            ctaDtl.Popup = new Popup();

            IMBrowserActivity browserActivity = new IMBrowserActivity(ctaDtl);
            // The dismiss callback is attached before the popup opens, so a close from inside the
            // browser reaches WebCTAClosed.
            browserActivity.DismissEmbeddedBrowser += new Action<CTADetails>(WebCTAClosed);
            browserActivity.Name = ("IMB" + IMAdContainer.IMBrowserActivityCount);
            ctaDtl.Popup.Child = browserActivity;

            // The static engagement level rises by one for each embedded browser that is shown.
            IMAdContainer.engagementLevel++;
            ctaDtl.Popup.IsOpen = true;

            ctaDtl.embeddedBrowser = browserActivity;

            if (ctaDtl.IsQueuingRequired)
            {
                // This flag makes later queued requests wait in LaunchEmbeddedBrowser instead of
                // opening at once.
                isQueingPopupOpened = true;
            }

            // Pushing onto the parent's stack lets the back-key handler and CloseEmbeddedBrowser
            // find this popup.
            ctaDtl.Parent.PushCTA(ctaDtl);
        }

        private static void WebCTAClosed(CTADetails ctaDtl)
        {
            lock (ctaGuard)
            {
                // Details that are null, or that have no popup, are ignored. Otherwise closing
                // goes through the parent that owns the stack.
                if (ctaDtl != null && ctaDtl.Popup != null)
                {
                    ctaDtl.Parent.CloseEmbeddedBrowser();
                }
            }
        }
    }
}
