using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    /// <summary>
    /// The measured points of one data set, in pattern order. Subclasses build the list from the
    /// options (DoUpdateList) and rebuild it when an option they depend on changes. Outside code
    /// reads it only; points are replaced by rebuilding, never edited through IList.
    /// </summary>
    public abstract class MeasureCollection : IMeasureCollection, IEnumerable<MeasureDataPoint>, INotifyPropertyChanged, IDisposable
    {
        protected readonly object syncRoot = new object();
        protected List<MeasureDataPoint> items = new List<MeasureDataPoint>();
        protected readonly Type measurePointType;
        readonly bool isPatternIndexed;
        bool disposed;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedEventHandler MeasurementPropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Raised after any point of the collection took a new measurement.
        /// </summary>
        public event EventHandler MeasurementChanged;

        /// <param name="isPatternIndexed">True when each point's PatternIndex names its pattern;
        /// false when the pattern index is the point's position in the list.</param>
        protected MeasureCollection(IColorspace theColorspace, Type pointType, bool isPatternIndexed)
        {
            FullColorspace = theColorspace as Colorspace;
            measurePointType = pointType;
            this.isPatternIndexed = isPatternIndexed;
            if (FullColorspace != null)
            {
                options.PropertyChanged += Options_PropertyChanged;
            }
        }

        public Colorspace FullColorspace { get; private set; }
        public Colorspace Colorspace { get { return FullColorspace; } }
        protected IOptions options { get { return FullColorspace.CS_Options; } }

        /// <summary>
        /// One bit per pattern index; set bits are the patterns this collection measures.
        /// </summary>
        public BitArray PatternMask { get; protected set; } = new BitArray(0);

        public abstract PropertyInfo[] ColorspaceProperties { get; }

        public int Count { get { return items.Count; } }

        public MeasureDataPoint this[int index] { get { return items[index]; } }

        public int IndexOf(MeasureDataPoint point)
        {
            lock (syncRoot)
            {
                return items.IndexOf(point);
            }
        }

        public MeasureDataPoint GetByColorspaceIndex(ulong colorspaceIndex)
        {
            lock (syncRoot)
            {
                return items.FirstOrDefault(point => point.ColorspaceIndex == colorspaceIndex);
            }
        }

        public List<MeasureDataPoint> GetRange(int index, int count)
        {
            lock (syncRoot)
            {
                return items.GetRange(index, count);
            }
        }

        public virtual ulong GetColorspaceIndexFromCollectionIndex(int index)
        {
            return items[index].ColorspaceIndex;
        }

        public virtual int GetCollectionIndexFromPatternIndex(int PatternIndex)
        {
            if (!isPatternIndexed)
            {
                return PatternIndex;
            }
            lock (syncRoot)
            {
                return items.FindIndex(point => point.PatternIndex == PatternIndex);
            }
        }

        /// <summary>
        /// The point measured for a pattern, or null when the collection has none for it.
        /// </summary>
        public MeasureDataPoint GetByPatternIndex(int patternIndex)
        {
            if (isPatternIndexed)
            {
                lock (syncRoot)
                {
                    return items.FirstOrDefault(point => point.PatternIndex == patternIndex);
                }
            }
            return (patternIndex >= 0 && patternIndex < items.Count) ? items[patternIndex] : null;
        }

        public void SetXYZfromPatternIndex(int patternIndex, double X, double Y, double Z)
        {
            GetByPatternIndex(patternIndex)?.data.SetXYZ(X, Y, Z);
        }

        public void SetXYZfromColorspace(ulong colorspaceIndex, double X, double Y, double Z)
        {
            GetByColorspaceIndex(colorspaceIndex)?.data.SetXYZ(X, Y, Z);
        }

        public void SetXYZfromPatternIndex(int patternIndex, SpectrumReadData readData)
        {
            GetByPatternIndex(patternIndex)?.SetSpectrum(readData);
        }

        #region list building
        protected void UpdateList()
        {
            DoUpdateList();
            UpdateLabels();
            OnPropertyChanged(nameof(Count));
        }

        protected abstract void DoUpdateList();

        protected virtual void UpdateLabels()
        {
            lock (syncRoot)
            {
                foreach (var point in items)
                {
                    UpdateLabel(point);
                }
            }
        }

        protected virtual void UpdateLabel(MeasureDataPoint dataPoint)
        {
        }

        void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OptionsChanged(e.PropertyName);
        }

        /// <summary>
        /// Bit depth and range move every code value, so the list is rebuilt; subclasses add the
        /// options their own list depends on.
        /// </summary>
        protected virtual void OptionsChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(IOptions.Is8Bit):
                case nameof(IOptions.IsVideoLevels):
                    UpdateList();
                    break;
            }
        }
        #endregion

        #region events
        protected void OnMeasureDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MeasurementPropertyChanged?.Invoke(sender, e);
        }

        protected void MeasurePointDataUpdated(object sender, EventArgs e)
        {
            OnMeasuredPointUpdated();
        }

        protected virtual void OnMeasuredPointUpdated()
        {
            MeasurementChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region IEnumerable / IList (read only)
        public IEnumerator<MeasureDataPoint> GetEnumerator()
        {
            List<MeasureDataPoint> snapshot;
            lock (syncRoot)
            {
                snapshot = new List<MeasureDataPoint>(items);
            }
            return snapshot.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        object IList.this[int index] { get { return items[index]; } set { throw new NotSupportedException(); } }
        bool IList.IsReadOnly { get { return true; } }
        bool IList.IsFixedSize { get { return true; } }
        int IList.Add(object value) { throw new NotSupportedException(); }
        void IList.Clear() { throw new NotSupportedException(); }
        void IList.Insert(int index, object value) { throw new NotSupportedException(); }
        void IList.Remove(object value) { throw new NotSupportedException(); }
        void IList.RemoveAt(int index) { throw new NotSupportedException(); }
        bool IList.Contains(object value) { return items.Contains(value as MeasureDataPoint); }
        int IList.IndexOf(object value) { return items.IndexOf(value as MeasureDataPoint); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        object ICollection.SyncRoot { get { return syncRoot; } }
        bool ICollection.IsSynchronized { get { return false; } }
        #endregion

        #region IDisposable
        protected virtual void DisposeManaged()
        {
            if (FullColorspace != null)
            {
                options.PropertyChanged -= Options_PropertyChanged;
            }
            lock (syncRoot)
            {
                foreach (var point in items)
                {
                    point.PropertyChanged -= OnMeasureDataPropertyChanged;
                    point.MeasurementUpdated -= MeasurePointDataUpdated;
                }
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                DisposeManaged();
            }
        }
        #endregion
    }
}
