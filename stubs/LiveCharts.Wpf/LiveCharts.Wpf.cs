// Stands in for namespace LiveCharts.Wpf of the LiveCharts 0.9 library. The chart holds its
// series, axes and settings so that the code filling them runs and they can be read back; it
// draws nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Series, AxisX, AxisY and the settings below are plain properties in this stub, while
    /// LiveCharts declares them as dependency properties, so bindings and styles cannot set them
    /// here.
    /// </summary>
    public class CartesianChart : Control
    {
        public SeriesCollection Series { get; set; } = new SeriesCollection();

        public AxesCollection AxisX { get; set; } = new AxesCollection();

        public AxesCollection AxisY { get; set; } = new AxesCollection();

        public bool DisableAnimations { get; set; }

        public bool Hoverable { get; set; } = true;

        public UserControl DataTooltip { get; set; }
    }

    public abstract class Series : FrameworkElement
    {
        public IList Values { get; set; }

        public object Configuration { get; set; }

        public Brush Stroke { get; set; }

        public Brush Fill { get; set; }

        public double StrokeThickness { get; set; }
    }

    public class LineSeries : Series
    {
        public double PointGeometrySize { get; set; }

        public double LineSmoothness { get; set; }
    }

    public class ColumnSeries : Series
    {
    }

    public class Axis : FrameworkElement
    {
        public string Title { get; set; }

        public Brush Foreground { get; set; }

        public System.Func<double, string> LabelFormatter { get; set; }

        public Separator Separator { get; set; }

        public SectionsCollection Sections { get; set; } = new SectionsCollection();
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    public class Separator : FrameworkElement
    {
        public Brush Stroke { get; set; }

        public double Step { get; set; }
    }

    public class AxisSection : FrameworkElement
    {
        public double Value { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }

    public class SectionsCollection : ObservableCollection<AxisSection>
    {
    }
}
