/*
 * Follows the current phone page's orientation, keeping it and a matching angle in degrees. After
 * each page orientation change it raises OrientationChanged with the new angle.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows;

namespace JalraLia.WP.AdSDK
{
    class DeviceNotification 
    {
        PhoneApplicationPage page;
        internal int DeviceOrientationAngle { set; get; }
        internal PageOrientation CurrentOrientation { set; get; }
        public event Action<int> OrientationChanged;
        /// <summary>
        /// With no current page nothing is subscribed, and the angle and orientation keep their
        /// defaults, 0 and PageOrientation.None.
        /// </summary>
        public DeviceNotification()
        {
            page = Helper.GetCurrentPage();
            if (page != null)
            {
                page.OrientationChanged += new EventHandler<OrientationChangedEventArgs>(page_OrientationChanged);
                SetOrientationAngle();
                CurrentOrientation = page.Orientation;
            }

        }
        private void page_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // The angle and orientation are refreshed before the event fires, so handlers that
            // read CurrentOrientation see the new value.
            SetOrientationAngle();
            CurrentOrientation = page.Orientation;
            if (OrientationChanged!=null)
            {
                OrientationChanged(DeviceOrientationAngle);
            }
        }
        private void SetOrientationAngle()
        {
            // Only the four exact directions and None are mapped; the combined Portrait and
            // Landscape values match no case and leave the previous angle.
            switch (page.Orientation)
            {
                case PageOrientation.PortraitUp:
                    DeviceOrientationAngle = 0;
                    break;
                case PageOrientation.PortraitDown: 
                    DeviceOrientationAngle = 180;
                    break;
                case PageOrientation.LandscapeRight:
                    DeviceOrientationAngle = 90;
                    break;
                case PageOrientation.LandscapeLeft:
                    DeviceOrientationAngle = 270;
                    break;
                case PageOrientation.None: 
                    DeviceOrientationAngle = -1;
                    break;
            }
        }       
    }

    internal class OrientationEventArgs: EventArgs
    {
       
        internal int DeviceOrientationAngle { set; get; }
 
    }
}
