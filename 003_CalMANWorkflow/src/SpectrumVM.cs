/*
 * Builds the series bindings for the spectrum chart. These are one measured area series of
 * wavelength intensities, an optional target set of three observer-curve lines, and an optional
 * interactive set of three spectral XYZ lines. Every data path starts at ChildWindowContext and is
 * chosen by the current run type through GetSpectralDataPath. The constructor subscribes to two
 * check-box properties on the owning SpectrumWindow and builds the measured and target bindings.
 * The interactive list stays empty until the SPD XYZ option's EffectiveCheck changes, and a change
 * to either option rebuilds only its own list.
 */
namespace CalMAN_Workflow
{
    #region using_directives
    using System.Collections.Generic;
    using Cal.CalIO;
    using Valmenex.LorneBex;
    using System.Drawing;
    using System;
    using System.Linq.Expressions;
    using System.ComponentModel;
    #endregion

    public class SpectrumVM : BaseChartVM
    {
        #region constructors
        
        public SpectrumVM(SpectrumWindow ownerWindow, ChildWindowBaseVM windowContext) 
            : base(ownerWindow, windowContext)
        {
            // WindowData must already resolve to the SpectrumWindow here, since both subscriptions
            // dereference it.
            this.WindowData.ShowObserverCurve.PropertyChanged += new PropertyChangedEventHandler(ShowObserverCurve_PropertyChanged);
            this.WindowData.ShowSPD_XYZ.PropertyChanged += new PropertyChangedEventHandler(ShowSPD_XYZ_PropertyChanged);

            SetMeasured();
            this.SetTargets();
        }

        void ShowSPD_XYZ_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the option are ignored; only EffectiveCheck rebuilds the
            // interactive series.
            if (e.PropertyName == "EffectiveCheck")
            {
                this.SetSPD();
            }
        }

