// Stands in for namespace LiveCharts of the LiveCharts 0.9 library: the value and series
// collections and the global mapper registry that the charts read.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> collection) : base(collection)
        {
        }
    }

    public class ChartPoint
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    public class SeriesCollection : ObservableCollection<Wpf.Series>
    {
    }

    public enum SeriesOrientation
    {
        All
    }

    public static class Charting
    {
        private static readonly Dictionary<Type, object> Configurations = new Dictionary<Type, object>();

        // A later call for the same type replaces the earlier mapper.
        public static void For<T>(object config, SeriesOrientation orientation = SeriesOrientation.All)
        {
            Configurations[typeof(T)] = config;
        }
    }
}
