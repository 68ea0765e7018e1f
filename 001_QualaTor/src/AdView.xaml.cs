/*
 * Rotates a banner through several ad networks in a fixed order, showing one at a time in the
 * control's root grid. Each network is initialised once into LayoutRoot. When the current network
 * reports a failed request, the control stops it and starts the next one. After the last one
 * fails, the index wraps to the first, and a timer delays that restart by Config.RestartInterval
 * seconds. Start and Stop only act when the running flag changes, so repeated calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SOMAWP8;
using Inneractive.Ad;
using GoogleAds;
using Microsoft.Advertising.Mobile.UI;

namespace QualaTor
{
  public partial class AdView : UserControl
  {
    public static readonly string[] ExceptionSources =
    {
      "QualaTor",
      "Inneractive.Ad",
      "Microsoft.Advertising.Mobile",
      "Microsoft.Advertising.Mobile.UI",
    };

    private IAdNetwork CurrentNetwork
    {
      get { return m_networks[m_networkIndex]; }
    }

    private List<IAdNetwork> m_networks;
    private int m_networkIndex;
    private DispatcherTimer m_restartTimer;
    private bool m_running;

    public AdView()
    {
      // List order is the fallback order; the index starts at 0, so the Microsoft network is tried
      // first.
      m_networks = new List<IAdNetwork>
      {
        new MicrosoftAdNetwork(),
        new SomaNetwork(),
        new InnerActiveNetwork(),
        new AdmobNetwork(),
      };

      m_restartTimer = new DispatcherTimer();

      // Must run before the networks' Init calls, because LayoutRoot is created here.
      InitializeComponent();

      foreach (IAdNetwork network in m_networks)
      {
        network.AdRequestFailed += AdRequestFailed;
        network.Init(LayoutRoot);
      }

      m_restartTimer.Interval = TimeSpan.FromSeconds(Config.RestartInterval);
      m_restartTimer.Tick += RestartTimerTick;
    }

    public void Start()
    {
      if (!m_running)
      {
        CurrentNetwork.Start();
        m_running = true;
      }
    }

    public void Stop()
    {
      if (m_running)
      {
        CurrentNetwork.Stop();
        m_restartTimer.Stop();
        m_running = false;
      }
    }

    private void SwitchNetwork()
    {
      CurrentNetwork.Stop();

      // With four networks, index 3 becomes 4 and wraps to 0, which waits for the timer instead of
      // starting at once.
      ++m_networkIndex;

      if (m_networkIndex >= m_networks.Count)
      {
        m_networkIndex = 0;
        m_restartTimer.Start();
      }
      else
      {
        CurrentNetwork.Start();
      }
    }

    private void AdRequestFailed(IAdNetwork network)
    {
      // Switching is deferred to the dispatcher so the failing network is not stopped from
      // inside its own event handler. Failures from a network that is no longer current when the
      // switch runs are dropped, so a late or repeated event cannot skip past the active network.
      Dispatcher.BeginInvoke(() =>
      {
        if (ReferenceEquals(network, CurrentNetwork)) SwitchNetwork();
      });
    }

    private void RestartTimerTick(object sender, EventArgs e)
    {
      // Stopped so the timer fires once per wrap and does not keep restarting the same network.
      m_restartTimer.Stop();

      Dispatcher.BeginInvoke((Action) CurrentNetwork.Start);
    }
  }
}
