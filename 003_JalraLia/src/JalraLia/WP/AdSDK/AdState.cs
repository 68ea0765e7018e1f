/*
 * Internal ad display states and whether an ad shows inline or interstitial.
 */
namespace JalraLia.WP.AdSDK
{
    internal enum AdState
    {
        Loading, 
        Default, 
        Expanded, 
        Hidden 
    }

    internal enum PlacementType
    {
        inline, 
        interstitial 
    }
}
