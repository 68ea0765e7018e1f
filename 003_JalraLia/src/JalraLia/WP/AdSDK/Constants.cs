namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// Media kinds kept in IMMediaElement.MediaType.
    /// </summary>
    internal static class Constants
    {
        internal const short AUDIO_MEDIA = 1;
        internal const short VIDEO_MEDIA = 2;
    }

    /// <summary>
    /// Click-to-action names, lower case as LauncherHelper compares them.
    /// </summary>
    internal static class IMAdDictionaryNames
    {
        internal const string CALL = "call";
        internal const string SMS = "sms";
        internal const string VIDEO = "video";
        internal const string MAP = "map";
        internal const string APPSTORE = "appstore";
        internal const string MAIL = "mail";
    }

    /// <summary>
    /// Leave-application events, named as RaiseLeaveApplicationEvent matches them.
    /// </summary>
    internal enum JalraLiaAdEventTypes
    {
        onopenexternalcommand,
        onsendmail,
        call,
        sms
    }
}
