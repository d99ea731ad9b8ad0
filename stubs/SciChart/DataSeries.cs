// Stand-in for SciChart's data series (SciChart.Charting.Model.DataSeries): X/Y (and X/Y/Y1) value lists
// with the change event the chart listens to, and index search over the sorted X values.
using System;
using System.Collections;
using System.Collections.Generic;
using SciChart.Charting.Common.Extensions;

namespace SciChart.Charting.Common.Extensions
{
    public enum SearchMode { Exact, Nearest }
}

namespace SciChart.Charting.Model.DataSeries
{
    public enum DataSeriesUpdate { DataChanged, DataSeriesCleared }

    public class DataSeriesChangedEventArgs : EventArgs
    {
        public DataSeriesChangedEventArgs(DataSeriesUpdate update)
        {
            DataSeriesUpdate = update;
        }

        public DataSeriesUpdate DataSeriesUpdate { get; private set; }
    }

    public interface IDataSeries
    {
        IList XValues { get; }
        /// <summary>The Y value lists (Y, and Y1 where the series has it).</summary>
        IList[] ValueLists { get; }
        int Count { get; }
        event EventHandler<DataSeriesChangedEventArgs> DataSeriesChanged;
    }

    public abstract class DataSeriesBase<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        protected readonly List<TX> _xValues;
        protected readonly List<TY> _yValues;

        protected DataSeriesBase(int capacity)
        {
            _xValues = new List<TX>(capacity);
            _yValues = new List<TY>(capacity);
        }

        public event EventHandler<DataSeriesChangedEventArgs> DataSeriesChanged;

        public IList<TX> XValues { get { return _xValues; } }
        IList IDataSeries.XValues { get { return _xValues; } }
        public IList<TY> YValues { get { return _yValues; } }
        IList[] IDataSeries.ValueLists { get { return ValueLists(); } }
        public int Count { get { return _xValues.Count; } }

        /// <summary>Smallest X value; the default of TX when empty.</summary>
        public TX XMin { get { return Extreme(_xValues, -1); } }
        /// <summary>Largest X value; the default of TX when empty.</summary>
        public TX XMax { get { return Extreme(_xValues, 1); } }

        /// <summary>Y value of the last point, null when empty.</summary>
        public IComparable LatestYValue { get { return _yValues.Count == 0 ? null : (IComparable)_yValues[_yValues.Count - 1]; } }

        protected virtual IList[] ValueLists()
        {
            return new IList[] { _yValues };
        }

        public virtual void Clear()
        {
            _xValues.Clear();
            _yValues.Clear();
            OnDataSeriesChanged(DataSeriesUpdate.DataSeriesCleared);
        }

        /// <summary>
        /// Index of x in the X values (taken as sorted ascending): Exact gives -1 when x is not there,
        /// Nearest the index of the closest value (-1 only when the series is empty).
        /// </summary>
        public int FindIndex(TX x, SearchMode searchMode)
        {
            int index = _xValues.BinarySearch(x, Comparer<TX>.Default);
            if (index >= 0)
                return index;
            if (searchMode == SearchMode.Exact || _xValues.Count == 0)
                return -1;
            int above = ~index;
            if (above >= _xValues.Count)
                return _xValues.Count - 1;
            if (above == 0)
                return 0;
            int below = above - 1;
            return Distance(_xValues[above], x) < Distance(x, _xValues[below]) ? above : below;
        }

        protected void OnDataSeriesChanged(DataSeriesUpdate update)
        {
            var handler = DataSeriesChanged;
            if (handler != null)
                handler(this, new DataSeriesChangedEventArgs(update));
        }

        private static double Distance(TX high, TX low)
        {
            object h = high, l = low;
            if (h is DateTime)
                return ((DateTime)h - (DateTime)l).Ticks;
            return Convert.ToDouble(h) - Convert.ToDouble(l);
        }

        private static TX Extreme(List<TX> values, int sign)
        {
            if (values.Count == 0)
                return default(TX);
            TX result = values[0];
            foreach (TX v in values)
                if (v.CompareTo(result) * sign > 0)
                    result = v;
            return result;
        }
    }

    public class XyDataSeries<TX, TY> : DataSeriesBase<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public XyDataSeries() : this(0) { }

        public XyDataSeries(int capacity) : base(capacity) { }

        public void Append(TX x, TY y)
        {
            _xValues.Add(x);
            _yValues.Add(y);
            OnDataSeriesChanged(DataSeriesUpdate.DataChanged);
        }

        public void Insert(int index, TX x, TY y)
        {
            _xValues.Insert(index, x);
            _yValues.Insert(index, y);
            OnDataSeriesChanged(DataSeriesUpdate.DataChanged);
        }
    }

    public class XyyDataSeries<TX, TY> : DataSeriesBase<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TY> _y1Values = new List<TY>();

        public XyyDataSeries() : base(0) { }

        public IList<TY> Y1Values { get { return _y1Values; } }

        public void Append(TX x, TY y, TY y1)
        {
            _xValues.Add(x);
            _yValues.Add(y);
            _y1Values.Add(y1);
            OnDataSeriesChanged(DataSeriesUpdate.DataChanged);
        }

        public void Insert(int index, TX x, TY y, TY y1)
        {
            _xValues.Insert(index, x);
            _yValues.Insert(index, y);
            _y1Values.Insert(index, y1);
            OnDataSeriesChanged(DataSeriesUpdate.DataChanged);
        }

        protected override IList[] ValueLists()
        {
            return new IList[] { _yValues, _y1Values };
        }

        public override void Clear()
        {
            _y1Values.Clear();
            base.Clear();
        }
    }
}
