/*
 * Runs the SDK's two HTTP exchanges. GetAd POSTs UTF-8 form data, and GetClickResponse sends a
 * click request that does not follow redirects. Both go through CreateRequest, which stores the
 * new request in the field AbortRequest uses, and then through Send. Send awaits the exchange off
 * the UI thread and hands a success or failure event back through the dispatcher. A click failure
 * always reports a fixed description, while an ad failure adds a timeout note when the
 * WebException status is Timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// Sends the ad request (a form POST) and the click request, and raises their results on the
    /// UI dispatcher.
    /// </summary>
    internal class NetworkManager
    {
        internal delegate void AdRequestSuccessHandler(string response);
        internal delegate void AdRequestFailedHandler(ErrorCode errorCode, string description);

        internal event AdRequestSuccessHandler OnAdResponseReceived;
        internal event AdRequestFailedHandler OnAdRequestFailed;
        /// <summary>
        /// Carries the landing target: the response body, or the redirect location when the body is empty.
        /// </summary>
        internal event AdRequestSuccessHandler OnAdClickResponseReceived;
        internal event AdRequestFailedHandler OnAdClickResponseError;

        /// <summary>
        /// Holds only the latest request. A second GetAd or GetClickResponse made before the first
        /// completes replaces it, so AbortRequest then cancels only the newer one.
        /// </summary>
        private HttpWebRequest request;

        internal void GetAd(string url, string postData, Dictionary<string, string> headers)
        {
            HttpWebRequest adRequest = CreateRequest(url, headers);
            adRequest.Method = AdStrings.MethodValue;
            adRequest.ContentType = AdStrings.ContentTypeValue;
            // A null postData makes Encoding.UTF8.GetBytes throw here, before Send starts, so the
            // caller gets that exception directly instead of an OnAdRequestFailed event.
            Send(adRequest, Encoding.UTF8.GetBytes(postData), false);
        }

        internal void GetClickResponse(string url, Dictionary<string, string> headers)
        {
            HttpWebRequest clickRequest = CreateRequest(url, headers);
            // Keeps the redirect response itself, so Send can read its Location header when a
            // click answer has no body.
            clickRequest.AllowAutoRedirect = false;
            // A null body makes Send skip the request stream, so the click goes out with
            // HttpWebRequest's default GET method.
            Send(clickRequest, null, true);
        }

        /// <summary>
        /// Cancels the request in flight; it then fails with NETWORK_ERROR.
        /// </summary>
        internal void AbortRequest()
        {
            if (request != null)
            {
                request.Abort();
            }
        }

        private HttpWebRequest CreateRequest(string url, Dictionary<string, string> headers)
        {
            request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = AdStrings.AdRequestTimeOutInterval;
            // headers must not be null, and an empty dictionary adds nothing. Each entry
            // overwrites any header of the same name already set on the request.
            foreach (KeyValuePair<string, string> header in headers)
            {
                request.Headers[header.Key] = header.Value;
            }
            return request;
        }

        /// <summary>
        /// async void, so GetAd and GetClickResponse return at once and their outcome arrives only
        /// through the four events. Exceptions from writing the body or reading the response are
        /// caught below, not passed to the caller.
        /// </summary>
        private async void Send(HttpWebRequest webRequest, byte[] body, bool isClick)
        {
            try
            {
                if (body != null)
                {
                    // With ConfigureAwait(false) the rest of Send may run on a pool thread, which
                    // is why every event is raised through Raise and not called here.
                    using (Stream stream = await webRequest.GetRequestStreamAsync().ConfigureAwait(false))
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (WebResponse response = await webRequest.GetResponseAsync().ConfigureAwait(false))
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string text = reader.ReadToEnd();
                    if (isClick)
                    {
                        // A click answered by a redirect usually has an empty body, so the
                        // Location header becomes the target. When both the body and Location are
                        // empty, the target passed on is null.
                        string target = text.Length > 0 ? text : response.Headers["Location"];
                        // The handler is looked up when the dispatcher runs this lambda, not when
                        // the response arrives. A subscriber removed in between is therefore not
                        // called.
                        Raise(() => { if (OnAdClickResponseReceived != null) OnAdClickResponseReceived(target); });
                    }
                    else
                    {
                        Raise(() => { if (OnAdResponseReceived != null) OnAdResponseReceived(text); });
                    }
                }
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("{0}: {1}", AdStrings.ErrorMessage_AdServerFailure, ex.Message));
                if (isClick)
                {
                    Raise(() => { if (OnAdClickResponseError != null) OnAdClickResponseError(ErrorCode.NETWORK_ERROR, AdStrings.ErrorMessage_ClickResponse); });
                }
                else
                {
                    // Error statuses from the server also arrive as WebException, but only
                    // WebExceptionStatus.Timeout adds the timeout note. A call to AbortRequest
                    // gives RequestCanceled and so the plain description.
                    WebException webException = ex as WebException;
                    string description = AdStrings.ErrorMessage_AdServerFailure;
                    if (webException != null && webException.Status == WebExceptionStatus.Timeout)
                    {
                        description += AdStrings.ErrorMessage_RequestTimedOut;
                    }
                    Raise(() => { if (OnAdRequestFailed != null) OnAdRequestFailed(ErrorCode.NETWORK_ERROR, description); });
                }
            }
        }

        private static void Raise(Action action)
        {
            // BeginInvoke only queues the action, so the handlers run later on the UI thread, in
            // the order Send queued them.
            Deployment.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
