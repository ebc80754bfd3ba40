namespace Cal.CalIO {
    /// <summary>
    /// Factory Cal steps for AMS.
    /// </summary>
    public enum FactoryCalStepAMS {
        /// <summary>
        /// Member order defines the step sequence, so the implicit numbering shifts if members are
        /// inserted or reordered.
        /// </summary>
        ReadyForAMS,
        VerifyMaxBright,
        MinLuminance,
        OneThirdLuminance,
        TwoThirdLuminance,
        ReadRamps,
        Output
    }

    /// <summary>
    /// Same sequence as FactoryCalStepAMS, but it opens with SetMeterInContext instead of
    /// ReadyForAMS.
    /// </summary>
    public enum FactoryCalStepAMS1 {
        SetMeterInContext,
        VerifyMaxBright,
        MinLuminance,
        OneThirdLuminance,
        TwoThirdLuminance,
        ReadRamps,
        Output
    }

    /// <summary>
    /// The sensor calibration steps in the order they run; the step number counts up from 0.
    /// </summary>
    public enum FactoryCalStepAMS2 {
        Init_Max,
        Max_Read,
        Matrix_Read,
        One_Third_Lum_Read,
        Two_Thirds_Lum_Read,
        Ramps_Read,
        Finish,
        ReadyForAMS = Init_Max,
        ReadRamps = Ramps_Read,
        Output = Finish
    }

    public enum FactoryCalStepC6 {
        VerifyMaxBright,
        MinLuminance,
        OneThirdLuminance,
        TwoThirdLuminance,
        ReadRamps,
        Output
    }
}
