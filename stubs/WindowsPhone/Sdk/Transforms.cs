// Stands in for the phone platform: the transforms and the plane projection the ad SDK sets, kept as values.
using System.Collections.Generic;

namespace System.Windows.Media
{
    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class TranslateTransform : Transform
    {
        /// <summary>
        /// Only X has a DependencyProperty here; the platform's TranslateTransform also has
        /// YProperty.
        /// </summary>
        public static readonly DependencyProperty XProperty = new DependencyProperty("X", typeof(TranslateTransform));
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class TransformGroup : Transform
    {
        public List<Transform> Children { get; } = new List<Transform>();
    }

    public class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty = new DependencyProperty("RotationX", typeof(PlaneProjection));
        public static readonly DependencyProperty RotationYProperty = new DependencyProperty("RotationY", typeof(PlaneProjection));
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double CenterOfRotationX { get; set; } = 0.5;
        public double CenterOfRotationY { get; set; } = 0.5;
    }
}
