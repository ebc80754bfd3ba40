/*
 * Converts between the engine's calibration target sets and the color-space preset model the
 * wizard shows. ToCalibrationTargets builds a new XML_CalibrationSet from a preset, optionally
 * starting from a copy of existing targets. ToColorSpacePreset goes the other way for a stored
 * profile, using ToGamut, ToWhitePoint, ToGamma and ToUseIntent on its CurrentProfileTargets, and
 * ToColorPresets applies it to a whole list. The enum mappings are paired but not exact inverses,
 * since several values collapse into one, so a round trip can change a value. Brightness
 * conversion also reads the static WorkstationMainContext.FactoryCalData.
 */
using Cal.CalIO;
using ClientPlatform;
using System;
using System.Collections.Generic;
using System.Linq;
using WorkstationUI_WPF.peltavan.Models;
using XmlDB;

/// <summary>
/// Adapter for Color Management Model, after choosing from History Preset, append all values to current calibration target.
/// </summary>
/// <remarks>
/// IColorSpacePreset Model was chose for general porpose of Gamut,Gamma,WHitePoint,IntendUse representation
/// and must be compared in full to detect Custom preset
/// </remarks>
namespace WorkstationUI_WPF
{
    public static class CalibrateWizardWindowAdapter
    {
        /// <summary>
        /// Translate IColorSpace Model to new calibration targets 
        /// </summary>
        /// <param name="preset">Color Management Model</param>
        /// <param name="copyFrom">Copy from current calibration targets</param>
        /// <returns>new IcalibrationTarget</returns>
        public static ICalibrationTargetSet ToCalibrationTargets(this IColorSpacePreset preset, ICalibrationTargetSet copyFrom = null)
        {
            // Fields that the preset does not set below keep the values copied from copyFrom, or
            // the new set's own defaults when copyFrom is null.
            var caltargets = new XML_CalibrationSet();
            if (copyFrom != null)
            {
                // The copy comes first so that every assignment after it overrides the copied
                // value.
                caltargets.CopyTargetsFrom(copyFrom);

            }
            caltargets.ProfileID = preset.Id;
            caltargets.Name = preset.Name;
            // A fractional brightness is rounded, with ties going to even, so 120.5 gives 120 and
            // 121.5 gives 122.
            caltargets.TargetNits = Convert.ToInt32(preset.Brightness);
            caltargets.EOTF = preset.Gamma.Kind.ToGammaFormula();
            // The three standard power gammas all map to PowerFunction, so the exponent must be
            // written here to tell 2.2, 2.4 and 2.6 apart. For sRGB, BT.1886 or DICOM, Gamma keeps
            // its copied or default value.
            if (caltargets.EOTF == GammaFormulas.PowerFunction || preset.Gamma.IsCustom)
                caltargets.Gamma = preset.Gamma.PowerValue;
            // The x and y chromaticity are written even for a named white point, not only for
            // Custom.
            caltargets.White.WhitePoint = preset.WhitePoint.WPType.ToWhitePointTarget();
            ((ChromaticityTarget)caltargets.White).x = preset.WhitePoint.Pos.X;
            ((ChromaticityTarget)caltargets.White).y = preset.WhitePoint.Pos.Y;
            // Native has no primary set of its own: ToGamutPrimaryTypes maps it to Rec709_sRGB, so
            // this flag is the only thing that marks the gamut as native.
            caltargets.UseNativeGamut = preset.Gamut.GamutType == GamutType.Native;
            caltargets.GamutTarget = preset.Gamut.GamutType.ToGamutPrimaryTypes();
            // Primary coordinates are written only for a custom gamut. They go onto the set
            // returned by ToGamutPrimaryTypes, which is Custom in that case.
            if(preset.Gamut.IsCustom)
            {
                caltargets.GamutTarget.Red_x = preset.Gamut.R.X;
                caltargets.GamutTarget.Red_y = preset.Gamut.R.Y;
                caltargets.GamutTarget.Green_x = preset.Gamut.G.X;
                caltargets.GamutTarget.Green_y = preset.Gamut.G.Y;
                caltargets.GamutTarget.Blue_x = preset.Gamut.B.X;
                caltargets.GamutTarget.Blue_y = preset.Gamut.B.Y;
            }
            // Intent comes from the gamut type, not from the preset's UseIntention. Rec709_sRGB
            // gives WatchingMovies and sRGB gives GeneralOfficeUse, which lets ToGamutType tell
            // those two gamuts apart again when reading the targets back.
            caltargets.Intent = preset.Gamut.GamutType.ToCalibrationIntent();
            
            return caltargets;

        }

