namespace WorkstationUI_Model
{
    /// <summary>
    /// Each value is the target luminance in cd/m2, so an int cast gives the number; zero means
    /// unset.
    /// </summary>
    public enum BrightnessTargets
    {
        NotDefined = 0, // Uninitialized
        DCI_Target = 48, // default DCI white point luminance
        NoLightTarget = 50,
        DimLightTarget = 100, // used for 100cd/m2 static measurements
        BrightTarget = 200, // 200cd/m2 bright static illumination
        VeryBrightTarget = 300, // 300cd/m2 high-bright static illumination
    }
}
