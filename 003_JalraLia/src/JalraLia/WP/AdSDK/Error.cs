using System;

namespace JalraLia.WP.AdSDK {

    /// <summary>
    /// Both properties stay null or at the enum default until the raiser sets them.
    /// </summary>
    public class IMAdViewErrorEventArgs: EventArgs
    {
        String errorDescription;
        ErrorCode errorCode;

        /// <summary>
        /// Holds the description if there was any error encountered while loading the ad.
        /// </summary>
        public string ErrorDescription
        {
            get
            {
                return errorDescription;
            }
            set
            {
                errorDescription = value;
            }
        }

        /// <summary>
        /// Holds the Error Code if any error encountered during loading the of the ad.
        /// </summary>
        public ErrorCode ErrorCode
        {
            get
            {
                return errorCode;
            }
            set
            {
                errorCode = value;
            }
        }
    }

    /// <summary>
    /// This adds no members. It exists so interstitial error handlers get their own argument type.
    /// </summary>
    public class IMAdInterstitialErrorEventArgs : IMAdViewErrorEventArgs
    {
    }
}