        public static IEnumerable<IColorSpacePreset> ToColorPresets(this IEnumerable<ClientPlatform.IMonitorProfileDBStore> profiles)
        {
            List<IColorSpacePreset> presets = new List<IColorSpacePreset>();
            // The input is enumerated once. Each profile is converted in order, and the result is
            // a filled list rather than a deferred sequence.
            profiles.ToList().ForEach(p => 
            {
                presets.Add(p.ToColorSpacePreset());
            
            } );
            return presets;

        }

        /// <summary>
        /// Translate historical Calibration Target to new Model
        /// </summary>
        /// <param name="profile">MonitorProfileDBStore Profile Instance with all calibration target</param>
        /// <returns>new Colormanagement Model</returns>
        public static IColorSpacePreset ToColorSpacePreset(this IMonitorProfileDBStore profile)
        {
            // Id, name, gamut, white point and gamma are all taken from the profile's
            // CurrentProfileTargets.
            var preset = new ColorSpacePreset()
            {
                Id = profile.ProfileID,
                OriginalName = profile.Name,
                Gamut = profile.CurrentProfileTargets.ToGamut(),
                WhitePoint = profile.CurrentProfileTargets.ToWhitePoint(),
                Gamma = profile.CurrentProfileTargets.EOTF.ToGamma(profile.CurrentProfileTargets.Gamma)
            };
            // UseIntention is derived from the stored intent. Because of that, DICOM and unknown
            // intents come back as GeneralOfficeUse.
            preset.UseIntention = new UseIntention() { Kind = profile.CurrentProfileTargets.Intent.ToUseIntent() };
            // Brightness is set from the static factory calibration data's MaxCalibratedNits
            // together with 48 and the stored TargetNits. The result depends on that shared data
            // at the time of the call.
            preset.SetBrightness(WorkstationUI_Model.WorkstationMainContext.FactoryCalData.MaxCalibratedNits, 48, profile.CurrentProfileTargets.TargetNits);
            return preset;
        }

        public static IGamut ToGamut(this ICalibrationTargetSet calibrationTargetSet)
        {
            // Gamut type depends on the native flag and the intent as well as on the primaries;
            // see ToGamutType.
            var gamut = new Gamut()
            {
                GamutType = calibrationTargetSet.GamutTarget.PrimaryType.ToGamutType(calibrationTargetSet.Intent, calibrationTargetSet.UseNativeGamut)
            };
            // Coordinates are copied only when the gamut is custom, so a named gamut ignores any
            // stored primaries.
            if (gamut.IsCustom)
            {
                gamut.SetCustomPosR(calibrationTargetSet.GamutTarget.Red_x, calibrationTargetSet.GamutTarget.Red_y);
                gamut.SetCustomPosG(calibrationTargetSet.GamutTarget.Green_x, calibrationTargetSet.GamutTarget.Green_y);
                gamut.SetCustomPosB(calibrationTargetSet.GamutTarget.Blue_x, calibrationTargetSet.GamutTarget.Blue_y);
            }
            return gamut;
        }

        public static IWhitePoint ToWhitePoint(this ICalibrationTargetSet calibrationTargetSet)
        {
            var wp = new WhitePoint()
            {
                WPType = calibrationTargetSet.White.ToWhitePointType()
            };
            if (wp.IsCustom)
            {
                // Only a custom white point takes the stored chromaticity. Named points keep
                // whatever WhitePoint assigns for their type.
                wp.SetCustomWhitePoint(((IChromaticityTarget)calibrationTargetSet.White).x, ((IChromaticityTarget)calibrationTargetSet.White).y);
            }
            return wp;
        }

