/*
 * Keeps two lists of series bindings for a chart, one for measured data and one for targets, and
 * rebuilds them when the chart window or its data context changes. The constructor subscribes to
 * the child window context, its SelectedContexts collection, the window's single-point, sub-type
 * and run-type property objects and, when the window has one, its chart-style object. A change of
 * chart style, single point, run type or sub type recomputes XAxisType through the abstract
 * GetXAxisType before the abstract SetMeasured and SetTargets run. A context or selection change
 * only rebuilds the bindings. Helpers turn the current run type into binding path strings, and
 * GetDependentMinMax merges the ranges of both lists into one dependent range. DisposeManaged
 * removes every subscription the constructor made.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Linq.Expressions;
namespace CalMAN_Workflow
{
    using System.Drawing;
    using System.Collections.Specialized;

    /// <summary>
    /// Subclasses supply the X axis type for the current window state and the code that fills
    /// TargetBindings and MeasuredBindings. This constructor only subscribes to changes and leaves
    /// both lists empty, so a subclass constructor has to call SetMeasured and SetTargets itself to
    /// get an initial chart.
    /// </summary>
    public abstract class BaseChartVM : CalBinding.SimpleDependencyObject,
                                        System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// One System.Drawing.Point at the origin, created once; EmptyChartList returns this same
        /// list instance on every read.
        /// </summary>
        List<object> _EmptyChartList = new List<object>() { new Point(0, 0) };
        /// <summary>
        /// Set once in the constructor and cleared to null by DisposeManaged, so ChildWindowContext
        /// returns null after disposal.
        /// </summary>
        ChildWindowBaseVM _ChildWindowContext;

        public ChildWindowBaseVM ChildWindowContext { get { return _ChildWindowContext; } }
        /// <summary>
        /// Assigned only in the constructor; every handler and the run-type helpers read the
        /// window's property objects through it.
        /// </summary>
        public IBaseChartWindow ChartWindow { get; private set; }

        /// <summary>
        /// Raised only by the chart-style handler, just before the bindings are rebuilt for the new
        /// style.
        /// </summary>
        public event EventHandler ClearAllOldSeriesRequest;
        
        public List<object> EmptyChartList { get { return _EmptyChartList; } }
        /// <summary>
        /// Reports Category until the first style, single-point, run-type or sub-type change makes
        /// a handler ask GetXAxisType.
        /// </summary>
        private AxisType _XAxisType = AxisType.Category;
        /// <summary>
        /// Called after each chart-style, single-point, run-type and sub-type change, but not after
        /// a context or selection change, so its result may depend only on window state.
        /// </summary>
        protected abstract AxisType GetXAxisType();
        /// <summary>
        /// Nothing in this class assigns this field; it changes only through the public YAxisType
        /// setter.
        /// </summary>
        private AxisType _YAxisType;
        /// <summary>
        /// The three lists start empty rather than null, so the Count checks in the min/max methods
        /// work before any subclass has built bindings.
        /// </summary>
        private List<TrendLineInfo> _TrendLines = new List<TrendLineInfo>();
        private List<SeriesBindingInfo> _TargetBindings = new List<SeriesBindingInfo>();
        private List<SeriesBindingInfo> _MeasuredBindings = new List<SeriesBindingInfo>();
        private bool _IsHorizontal;
        private bool _UseLogAxis;

        /// <summary>
        /// Both arguments are dereferenced right away, so neither may be null. The window's
        /// SinglePoint, SubTypeProps and RunTypeProp objects must also exist.
        /// </summary>
        public BaseChartVM(IBaseChartWindow chartWindow, 
                           ChildWindowBaseVM windowContext)
        {
            ChartWindow = chartWindow;
            // The field must be set before the subscriptions below, because ChildWindowContext
            // reads it.
            _ChildWindowContext = windowContext;

            ChildWindowContext.PropertyChanged += ChildWindowContext_PropertyChanged;
            ((INotifyCollectionChanged)ChildWindowContext.SelectedContexts).CollectionChanged += BaseChartVM_CollectionChanged;
            // Chart-style handling is optional: only windows that implement IHasChartStyle get it,
            // and DisposeManaged repeats the same check so that the unsubscribe matches this
            // subscribe.
            if (ChartWindow is IHasChartStyle)
            {
                (ChartWindow as IHasChartStyle).ChartStyleProp.PropertyChanged += ChartStyleProp_PropertyChanged;
            }
            // Unlike the chart-style hook these three subscriptions are unconditional; each has a
            // matching removal in DisposeManaged that must be kept in step.
            ChartWindow.SinglePoint.PropertyChanged += SinglePoint_PropertyChanged;
            ChartWindow.SubTypeProps.PropertyChanged += SubTypeProps_PropertyChanged;
            ChartWindow.RunTypeProp.PropertyChanged += RunType_PropertyChanged;
        }

        /// <summary>
        /// Only a change named "ChildCalContext" causes a rebuild; other property names are
        /// ignored. The match is on a string literal, so renaming that property on the context
        /// would silently stop the chart from refreshing.
        /// </summary>
        void ChildWindowContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var chgName = e.PropertyName;
            switch (chgName)
            {
                case "ChildCalContext":
                    UpdateChartsFromDatasourceUpdate();
                    break;
            }
        }

        /// <summary>
        /// Ignores the kind of collection change and its items; any change of the selected contexts
        /// leads to a full rebuild.
        /// </summary>
        void BaseChartVM_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateChartsFromDatasourceUpdate();
        }

        /// <summary>
        /// Rebuilds targets and then measured bindings without recomputing XAxisType or raising
        /// ClearAllOldSeriesRequest. Subclasses can override it to add work for data-source
        /// changes.
        /// </summary>
        protected virtual void UpdateChartsFromDatasourceUpdate()
        {
            SetTargets();
            SetMeasured();
        }

        protected virtual void ChartStyleProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var chgName = e.PropertyName;
            switch (chgName)
            {
                case "SelectedChartStyle":
                    // IsHorizontal is true only for the BAR style and false for every other style.
                    // It is set before GetXAxisType runs, so an override already sees the new
                    // orientation.
                    IsHorizontal = (ChartWindow as IHasChartStyle).ChartStyleProp.SelectedChartStyle == ChartStyle.BAR;
                    XAxisType = GetXAxisType();
                    // Listeners are asked to drop the existing series before the new lists are
                    // assigned. This is the only handler that raises the request, and here
                    // measured bindings are rebuilt before targets.
                    OnClearAllOldSeriesRequest();
                    SetMeasured();
                    SetTargets();
                    break;
                default:
                    break;
            }
        }

        protected virtual void SinglePoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var chgName = e.PropertyName;
            switch (chgName)
            {
                // EffectiveCheck is the flag that subclasses pass as isSingle, which switches the
                // data paths between the MeasurementsSingle collections and the full collections.
                case "EffectiveCheck":
                    XAxisType = GetXAxisType();
                    SetMeasured();
                    SetTargets();
                    break;
                default:
                    break;
            }
        }

        protected virtual void RunType_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var chgName = e.PropertyName;
            switch (chgName)
            {
                // The run type selects which data collection every path points at, so all bindings
                // become stale when it changes.
                case "CurrentRunType":
                    XAxisType = GetXAxisType();
                    SetMeasured();
                    SetTargets();
                    break;
                default:
                    break;
            }
        }

        protected virtual void SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var chgName = e.PropertyName;
            switch (chgName)
            {
                // Same sequence as the single-point and run-type handlers: axis type first, then
                // measured, then targets.
                case "SelectedSubType":
                    XAxisType = GetXAxisType();
                    SetMeasured();
                    SetTargets();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// In the shown subclass these assign a new list to the property so that the setter raises
        /// a change notification. Adding to the existing list in place would not notify, because
        /// the setter compares references.
        /// </summary>
        public abstract void SetTargets();
        public abstract void SetMeasured();


        /// <summary>
        /// Raises PropertyChanged only when the value actually differs, so repeated assignments of
        /// the same axis type from the handlers cause no notification.
        /// </summary>
        public AxisType XAxisType
        {
            get { return _XAxisType; }
            set
            {
                if (_XAxisType != value)
                {
                    _XAxisType = value;
                    OnPropertyChanged("XAxisType");
                }
            }
        }

        public AxisType YAxisType
        {
            get { return _YAxisType; }
            set
            {
                if (_YAxisType != value)
                {
                    _YAxisType = value;
                    OnPropertyChanged("YAxisType");
                }
            }
        }

        /// <summary>
        /// Only this class and subclasses can set it; outside code observes it through the change
        /// notification.
        /// </summary>
        public bool IsHorizontal
        {
            get { return _IsHorizontal; }
            protected set
            {
                if (_IsHorizontal != value)
                {
                    _IsHorizontal = value;
                    OnPropertyChanged("IsHorizontal");
                }
            }
        }

        /// <summary>
        /// Subclasses can override this hook to redirect paths; the default returns the fixed
        /// mapping from DoGetDataPath.
        /// </summary>
        protected virtual string GetRunTypeDataPath(bool isSingle)
        {
            return DoGetDataPath(isSingle);
        }
        /// <summary>
        /// Builds a path relative to ChildWindowContext that starts at ChildCalContext, for the
        /// current run type only. isSingle picks MeasurementsSingle. Otherwise GrayScale, Gamut,
        /// both ramp types and Uniformity use Measurements, while CMS, ColorChecker and
        /// ColorCheckerClassic use FilteredPoints. Example: Gamut with isSingle false gives
        /// "ChildCalContext.Data.GamutData.Measurements".
        /// </summary>
        private string DoGetDataPath(bool isSingle)
        {
            string dataPath = "";
            switch (ChartWindow.RunTypeProp.CurrentRunType)
            {
                case RunType.GrayScale:
                    if (isSingle)
                        dataPath = "ChildCalContext.Data.GrayScaleData.MeasurementsSingle";
                    else
                        dataPath = "ChildCalContext.Data.GrayScaleData.Measurements";
                    break;
                case RunType.Gamut:
                    if (isSingle)
                        dataPath = "ChildCalContext.Data.GamutData.MeasurementsSingle";
                    else
                        dataPath = "ChildCalContext.Data.GamutData.Measurements";
                    break;
                case RunType.GamutLuminanceRamps:
                    if (isSingle)
                        dataPath = "ChildCalContext.Data.GamutLuminanceData.MeasurementsSingle";
                    else
                        dataPath = "ChildCalContext.Data.GamutLuminanceData.Measurements";
                    break;
                case RunType.GamutSaturationRamps:
                    if (isSingle)
                        dataPath = "ChildCalContext.Data.GamutSaturationData.MeasurementsSingle";
                    else
                        dataPath = "ChildCalContext.Data.GamutSaturationData.Measurements";
                    break;
                case RunType.CMS:
                    if (isSingle)
                        dataPath = "ChildCalContext.Data.CubeData.MeasurementsSingle";
                    else
                        dataPath = "ChildCalContext.Data.CubeData.FilteredPoints";
                    break;
                case RunType.ColorChecker:
                    if (isSingle)
                        dataPath = "ChildCalContext.Data.ColorCheckerData.MeasurementsSingle";
                    else
                        dataPath = "ChildCalContext.Data.ColorCheckerData.FilteredPoints";
                    break;
                case RunType.ColorCheckerClassic:
                    // ColorCheckerClassic reads from HistoryData, not from ColorCheckerData.
                    if (isSingle)
                        dataPath = "ChildCalContext.Data.HistoryData.MeasurementsSingle";
                    else
                        dataPath = "ChildCalContext.Data.HistoryData.FilteredPoints";
                    break;
                case RunType.Uniformity:
                    if (isSingle)
                        dataPath = "ChildCalContext.Data.UniformityData.MeasurementsSingle";
                    else
                        dataPath = "ChildCalContext.Data.UniformityData.Measurements";
                    break;
                default:
                    // Any other run type throws, so the exception surfaces from SetTargets or
                    // SetMeasured inside whichever change handler started the rebuild.
                    throw new Exception("Unexpected Runtype");
            }
            return dataPath;
        }

        /// <summary>
        /// Builds bindings for each selected context in turn, for points read as MeasureDataPoint.
        /// Paths are relative to bindingContext and indexed by position in SelectedContexts. Most
        /// run types give one binding per context in seriesColor. For GamutLuminanceRamps and
        /// GamutSaturationRamps without isSingle, each context gets seven bindings in fixed colours
        /// instead. A run type outside the switch adds nothing and does not throw.
        /// </summary>
        protected virtual List<SeriesBindingInfo> GetSeriesByRunType(ChildWindowBaseVM bindingContext, 
                                             string independentPath, 
                                             Expression<Func<MeasureDataPoint, double>> dependentPath,
                                             bool isSingle,
                                             ISeriesColorBindInfo seriesColor,
                                             ChartStyle currentStyle)
        {
            List<SeriesBindingInfo> bindingsList = new List<SeriesBindingInfo>();
            var count = bindingContext.SelectedContexts.Count;
            // Used for every binding except the seven-colour ramp fan-outs, which ignore the
            // caller's colour.
            ISeriesColorBindInfo ssCol = seriesColor;
            // The colour objects are created once per call, so every selected context's ramp
            // bindings of one colour share the same instance.
            var yellow = new SeriesColorByMeasuredPointColor(Color.Yellow);
            var magenta = new SeriesColorByMeasuredPointColor(Color.Magenta);
            var cyan = new SeriesColorByMeasuredPointColor(Color.Cyan);
            var blue = new SeriesColorByMeasuredPointColor(Color.Blue);
            var green = new SeriesColorByMeasuredPointColor(Color.Green);
            var red = new SeriesColorByMeasuredPointColor(Color.Red);
            var white = new SeriesColorByMeasuredPointColor(Color.White);
            // Example: with two selected contexts, GrayScale and isSingle false, this yields
            // "SelectedContexts[0].Data.GrayScaleData.Measurements" and
            // "SelectedContexts[1].Data.GrayScaleData.Measurements". With no selection the
            // returned list is empty.
            for (int sSlct = 0; sSlct < bindingContext.SelectedContexts.Count; sSlct++)
            {

                // The run type is read again on each pass but cannot differ between passes of one
                // call, so all contexts get the same kind of path.
                switch (ChartWindow.RunTypeProp.CurrentRunType)
                {
                    case RunType.GrayScale:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                         + "].Data.GrayScaleData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    {SeriesDisplayType = currentStyle});
                        else
                        {
                                bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                        "SelectedContexts[" + sSlct
                                                                             + "].Data.GrayScaleData.Measurements",
                                                                        independentPath,
                                                                        dependentPath, ssCol)
                                                                        { SeriesDisplayType = currentStyle }); 
                        }
                        break;
                    case RunType.Gamut:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                         + "].Data.GamutData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                         + "].Data.GamutData.Measurements",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        break;
                    // As in DoGetDataPath, ColorChecker uses FilteredPoints rather than
                    // Measurements for the non-single case.
                    case RunType.ColorChecker:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                         + "].Data.ColorCheckerData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                         + "].Data.ColorCheckerData.FilteredPoints",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle });
                        break;
                    case RunType.CMS:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                         + "].Data.CubeData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                         + "].Data.CubeData.FilteredPoints",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        break;
                    case RunType.GamutLuminanceRamps:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                        {
                            // Luminance ramps fan out into white, red, green, blue, cyan, magenta
                            // and yellow collections in that order. Two selected contexts
                            // therefore give fourteen bindings, with entries 0 to 6 belonging to
                            // the first context.
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.WhiteMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, white)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.RedMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, red)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.GreenMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, green)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.BlueMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, blue)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.CyanMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, cyan)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.MagentaMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, magenta)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.YellowMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, yellow)
                                                                    { SeriesDisplayType = currentStyle });
                        }
                        break;
                    case RunType.GamutSaturationRamps:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutSaturationData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                        {
                            // Saturation ramps use the same seven colours, but white comes last
                            // instead of first, so index-based code must not assume the two ramp
                            // types share an order.
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutSaturationData.RedMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, red)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutSaturationData.GreenMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, green)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutSaturationData.BlueMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, blue)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutSaturationData.CyanMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, cyan)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutSaturationData.MagentaMeasurementCollection",
                                                                    independentPath,
                                                                    dependentPath, magenta)
                                                                    { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                        "SelectedContexts[" + sSlct
                                                            + "].Data.GamutSaturationData.YellowMeasurementCollection",
                                                        independentPath,
                                                        dependentPath, yellow)
                                                        { SeriesDisplayType = currentStyle });
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                        "SelectedContexts[" + sSlct
                                                            + "].Data.GamutSaturationData.WhiteMeasurementCollection",
                                                        independentPath,
                                                        dependentPath, white)
                                                        { SeriesDisplayType = currentStyle });
                        }
                        break;
                    case RunType.Uniformity:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.UniformityData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.UniformityData.Measurements",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        break;
                    // ColorCheckerClassic again resolves to HistoryData.
                    case RunType.ColorCheckerClassic:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.HistoryData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.HistoryData.FilteredPoints",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        break;
                }
            }
            // Contains the entries of every context in selection order, with no separators, so
            // callers cannot tell which context a binding came from except by its position or
            // path.
            return bindingsList;
        }

        /// <summary>
        /// Overload for points read as LuminanceMeasurementDataPoint. It handles only GrayScale,
        /// GamutLuminanceRamps and ColorCheckerClassic; any other run type returns an empty list.
        /// showBlack defaults to true, which keeps callers of the original signature on the full
        /// gray-scale collection.
        /// </summary>
        protected virtual List<SeriesBindingInfo> GetSeriesByRunType(ChildWindowBaseVM bindingContext, 
                                                   string independentPath, 
                                                   Expression<Func<LuminanceMeasurementDataPoint, double>> dependentPath,
                                                   bool isSingle,
                                                   ISeriesColorBindInfo seriesColor,
                                                   ChartStyle currentStyle,
                                                   bool showBlack = true)
        {
            List<SeriesBindingInfo> bindingsList = new List<SeriesBindingInfo>();
            var count = bindingContext.SelectedContexts.Count;
            ISeriesColorBindInfo ssCol = seriesColor;
            var yellow = new SeriesColorByMeasuredPointColor(Color.Yellow);
            var magenta = new SeriesColorByMeasuredPointColor(Color.Magenta);
            var cyan = new SeriesColorByMeasuredPointColor(Color.Cyan);
            var blue = new SeriesColorByMeasuredPointColor(Color.Blue);
            var green = new SeriesColorByMeasuredPointColor(Color.Green);
            var red = new SeriesColorByMeasuredPointColor(Color.Red);
            var white = new SeriesColorByMeasuredPointColor(Color.White);
            for (int sSlct = 0; sSlct < bindingContext.SelectedContexts.Count; sSlct++)
            {

                switch (ChartWindow.RunTypeProp.CurrentRunType)
                {
                    case RunType.GrayScale:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                         + "].Data.GrayScaleData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                        {
                            // With showBlack false the full gray-scale case reads
                            // Measurements_NoBlack instead of Measurements; the single-point case
                            // ignores the flag.
                            if (showBlack)
                                bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                        "SelectedContexts[" + sSlct
                                                                             + "].Data.GrayScaleData.Measurements",
                                                                        independentPath,
                                                                        dependentPath, ssCol)
                                                                        { SeriesDisplayType = currentStyle });
                            else
                                bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                        "SelectedContexts[" + sSlct
                                                                             + "].Data.GrayScaleData.Measurements_NoBlack",
                                                                        independentPath,
                                                                        dependentPath, ssCol)
                                                                        { SeriesDisplayType = currentStyle });
                        }
                        break;
                    // Here luminance ramps produce a single Measurements binding per context,
                    // coloured yellow rather than seriesColor, unlike the seven-way split in the
                    // other overload.
                    case RunType.GamutLuminanceRamps:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.GamutLuminanceData.Measurements",
                                                                    independentPath,
                                                                    dependentPath, yellow)
                                                                    { SeriesDisplayType = currentStyle});
                        break;
                    case RunType.ColorCheckerClassic:
                        if (isSingle)
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.HistoryData.MeasurementsSingle",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        else
                            bindingsList.Add(new SeriesBindingInfo(bindingContext,
                                                                    "SelectedContexts[" + sSlct
                                                                        + "].Data.HistoryData.FilteredPoints",
                                                                    independentPath,
                                                                    dependentPath, ssCol)
                                                                    { SeriesDisplayType = currentStyle});
                        break;
                }
            }
            return bindingsList;
        }

        /// <summary>
        /// The setter compares references, so only assigning a different list instance notifies;
        /// changing the current list in place does not.
        /// </summary>
        public List<TrendLineInfo> TrendLines 
        { 
            get { return _TrendLines; }
            set
            {
                if (_TrendLines != value)
                {
                    _TrendLines = value;
                    OnPropertyChanged("TrendLines");
                }
            }
        }

        /// <summary>
        /// Replacing the list raises "TargetBindings", which is how new target series reach
        /// listeners after SetTargets.
        /// </summary>
        public List<SeriesBindingInfo> TargetBindings 
        { 
            get { return _TargetBindings; }
            set
            {
                if (_TargetBindings != value)
                {
                    _TargetBindings = value;
                    OnPropertyChanged("TargetBindings");
                }
            }
        }

        /// <summary>
        /// Same reference rule: SetMeasured must assign a new list for listeners to see the new
        /// measured series.
        /// </summary>
        public List<SeriesBindingInfo> MeasuredBindings 
        { 
            get { return _MeasuredBindings; }
            set
            {
                if (_MeasuredBindings != value)
                {
                    _MeasuredBindings = value;
                    OnPropertyChanged("MeasuredBindings");
                }
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot turn into a null invocation.
        /// </summary>
        protected void OnClearAllOldSeriesRequest()
        {
            EventHandler handler = ClearAllOldSeriesRequest;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Holds only the flag and its notification; nothing in this class reads it when building
        /// bindings or ranges.
        /// </summary>
        public bool UseLogAxis
        {
            get { return _UseLogAxis; }
            set
            {
                if (_UseLogAxis != value)
                {
                    _UseLogAxis = value;
                    OnPropertyChanged("UseLogAxis");
                }
            }
        }

        /// <summary>
        /// Merges the measured and target ranges into one, and falls back to 0 and 1 when neither
        /// list reports a range. Example: measured 0.2 to 95 and targets 0 to 100 give 0 to 100;
        /// measured only gives 0.2 to 95.
        /// </summary>
        public void GetDependentMinMax(out double Min, out double Max, bool useOnlySet)
        {
            bool minMaxFound = false;
            double minVal = 0;
            double maxVal = 1;

            double minFound, maxFound;
            // useOnlySet is passed to each measured binding as its flag; targets never receive it.
            if (GetMeasuredMinMax_(out minFound, out maxFound, useOnlySet))
            {
                minVal = minFound;
                maxVal = maxFound;
                minMaxFound = true;
            }
            if (GetTargetMinMax_(out minFound, out maxFound))
            {
                // Reached only if the measured side succeeded, so the target range widens it;
                // otherwise the target range is taken as is.
                if (minMaxFound)
                {
                    minVal = Math.Min(minVal, minFound);
                    maxVal = Math.Max(maxVal, maxFound);
                }
                else
                {
                    minVal = minFound;
                    maxVal = maxFound;
                    minMaxFound = true;
                }
            }

            // The 0 and 1 defaults survive only when both sides return false, which also covers
            // the case where neither list has any bindings.
            Min = minVal;
            Max = maxVal;
        }


        /// <summary>
        /// Widens a running range over every measured binding whose GetMinMax_ reports success and
        /// skips bindings that fail. Example: bindings giving 1 to 50, 0.5 to 40 and one failure
        /// give 0.5 to 50 with true.
        /// </summary>
        public virtual bool GetMeasuredMinMax_(out double Min, out double Max, bool UseOnlyMeasuredMin)
        {
            // Seeds with the extreme doubles so that the first successful binding replaces them in
            // Math.Min and Math.Max.
            double minMeasTemp = double.MaxValue;
            double maxMeasTemp = double.MinValue;
            double minMeasAll = double.MaxValue;
            double maxMeasAll = double.MinValue;

            if (MeasuredBindings.Count > 0)
            {
                bool ret = false;
                foreach (SeriesBindingInfo bindingInfo in MeasuredBindings)
                {
                    if (bindingInfo.GetMinMax_(out minMeasTemp, out maxMeasTemp, UseOnlyMeasuredMin))
                    {
                        ret = true;
                        minMeasAll = Math.Min(minMeasTemp, minMeasAll);
                        maxMeasAll = Math.Max(maxMeasTemp, maxMeasAll);
                    }
                }

                // If the list is not empty but no binding succeeds, this returns false with Min at
                // double.MaxValue and Max at double.MinValue, so callers must check the result
                // before using the values, as GetDependentMinMax does.
                Min = minMeasAll;
                Max = maxMeasAll;
                return ret;
            }
            else
            {
                // An empty list reports the 0 to 1 default with false.
                Min = 0;
                Max = 1;
                return false;
            }
        }

        /// <summary>
        /// Same accumulation as the measured version, but each target binding is always asked with
        /// false for its flag.
        /// </summary>
        public virtual bool GetTargetMinMax_(out double Min, out double Max)
        {
            double targetTempMin = double.MaxValue;
            double targetTempMax = double.MinValue;
            double minValAll = double.MaxValue;
            double maxValAll = double.MinValue;

            if (TargetBindings.Count > 0)
            {
                bool ret = false;
                foreach (SeriesBindingInfo targetBinding in TargetBindings)
                {
                    if (targetBinding.GetMinMax_(out targetTempMin, out targetTempMax, false))
                    {
                        ret = true;
                        minValAll = Math.Min(targetTempMin, minValAll);
                        maxValAll = Math.Max(targetTempMax, maxValAll);
                    }
                }

                Min = minValAll;
                Max = maxValAll;
                return ret;
            }
            else
            {
                Min = 0;
                Max = 1;
                return false;
            }
        }

        /// <summary>
        /// Undoes the constructor's subscriptions, using the same IHasChartStyle check for the
        /// optional style hook, so the window and context no longer hold references to this object
        /// through these handlers.
        /// </summary>
        protected override void DisposeManaged()
        {
            ChartWindow.SinglePoint.PropertyChanged -= SinglePoint_PropertyChanged;
            ChartWindow.SubTypeProps.PropertyChanged -= SubTypeProps_PropertyChanged;
            ChartWindow.RunTypeProp.PropertyChanged -= RunType_PropertyChanged;
            if (ChartWindow is IHasChartStyle)
            {
                (ChartWindow as IHasChartStyle).ChartStyleProp.PropertyChanged -= ChartStyleProp_PropertyChanged;
            }
            ((INotifyCollectionChanged)_ChildWindowContext.SelectedContexts).CollectionChanged -= BaseChartVM_CollectionChanged;
            // Both context subscriptions are removed while the field is still set; the field is
            // cleared only afterwards, because the cast above and this line reach the context
            // through it.
            ChildWindowContext.PropertyChanged -= ChildWindowContext_PropertyChanged;
            _ChildWindowContext = null;

            // The base disposal runs last, after this class has released its own subscriptions.
            base.DisposeManaged();
        }
    }
}
