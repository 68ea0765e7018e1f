/*
 * Public and internal enumerations shared across the ad SDK: error codes, states, animation types,
 * demographic values, log levels and ad kinds.
 */
namespace JalraLia.WP.AdSDK
{
    public enum ErrorCode
    {
        AD_CLICK_IN_PROGRESS,
        NO_FILL,
        AD_DOWNLOAD_IN_PROGRESS,
        INTERNAL_ERROR,
        INVALID_REQUEST,
        NETWORK_ERROR,
        PHONEDIALER_ERROR,
        DEVICEIDENTITY_ERROR,
        DEVICECAPABILITY_ERROR
    }

    public enum States
    {
        INIT,
        LOADING,
        READY,
        ACTIVE
    }

    public enum IMAdAnimationType
    {
        /// <summary>
        /// NONE is 0, the default for an unset field; AdAnimation.Animate has no case for it and so
        /// does nothing.
        /// </summary>
        NONE,
        CURL_UP,
        SLIDE_IN_LEFT,
        SLIDE_IN_RIGHT,
        CURL_DOWN,
        FLIP_FROM_LEFT,
        FLIP_FROM_RIGHT,
        FADE_OUT
    }

    internal enum AdResponseStatus
    {
        ERROR_IN_PARSING,
        NO_FILL,
        SUCCESS,
        // Names the views read for a response that failed to parse.
        BAD = ERROR_IN_PARSING,
        NONE = ERROR_IN_PARSING
    }

    public enum GenderType
    {
        None,
        Male, 
        Female
    }

    public enum EducationType
    {
        None,
        HighSchool,
        SomeCollege,
        InCollege,
        BachelorsDegree,
        MastersDegree,
        DoctoralDegree,
        Other
    }

    public enum EthnicityType
    {
        None,
        Mixed,
        Asian,
        Black,
        Hispanic,
        NativeAmerican,
        White,
        Other
    }

    enum EventType
    {
        StateChange, Ready, Error, ViewableChange, PlacementChange, OrientationChange, ScreenSize, ScreenPosition, Play, Pause, Ended, TimeUpdate, AudioVolumeChange, VideoVolumeChange, MediaFailed, GenericError
    }

    public enum LogLevels
    {
        /// <summary>
        /// SDKUtility logs a message when the message's level number is at least the current level:
        /// Debug 1, Minimal 2, Critical 3, Error 4. A current level of None (0) passes every check,
        /// but LogMessage then writes nothing.
        /// </summary>
        IMLogLevelNone,
        IMLogLevelDebug,
        IMLogLevelMinimal,
        IMLogLevelCritical,
        IMLogLevelError
    }

    internal enum IMAdtype
    {
        IMAdview,
        IMAdInterstitial
    }

    internal enum RMAdType
    {
        EXPANDABLE_AD,
        INTERSTITIAL_AD,
        IMBROWSERACTIVITY,
        EXPAND_WITH_URL,
        // Names the container reads for the inline (banner) ad, which keeps the default value.
        RICH_MEDIA = EXPANDABLE_AD,
        NON_INTERSTITIAL_AD = EXPANDABLE_AD,
        NONE = EXPANDABLE_AD,
        EXPAND = EXPANDABLE_AD
    }
}
