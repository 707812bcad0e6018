/*
 * A control that draws a single Geometry filled and scaled into its padded area. AffectsRender on
 * IconGeometry makes a new geometry redraw the control without any other call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InstrumentManager.UControls
{
    public class VectorIcon : Control
    {
        public static readonly DependencyProperty IconGeometryProperty =
            DependencyProperty.Register("IconGeometry",
                typeof(Geometry),
                typeof(VectorIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public Geometry IconGeometry
        {
            get => (Geometry)GetValue(IconGeometryProperty);
            set => SetValue(IconGeometryProperty, value);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Without a set Width or Height, the icon is as wide as it is high.
            double width = double.IsInfinity(constraint.Width) ? constraint.Height : constraint.Width;
            // For a constraint of (Infinity, 32), both sides become 32. When both sides are
            // unbounded, the size is 0 by 0.
            double height = double.IsInfinity(constraint.Height) ? constraint.Width : constraint.Height;
            return new Size(double.IsInfinity(width) ? 0 : width, double.IsInfinity(height) ? 0 : height);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // An empty geometry has no size to scale from, so nothing is drawn.
            if (IconGeometry == null || IconGeometry.Bounds.IsEmpty)
                return;

            // The geometry is scaled to fit inside the padding, keeping its proportions, and is
            // filled with the background brush, or the foreground when there is none.
            Rect box = new Rect(Padding.Left, Padding.Top,
                Math.Max(0, ActualWidth - Padding.Left - Padding.Right),
                Math.Max(0, ActualHeight - Padding.Top - Padding.Bottom));
            Rect bounds = IconGeometry.Bounds;
            // The smaller ratio wins, so the whole shape fits. In a 20×20 box, a 10×5 shape gets a
            // scale of 2 and is drawn at 20×10.
            double scale = Math.Min(box.Width / bounds.Width, box.Height / bounds.Height);

            // The translation centres the scaled shape and cancels the shape's own offset. In the
            // example above, the vertical gap is (20 − 10) / 2 = 5.
            drawingContext.PushTransform(new TranslateTransform(
                box.X + (box.Width - bounds.Width * scale) / 2 - bounds.X * scale,
                box.Y + (box.Height - bounds.Height * scale) / 2 - bounds.Y * scale));
            // Because the scale is pushed after the translate, it applies to the geometry first,
            // and the translation is in unscaled box units.
            drawingContext.PushTransform(new ScaleTransform(scale, scale));
            drawingContext.DrawGeometry(Background ?? Foreground, null, IconGeometry);
            // There are two pops for the two pushed transforms.
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }
}
