using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InstrumentManager.UControls
{
    public class VectorIcon : Control
    {
        public static readonly DependencyProperty IconGeometryProperty = DependencyProperty.Register(nameof(IconGeometry), typeof(Geometry), typeof(VectorIcon));
        public Geometry IconGeometry { get => (Geometry)GetValue(IconGeometryProperty); set => SetValue(IconGeometryProperty, value); }
    }
}
