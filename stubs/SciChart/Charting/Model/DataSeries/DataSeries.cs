// Stand-in for SciChart.Charting.Model.DataSeries (not served): the point lists that 009's charts fill.
// XyDataSeries keeps the points appended, updates them by index or by x value, and reports updates
// through DataSeriesChanged; XRange/YRange give the extent of the values. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries
{
    public interface IPointMetadata
    {
        bool IsSelected { get; set; }
    }

    public enum RangeMode
    {
        None
    }

    public enum DataSeriesAction
    {
        Update
    }

    public enum DataSeriesUpdate
    {
        Y
    }

    public class DataSeriesChangedEventArgs : EventArgs
    {
        public DataSeriesChangedEventArgs(DataSeriesAction dataSeriesAction, DataSeriesUpdate dataSeriesUpdate, int startIndex, int changedItemsCount)
        {
            DataSeriesAction = dataSeriesAction;
            DataSeriesUpdate = dataSeriesUpdate;
            StartIndex = startIndex;
            ChangedItemsCount = changedItemsCount;
        }

        public DataSeriesAction DataSeriesAction { get; }

        public DataSeriesUpdate DataSeriesUpdate { get; }

        public int StartIndex { get; }

        public int ChangedItemsCount { get; }
    }

    public interface IDataSeries
    {
        int Count { get; }

        IList XValues { get; }

        IList YValues { get; }

        IList<IPointMetadata> Metadata { get; }

        /// <summary>Min and max of the x values; null when the series is empty.</summary>
        IRange XRange { get; }

        /// <summary>Min and max of the y values; null when the series is empty.</summary>
        IRange YRange { get; }

        /// <summary>Asks the surface showing the series to redraw; the stand-in draws nothing.</summary>
        void InvalidateParentSurface(RangeMode rangeMode);
    }

    public class XyDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();
        private readonly List<IPointMetadata> _metadata = new List<IPointMetadata>();

        public event EventHandler<DataSeriesChangedEventArgs> DataSeriesChanged;

        public int Count
        {
            get { return _xValues.Count; }
        }

        public IList<TX> XValues
        {
            get { return _xValues; }
        }

        public IList<TY> YValues
        {
            get { return _yValues; }
        }

        IList IDataSeries.XValues
        {
            get { return _xValues; }
        }

        IList IDataSeries.YValues
        {
            get { return _yValues; }
        }

        public IList<IPointMetadata> Metadata
        {
            get { return _metadata; }
        }

        public IRange XRange
        {
            get { return Count == 0 ? null : RangeFactory.NewRange(_xValues.Min(), _xValues.Max()); }
        }

        public IRange YRange
        {
            get { return Count == 0 ? null : RangeFactory.NewRange(_yValues.Min(), _yValues.Max()); }
        }

        public void Append(TX x, TY y)
        {
            Append(x, y, null);
        }

        public void Append(TX x, TY y, IPointMetadata metadata)
        {
            _xValues.Add(x);
            _yValues.Add(y);
            _metadata.Add(metadata);
        }

        /// <summary>Sets the y value of the point at <paramref name="index"/>.</summary>
        public void Update(int index, TY y)
        {
            _yValues[index] = y;
            DataSeriesChanged?.Invoke(this, new DataSeriesChangedEventArgs(DataSeriesAction.Update, DataSeriesUpdate.Y, index, 1));
        }

        /// <summary>Sets the y value of the first point whose x value is <paramref name="x"/>; does nothing when there is none.</summary>
        public void Update(TX x, TY y)
        {
            int index = _xValues.IndexOf(x);
            if (index >= 0)
            {
                Update(index, y);
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>Removes every point; <paramref name="invalidateParentSurface"/> asks for a redraw, which the stand-in never does.</summary>
        public void Clear(bool invalidateParentSurface)
        {
            _xValues.Clear();
            _yValues.Clear();
            _metadata.Clear();
            if (invalidateParentSurface)
            {
                InvalidateParentSurface(RangeMode.None);
            }
        }

        public void InvalidateParentSurface(RangeMode rangeMode)
        {
        }
    }
}
