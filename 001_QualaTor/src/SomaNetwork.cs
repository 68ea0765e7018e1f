/*
 * Wraps a SomaAdViewer as an IAdNetwork. Init sets its publisher and ad space ids, enables popup
 * ads and error display, and wires its error event to AdRequestFailed. Start adds the viewer to
 * the grid before starting ads. Stop stops ads before removing it, so ads run only while the
 * viewer is in the grid.
 */
using System.Windows.Controls;
using SOMAWP8;

namespace QualaTor
{
  internal class SomaNetwork : IAdNetwork
  {
    private const int PUBLISHER_ID = 0;
    private const int AD_SPACE_ID = 0;

    private Grid m_layoutRoot;
    
    private SomaAdViewer mSoma;

    public void Init(Grid layoutRoot)
    {
      mSoma = new SomaAdViewer();
      mSoma.Adspace = AD_SPACE_ID;
      mSoma.Pub = PUBLISHER_ID;
      mSoma.PopupAd = true;
      mSoma.ShowErrors = true;
      mSoma.AdError += AdFailed;
      mSoma.AdClick += AdClicked;
      mSoma.NewAdAvailable += AdReceived;
      m_layoutRoot = layoutRoot;
    }

    public void Start()
    {
      m_layoutRoot.Children.Add(mSoma);
      mSoma.StartAds();
    }

    public void Stop()
    {
      mSoma.StopAds();
      m_layoutRoot.Children.Remove(mSoma);
    }

    private void AdFailed(object sender, string ErrorCode, string ErrorDescription)
    {
      if (AdRequestFailed != null)
        AdRequestFailed(this);
    }

    private void AdReceived(object sender, System.EventArgs e)
    {

    }

    private void AdClicked(object sender, System.EventArgs e)
    {

    }

    public virtual event AdRequestFailedHandler AdRequestFailed;
  }
}
