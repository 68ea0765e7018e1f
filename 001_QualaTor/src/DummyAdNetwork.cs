/*
 * Test network whose control is added to the grid once, hidden, during Init. Start and Stop only
 * toggle its visibility. Tapping its switch raises AdRequestFailed, which moves the rotation on by
 * hand.
 */
using System.Windows.Controls;

namespace QualaTor
{
  internal class DummyAdNetwork : IAdNetwork
  {
    private DummyAdControl m_control;
    public event AdRequestFailedHandler AdRequestFailed; 
    
    public void Init(Grid layoutRoot)
    {
      // Collapsed rather than hidden, so it takes no layout space until started.
      m_control = new DummyAdControl {Visibility = System.Windows.Visibility.Collapsed};
      m_control.SwitchTapped += SwitchTapped;

      layoutRoot.Children.Add(m_control);
    }

    public void Start()
    {
      m_control.Visibility = System.Windows.Visibility.Visible;
    }

    public void Stop()
    {
      m_control.Visibility = System.Windows.Visibility.Collapsed;
    }

    private void SwitchTapped()
    {
      if (AdRequestFailed != null)
        AdRequestFailed(this);
    }
  }
}
