using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// A run of patterns and their measurements. The pattern cursor walks the set bits of the
    /// pattern mask; the static helpers move the cursors of several data sets (one per context)
    /// in step.
    /// </summary>
    public abstract class CalDataSet : INotifyPropertyChanged, IDisposable
    {
        protected readonly object syncRoot = new object();
        protected IOptionsProvider theOptionsProvider;
        protected readonly RunType theType;
        protected BitArray patternMask = new BitArray(0);
        protected bool InRestore;
        int _PatternCursor;
        bool disposed;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PatternCursorEventHandler CursorMoved;
        public event EventHandler DataChanged;

        protected CalDataSet(Colorspace colorspace, RunType runType, IOptionsProvider optionsProvider)
        {
            ColorSpace = colorspace;
            theType = runType;
            theOptionsProvider = optionsProvider;
        }

        public object SyncRoot { get { return syncRoot; } }
        public Colorspace ColorSpace { get; protected set; }
        public RunType TheRunType { get { return theType; } }
        public MeasureCollection Measurements { get; protected set; }
        public IUI_OptionsSource UI_Options { get { return theOptionsProvider.Options.UI_Options; } }

        public virtual int PatternCursor
        {
            get { return _PatternCursor; }
            protected set
            {
                if (_PatternCursor != value)
                {
                    _PatternCursor = value;
                    OnPropertyChanged(nameof(PatternCursor));
                }
            }
        }

        public int GetCursorPosition()
        {
            return PatternCursor;
        }

        #region cursor
        /// <summary>
        /// Moves to the next pattern in the mask; false (cursor unchanged) when none is left.
        /// </summary>
        internal virtual bool NextPattern()
        {
            lock (syncRoot)
            {
                for (int i = PatternCursor + 1; i < patternMask.Count; i++)
                {
                    if (patternMask[i])
                    {
                        PatternCursor = i;
                        OnCursorMoved();
                        return true;
                    }
                }
                return false;
            }
        }

        internal virtual bool PrevPattern()
        {
            lock (syncRoot)
            {
                for (int i = System.Math.Min(PatternCursor, patternMask.Count) - 1; i >= 0; i--)
                {
                    if (patternMask[i])
                    {
                        PatternCursor = i;
                        OnCursorMoved();
                        return true;
                    }
                }
                return false;
            }
        }

        internal virtual bool GoToFirstPattern()
        {
            lock (syncRoot)
            {
                for (int i = 0; i < patternMask.Count; i++)
                {
                    if (patternMask[i])
                    {
                        PatternCursor = i;
                        OnCursorMoved();
                        return true;
                    }
                }
                return false;
            }
        }

        internal virtual bool GoToLastPattern()
        {
            lock (syncRoot)
            {
                for (int i = patternMask.Count - 1; i >= 0; i--)
                {
                    if (patternMask[i])
                    {
                        PatternCursor = i;
                        OnCursorMoved();
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Moves to a pattern the mask holds; false (cursor unchanged) for any other index.
        /// </summary>
        internal virtual bool SetPosition(int Pos)
        {
            lock (syncRoot)
            {
                if (Pos < 0 || Pos >= patternMask.Count || !patternMask[Pos])
                {
                    return false;
                }
                PatternCursor = Pos;
                OnCursorMoved();
                return true;
            }
        }
        #endregion

        #region measurements
        internal virtual ISourcePattern GetCurrentPattern()
        {
            MeasureDataPoint point = GetCurrentSingleMeasure();
            if (point == null)
            {
                return null;
            }
            return new RGB_SourcePattern
            {
                Is8Bit = theOptionsProvider.Options.Is8Bit,
                IsVideoLevel = theOptionsProvider.Options.IsVideoLevels,
                RedLevel = point.RedIndex,
                GreenLevel = point.GreenIndex,
                BlueLevel = point.BlueIndex,
                PatternName = point.Label,
            };
        }

        public MeasureDataPoint CurrentSingleMeasure { get { return GetCurrentSingleMeasure(); } }

        public virtual MeasureDataPoint GetCurrentSingleMeasure()
        {
            return GetSingleMeasure(PatternCursor);
        }

        public virtual MeasureDataPoint GetSingleMeasure(int index)
        {
            return Measurements.GetByPatternIndex(index);
        }

        public virtual bool TryGetSingleMeasure(int index, out MeasureDataPoint point)
        {
            point = (index >= 0 && index < patternMask.Count && patternMask[index]) ? GetSingleMeasure(index) : null;
            return point != null;
        }

        internal abstract void SetData(int setIndex, ReadResult lastRead);

        internal void SetCurrentData(ReadResult lastRead)
        {
            SetData(PatternCursor, lastRead);
        }

        public virtual void ClearData()
        {
            ColorSpace?.ClearData();
            OnDataChanged();
        }

        internal abstract bool AllDataInitialized();
        internal abstract bool CurrentDataInitialized();
        internal abstract XML_CalDataSet GetSerializedData();
        internal abstract bool RestoreSerializedData(XML_CalDataSet PersistedData);
        #endregion

        #region events
        internal virtual void UpdateActiveDataPoints()
        {
        }

        protected virtual void myMeasurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateActiveDataPoints();
        }

        protected void Measurements_MeasurementChanged(object sender, EventArgs e)
        {
            OnDataChanged();
        }

        protected virtual void OnCursorMoved()
        {
            OnPropertyChanged(nameof(CurrentSingleMeasure));
            CursorMoved?.Invoke(this, new PatternCursorEventArgs(PatternCursor));
        }

        protected virtual void OnDataChanged()
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region several data sets in step
        /// <summary>
        /// Takes every set's lock in array order; UnlockData releases them.
        /// </summary>
        public static void LockData(CalDataSet[] dataSets)
        {
            foreach (var dataSet in dataSets)
            {
                Monitor.Enter(dataSet.syncRoot);
            }
        }

        public static void UnlockData(CalDataSet[] dataSets)
        {
            foreach (var dataSet in dataSets.Reverse())
            {
                Monitor.Exit(dataSet.syncRoot);
            }
        }

        /// <summary>
        /// Moves every set on; true only when every set had a next pattern.
        /// </summary>
        public static bool NextPattern(CalDataSet[] dataSets)
        {
            return ForAll(dataSets, dataSet => dataSet.NextPattern());
        }

        public static bool PrevPattern(CalDataSet[] dataSets)
        {
            return ForAll(dataSets, dataSet => dataSet.PrevPattern());
        }

        public static bool GoToFirstPattern(CalDataSet[] dataSets)
        {
            return ForAll(dataSets, dataSet => dataSet.GoToFirstPattern());
        }

        public static bool GoToLastPattern(CalDataSet[] dataSets)
        {
            return ForAll(dataSets, dataSet => dataSet.GoToLastPattern());
        }

        public static bool SetPosition(int position, CalDataSet[] dataSets)
        {
            return ForAll(dataSets, dataSet => dataSet.SetPosition(position));
        }

        static bool ForAll(CalDataSet[] dataSets, Func<CalDataSet, bool> move)
        {
            bool all = dataSets.Length > 0;
            LockData(dataSets);
            try
            {
                foreach (var dataSet in dataSets)
                {
                    all &= move(dataSet);
                }
            }
            finally
            {
                UnlockData(dataSets);
            }
            return all;
        }
        #endregion

        #region IDisposable
        protected virtual void DisposeManaged()
        {
            Measurements?.Dispose();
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
