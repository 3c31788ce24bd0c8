// Stand-in for the SciChart WPF charting library (a renderer, not served): data series and
// ranges. Data series keep their data for real; nothing is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SciChart.Data.Model
{
    public class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets a field and notifies when the value changes.
        /// </summary>
        protected void Set<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
    }

    public class DoubleRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; }
        public double Max { get; }
    }
}

namespace SciChart.Core.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable) => enumerable == null || !enumerable.Any();

        public static bool IsEmpty<T>(this IEnumerable<T> enumerable) => !enumerable.Any();
    }
}

namespace SciChart.Charting.Model.DataSeries
{
    public interface IPointMetadata
    {
    }

    public interface IDataSeries
    {
        string SeriesName { get; }
        int Count { get; }
    }

    /// <summary>
    /// Suspensions nest; the series counts as suspended until every one is disposed.
    /// </summary>
    public abstract class DataSeries : IDataSeries
    {
        private int _suspensions;

        public string SeriesName { get; set; }
        public abstract int Count { get; }
        public bool IsSuspended => _suspensions > 0;

        public IDisposable SuspendUpdates()
        {
            _suspensions++;
            return new Suspension(this);
        }

        /// <summary>
        /// Asks the surface showing this series to redraw; the stand-in draws nothing.
        /// </summary>
        public void InvalidateParentSurface()
        {
        }

        private sealed class Suspension : IDisposable
        {
            private DataSeries _series;

            public Suspension(DataSeries series) => _series = series;

            public void Dispose()
            {
                if (_series != null)
                {
                    _series._suspensions--;
                    _series = null;
                }
            }
        }
    }

    /// <summary>
    /// X values must be appended in ascending order unless AcceptsUnsortedData is set.
    /// </summary>
    public class XyDataSeries<TX, TY> : DataSeries where TX : IComparable where TY : IComparable
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();

        public bool AcceptsUnsortedData { get; set; }
        public override int Count => _xValues.Count;
        public IList<TX> XValues => _xValues;
        public IList<TY> YValues => _yValues;
        public IComparable YMin => _yValues.Count == 0 ? default(TY) : _yValues.Min();
        public IComparable YMax => _yValues.Count == 0 ? default(TY) : _yValues.Max();

        public void Append(TX x, TY y)
        {
            if (!AcceptsUnsortedData && _xValues.Count > 0 && x.CompareTo(_xValues[^1]) < 0)
            {
                throw new InvalidOperationException("Data appended to the series is not sorted in X.");
            }

            _xValues.Add(x);
            _yValues.Add(y);
        }

        public void Update(int index, TY y) => _yValues[index] = y;

        public void Clear()
        {
            _xValues.Clear();
            _yValues.Clear();
        }
    }

    public class XyDataSeries<T> : XyDataSeries<T, T> where T : IComparable
    {
    }

    public class XyzDataSeries<TX, TY, TZ> : DataSeries where TX : IComparable where TY : IComparable where TZ : IComparable
    {
        public override int Count => XValues.Count;
        public IList<TX> XValues { get; } = new List<TX>();
        public IList<TY> YValues { get; } = new List<TY>();
        public IList<TZ> ZValues { get; } = new List<TZ>();
    }
}

namespace SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries
{
    /// <summary>
    /// A heat map over the caller's array, which the caller keeps writing into; cell [row, column]
    /// lies at x = xStart + column * xStep, y = yStart + row * yStep.
    /// </summary>
    public class UniformHeatmapDataSeries<TX, TY, TZ> : DataSeries
    {
        private readonly TZ[,] _zValues;

        public UniformHeatmapDataSeries(TZ[,] zValues, TX xStart, TX xStep, TY yStart, TY yStep)
        {
            _zValues = zValues;
        }

        public override int Count => _zValues.Length;
    }
}
