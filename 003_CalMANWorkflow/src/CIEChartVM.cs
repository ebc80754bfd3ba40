/*
 * Drives a 2D CIE chart in xy, uv or ab coordinates. It builds scatter series for measured and
 * target points, optional blackbody and gamut outline polylines, and a background bitmap rendered
 * on a BackgroundWorker. Changes to the subtype, axis bounds, background check or bound gamut
 * raise NewBackgroundRequest. The worker renders into _BackgroundImageBackBuffer under
 * AxisDrawLock, and its completion handler publishes the bitmap through BackgroundImage, which
 * also produces a native image. IsChangingScale mutes per-bound notifications while this class
 * rewrites the axes itself, so each rescale gives one request.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using Cal.CalIO;
using System.Linq.Expressions;
using CalBinding;

namespace CalMAN_Workflow
{
    public class CIEChartVM : BaseChartVM
    {
        /// <summary>
        /// Raised by OnNewBackgroundRequest. Inside this class the only call to DrawBackground is
        /// in the constructor, so a later redraw depends on a subscriber starting one.
        /// </summary>
        public event EventHandler NewBackgroundRequest;
        /// <summary>
        /// Render target of the worker thread, written inside AxisDrawLock and copied to
        /// BackgroundImage when the worker completes. It is null for the ab subtype.
        /// </summary>
        public Bitmap _BackgroundImageBackBuffer;

        /// <summary>
        /// True while SetGamutType, SetZoom or ResetZoom write axis bounds, so
        /// AxisProp_PropertyChanged raises no request per bound. Each of those methods raises at
        /// most one request itself after clearing the flag.
        /// </summary>
        private bool IsChangingScale = false;
        public BackgroundWorker CIE_ImageWorker = new BackgroundWorker();

        /// <summary>
        /// Bound to the window context's GamutCoordinates option. Only its change callback is used
        /// here, to request a new background.
        /// </summary>
        private static SimpleDependencyProperty CurrentGamutProperty =
            SimpleDependencyProperty.Register("currentGamut", typeof(CalGamut), typeof(CIEChartVM),
            new PropertyChangedCallback(CurrentGamutChagned));


        public CIE_ChartWindow WindowData { get { return ChartWindow as CIE_ChartWindow; } }

        public int CurrentBackgroundSize
        {
            get;
            set;
        }

        public CIEChartVM(CIE_ChartWindow ownerWindow, ChildWindowBaseVM windowContext)
            : base(ownerWindow, windowContext)
        {
            // Blackbody and Outline share one handler because either toggle makes
            // ResetChartOutlines recompute both outline sets.
            WindowData.CIEBackground.PropertyChanged += new PropertyChangedEventHandler(CIEBackground_PropertyChanged);
            WindowData.SubTypeProps.PropertyChanged += new PropertyChangedEventHandler(Gamut_SubTypeProps_PropertyChanged);
            WindowData.Outline.PropertyChanged += new PropertyChangedEventHandler(Outline_PropertyChanged);
            WindowData.Blackbody.PropertyChanged += new PropertyChangedEventHandler(Outline_PropertyChanged);
            WindowData.AxisProp.X.PropertyChanged += new PropertyChangedEventHandler(AxisProp_PropertyChanged);
            WindowData.AxisProp.Y.PropertyChanged += new PropertyChangedEventHandler(AxisProp_PropertyChanged);
            // SetGamutType runs before the series are built and sets the automatic axis range. Its
            // request reaches no one yet, because outside code cannot have subscribed during
            // construction.
            SetGamutType();
            SetMeasured();
            SetTargets();

            CIE_ImageWorker.DoWork += new DoWorkEventHandler(CIE_ImageWorker_DoWork);
            CIE_ImageWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CIE_ImageWorker_RunWorkerCompleted);

            SetBinding(CurrentGamutProperty, new Binding
            {
                Source = windowContext,
                Path = new PropertyPath("ChildCalContext.Options.GamutCoordinates"),
            });
            // For that reason the first background is started directly rather than through
            // NewBackgroundRequest.
            DrawBackground();
            ResetChartOutlines();
        }

        private void Outline_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the effective check state matters. Other property changes on these option
            // objects are ignored.
            if (e.PropertyName == "EffectiveCheck") 
                ResetChartOutlines();
        }

        private void AxisProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Min" || e.PropertyName == "Max")
            {
                // Bound changes made by this class's own rescaling are skipped here, since those
                // paths raise their own single request.
                if (!IsChangingScale)
                {
                    OnNewBackgroundRequest();
                }
            }
        }

        static void CurrentGamutChagned(SimpleDependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            // A null new value does not request a redraw.
            if (propertyOwner as CIEChartVM != null && e.NewValue != null)
            {
                (propertyOwner as CIEChartVM).OnNewBackgroundRequest();
            }
        }

        private void Gamut_SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedSubType")
            {
                SetGamutType();
            }
        }

        public void ClearGamutBinding()
        {
            // After this, changes to the gamut coordinates option no longer trigger a background
            // request through CurrentGamutChagned.
            BindingOperations.ClearBinding(this, CurrentGamutProperty);
        }

        #region Create Info
        protected override AxisType GetXAxisType()
        {
            return AxisType.Range;
        }

        private void SetGamutType()
        {
            // Any subtype other than UV or AB, including XY, falls back to xy. Assigning
            // CurrentCIEInfo also recomputes the outlines through its setter.
            switch (WindowData.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.UV:
                    CurrentCIEInfo = new CIEInfo(CIEtypes_3D.uv);
                    break;
                case ChartSubType.AB:
                    CurrentCIEInfo = new CIEInfo(CIEtypes_3D.ab);
                    break;
                case ChartSubType.XY:
                default:
                    CurrentCIEInfo = new CIEInfo(CIEtypes_3D.xy);
                    break;
            }
            IsChangingScale = true;
            // In manual axis mode the user's bounds are kept. Otherwise ab gets a symmetric range
            // from -ScaleSize to ScaleSize, and xy or uv get 0 to ScaleSize on both axes. The four
            // bound writes happen under IsChangingScale, and a single request follows.
            if (WindowData.AxisProp.CurrentMode != AxisMode.Manual)
            {
                if (CurrentCIEInfo.CurrentCIEtype == CIEtypes_3D.ab)
                {
                    WindowData.AxisProp.X.Min = -CurrentCIEInfo.ScaleSize;
                    WindowData.AxisProp.Y.Min = -CurrentCIEInfo.ScaleSize;
                }
                else
                {
                    WindowData.AxisProp.X.Min = 0;
                    WindowData.AxisProp.Y.Min = 0;
                }
                WindowData.AxisProp.X.Max = CurrentCIEInfo.ScaleSize;
                WindowData.AxisProp.Y.Max = CurrentCIEInfo.ScaleSize;
            }
            IsChangingScale = false;

            OnNewBackgroundRequest();
        }

        private void CIEBackground_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                OnNewBackgroundRequest();
            }
        }

        #endregion

        #region Create Series
        public override void SetTargets()
        {
            Expression<Func<MeasureDataPoint, double>> dataExpression = null;
            string dataPath = "";
            bool checkState = WindowData.SinglePoint.EffectiveCheck;

            // AB is the final else. Each branch pairs a path for one coordinate with an expression
            // for the other, for example Target_u with Target_v.
            if(WindowData.SubTypeProps.SelectedSubType == ChartSubType.UV)
            {
                dataPath = "Target_u";
                dataExpression = point => point.Target_v;
            }
            else if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.XY) 
            {
                dataPath = "Target_x";
                dataExpression = point => point.Target_y;
            }
            else
            {
                dataPath = "Target_a";
                dataExpression = point => point.Target_b;
            }
            // Both target and measured series are built as scatter series, with the single-point
            // check passed so the helper can choose them by run type.
            TargetBindings = GetSeriesByRunType(ChildWindowContext, dataPath, dataExpression, checkState, null, ChartStyle.SCATTER);
        }

        public override void SetMeasured()
        {
            Expression<Func<MeasureDataPoint, double>> dataExpression = null;
            string dataPath = "";
            bool checkState = WindowData.SinglePoint.EffectiveCheck;

            // Same coordinate choice as SetTargets, but on measured properties. ChartWindow and
            // WindowData are the same object, so reading SubTypeProps through either gives the
            // same subtype.
            if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.UV)
            {
                dataPath = "u";
                dataExpression = point => point.v;
            }
            else if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.XY) 
            {
                dataPath = "x";
                dataExpression = point => point.y;
            }
            else
            {
                dataPath = "a";
                dataExpression = point => point.b;
            }
            MeasuredBindings = GetSeriesByRunType(ChildWindowContext, dataPath, dataExpression, checkState, null, ChartStyle.SCATTER);
        }

        #region GammutData


        public List<PointF> _BlackBodyData;
        public List<PointF> BlackBodyData
        {
            get { return _BlackBodyData; }
            private set
            {
                if (_BlackBodyData != value)
                {
                    _BlackBodyData = value;
                    OnPropertyChanged("BlackBodyData");
                }
            }
        }

        private List<PointF> _GamutOutline_Top;
        public List<PointF> GamutOutline_Top
        {
            get { return _GamutOutline_Top; }
            private set
            {
                if (_GamutOutline_Top != value)
                {
                    _GamutOutline_Top = value;
                    OnPropertyChanged("GamutOutline_Top");
                }
            }
        }

        private List<PointF> _GamutOutline_Bottom;
        public List<PointF> GamutOutline_Bottom
        {
            get { return _GamutOutline_Bottom; }
            private set
            {
                if (_GamutOutline_Bottom != value)
                {
                    _GamutOutline_Bottom = value;
                    OnPropertyChanged("GamutOutline_Bottom");
                }
            }
        }

        private CIEInfo _CurrentCIEInfo = new CIEInfo(CIEtypes_3D.xy);
        public CIEInfo CurrentCIEInfo
        {
            get { return _CurrentCIEInfo; }
            set
            {
                // ResetChartOutlines runs before the notifications, so listeners of CurrentCIEInfo
                // already see matching outline data. IsXY and IsUV are computed values, so their
                // changes are announced here by name.
                if (_CurrentCIEInfo != value)
                {
                    _CurrentCIEInfo = value;
                    ResetChartOutlines();
                    OnPropertyChanged("CurrentCIEInfo");
                    OnPropertyChanged("IsXY");
                    OnPropertyChanged("IsUV");
                }
            }
        }

        private void ResetChartOutlines()
        {
            // The blackbody locus and gamut outlines are set only for xy and uv. The ab type, or
            // an unchecked option, sets them to null. The setters compare references, so assigning
            // the same static table again raises no notification.
            if (WindowData.Blackbody.EffectiveCheck)
            {
                if (IsXY)
                {
                    BlackBodyData = StaticBlackBody.BlackBodyData_xy;
                }
                else if (IsUV)
                {
                    BlackBodyData = StaticBlackBody.BlackBodyData_uv;
                }
                else
                {
                    BlackBodyData = null;
                }
            }
            else
            {
                BlackBodyData = null;
            }
            if (WindowData.Outline.EffectiveCheck)
            {

                if (IsXY)
                {
                    GamutOutline_Top = GamutBounds.Cie_xy_TopTable;
                    GamutOutline_Bottom = GamutBounds.Cie_xy_BottomTable;
                }
                else if (IsUV)
                {
                    GamutOutline_Top = GamutBounds.Cie_uv_TopTable;
                    GamutOutline_Bottom = GamutBounds.Cie_uv_BottomTable;
                }
                else
                {
                    GamutOutline_Top = null;
                    GamutOutline_Bottom = null;
                }
            }
            else
            {
                GamutOutline_Top = null;
                GamutOutline_Bottom = null;
            }
        }

        #region Gamut Type
        public bool IsXY { get { return CurrentCIEInfo.CurrentCIEtype == CIEtypes_3D.xy; } }
        public bool IsUV { get { return CurrentCIEInfo.CurrentCIEtype == CIEtypes_3D.uv; } }
        #endregion

        #endregion

        /// <summary>
        /// Centres both axes on (x, y) with half-width zoom. For example, x 0.31, y 0.33 and zoom
        /// 0.05 give X 0.26 to 0.36 and Y 0.28 to 0.38. The bounds are read and written under
        /// AxisDrawLock, so a running render never sees half-updated axes. A request follows only
        /// if some bound changed, and a previously unset bound counts as changed.
        /// </summary>
        public void SetZoom(double x, double y, double zoom)
        {
            bool refreshBackground = false;
            lock (AxisDrawLock)
            {
                IsChangingScale = true;
                double? xMin = WindowData.AxisProp.X.Min;
                double? xMax = WindowData.AxisProp.X.Max;
                double? yMin = WindowData.AxisProp.Y.Min;
                double? yMax = WindowData.AxisProp.Y.Max;
                WindowData.AxisProp.X.MinMaxPair = new RangeAxisMinMaxPair(x - zoom, x + zoom);
                WindowData.AxisProp.Y.MinMaxPair = new RangeAxisMinMaxPair(y - zoom, y + zoom);
                IsChangingScale = false;
                if (xMin != x - zoom || xMax != x + zoom || yMin != y - zoom || yMax != y + zoom)
                {
                    refreshBackground = true;
                }
            }
            if (refreshBackground)
                OnNewBackgroundRequest();
            
        }
        /// <summary>
        /// Restores the automatic range for the current type whatever the axis mode is. It raises a
        /// request even when the bounds already had that range.
        /// </summary>
        public void ResetZoom()
        {
            IsChangingScale = true;
            if (CurrentCIEInfo.CurrentCIEtype != CIEtypes_3D.ab)
            {
                WindowData.AxisProp.X.MinMaxPair = new RangeAxisMinMaxPair(0, CurrentCIEInfo.ScaleSize);
                WindowData.AxisProp.Y.MinMaxPair = new RangeAxisMinMaxPair(0, CurrentCIEInfo.ScaleSize);
            }
            else
            {
                WindowData.AxisProp.X.MinMaxPair = new RangeAxisMinMaxPair(-CurrentCIEInfo.ScaleSize, CurrentCIEInfo.ScaleSize);
                WindowData.AxisProp.Y.MinMaxPair = new RangeAxisMinMaxPair(-CurrentCIEInfo.ScaleSize, CurrentCIEInfo.ScaleSize);
            }
            IsChangingScale = false;
            OnNewBackgroundRequest();
        }

        #region CIE Background Image
        public void DrawBackground()
        {
            // A call while a render is running starts nothing, since RunWorkerAsync throws on a
            // busy worker.
            if (!CIE_ImageWorker.IsBusy)
            {
                CIE_ImageWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Shared by SetZoom and the render, so the worker reads all four bounds from one
        /// consistent zoom step.
        /// </summary>
        private readonly object AxisDrawLock = new object();
        private void CIE_ImageWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            lock (AxisDrawLock)
            {
                // Runs on the worker thread, and unset bounds default to 0 and 0.8.
                double xMin = WindowData.AxisProp.X.Min.HasValue ? WindowData.AxisProp.X.Min.Value : 0;
                double xMax = WindowData.AxisProp.X.Max.HasValue ? WindowData.AxisProp.X.Max.Value : 0.8;
                double yMin = WindowData.AxisProp.Y.Min.HasValue ? WindowData.AxisProp.Y.Min.Value : 0;
                double yMax = WindowData.AxisProp.Y.Max.HasValue ? WindowData.AxisProp.Y.Max.Value : 0.8;

                if (WindowData.SubTypeProps.SelectedSubType != ChartSubType.AB)
                {
                    // The bitmap size is the larger of the child width and height, truncated to
                    // int; for example, 640 by 480 gives 640. The bounds are passed as decimal
                    // along with the window's gamut.
                    double maxScale = Math.Max(WindowData.BaseProps.ChildWidth, WindowData.BaseProps.ChildHeight);
                    Cal.CalIO.CIEtypes_3D type = ((WindowData.SubTypeProps.SelectedSubType == ChartSubType.XY) ?
                        Cal.CalIO.CIEtypes_3D.xy : Cal.CalIO.CIEtypes_3D.uv);
                    _BackgroundImageBackBuffer =
                        GamutBounds.GetCIEBackground(type, (int)maxScale, (decimal)xMin, (decimal)xMax, (decimal)yMin, (decimal)yMax, WindowData.Gamut);
                }
                else
                {
                    _BackgroundImageBackBuffer = null;
                }
            }
        }


        Bitmap FormsBackgroundImage;
        public Bitmap BackgroundImage
        {
            get
            {
                return FormsBackgroundImage;
            }
            set
            {
                // Converting only on change keeps NativeBackgroundImage in step with the bitmap it
                // was made from.
                if (FormsBackgroundImage != value)
                {
                    FormsBackgroundImage = value;
                    NativeBackgroundImage = UI_Provider.ConvertBitmapToNativeImage(value);

                    OnPropertyChanged("BackgroundImage");
                    OnPropertyChanged("NativeBackgroundImage");
                }
            }
        }

        public object NativeBackgroundImage
        {
            get;
            private set;
        }

        private void CIE_ImageWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised through the synchronization context captured by RunWorkerAsync, so publishing
            // happens on that context. The two notifications are raised again even when the setter
            // saw the same bitmap and raised none.
            BackgroundImage = _BackgroundImageBackBuffer;
            OnPropertyChanged("BackgroundImage");
            OnPropertyChanged("NativeBackgroundImage");
        }

        public void OnNewBackgroundRequest()
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a null invocation.
            EventHandler handler = NewBackgroundRequest;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        #endregion


        #endregion

    }
}
