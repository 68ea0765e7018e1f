/*
 * Shows an ad container in a popup overlay, sized and placed from expand properties, then kept in
 * step with page rotation. The constructor takes the properties and a start point, shades the
 * overlay when page and ad orientations disagree, clamps size and position to the screen, opens
 * the popup and applies the page's current orientation once. OnOrientationChanged then pins the ad
 * to the orientation it asks for or rotates and resizes it with the page, swapping width and
 * height through the shared ExpandProperties, offset and first-expansion flag. The close button
 * raises OnAdClose; CloseAd hides the popup and detaches an expandable container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using System.Windows.Threading;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// Expandable ad popup class. It would have an IMAdContainer that is displayed into the pop-up.
    /// </summary>
    internal partial class ExpandablePopup : UserControl
    {
        /// <summary>
        /// ExpandProperties contain the properties to be expanded
        /// </summary>
        private ExpandProperties ExpandProperties;

        /// <summary>
        /// offset contains the point where the ad has to be launched
        /// </summary>
        private Point offset;

        /// <summary>
        /// Event triggered when the ad is closed
        /// </summary>
        public event Action OnAdClose;
        /// <summary>
        /// Initial supported orientation of the page on which the ad has to be launched
        /// </summary>
        private PageOrientation InitialExpandOrientation { get; set; }
        /// <summary>
        /// Previous orientation of the ad reuired while changing the orientation from portrait to landscape
        /// </summary>
        private PageOrientation PreviousOrientation { get; set; }
        /// <summary>
        /// IMAdContainer which will hold the ad content
        /// </summary>
        private IMAdContainer ImAdContainer;

        /// <summary>
        /// Set only when the grid holds a panel named MP with an IMPlayer inside; while null,
        /// SetMediaFullScreenHeightWidth does nothing.
        /// </summary>
        private IMMediaPlayer imMedia;

        /// <summary>
        /// Recreated on each unlocked orientation change and replaced by the panel found in the
        /// grid, if there is one.
        /// </summary>
        private StackPanel MP;

        private PageOrientation pageCurrentOrientation;

        /// <summary>
        /// Both sizes are read once, when the instance is created; every later clamp and rotation
        /// sum uses these snapshots rather than reading the host again.
        /// </summary>
        private double actualHeight = Application.Current.Host.Content.ActualHeight;
        private double actualWidth = Application.Current.Host.Content.ActualWidth;
        /// <summary>
        /// True until the first OnOrientationChanged call ends; after that the portrait case swaps
        /// width and height back and SwapHeightWidth may act.
        /// </summary>
        private bool isFirstTimeExpanded = true;
        /// <summary>
        /// Set only when LocatePointAndExpand clamps the height to the whole screen; it makes
        /// SwapHeightWidth act even on the first call and makes a return to portrait use the full
        /// screen height.
        /// </summary>
        private bool isFullScreenExpandable = false;

        /// <summary>
        /// (0,0) means "not yet recorded", so an ad placed at the origin is recorded again on each
        /// call.
        /// </summary>
        public Point portraitAdCoordinates;

        public Point landscapeAdCoordinates;

        /// <summary>
        /// On its own this leaves ExpandProperties and ImAdContainer null, and the other methods
        /// read them without checks, so the three-argument constructor is the usable entry.
        /// </summary>
        internal ExpandablePopup()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Custom constructor of the class that launches the ad on the basis of the input parametera.
        /// </summary>
        /// <param name="imAdContainer">IMAdContainer which will hold the ad content</param>
        /// <param name="ExpandProperties">Contains expand properties</param>
        /// <param name="offset">Point where the ad has to be launched</param>
        public ExpandablePopup(IMAdContainer imAdContainer, ExpandProperties ExpandProperties, Point offset)
            : this()
        {
            // Every later width and height edit, from clamping and from swaps, goes through this
            // field.
            this.ExpandProperties = ExpandProperties.Clone();
            this.offset = offset;
            ImAdContainer = imAdContainer;
            // Must follow the two assignments above, as it reads ImAdContainer and
            // ExpandProperties.
            SetOverlayRectangleBounds();
            // Rewrites offset with the clamped position that the rotation methods later start
            // from.
            LocatePointAndExpand();
            // Opened before the next call because OnOrientationChanged changes no layout while the
            // popup is closed.
            OverlayPopup.IsOpen = true;
            // Runs while isFirstTimeExpanded is still true, so the portrait case does not swap
            // width and height.
            OnOrientationChanged(imAdContainer.page.Orientation);
        }


		/// <summary>
		///  Check conditions for the ad to be launched.
		/// </summary>
        private void LocatePointAndExpand()
        {
            // Clamps the requested box to the screen: a size of zero or less, or one that reaches
            // the screen edge, becomes full screen at 0; a box running past the edge is slid back.
            // With an 800-high screen, offset Y 700 and height 200, finalY is 900, so initialY
            // becomes 800 - 200 = 600.
            double initialY = offset.Y;
            double initialX = offset.X;
            // The far edges come from the unclamped offsets, before any adjustment below.
            double finalX = this.ExpandProperties.width + initialX;
            double finalY = this.ExpandProperties.height + initialY;
            if ((this.ExpandProperties.height <= 0) ||
                (this.ExpandProperties.height >= actualHeight))
            {
                initialY = 0;
                this.ExpandProperties.height = actualHeight;
                isFullScreenExpandable = true;
            }
            else if (finalY > actualHeight)
            {
                initialY = actualHeight - this.ExpandProperties.height;
            }

            // Same rule across, but a full-width box does not set isFullScreenExpandable.
            if ((this.ExpandProperties.width <= 0) ||
                (this.ExpandProperties.width >= actualWidth))
            {
                initialX = 0;
                this.ExpandProperties.width = actualWidth;
            }
            else if (finalX > actualWidth)
            {
                initialX = actualWidth - this.ExpandProperties.width;
            }

            ImAdContainer.Height = this.ExpandProperties.height;
            ImAdContainer.Width = this.ExpandProperties.width;
            // Checked after clamping, so even a full-height box starting at 0 is pushed down to 32
            // when the tray shows.
            if (SystemTray.IsVisible && initialY < AdStrings.SystemTrayHeight)
            {
                initialY = AdStrings.SystemTrayHeight;
            }
            offset.X = initialX;
            offset.Y = initialY;
            Canvas.SetLeft(GridContainer, initialX);
            Canvas.SetTop(GridContainer, initialY);
            ShowHideCloseButton(this.ExpandProperties.useCustomClose);
            // The container is added only after it has been sized.
            GridContainer.Children.Add(ImAdContainer);
        }

        /// <summary>
        /// This method checks and adds the close button on the basis of the input parameters
        /// of the ad.
        /// </summary>
        /// <param name="useCustomClose">CustomClose button for the ad</param>
        private void ShowHideCloseButton(bool useCustomClose)
        {
            if (!useCustomClose)
            {
                ImAdContainer.closeButton.Visibility = Visibility.Visible;
                // Raises the button above siblings with a lower ZIndex so ad content cannot cover
                // it.
                ImAdContainer.closeButton.SetValue(Canvas.ZIndexProperty, 1000);
            }
            else
            {
                ImAdContainer.closeButton.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Starts the orientation depending on the orientation supported by the ad and page.
        /// </summary>
        public void OnOrientationChanged(PageOrientation currentOrientation)
        {

            // While the popup is closed, only the flag reset and PreviousOrientation update at the
            // end run.
            if (OverlayPopup.IsOpen)
            {
                pageCurrentOrientation = currentOrientation;
                // Locked: the ad keeps the orientation it asked for whatever way the page turns,
                // so a landscape ad on a portrait page is rotated.
                if (this.ExpandProperties.lockOrientation)
                {
                    if (SystemTray.IsVisible)
                    {
                        // In landscape the width runs along the long side, so it is capped by
                        // actualHeight minus the tray: 800 - 72 = 728.
                        if (ImAdContainer.Width > actualHeight - AdStrings.SystemTrayLandscapeWidth)
                            ImAdContainer.Width = actualHeight - AdStrings.SystemTrayLandscapeWidth;
                    }
                    // The orientation matches ignoring case, here and in the landscape checks below.
                    if (this.ExpandProperties.orientation.ToLower().Equals("portrait"))
                    {
                        if (portraitAdCoordinates.Equals(new Point(0, 0)))
                        {
                            portraitAdCoordinates = offset;
                        }
                        
                    }

                    // None, PortraitUp and LandscapeLeft all rotate left and LandscapeRight
                    // rotates right; any other orientation leaves the ad as it is.
                    if (this.ExpandProperties.orientation.ToLower().Equals("landscape") && 
                        ((currentOrientation == PageOrientation.PortraitUp) ||
                        (currentOrientation == PageOrientation.None) ||
                        (currentOrientation == PageOrientation.LandscapeLeft)))
                    {
                        RotateLandscapeLeft();
                    }
                    else if (this.ExpandProperties.orientation.ToLower().Equals("landscape") && currentOrientation == PageOrientation.LandscapeRight)
                    {
                        RotateLandscapeRight();
                    }

                }
                else
                {
                    MP = new StackPanel();

                    // Only a panel named MP that is a direct child of the grid counts; otherwise
                    // the new empty panel stays and imMedia keeps its earlier value.
                    if (GridContainer.Children.Contains(GridContainer.FindName("MP") as StackPanel))
                    {
                        MP = GridContainer.FindName("MP") as StackPanel;
                        imMedia = MP.FindName("IMPlayer") as IMMediaPlayer;
                    }

                    switch (currentOrientation)
                    {
                        case PageOrientation.None:
                        case PageOrientation.PortraitUp:

                            Point portraitRotationPoint = new Point();
                            portraitRotationPoint.X = ((double)ExpandProperties.width / 2);
                            portraitRotationPoint.Y = ((double)ExpandProperties.height / 2);
                            // Angle 0 and no translation undo any earlier landscape transform; the
                            // centre has no effect at 0.
                            RotateGrid(portraitRotationPoint, 0, new Point(0, 0));
                            
                            if (SystemTray.IsVisible)
                            {
                                // With the tray showing, height is capped at the screen height
                                // less 32, e.g. 800 - 32 = 768.
                                if (ExpandProperties.height >
                                    actualHeight - AdStrings.SystemTrayHeight)
                                {
                                    ImAdContainer.Height = actualHeight - AdStrings.SystemTrayHeight;
                                }
                                else
                                {
                                    ImAdContainer.Height = ExpandProperties.height;
                                }
                            }
                            else
                            {
                                ImAdContainer.Height = ExpandProperties.height;
                            }
                            ImAdContainer.Width = ExpandProperties.width;
                            // On a later return to portrait the stored size is in landscape order,
                            // so it is swapped back: a 300 wide by 250 high ad stored as 250 by
                            // 300 after SwapHeightWidth gets height 250 and width 300 again. A
                            // full-screen ad takes the whole screen height instead. These values
                            // replace the heights set just above.
                            if (!isFirstTimeExpanded)
                            {
                                double tempVar = this.ExpandProperties.height;
                                if (isFullScreenExpandable)
                                {
                                    this.ExpandProperties.height = actualHeight;
                                }
                                else
                                {
                                    this.ExpandProperties.height = this.ExpandProperties.width;
                                }
                                this.ExpandProperties.width = tempVar;
                                ImAdContainer.Height = this.ExpandProperties.height;
                                ImAdContainer.Width = this.ExpandProperties.width;
                            }
                            if (portraitAdCoordinates.Equals(new Point(0, 0)))
                            {
                                portraitAdCoordinates = offset;
                            }
                            
                            GridContainer.Height = ImAdContainer.Height;
                            GridContainer.Width = ImAdContainer.Width;
                            SetMediaFullScreenHeightWidth();
                            break;
                        // Rotates first, so the rotation sums use the portrait-order width and
                        // height, and swaps afterwards.
                        case PageOrientation.LandscapeRight:

                            RotateLandscapeRight();
                            SwapHeightWidth();
                            SetMediaFullScreenHeightWidth();
                            break;
                        case PageOrientation.LandscapeLeft:
                            RotateLandscapeLeft();
                            SwapHeightWidth();
                            SetMediaFullScreenHeightWidth();
                            break;
                        default:
                            break;
                    }
                }

                ImAdContainer.closeButton.HorizontalAlignment = HorizontalAlignment.Right;
                ImAdContainer.closeButton.VerticalAlignment = VerticalAlignment.Top;
            }
            // PreviousOrientation is written after any SwapHeightWidth call, so that method always
            // sees the orientation from the call before.
            isFirstTimeExpanded = false;
            PreviousOrientation = Helper.GetScreenSize().currentOrientation;
        }



		/// <summary>
		/// Sets the bounds of the view from where the ad is launched.
		/// </summary>
        private void SetOverlayRectangleBounds()
        {
            ScreenSize screenSize = Helper.GetScreenSize();
            InitialExpandOrientation = screenSize.currentOrientation;
            OverlayRect.Height = Application.Current.Host.Content.ActualHeight;
            OverlayRect.Width = Application.Current.Host.Content.ActualWidth;
            // Made fully opaque when the page does not take both orientations and its supported
            // orientation name, lowercased, differs from the ad's; a Portrait page with a
            // "portrait" ad keeps the default opacity.
            if (!(ImAdContainer.InitialPageSupportedOrientation.Equals(SupportedPageOrientation.PortraitOrLandscape)) && 
                !(ImAdContainer.InitialPageSupportedOrientation.ToString().ToLower().Equals(this.ExpandProperties.orientation.ToLower())))
            {
                OverlayRect.Opacity = 1;
            }
        }
        /// <summary>
        /// Passes the current screen size to the media player and, when it is full screen,
        /// stretches the grid to the whole screen; in portrait the grid is shifted down by
        /// screenSize.height minus screenSize.actualHeight.
        /// </summary>
        private void SetMediaFullScreenHeightWidth()
        {
            if (imMedia != null)
            {
                ScreenSize screenSize = Helper.GetScreenSize();
                imMedia.fullScreenHeight = screenSize.actualHeight;
                imMedia.fullScreenWidth = screenSize.actualWidth;
                if (imMedia.isFullScreen)
                {
                    GridContainer.Height = screenSize.actualHeight;
                    GridContainer.Width = screenSize.actualWidth;
                    if (screenSize.currentOrientation == PageOrientation.PortraitUp)
                    {
                        Canvas.SetTop(GridContainer, screenSize.height - screenSize.actualHeight);
                        Canvas.SetLeft(GridContainer, 0);
                    }
                    imMedia.height = screenSize.actualHeight;
                    imMedia.width = screenSize.actualWidth;
                    imMedia.Resize();
                }
            }
        }

        /// <summary>
        /// This method would swap between the height and width of the ad when required.
        /// This case arises when the user is supporting the expand of the ad into landscape mode but
        /// launches the ad in portrait mode.
        /// </summary>
        private void SwapHeightWidth()
        {
            // Acts only for a full-screen ad or after the first call, and only when the last
            // recorded orientation was portrait or None, so a turn from one landscape side to the
            // other does not swap again.
            if (isFullScreenExpandable || !isFirstTimeExpanded)
            {
                if (PreviousOrientation == PageOrientation.None || PreviousOrientation == PageOrientation.PortraitUp)
                {
                    double tempHeight;
                    if (SystemTray.IsVisible)
                    {
                        // With the tray showing the long side loses 72, e.g. height 800 becomes
                        // 728 before it turns into the width.
                        if (ExpandProperties.height >
                            actualHeight - AdStrings.SystemTrayLandscapeWidth)
                        {
                            tempHeight = (actualHeight - AdStrings.SystemTrayLandscapeWidth);
                        }
                        else
                        {
                            tempHeight = ExpandProperties.height;
                        }
                    }
                    else
                    {
                        tempHeight = ExpandProperties.height;
                    }
                    double tempWidth = ExpandProperties.width;
                    ExpandProperties.height = tempWidth;
                    ExpandProperties.width = tempHeight;
                    ImAdContainer.Width = ExpandProperties.width;
                    ImAdContainer.Height = ExpandProperties.height;
                    GridContainer.Height = ImAdContainer.Height;
                    GridContainer.Width = ImAdContainer.Width;

                }
            }
           
        }
		/// <summary>
		/// Rotates the ad to RightLandscape.
		/// </summary>
        private void RotateLandscapeRight()
        {
            // Turns the ad 270 degrees about its own centre, then moves it so it sits against the
            // bottom. With offset (0,0), width 480, height 100 and actualHeight 800: rotationPoint
            // is (240, 290), finalPoint (190, 290), so the translation is (-190, 800 - 290 = 510).
            Canvas.SetTop(GridContainer, offset.Y);
            Canvas.SetLeft(GridContainer, offset.X);

            Point startingpoint = new Point(0, 0);
            Point topRightPoint = new Point(0, 0);
            Point rotationPoint = new Point(0, 0);

            Point finalPoint = new Point(0, 0);

            topRightPoint.X = offset.X + ((double)ExpandProperties.width / 2);
            topRightPoint.Y = offset.Y;
            startingpoint.X = topRightPoint.X;
            startingpoint.Y = offset.Y + ((double)ExpandProperties.height / 2);
            rotationPoint.X = startingpoint.X;
            rotationPoint.Y = startingpoint.Y + ((double)ExpandProperties.width / 2);
            finalPoint.X = rotationPoint.X - ((double)ExpandProperties.height / 2);
            finalPoint.Y = rotationPoint.Y;

            Point centerOfRotation;
            centerOfRotation = new Point();
            centerOfRotation.X = ((double)ExpandProperties.width / 2);
            centerOfRotation.Y = ((double)ExpandProperties.height / 2);

            double tempOffset = actualHeight - finalPoint.Y;
            Point finalTranslatePoint;
            finalTranslatePoint = new Point();
            finalTranslatePoint.X = -finalPoint.X;
            finalTranslatePoint.Y = tempOffset;
            RotateGrid(centerOfRotation, 270, finalTranslatePoint);
            // Records the grid's top-left in root-visual coordinates once, the first time any
            // landscape rotation runs.
            if (landscapeAdCoordinates.Equals(new Point(0,0)))
            {
                GeneralTransform generalTransform = GridContainer.TransformToVisual(Application.Current.RootVisual);
                this.landscapeAdCoordinates = generalTransform.Transform(new Point(0,0));
            }

        }
		/// <summary>
		/// Rotates the ad to LeftLandscape.
		/// </summary>
        private void RotateLandscapeLeft()
        {
            // Turns the ad 90 degrees about its centre. With offset (0,0), width 480, height 100
            // and actualWidth 480: startingpoint (0, 480), rotationPoint (50, 240), finalPoint
            // (50, 190), finalBottomRightPoint (-190, 190), so the translation is (190, 190), or
            // (190, 262) with the tray shown.
            Canvas.SetTop(GridContainer, offset.Y);
            Canvas.SetLeft(GridContainer, offset.X);

            Point startingpoint = new Point(0, 0);
            startingpoint.X = offset.Y;
            startingpoint.Y = actualWidth - offset.X;


            Point topLeftPoint = new Point(0, 0);
            topLeftPoint.X = startingpoint.X + ((double)ExpandProperties.height / 2);
            topLeftPoint.Y = startingpoint.Y;

            Point rotationPoint = new Point(0, 0);
            rotationPoint.X = topLeftPoint.X;
            rotationPoint.Y = topLeftPoint.Y - ((double)ExpandProperties.width / 2);


            Point finalPoint = new Point(0, 0);
            finalPoint.X = rotationPoint.X;
            finalPoint.Y = rotationPoint.Y - ((double)ExpandProperties.height / 2);

            Point finalBottomRightPoint = new Point(0, 0);
            finalBottomRightPoint.X = finalPoint.X - ((double)ExpandProperties.width / 2);
            finalBottomRightPoint.Y = finalPoint.Y;

            Point centerOfRotation;
            centerOfRotation = new Point();
            centerOfRotation.X = ((double)ExpandProperties.width / 2);
            centerOfRotation.Y = ((double)ExpandProperties.height / 2);

            Point finalTranslatePoint;
            finalTranslatePoint = new Point();
            finalTranslatePoint.X = finalBottomRightPoint.Y;
            if (SystemTray.IsVisible)
            {
                finalTranslatePoint.Y = -(finalBottomRightPoint.X) + AdStrings.SystemTrayLandscapeWidth;
            }
            else
            {
                finalTranslatePoint.Y = -(finalBottomRightPoint.X);
            }

            RotateGrid(centerOfRotation, 90, finalTranslatePoint);
            if (landscapeAdCoordinates.Equals(new Point(0, 0)))
            {
                GeneralTransform generalTransform = GridContainer.TransformToVisual(Application.Current.RootVisual);
                this.landscapeAdCoordinates = generalTransform.Transform(new Point(0, 0));
            }

        }

        /// <summary>
        /// Starts the rotation of the ad.
        /// </summary>
        private void RotateGrid(Point rotationPoint, int rotationAngle, Point translatePoint)
        {
            // TransformGroup applies its children in the order added, so the ad is rotated first
            // and then moved in screen axes; assigning a new group replaces the last one, so
            // transforms never build up.
            RotateTransform rotateAnim = new RotateTransform();
            TranslateTransform translateAnim = new TranslateTransform();
            TransformGroup transformGroup = new TransformGroup();

            rotateAnim.CenterX = rotationPoint.X;
            rotateAnim.CenterY = rotationPoint.Y;
            rotateAnim.Angle = rotationAngle;
            transformGroup.Children.Add(rotateAnim);

            translateAnim.X = translatePoint.X;
            translateAnim.Y = translatePoint.Y;
            transformGroup.Children.Add(translateAnim);
            GridContainer.RenderTransform = transformGroup;
        }

        /// <summary>
        /// This method would be called when the user or the ad wants to close the ad.
        /// </summary>
        /// <param name="imAdContainer">Contains the ad to be closed.</param>
        public void CloseAd(IMAdContainer imAdContainer)
        {
            // The argument's button is hidden and the popup shut every time, but the argument is
            // removed from the grid only when the stored container is an expandable ad.
            imAdContainer.closeButton.Visibility = Visibility.Collapsed;
            OverlayPopup.IsOpen = false;
            if (ImAdContainer != null && ImAdContainer.RichMediaAdType == RMAdType.EXPANDABLE_AD)
            {
                if (GridContainer.Children.Contains(imAdContainer))
                {
                    GridContainer.Children.Remove(imAdContainer);
                }
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the event; the popup stays open until a handler calls CloseAd.
            if (OnAdClose != null)
            {
                OnAdClose();
            }
        }

    }
}