        public static WhitePointType ToWhitePointType(this IWhiteTarget white)
        {
            // Only D50, D55, D65 and D_Cinema have a named counterpart. Every other value, Custom
            // included, becomes WhitePointType.Custom.
            switch (white.WhitePoint)
            {
                case WhitePointTargets.D50:
                    return WhitePointType.D50;

                case WhitePointTargets.D55:
                    return WhitePointType.D55;

                case WhitePointTargets.D65:
                    return WhitePointType.D65;

                case WhitePointTargets.D_Cinema:
                    return WhitePointType.DCI_P3;

                default:
                    return WhitePointType.Custom;
            }
        }

        /// <summary>
        /// This is the inverse of ToWhitePointType, with DCI_P3 and D_Cinema paired. Anything
        /// unmatched becomes Custom.
        /// </summary>
        public static WhitePointTargets ToWhitePointTarget(this WhitePointType wptype)
        {
            switch (wptype)
            {
                case WhitePointType.D50:
                    return WhitePointTargets.D50;
                
                case WhitePointType.D55:
                    return WhitePointTargets.D55;
               
                case WhitePointType.D65:
                    return WhitePointTargets.D65;
               
                case WhitePointType.DCI_P3:
                    return WhitePointTargets.D_Cinema;

                default:
                    return WhitePointTargets.Custom;
            }
        }


        public static IGamma ToGamma(this Cal.CalIO.GammaFormulas gammaFormula, double value)
        {
            var gamma = new Gamma()
            {

            };

            // The exponent is matched at one decimal, so 2.19 gives Standard_2_2, 2.44 gives
            // Gamma_2_4, and 2.5 gives Custom. Formulas not named in this chain leave Kind at the
            // default of a new Gamma.
            if (gammaFormula == Cal.CalIO.GammaFormulas.PowerFunction)
            {
                double roundedExponent = Math.Round(value, 1);
                if (roundedExponent == 2.2)
                    gamma.Kind = GammaType.Standard_2_2;
                else if (roundedExponent == 2.4)
                    gamma.Kind = GammaType.Gamma_2_4;
                else if (roundedExponent == 2.6)
                    gamma.Kind = GammaType.DigitalCinema_2_6;
                else
                    gamma.Kind = GammaType.Custom;

                // The stored power value is kept at three decimals, so 2.2049 is stored as 2.205
                // even when the kind is Standard_2_2.
                gamma.SetPowerValue(Math.Round(value, 3));
            }
            else if (gammaFormula == Cal.CalIO.GammaFormulas.DICOM)
                gamma.Kind = GammaType.DICOM;
            else if (gammaFormula == Cal.CalIO.GammaFormulas.StudioRGB)
                gamma.Kind = GammaType.sRGB;
            else if (gammaFormula == Cal.CalIO.GammaFormulas.Uniformity_EE)
                gamma.Kind = GammaType.Video_BT_1886;
            else if (gammaFormula == Cal.CalIO.GammaFormulas.CustomGamma)
            {
                gamma.Kind = GammaType.Custom;
                gamma.SetPowerValue(Math.Round(value, 3));
            }
            return gamma;
        }

        /// <summary>
        /// Three power kinds collapse to PowerFunction. Custom and any unlisted kind map to
        /// CustomGamma, for which ToCalibrationTargets also writes the power value.
        /// </summary>
        public static Cal.CalIO.GammaFormulas ToGammaFormula(this GammaType gammaType)
        {
            switch (gammaType)
            {
                case GammaType.Standard_2_2:
                    return Cal.CalIO.GammaFormulas.PowerFunction;

                case GammaType.Gamma_2_4:
                    return Cal.CalIO.GammaFormulas.PowerFunction;

                case GammaType.DigitalCinema_2_6:
                    return Cal.CalIO.GammaFormulas.PowerFunction;

                case GammaType.sRGB:
                    return Cal.CalIO.GammaFormulas.StudioRGB;

                case GammaType.Video_BT_1886:
                    return Cal.CalIO.GammaFormulas.Uniformity_EE;

                case GammaType.DICOM:
                    return Cal.CalIO.GammaFormulas.DICOM;

                default:
                    return Cal.CalIO.GammaFormulas.CustomGamma;
            }
        }

