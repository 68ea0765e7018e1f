/*
 * Contract for each ad network: Init once with the host grid, then Start and Stop, reporting
 * failures through AdRequestFailed.
 */
using System.Windows.Controls;

namespace QualaTor
{
  internal delegate void AdRequestFailedHandler(IAdNetwork network);

  internal interface IAdNetwork
  {
    void Init(Grid layoutRoot);
    void Start();
    void Stop();

    event AdRequestFailedHandler AdRequestFailed;
  }

  internal delegate void AdRefreshedHandler();
}
