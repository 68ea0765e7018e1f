using System.Windows;
using Microsoft.Phone.Controls;

namespace JalraLia.WP.AdSDK
{
    internal partial class Helper
    {
        /// <summary>
        /// The page the app's frame shows, or null when there is none.
        /// </summary>
        internal static PhoneApplicationPage GetCurrentPage()
        {
            PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
            return frame == null ? null : frame.Content as PhoneApplicationPage;
        }
    }
}
