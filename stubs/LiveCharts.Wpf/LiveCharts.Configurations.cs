// Stands in for namespace LiveCharts.Configurations of the LiveCharts 0.9 library: the mapper
// that says how a chart reads X, Y and colours from a value.
using System;

namespace LiveCharts.Configurations
{
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }

    public class CartesianMapper<T>
    {
        public Func<T, double> XSelector { get; private set; }

        public Func<T, double> YSelector { get; private set; }

        public Func<T, object> FillSelector { get; private set; }

        public Func<T, object> StrokeSelector { get; private set; }

        public CartesianMapper<T> X(Func<T, double> predicate)
        {
            XSelector = predicate;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            YSelector = predicate;
            return this;
        }

        public CartesianMapper<T> Fill(Func<T, object> predicate)
        {
            FillSelector = predicate;
            return this;
        }

        public CartesianMapper<T> Stroke(Func<T, object> predicate)
        {
            StrokeSelector = predicate;
            return this;
        }
    }
}
