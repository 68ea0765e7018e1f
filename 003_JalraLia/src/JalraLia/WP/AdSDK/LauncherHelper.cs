/*
 * Maps an ad's click-through action to a Windows Phone launcher or chooser task. The lower-cased
 * action name picks the task, and the click URL carries its data, with '|' separating extra fields
 * for SMS and mail. A shared static flag on IMAdView gates the method: while it is set, calls
 * return without launching anything. Several branches set that flag after showing their task.
 */
using Microsoft.Phone.Tasks;
using System;
using System.Device.Location;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using JalraLia.WP.AdSDK;
using System.Windows.Threading;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Controls;


namespace JalraLia.WP.AdSDK
{
    internal class LauncherHelper
    {
        internal static void LaunchCTA(string clickURL, string actionName)
        {
            SDKUtility.LogDebug(String.Format("LauncherHelper.LaunchCTA---> Launching CTA: {0}, IsCTAinProgress: {1}", actionName, IMAdView.IsCTAInProgress.ToString()));

            // Returns before any task is shown while the shared flag is set; nothing in this
            // method clears it.
            if (IMAdView.IsCTAInProgress) return;

            // The name is lower-cased before matching, so the case labels are compared against its
            // lower-case form.
            switch (actionName.ToLower())
            {
                case IMAdDictionaryNames.CALL:
                    if (clickURL.Trim().StartsWith("tel")) //Added For receiving tel:<number> and tel://<number>
                        clickURL = clickURL.Trim().Substring(3).TrimStart(':', '/');
                    var task = new PhoneCallTask();
                    task.PhoneNumber = clickURL;
                    task.Show();
                    break;

                case IMAdDictionaryNames.SMS:
                    // The URL packs number and body as "number|body", so "sms:123|Hi" yields To
                    // "123" and Body "Hi"; anything after a second '|' is dropped.
                    var parts = clickURL.Split('|');
                    var phoneNumber = parts[0];
                    if (phoneNumber.Trim().StartsWith("sms")) //Added For receiving sms:<number> and sms://<number>
                        phoneNumber = phoneNumber.Trim().Substring(3).TrimStart(':', '/');

                    var smsTask = new SmsComposeTask();
                    smsTask.To = phoneNumber;
                    if (parts.Length > 1)
                        smsTask.Body = parts[1];
                    smsTask.Show();
                    IMAdView.IsCTAInProgress = true;
                    break;

                case IMAdDictionaryNames.VIDEO:
                    var mediaplayTask = new MediaPlayerLauncher
                    {
                        Controls = MediaPlaybackControls.Pause | MediaPlaybackControls.Stop | MediaPlaybackControls.Pause,
                        Media = new Uri(clickURL, UriKind.Absolute)
                    };

                    mediaplayTask.Show();
                    IMAdView.IsCTAInProgress = true;
                    break;

                case IMAdDictionaryNames.MAP:
                    var maptask = new WebBrowserTask();
                    maptask.URL = clickURL;
                    maptask.Show();
                    IMAdView.IsCTAInProgress = true;
                    break;

                case IMAdDictionaryNames.APPSTORE:
                    try
                    {
                        if (clickURL.StartsWith("zune://"))
                        {
                            string contentId = clickURL.Substring((clickURL.IndexOf("=")) + 1, clickURL.Length - (clickURL.IndexOf("=")) - 1);

                            MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask();
                            marketPlaceDetailTask.ContentIdentifier = contentId;
                            marketPlaceDetailTask.Show();
                        }
                        else
                        {
                            var uribrowsertask = new WebBrowserTask();
                            uribrowsertask.URL = clickURL;
                            uribrowsertask.Show();
                        }
                        // Set only when a task was shown without throwing; on failure the error is
                        // logged and the flag stays unset.
                        IMAdView.IsCTAInProgress = true;
                    }
                    catch (Exception ex)
                    {
                        SDKUtility.LogError("LauncherHelper:" + ex.Message);
                    }
                    break;

                case IMAdDictionaryNames.MAIL:
                    EmailComposeTask emailComposerTask = new EmailComposeTask();
                    var mailParts = clickURL.Split('|').Length > 0 ? clickURL.Split('|') : null;
                    if (mailParts != null)
                    {
                        emailComposerTask.To = mailParts[0];
                        emailComposerTask.Subject = mailParts.Length > 1 ? mailParts[1] : string.Empty;
                        emailComposerTask.Body = mailParts.Length > 2 ? mailParts[2] : string.Empty;
                    }
                    emailComposerTask.Show();
                    break;

                // Any unrecognised action opens the click URL in the browser without setting the
                // in-progress flag.
                default:
                    var browserTask = new WebBrowserTask();
                    browserTask.URL = clickURL;
                    browserTask.Show();
                    break;
            }
        }
    }
}
