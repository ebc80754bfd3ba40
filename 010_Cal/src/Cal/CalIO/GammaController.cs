using System.Xml.Serialization;

namespace Cal.CalIO
{
    #region Gamma Formula Generator
    /// <summary>
    /// This class takes the enumerated gamma formula value and provides a gamma controller that has the respective gamma used for calculations
    /// </summary>
    public static class GammaFormulaGenerator
    {
        /// <summary>
        /// Based on the provided enumerated formula, this method returns a gamma controller with the respective formula used.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="customGamma"></param>
        /// <returns></returns>
        public static IGammaFormula GetGammaController(GammaFormulas value, CustomGammaSpline customGamma)
        {
            // Replaced with an empty spline so the custom formulas never receive null.
            if (customGamma == null)
            {
                customGamma = new CustomGammaSpline();
            }
            // Each call builds a new instance, so callers never share formula state.
            switch (value)
            {
                case GammaFormulas.L_STAR:
                    return new GammaL_Star();
                case GammaFormulas.StudioRGB:
                    return new Gamma_sRGB();
                case GammaFormulas.ITU_EBU:
                    return new GammaITUEBU();
                case GammaFormulas.DICOM:
                    return new GammaDICOM();
                case GammaFormulas.EPD:
                    return new GammaEPD2();
                case GammaFormulas.EPD3:
                    return new GammaEPD3();
                case GammaFormulas.ITU_BT1886:
                    return new Gamma_ITU1886();
                case GammaFormulas.ST_2084_HDR:
                    return new Gamma_ST2084();
                case GammaFormulas.ST_2084_HDR_EETF:
                    return new Gamma_ST2084_EETF();
                case GammaFormulas.ITU_BT2390_EETF:
                    return new Gamma_BT2390_EETF();
                case GammaFormulas.SlidingPower:
                    return new Gamma_SlidingPower();
                case GammaFormulas.HLG:
                    return new Gamma_HLG();
                case GammaFormulas.HLG_Manual:
                    return new Gamma_HLG_Manual();
                case GammaFormulas.CustomGamma:
                    // IsAbsolute chooses between the absolute-luminance and relative custom
                    // curves.
                    if (customGamma.IsAbsolute)
                    {
                        return new Gamma_AbsoluteCustom(customGamma);
                    }
                    else
                    {
                        return new Gamma_Custom(customGamma);
                    }
                // Any value not listed here, including PowerFunction, gets a power curve with its
                // default exponent of 2.2. The exponent is not set by this method.
                default:
                    return new GammaPower();
            }
        }
    }
    #endregion

    #region Gamma Controller JSON Serializer
    /// <summary>
    /// Provides a helper class for serializing the IGammaController class.  This is utilized to provide a reasonable output for the GammaController class for NJson
    /// </summary>
    public class GammaControllerJSONSerializer : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// This value responds to whether this class is a valid Converter for this type and should always be true for IGammaController to ensure proper object conversion
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(System.Type objectType)
        {
            // Matches the interface itself and every type implementing it.
            return typeof(IGammaFormula).IsAssignableFrom(objectType);
        }

        public override bool CanRead
        {
            get
            {
                // Write-only converter. With CanRead false, Json.NET does not call ReadJson, so
                // the throw below is not reached through the serializer.
                return false;
            }
        }

        /// <summary>
        /// Specifies that this cannot be used to read information into an IGammaController instance of any kind.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Provides the write function to write the provided value to the passed JsonWriter
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            IGammaFormula controllerValue = value as IGammaFormula;
            if (controllerValue != null)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("GammaFormulaType");
                // The enum is written as its name, for example
                // {"GammaFormulaType":"PowerFunction","Exponent":2.2} for a default GammaPower.
                // Only formulas implementing IGammaExponent add Exponent.
                writer.WriteValue(controllerValue.GammaFormulaType.ToString());
                if ((controllerValue as IGammaExponent) != null)
                {
                    writer.WritePropertyName("Exponent");
                    writer.WriteValue((controllerValue as IGammaExponent).Exponent);
                }
                writer.WriteEndObject();
            }
        }
    }
    #endregion
}
