/*
 * Wraps single display-hardware operations (resetting the 3D and 1D LUTs, toggling the virtual
 * LUT, writing one 3D LUT point, and writing HDR or PQ gamma) as objects whose DoExecute forwards
 * stored arguments to theDisplay. Most derive from DisplayHardwareAction, so their arguments are
 * captured at construction and used only when the action runs. Reset_3D_LUT instead implements
 * IDisplayIOCommand and receives its CalDisplay at Execute time.
 */
namespace Cal.CalIO
{
    public class Reset_3D_LUT_Direct : DisplayHardwareAction
    {
        public bool IsLongRunning { get { return true; } }

        #region Constructors
        public Reset_3D_LUT_Direct(DisplayHardwareResponse display)
            : base(display)
        {

        }
        #endregion

        #region PreAction & PostAction  implementation
        /// <summary>
        /// Calls the base first, then opens a blocking-IO session named after the display and posts
        /// a localized clearing status; PostAction ends the session under the same display name, so
        /// the two overrides must stay paired.
        /// </summary>
        protected override void PreAction()
        {
            base.PreAction();
            IOManager.Instance.StartBlockingIO(null, new BlockingIOEventArg(theDisplay.Name));
            IOManager.Instance.OnBlockingIO_StatusChanged(CalAppPlatform.Localizer.LOC("CLEARING_3D_LUT"), false);
        }
        protected override bool DoExecute()
        {
            theDisplay.Reset_3D_Lut(true);
            return true;
        }
        protected override void PostAction()
        {
            base.PostAction();
            IOManager.Instance.EndBlockingIO(null, new BlockingIOEventArg(theDisplay.Name));
        }
        #endregion
    }

    public class Reset_3D_LUT : Cal.CalIO.IDisplayIOCommand
    {
        public bool IsLongRunning { get { return true; } }

        /// <summary>
        /// Both checks are independent: an already-default hardware LUT is not rewritten, and the
        /// pattern LUT is cleared only when its spline is not at unity, so either, both or neither
        /// step may run.
        /// </summary>
        public void Execute(CalDisplay myDisplay)
        {
            if (!myDisplay.Is3DLutDefault())
            {
                myDisplay.Reset_3D_Lut(true);
            }
            if (!myDisplay.Pattern3DLUT.SplineToAccess.InUnity)
            {
                myDisplay.Pattern3DLUT.Clear();
            }
        }
    }

    public class Reset_1D_LUTs : DisplayHardwareAction
    {
        public Reset_1D_LUTs(DisplayHardwareResponse display)
            : base(display)
        {

        }

        protected override bool DoExecute()
        {
            theDisplay.Reset_1D_LUT();
            return true;
        }
    }

    public class SetVirtualLUTState : DisplayHardwareAction
    {
        public DisplayHardwareResponse DisplayResposne { get; private set; }

        /// <summary>
        /// Keeps the requested on/off value until DoExecute assigns it to the display's
        /// IsVirtualLutEnabled property.
        /// </summary>
        public SetVirtualLUTState(DisplayHardwareResponse display, bool newState)
            :base(display)
        {
            virtualLUTState = newState;
        }

        internal SetVirtualLUTState(CalDisplay display, bool newState)
            :base(display)
        {
            virtualLUTState = newState;
        }

        bool virtualLUTState;

        protected override bool DoExecute()
        {
            theDisplay.IsVirtualLutEnabled = virtualLUTState;
            return true;
        }
    }

    public class Set_3D_LUTPoint : DisplayHardwareAction
    {
        public Set_3D_LUTPoint(DisplayHardwareResponse display, ulong colorspaceIndex, double redVal, double greenVal, double blueVal, bool updateNow) 
            : base(display)
        {
            this.colorspaceIndex = colorspaceIndex;
            this.redValue = redVal;
            this.greenValue = greenVal;
            this.blueValue = blueVal;
            this.updateNow = updateNow;
        }

        /// <summary>
        /// Packs the three per-channel indices into one colorspace index with
        /// Colorspace.EncodeRGB_Index and chains to the ulong-index CalDisplay overload, so both
        /// paths fill the same fields.
        /// </summary>
        internal Set_3D_LUTPoint(CalDisplay display, ushort red, ushort green, ushort blue, double redVal, double greenVal, double blueVal, bool updateNow)
            : this(display, Colorspace.EncodeRGB_Index(red, green, blue), redVal, greenVal, blueVal, updateNow)
        {
        }

        double redValue;
        double greenValue;
        double blueValue;
        /// <summary>
        /// Passed unchanged to Set_3D_LutVal along with the index and the three channel values.
        /// </summary>
        bool updateNow;
        ulong colorspaceIndex;

        protected override bool DoExecute()
        {
            theDisplay.Set_3D_LutVal(colorspaceIndex, redValue, greenValue, blueValue, updateNow);
            return true;
        }

        internal Set_3D_LUTPoint(CalDisplay display, ulong colorspaceIndex, double redVal, double greenVal, double blueVal, bool updateNow)
            : base(display)
        {
            this.colorspaceIndex = colorspaceIndex;
            this.redValue = redVal;
            this.greenValue = greenVal;
            this.blueValue = blueVal;
            this.updateNow = updateNow;
        }
    }

    public class Write_Gamma_To_HDR : DisplayHardwareAction
    {
        public Write_Gamma_To_HDR(DisplayHardwareResponse display, uint sdrGamma, double exponent, double maxY, double minY, uint hdrGamma, double hlg_gamma)
            : base(display)
        {
            this.sdrGamma = sdrGamma;
            this.exponent = exponent;
            this.maxY = maxY;
            this.minY = minY;
            this.hdrGamma = hdrGamma;
            this.hlg_gamma = hlg_gamma;
        }

        uint sdrGamma;
        double exponent;
        double maxY;
        double minY;
        uint hdrGamma;
        double hlg_gamma;

        protected override bool DoExecute()
        {
            // Unlike the reset and set actions, which return true unconditionally, this returns
            // the display call's own result, so a failed gamma write reaches the caller as false.
            return theDisplay.Write_Gamma_To_HDR(sdrGamma, exponent, maxY, minY, hdrGamma, hlg_gamma);
        }
    }

    public class Write_Gamma_To_PQ : DisplayHardwareAction
    {
        public Write_Gamma_To_PQ(DisplayHardwareResponse display, uint sdrGamma, double exponent, double maxY, double minY)
            : base(display)
        {
            this.sdrGamma = sdrGamma;
            this.exponent = exponent;
            this.maxY = maxY;
            this.minY = minY;
        }

        uint sdrGamma;
        double exponent;
        double maxY;
        double minY;

        protected override bool DoExecute()
        {
            // Takes the same SDR gamma, exponent and luminance range as the HDR action, without
            // the HDR gamma and HLG gamma, and likewise returns the display's result.
            return theDisplay.Write_Gamma_To_PQ(sdrGamma, exponent, maxY, minY);
        }
    }
}
