/*
 * Wraps an Inneractive banner as an IAdNetwork. Init builds the banner with a bottom-centre
 * alignment parameter and Config.RefreshInterval. It routes both received and default ads to an
 * empty handler and failures to AdRequestFailed. Start and Stop only add or remove the control
 * from the grid, so the same control is reused on every turn.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Inneractive.Ad;

namespace QualaTor
{
  internal class InnerActiveNetwork : IAdNetwork
  {
    private const string AppId = "YOUR_INNERACTIVE_APP_ID";

    private const InneractiveAd.IaOptionalParams AlignmentParam = (InneractiveAd.IaOptionalParams) 7;
    
    private InneractiveAd m_control;
    private Grid m_layoutRoot;

    public void Init(Grid layoutRoot)
    {
      Dictionary<InneractiveAd.IaOptionalParams, string> oParams = new Dictionary<InneractiveAd.IaOptionalParams, string>
      {
        {AlignmentParam, "BOTTOM_CENTER"},
      };

      m_control = new InneractiveAd(AppId, InneractiveAd.IaAdType.IaAdType_Banner, Config.RefreshInterval, oParams);
      m_control.AdReceived += AdReceived;
      m_control.DefaultAdReceived += AdReceived;
      m_control.AdFailed += AdFailed;
      m_layoutRoot = layoutRoot;
    }

    public void Start()
    {
      m_layoutRoot.Children.Add(m_control);
    }

    public void Stop()
    {
      m_layoutRoot.Children.Remove(m_control);
    }

    private void AdFailed(object sender)
    {
      // Null when nobody subscribed, so checked before raising.
      if (AdRequestFailed != null)
        AdRequestFailed(this);
    }

    private void AdReceived(object sender)
    {

    }

    public virtual event AdRequestFailedHandler AdRequestFailed;
  }
}
