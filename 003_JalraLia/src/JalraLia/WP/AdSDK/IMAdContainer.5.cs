/*
 * Re-lays out an open interstitial popup when the device orientation changes, then resizes any
 * embedded media player to match. The single method reads the expand properties' requested
 * orientation and lock flag together with the device's current orientation, and applies the first
 * matching case in a chain of branches. Each case sets sizes for the popup, its grid and the ad
 * container from either the screen size or the page. Many cases also put a new rotation on the
 * grid so that content shows in its requested orientation.
 */
using Microsoft.Phone.Controls;
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// IMAdContainer handles JalraLia Interstitial Ads.
    /// </summary>
    /// 
    partial class IMAdContainer : Grid
    {
        
        /// <summary>
        /// To handle the view orientation change of interstitial ad.
        /// </summary>
        public void HandleDeviceOrientationForInterstitial()
            {
            // This flag gates the whole handler: when it is false, neither the layout nor the
            // media player is touched, and the stored orientation angle is not updated.
            if(!isMraidCompatibilityRequired)
                return;
            SDKUtility.LogDebug(string.Format("IMAdInterstitial::DeviceNotification_OrientationChanged invoked."));
            // The angle is recorded before the popup check, so the parent keeps the latest value
            // even while no interstitial is shown.
            parentContainer.CurrentOrientationAngle = deviceNotification.DeviceOrientationAngle;
            // A new transform is built on every call. Branches that do not assign it leave the
            // grid's previous transform in place.
            RotateTransform screenRotate = new RotateTransform();
            // Only an open popup is re-laid out, while the media player block below runs either
            // way. The branches are tested in order and only the first match applies, so unlisted
            // combinations, such as PortraitDown or an orientation string other than these two,
            // change no sizes.
            if (parentContainer.interstitialPopUp.IsOpen)
            {
                // Locked portrait held upright: everything takes the plain screen size, and the
                // rotation is reset to 0, undoing any earlier turn.
                if (this.ExpandProperties.orientation.Equals("portrait") && this.ExpandProperties.lockOrientation && (deviceNotification.CurrentOrientation == PageOrientation.PortraitUp || deviceNotification.CurrentOrientation == PageOrientation.None))
                {
                    parentContainer.interstitialPopUp.Width = Helper.GetScreenSize().width;
                    parentContainer.interstitialPopUp.Height = Helper.GetScreenSize().height;
                    parentContainer.GridContainer.Width = Helper.GetScreenSize().width;
                    parentContainer.GridContainer.Height = Helper.GetScreenSize().height;
                    this.Width = Helper.GetScreenSize().width;
                    this.Height = Helper.GetScreenSize().height;
                    screenRotate.Angle = 0;
                    screenRotate.CenterX = Helper.GetScreenSize().height;
                    screenRotate.CenterY = Helper.GetScreenSize().height;
                    parentContainer.GridContainer.RenderTransform = screenRotate;
                    this.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                    this.closeButton.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (this.ExpandProperties.orientation.Equals("portrait") && this.ExpandProperties.lockOrientation && deviceNotification.CurrentOrientation == PageOrientation.LandscapeRight)
                {
                    // Locked portrait seen in a landscape orientation keeps its sizes and
                    // rotation, and only the close button is re-anchored.
                    this.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                    this.closeButton.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (this.ExpandProperties.orientation.Equals("portrait") && this.ExpandProperties.lockOrientation && deviceNotification.CurrentOrientation == PageOrientation.LandscapeLeft)
                {
                    this.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                    this.closeButton.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (this.ExpandProperties.orientation.Equals("landscape") && this.ExpandProperties.lockOrientation && (deviceNotification.CurrentOrientation == PageOrientation.PortraitUp || deviceNotification.CurrentOrientation == PageOrientation.None))
                {
                    // Width and height are swapped so the grid is laid out in landscape while the
                    // device is upright. For a 480 by 800 screen, the grid becomes 800 by 480 and
                    // is turned -90 degrees about the point (400, 400).
                    parentContainer.GridContainer.Width = Helper.GetScreenSize().height;
                    parentContainer.GridContainer.Height = Helper.GetScreenSize().width;
                    parentContainer.imAdContainer.Width = Helper.GetScreenSize().height;
                    parentContainer.imAdContainer.Height = Helper.GetScreenSize().width;
                    screenRotate.CenterX = Helper.GetScreenSize().height / 2;
                    screenRotate.CenterY = Helper.GetScreenSize().height / 2;
                    screenRotate.Angle = -90;
                    parentContainer.GridContainer.RenderTransform = screenRotate;
                    this.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                    this.closeButton.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (this.ExpandProperties.orientation.Equals("landscape") && this.ExpandProperties.lockOrientation && deviceNotification.CurrentOrientation == PageOrientation.LandscapeRight)
                {
                    // Here the popup and containers keep the unswapped screen size, and the grid
                    // is turned -90 degrees about half the screen width.
                    parentContainer.interstitialPopUp.Width = Helper.GetScreenSize().width;
                    parentContainer.interstitialPopUp.Height = Helper.GetScreenSize().height;
                    parentContainer.GridContainer.Width = Helper.GetScreenSize().width;
                    parentContainer.GridContainer.Height = Helper.GetScreenSize().height;
                    this.Width = Helper.GetScreenSize().width;
                    this.Height = Helper.GetScreenSize().height;

                    screenRotate.CenterX = Helper.GetScreenSize().width / 2;
                    screenRotate.CenterY = Helper.GetScreenSize().width / 2;
                    screenRotate.Angle = -90;
                    parentContainer.GridContainer.RenderTransform = screenRotate;
                    this.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                    this.closeButton.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (this.ExpandProperties.orientation.Equals("landscape") && this.ExpandProperties.lockOrientation && deviceNotification.CurrentOrientation == PageOrientation.LandscapeLeft)
                {

                    // The opposite landscape side uses the same unswapped sizes, but sizes the ad
                    // container rather than this control and turns +90 degrees about half the
                    // screen height.
                    parentContainer.interstitialPopUp.Width = Helper.GetScreenSize().width;
                    parentContainer.interstitialPopUp.Height = Helper.GetScreenSize().height;
                    parentContainer.GridContainer.Width = Helper.GetScreenSize().width;
                    parentContainer.GridContainer.Height = Helper.GetScreenSize().height;
                    parentContainer.imAdContainer.Width = Helper.GetScreenSize().width;
                    parentContainer.imAdContainer.Height = Helper.GetScreenSize().height;

                    screenRotate.CenterX = Helper.GetScreenSize().height / 2;
                    screenRotate.CenterY = Helper.GetScreenSize().height / 2;

                    screenRotate.Angle = 90;
                    parentContainer.GridContainer.RenderTransform = screenRotate;
                    this.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                    this.closeButton.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (!this.ExpandProperties.lockOrientation && deviceNotification.CurrentOrientation == PageOrientation.LandscapeRight)
                {
                    // Unlocked content follows the device with the same sizing and -90 turn as the
                    // locked LandscapeRight case, except that the ad container is sized instead of
                    // this control.
                    parentContainer.interstitialPopUp.Width = Helper.GetScreenSize().width;
                    parentContainer.interstitialPopUp.Height = Helper.GetScreenSize().height;
                    parentContainer.GridContainer.Width = Helper.GetScreenSize().width;
                    parentContainer.GridContainer.Height = Helper.GetScreenSize().height;
                    parentContainer.imAdContainer.Width = Helper.GetScreenSize().width;
                    parentContainer.imAdContainer.Height = Helper.GetScreenSize().height;
                    screenRotate.CenterX = Helper.GetScreenSize().width / 2;
                    screenRotate.CenterY = Helper.GetScreenSize().width / 2;
                    screenRotate.Angle = -90;
                    parentContainer.GridContainer.RenderTransform = screenRotate;
                    this.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                    this.closeButton.VerticalAlignment = VerticalAlignment.Top;

                }
                else if (!this.ExpandProperties.lockOrientation && deviceNotification.CurrentOrientation == PageOrientation.LandscapeLeft)
                {
                    parentContainer.interstitialPopUp.Width = Helper.GetScreenSize().width;
                    parentContainer.interstitialPopUp.Height = Helper.GetScreenSize().height;
                    parentContainer.GridContainer.Width = Helper.GetScreenSize().width;
                    parentContainer.GridContainer.Height = Helper.GetScreenSize().height;
                    parentContainer.imAdContainer.Width = Helper.GetScreenSize().width;
                    // Unlike the other cases, the height and rotation centre here are fixed
                    // numbers rather than values taken from the screen size, giving a +90 turn
                    // about (240, 240).
                    parentContainer.imAdContainer.Height = 480;
                    screenRotate.Angle = 90;
                    screenRotate.CenterX = 240;
                    screenRotate.CenterY = 240;
                    parentContainer.GridContainer.RenderTransform = screenRotate;
                    this.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                    this.closeButton.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (!this.ExpandProperties.lockOrientation && deviceNotification.CurrentOrientation == PageOrientation.PortraitUp)
                {
                    // Upright and unlocked, sizes come from the live page width and the host
                    // content height instead of the screen size, and the rotation returns to 0.
                    parentContainer.interstitialPopUp.Width = page.ActualWidth;
                    parentContainer.interstitialPopUp.Height = Application.Current.Host.Content.ActualHeight;
                    parentContainer.GridContainer.Width = page.ActualWidth;
                    parentContainer.GridContainer.Height = Application.Current.Host.Content.ActualHeight;
                    if (InitialSystemTrayVisibility)
                        parentContainer.GridContainer.Height = page.ActualHeight + ((parentContainer.GridContainer.Height == parentContainer.GridContainer.Width) ? 0 : 32);
                    this.Width = page.ActualWidth;
                    this.Height = Application.Current.Host.Content.ActualHeight;
                    screenRotate.Angle = 0;
                    screenRotate.CenterX = page.ActualWidth / 2;
                    screenRotate.CenterY = page.ActualWidth / 2;
                    parentContainer.GridContainer.RenderTransform = screenRotate;
                    this.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                    this.closeButton.VerticalAlignment = VerticalAlignment.Top;
                }
            }

            // The player's full-screen size is always refreshed from this control's current size,
            // even when no layout branch ran or a branch sized only the ad container.
            if (imMediaPlayer != null)
            {
                imMediaPlayer.fullScreenHeight = this.Height;
                imMediaPlayer.fullScreenWidth = this.Width;
                // A video that starts in normal style and is not currently full screen keeps its
                // own size, and only its stored full-screen size changes.
                if (videoProperties != null && videoProperties.startStyle.ToLower().Equals("normal") && imMediaPlayer.IsFullScreen==false)
                    return;
                // Otherwise the player takes this control's size and is asked to resize itself.
                imMediaPlayer.height = this.Height;
                imMediaPlayer.width = this.Width;
                imMediaPlayer.Resize();
            }
        }


    }
}
