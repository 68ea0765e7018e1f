/*
 * Plays a one-shot entry animation on an ad container, chosen by the animation type in the
 * animation data. Animate hands off to one of four helpers. Each helper builds a DoubleAnimation
 * or key-frame animation, targets it at a fresh projection, a fresh transform or the container's
 * Opacity, wraps it in its own Storyboard and starts it at once. The curl and flip helpers replace
 * the container's Projection and the slide helper replaces its RenderTransform, so any earlier
 * value there is lost. Every animation runs for 0.5 seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// Different animations that can be applied on the 
    /// web view
    /// </summary>
    internal static class AdAnimation
    {
        /// <summary>
        /// Durations are in seconds, and the fade reuses the slide-in value.
        /// </summary>
        public const double SLIDE_IN_TIME_DURATION = 0.5;
        public const double CURL_TIME_DURATION = 0.5;
        public const double FLIP_TIME_DURATION = 0.5;

        internal static void Animate(IMAdContainer adContainer, AnimationData animationData)
        {
            // NONE and any value not listed match no case, so the container is left untouched.
            switch (animationData.AdAnimationType)
            {
                case IMAdAnimationType.CURL_UP:
                case IMAdAnimationType.CURL_DOWN:
                    Curl(adContainer, animationData);
                    break;

                case IMAdAnimationType.SLIDE_IN_LEFT:
                case IMAdAnimationType.SLIDE_IN_RIGHT:
                    SlideIn(adContainer, animationData);
                    break;

                case IMAdAnimationType.FLIP_FROM_LEFT:
                case IMAdAnimationType.FLIP_FROM_RIGHT:
                    Flip(adContainer, animationData);
                    break;

                case IMAdAnimationType.FADE_OUT:
                    Fade(adContainer, animationData);
                    break;
            }
        }

        private static void Curl(IMAdContainer adContainer, AnimationData animationData)
        {
            // Curl turns the container about its horizontal axis. RotationX goes from 90 (CURL_UP)
            // or -90 (CURL_DOWN), where the plane is edge-on and unseen, to 0, where it lies flat.
            // The pivot's X moves from the default 0.5 to the left edge.
            PlaneProjection proj = new PlaneProjection();
            proj.CenterOfRotationX = 0;
            adContainer.Projection = proj;
            DoubleAnimation rotationAnimation = new DoubleAnimation();
            rotationAnimation.Duration = new Duration(TimeSpan.FromSeconds(CURL_TIME_DURATION));
            if (animationData.AdAnimationType == IMAdAnimationType.CURL_DOWN) 
            {

                rotationAnimation.From = -90;
            }
            else 
            {
                rotationAnimation.From = 90;
            }
            rotationAnimation.To = 0;
            Storyboard.SetTarget(rotationAnimation, proj);
            Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationXProperty));
            Storyboard s1 = new Storyboard();
            s1.Children.Add(rotationAnimation);
            s1.Begin();
            // This clears only the local reference; the projection stays on the container and
            // keeps being animated.
            proj = null;
        }

        private static void Flip(IMAdContainer adContainer, AnimationData animationData)
        {
            // Flip turns about the vertical axis with the pivot's Y at the top edge. RotationY
            // runs from -90 for FLIP_FROM_LEFT, or 90 otherwise, down to 0.
            PlaneProjection proj = new PlaneProjection();
            proj.CenterOfRotationY = 0;
            adContainer.Projection = proj;
            DoubleAnimation rotationAnimation = new DoubleAnimation();
            rotationAnimation.Duration = new Duration(TimeSpan.FromSeconds(FLIP_TIME_DURATION));
            if (animationData.AdAnimationType == IMAdAnimationType.FLIP_FROM_LEFT)
            {

                rotationAnimation.From = -90;
            }
            else
            {
                rotationAnimation.From = 90;
            }
            rotationAnimation.To = 0;
            Storyboard.SetTarget(rotationAnimation, proj);
            Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationYProperty));
            Storyboard s1 = new Storyboard();
            s1.Children.Add(rotationAnimation);
            s1.Begin();

        }

        private static void Fade(IMAdContainer adContaine, AnimationData animationData)
        {

            // Two key frames take Opacity from 0 at time zero to 1 at 0.5 s, and with no easing
            // function set the value changes linearly between them.
            DoubleAnimationUsingKeyFrames fade = new DoubleAnimationUsingKeyFrames();
            EasingDoubleKeyFrame initialKeyFrame = new EasingDoubleKeyFrame();
            initialKeyFrame.Value = 0;
            initialKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0));
            fade.KeyFrames.Add(initialKeyFrame);
            EasingDoubleKeyFrame finalKeyFrame = new EasingDoubleKeyFrame();
            finalKeyFrame.Value = 1;
            finalKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(SLIDE_IN_TIME_DURATION));
            fade.KeyFrames.Add(finalKeyFrame);
            // The target is the container itself and the property is named by a string, so it
            // resolves to the element's Opacity at run time.
            Storyboard.SetTarget(fade, adContaine);
            Storyboard.SetTargetProperty(fade, new PropertyPath("Opacity"));
            Storyboard s1 = new Storyboard();
            s1.Children.Add(fade);
            s1.Begin();
        }

        private static void SlideIn(IMAdContainer aDContainer, AnimationData animationData)
        {
            // A new TranslateTransform replaces the container's RenderTransform. X starts one
            // container width off-screen and ends at 0: with Width 320 it starts at -320 for
            // SLIDE_IN_LEFT, or +320 otherwise.
            TranslateTransform SlideIn = new TranslateTransform();
            aDContainer.RenderTransform = SlideIn;

            DoubleAnimation SlideInAnimation = new DoubleAnimation();
            SlideInAnimation.Duration = new Duration(TimeSpan.FromSeconds(SLIDE_IN_TIME_DURATION));
            if (animationData.AdAnimationType == IMAdAnimationType.SLIDE_IN_LEFT)
            {

                SlideInAnimation.From = aDContainer.Width * -1;
            }
            else
            {
                SlideInAnimation.From = aDContainer.Width;
            }
            SlideInAnimation.To = 0;
            Storyboard.SetTarget(SlideInAnimation, SlideIn);
            Storyboard.SetTargetProperty(SlideInAnimation, new PropertyPath(TranslateTransform.XProperty));
            // The storyboard's default HoldEnd fill keeps X at 0 after the animation ends.
            Storyboard s1 = new Storyboard();
            s1.Children.Add(SlideInAnimation);
            s1.Begin();
        }

        
    }
}