        public static GamutType ToGamutType (this CalAppPlatform.GamutPrimaryTypes gamutPrimaryType, CalibrationIntent intent, bool isNative)
        {
            // The native flag wins over the stored primaries and the intent.
            if (isNative)
                return GamutType.Native;
            switch (gamutPrimaryType)
            {                        
                case CalAppPlatform.GamutPrimaryTypes.Rec709_sRGB:
                    // The same primaries give Rec709_sRGB only for the WatchingMovies or
                    // VideoEditing intents; any other intent gives sRGB. Primary types not listed
                    // fall back to Native.
                    return intent == CalibrationIntent.WatchingMovies || intent == CalibrationIntent.VideoEditing ? GamutType.Rec709_sRGB : GamutType.sRGB; 

                case CalAppPlatform.GamutPrimaryTypes.Adobe:
                    return GamutType.Adobe;

                case CalAppPlatform.GamutPrimaryTypes.DCI_P3:
                    return GamutType.DCI_P3;

                case CalAppPlatform.GamutPrimaryTypes.Custom:
                    return GamutType.Custom;

                default:
                    return GamutType.Native;
            }
        }

        /// <summary>
        /// sRGB, Rec709_sRGB and Native all give Rec709_sRGB primaries. Custom and any unlisted
        /// type give Custom.
        /// </summary>
        public static GamutPrimarySet ToGamutPrimaryTypes(this GamutType gamutType)
        {
            switch (gamutType)
            {
                case GamutType.Adobe:
                    return GamutPrimarySet.Adobe;

                case GamutType.sRGB:
                    return GamutPrimarySet.Rec709_sRGB;

                case GamutType.Rec709_sRGB:
                    return GamutPrimarySet.Rec709_sRGB;
            
                case GamutType.DCI_P3:
                    return GamutPrimarySet.DCI_P3;

                case GamutType.Native:
                    return GamutPrimarySet.Rec709_sRGB;

                default:
                    return GamutPrimarySet.Custom;
            }
        }

        /// <summary>
        /// Adobe gives PhotoEditing and DCI_P3 gives DciPostProduction. Native, Custom and any
        /// unlisted type give GeneralOfficeUse, which ToGamutType treats the same as the sRGB
        /// intent.
        /// </summary>
        public static CalibrationIntent ToCalibrationIntent(this GamutType gamutType)
        {
            switch (gamutType)
            {
                case GamutType.Adobe:
                    return CalibrationIntent.PhotoEditing;

                case GamutType.sRGB:
                    return CalibrationIntent.GeneralOfficeUse;

                case GamutType.Rec709_sRGB:
                    return CalibrationIntent.WatchingMovies;

                case GamutType.DCI_P3:
                    return CalibrationIntent.DciPostProduction;
                    
                default:
                    return CalibrationIntent.GeneralOfficeUse;
            }
        }

        public static IntentionType ToUseIntent(this CalibrationIntent calibIntent)
        {
            // Most intents map one-to-one by name. Maintain_DICOM_Stanard and any unlisted value
            // become GeneralOfficeUse.
            switch (calibIntent)
            {
                case CalibrationIntent.GeneralOfficeUse:
                    return IntentionType.GeneralOfficeUse;


                case CalibrationIntent.PhotoEditing:
                    return IntentionType.PhotoEditing;

                case CalibrationIntent.VideoEditing:
                    return IntentionType.VideoEditing;

                case CalibrationIntent.DciPostProduction:
                    return IntentionType.DciPostProduction;

                case CalibrationIntent.WatchingMovies:
                    return IntentionType.WatchingMovies;

                case CalibrationIntent.PrePressProduction:
                    return IntentionType.PrePressProduction;

                case CalibrationIntent.PlayingGames:
                    return IntentionType.PlayingGames;

                case CalibrationIntent.Maintain_DICOM_Stanard:
                    return IntentionType.GeneralOfficeUse;

                    default:
                    return IntentionType.GeneralOfficeUse;
            }
        }

    }
}
