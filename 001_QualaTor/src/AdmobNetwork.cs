/*
 * Wraps the Google banner view as an IAdNetwork. Init builds a bottom-aligned banner and keeps the
 * grid. Start adds the banner to the grid and requests an ad, and Stop removes it. Any failed load
 * is reported through AdRequestFailed so the rotation moves to the next network.
 */
using System.Windows;
using System.Windows.Controls;
using GoogleAds;

namespace QualaTor
{
  internal class AdmobNetwork : IAdNetwork
  {
    private const string UNIT_ID = "YOUR_ADMOB_AD_UNIT_ID";
    
    private Grid m_layoutRoot;
    
    private GoogleAds.AdView mAdview;

    public void Init(Grid layoutRoot)
    {
      mAdview = new GoogleAds.AdView();
      mAdview.Format = AdFormats.Banner;
      mAdview.AdUnitID = UNIT_ID;
      mAdview.ReceivedAd += AdReceived;
      mAdview.FailedToReceiveAd += AdFailed;
      mAdview.VerticalAlignment = VerticalAlignment.Bottom;
      m_layoutRoot = layoutRoot;
    }

    public void Start()
    {
      m_layoutRoot.Children.Add(mAdview);

      var adRequest = new AdRequest();
      adRequest.ForceTesting = false; // Set "true" for testing only.
      
      mAdview.LoadAd(adRequest);
    }

    public void Stop()
    {
      m_layoutRoot.Children.Remove(mAdview);
    }

    private void AdFailed(object sender, AdErrorEventArgs errorCode)
    {
      // The event is null when nothing is subscribed, so it is checked before raising.
      if (AdRequestFailed != null)
        AdRequestFailed(this);
    }

    private void AdReceived(object sender, AdEventArgs e)
    {
      
    }

    public virtual event AdRequestFailedHandler AdRequestFailed;
  }
}
