namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// Error call back delegate for ad unit
    /// </summary>
    public delegate void AdRequestErrorHandler(object sender, IMAdViewErrorEventArgs e);
}
