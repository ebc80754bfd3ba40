namespace ClientPlatform
{
    /// <summary>
    /// What a calibration preset is meant for; chooses its white, gamut and EOTF targets.
    /// </summary>
    public enum CalibrationIntent
    {
        Custom,
        sRGB_Gamma22,
        ARGB_Gamma22,
        Panel_Gamma24,
        Panel_Gamma18,
        DCP_Gamma26,
        Camera_2200,
        PQ_HDR10,
        Graphics,
        Reference,
        Broadcast,
        BroadcastSDR,
        BroadcastHDR,
        CinemaMaster,
        MedicalBasic,
        Maintain_DICOM_Stanard,
        Adobe,
        DCI_P3,
        GeneralOfficeUse,
        PhotoEditing,
        VideoEditing,
        DciPostProduction,
        WatchingMovies,
        PrePressProduction,
        PlayingGames,
        Display,
        Studio,
        Internet,
        Design,
        Cinema
    }
}
