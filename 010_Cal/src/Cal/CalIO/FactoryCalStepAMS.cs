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
    /// Skips the brightness and luminance steps and goes straight to the ramps.
    /// </summary>
    public enum FactoryCalStepAMS2 {
        ReadyForAMS,
        ReadRamps,
        Output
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
