#region Namespaces

using System;
using System.Windows;

#endregion

namespace JalraLia.WP.AdSDK
{
    #region Helper Classes

    /// <summary>
    /// Describes the communication layer
    /// </summary>
    // For internal use only. Not a user-facing API.
    class CTADetails
    {
        /// <summary>
        /// Holds the Parent Object processing the Redirection call
        /// </summary>
        public dynamic Parent { get; set; }

        /// <summary>
        /// Reference to the embedded browser
        /// </summary>
        public IMBrowserActivity embeddedBrowser { get; set; }

        /// <summary>
        /// CTA URL 
        /// </summary>
        public String Url { get; set; }

        /// <summary>
        /// AdType Interstitial or Banner
        /// </summary>
        public string AdType { get; set; }

        /// <summary>
        /// Holds the status whether MRAID compatibility is required or not for this Redirection Call
        /// </summary>
        public bool IsMraidCompatibilityRequired { get; set; }

        /// <summary>
        /// Holds the status whether Timer is required or not for this Redirection Call
        /// </summary>
        public bool StartTimerRequired { get; set; }

        /// <summary>
        /// Holds the status whether Queuing(Adding the redirection call in the queue) is required for this Parent
        /// </summary>
        public Boolean IsQueuingRequired { get; set; }

        /// <summary>
        /// Holds the reference of the Popup Object for Brandingg the CTA hit while Redirecting and loading the Page.
        /// </summary>
        public System.Windows.Controls.Primitives.Popup Popup { get; set; }
    }

    #endregion
}
