// Stands in for namespace LiveCharts.Defaults of the LiveCharts 0.9 library: a point whose
// coordinates can be changed in place.
namespace LiveCharts.Defaults
{
    public class ObservablePoint
    {
        public ObservablePoint()
        {
        }

        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