        void ShowObserverCurve_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                this.SetTargets();
            }
        }
        #endregion
        protected override AxisType GetXAxisType()
        {
            return AxisType.Range;
        }

        /// <summary>
        /// With the observer option on, the X, Y and Z components of one observer-curve path become
        /// red, green and blue lines over "nm". With it off, the targets become an empty list
        /// rather than null.
        /// </summary>
        public override void SetTargets()  
        {
            if (this.WindowData.ShowObserverCurve.EffectiveCheck)
            {
                var dataPath = GetSpectralDataPath(WindowData.RunTypeProp.CurrentRunType, SpectralDataType.ObserverCurve);
                List<SeriesBindingInfo> newBindings = new List<SeriesBindingInfo>();

                newBindings.Add(new SeriesBindingInfo(
                    ChildWindowContext,
                    dataPath,
                    "nm",
                    (SpectrumXYZ point) => point.X,
                    new UniformSeriesColor(Color.Red)
                )
                {
                    SeriesDisplayType = ChartStyle.LINE
                });
                newBindings.Add(new SeriesBindingInfo(
                    ChildWindowContext,
                    dataPath,
                    "nm",
                    (SpectrumXYZ point) => point.Y,
                    new UniformSeriesColor(Color.Green)
                )
                {
                    SeriesDisplayType = ChartStyle.LINE
                });
                newBindings.Add(new SeriesBindingInfo(
                    ChildWindowContext,
                    dataPath,
                    "nm",
                    (SpectrumXYZ point) => point.Z,
                    new UniformSeriesColor(Color.Blue)
                )
                {
                    SeriesDisplayType = ChartStyle.LINE
                });

                this.TargetBindings = newBindings;
            }
            else
            {
                this.TargetBindings = new List<SeriesBindingInfo>();
            }
        }

        protected void SetSPD()
        {
            List<SeriesBindingInfo> newBinding = new List<SeriesBindingInfo>();

            var dataPath = GetSpectralDataPath(WindowData.RunTypeProp.CurrentRunType, SpectralDataType.Readings);
            // The readings series use "NM" as their independent name while the observer curve uses
            // "nm"; SeriesBindingInfo stores the string as given.
            string paramName = "NM";

            // When unchecked, newBinding stays empty, which clears the interactive series; a new
            // list is assigned on every call, so the setter's reference check always raises the
            // change.
            if (this.WindowData.ShowSPD_XYZ.EffectiveCheck)
            {
                newBinding.Add(new SeriesBindingInfo(
                    ChildWindowContext,
                    dataPath,
                    paramName,
                    (SpectrumXYZ point) => point.X,
                    new UniformSeriesColor(Color.Red)
                )
                {
                    SeriesDisplayType = ChartStyle.LINE,
                });

                newBinding.Add(new SeriesBindingInfo(
                    ChildWindowContext,
                    dataPath,
                    paramName,
                    (SpectrumXYZ point) => point.Y,
                    new UniformSeriesColor(Color.Green)
                )
                {
                    SeriesDisplayType = ChartStyle.LINE,
                });

                newBinding.Add(new SeriesBindingInfo(
                    ChildWindowContext,
                    dataPath,
                    paramName,
                    (SpectrumXYZ point) => point.Z,
                    new UniformSeriesColor(Color.Blue)
                )
                {
                    SeriesDisplayType = ChartStyle.LINE,
                });
            }

            this.InteractiveBindings = newBinding;
        }

        public override void SetMeasured()
        {
            List<SeriesBindingInfo> newBinding = new List<SeriesBindingInfo>();

            //setup measured data binding
            var dataPath = GetSpectralDataPath(WindowData.RunTypeProp.CurrentRunType, SpectralDataType.Readings);
            // independentFunc is passed as the dependent expression, so the WaveLengthData
            // constructor compiles Intensity into the wavelength delegate and takes DependentPath
            // from that property.
            Expression<Func<WaveLengthData, double>> independentFunc = (point) => point.Intensity;
            string paramName = "NM";

            // The color info is passed explicitly as null, so the LightGray default of the shorter
            // constructor does not apply.
            newBinding.Add(new SeriesBindingInfo(
               ChildWindowContext,
               dataPath,
               paramName,
               independentFunc,
               null
           )
           {
               SeriesDisplayType = ChartStyle.AREA,
           });

            this.MeasuredBindings = newBinding;
        }

        string GetSpectralDataPath(RunType currentRunType, SpectralDataType type)
        {
            string runSpecificPart;

            // For example, Gamut with Readings gives
            // "ChildCalContext.Data.GamutData.CurrentSingleMeasure.SpectralData.ChartingReads".
            // Saturation, GrayScale and any run type not listed map to GrayScaleData, and
            // Correlation maps to SpectrumData.
            if (currentRunType == RunType.GamutSaturationRamps)
            {
                runSpecificPart = "GamutSaturationData";
            }
            else if (currentRunType == RunType.GamutLuminanceRamps)
            {
                runSpecificPart = "GamutLuminanceData";
            }
            else if (currentRunType == RunType.ColorChecker)
            {
                runSpecificPart = "ColorCheckerData";
            }
            else if (currentRunType == RunType.Gamut)
            {
                runSpecificPart = "GamutData";
            }
            else if (currentRunType == RunType.History)
            {
                runSpecificPart = "HistoryData";
            }
            else if (currentRunType == RunType.Saturation)
            {
                runSpecificPart = "GrayScaleData";
            }
            else if (currentRunType == RunType.Correlation)
            {
                runSpecificPart = "SpectrumData";
            }
            else
            {
                runSpecificPart = "GrayScaleData";
            }

            // Readings selects ChartingReads, and the only other member, ObserverCurve, falls to
            // the default and selects ObserverCurve.
            switch (type)
            {
                case SpectralDataType.Readings:
                    return string.Format("ChildCalContext.Data.{0}.CurrentSingleMeasure.SpectralData.ChartingReads", runSpecificPart);
                default:
                    return string.Format("ChildCalContext.Data.{0}.CurrentSingleMeasure.SpectralData.ObserverCurve", runSpecificPart);
            }
        }
        #region properties
        /// <summary>
        /// An as-cast, so this is null if the chart window is not a SpectrumWindow.
        /// </summary>
        public SpectrumWindow WindowData { get { return this.ChartWindow as SpectrumWindow; } }

        List<SeriesBindingInfo> _InteractiveBindings = new List<SeriesBindingInfo>();
        public List<SeriesBindingInfo> InteractiveBindings
        {
            get
            {
                return this._InteractiveBindings;
            }
            set
            {
                // Compares references: assigning the same list instance raises nothing, while a
                // different instance raises InteractiveBindings even if its contents match.
                if (this._InteractiveBindings != value)
                {
                    this._InteractiveBindings = value;
                    OnPropertyChanged("InteractiveBindings");
                }
            }
        }
        #endregion

        /// <summary>
        /// Chooses the last path segment in GetSpectralDataPath.
        /// </summary>
        enum SpectralDataType
        {
            Readings,
            ObserverCurve
        }
    }
}
