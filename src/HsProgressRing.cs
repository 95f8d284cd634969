/*
 * Draws a spinner: a 40 by 40 element that its own render transform turns a full circle each
 * second, forever, while OnRender paints a grey ring with a blue dot on its top.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// A grey ring with a blue dot on it, turned once a second.
    /// </summary>
    public class HsProgressRing : FrameworkElement
    {
        public HsProgressRing()
        {
            Width = 40;
            Height = 40;
            RotateTransform rotate = new RotateTransform();
            RenderTransform = rotate;
            // Turning about the centre keeps the ring in place rather than swinging it round the
            // top-left corner.
            RenderTransformOrigin = new Point(0.5, 0.5);
            rotate.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);
            // Taking 4 off keeps the 4-wide pen and the dot inside the box: at 40 by 40 the radius
            // is 16.
            double radius = Math.Min(ActualWidth, ActualHeight) / 2 - 4;
            drawingContext.DrawEllipse(null, new Pen(Brushes.LightGray, 4), center, radius, radius);
            drawingContext.DrawEllipse(Brushes.SteelBlue, null, new Point(center.X, center.Y - radius), 4, 4);
        }
    }
}
