/*
 * Describes a tone-response curve by its GammaType and derives the display name, description,
 * power-function flag and exponent from that kind on each read. Only the Custom kind uses the
 * stored powerValue. Every other kind reports a fixed exponent, or 0.0 when it is not a plain
 * power curve. For Custom, Name and Description come from the localizer, while the other labels
 * are fixed strings. An unrecognized kind yields empty text, false and 0.0.
 */
using CalAppPlatform;

namespace WorkstationUI_WPF.peltavan.Models
{
    public class Gamma : IGamma
    {
        public string Name => ToGammaName();

        public string Description => ToGammaDescription();

        public bool IsCustom => GammaType.Custom == Kind;

        public bool IsPowerFunction => ToIsPowerFunction();

        public GammaType Kind { get; set; }
        private double powerValue;
        /// <summary>
        /// The setter always stores into powerValue, but the getter returns that value only when
        /// Kind is Custom. For Gamma_2_4, for example, reading gives 2.4 whatever was assigned.
        /// </summary>
        public double PowerValue
        {
            get { return ToPowerValue(); }
            set { powerValue = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The clone copies the value read through PowerValue, so a non-Custom clone stores the
        /// fixed exponent rather than the original's stored powerValue. For example, cloning
        /// Standard_2_2 stores 2.2.
        /// </summary>
        public IGamma Clone()
        {
            var gamma = new Gamma
            {
                Kind = Kind
            };
            gamma.SetPowerValue( PowerValue );
            return gamma;
        }

        public void SetPowerValue( double value )
        {
            powerValue = value;
        }

        private string ToGammaName()
        {
            switch( Kind )
            {
            case GammaType.Standard_2_2:
                return "2.2";
            case GammaType.Gamma_2_4:
                return "2.4";
            case GammaType.DigitalCinema_2_6:
                return "2.6";
            case GammaType.sRGB:
                return "sRGB";
            case GammaType.Video_BT_1886:
                return "BT.1886";
            case GammaType.DICOM:
                return "DICOM";
            case GammaType.Custom:
                return Localizer.LOC( "Custom" );
            default:
                return string.Empty;
            }
        }

        /// <summary>
        /// Differs from ToGammaName only in the wording for Standard_2_2, DigitalCinema_2_6 and
        /// Video_BT_1886.
        /// </summary>
        private string ToGammaDescription()
        {
            switch( Kind )
            {
            case GammaType.Standard_2_2:
                return "Standard (2.2)";
            case GammaType.Gamma_2_4:
                return "2.4";
            case GammaType.DigitalCinema_2_6:
                return "Digital Cinema (2.6)";
            case GammaType.sRGB:
                return "sRGB";
            case GammaType.Video_BT_1886:
                return "Video (BT.1886)";
            case GammaType.DICOM:
                return "DICOM";
            case GammaType.Custom:
                return Localizer.LOC( "Custom" );
            default:
                return string.Empty;
            }
        }

        /// <summary>
        /// Custom counts as a power function so that its PowerValue is meaningful. sRGB, BT.1886
        /// and DICOM do not count, and ToPowerValue reports 0.0 for them.
        /// </summary>
        private bool ToIsPowerFunction()
        {
            switch( Kind )
            {
            case GammaType.Standard_2_2:
                return true;
            case GammaType.Gamma_2_4:
                return true;
            case GammaType.DigitalCinema_2_6:
                return true;
            case GammaType.sRGB:
                return false;
            case GammaType.Video_BT_1886:
                return false;
            case GammaType.DICOM:
                return false;
            case GammaType.Custom:
                return true;
            default:
                return false;
            }
        }

        private double ToPowerValue()
        {
            switch( Kind )
            {
            case GammaType.Standard_2_2:
                return 2.2;
            case GammaType.Gamma_2_4:
                return 2.4;
            case GammaType.DigitalCinema_2_6:
                return 2.6;
            case GammaType.sRGB:
                return 0.0;
            case GammaType.Video_BT_1886:
                return 0.0;
            case GammaType.DICOM:
                return 0.0;
            case GammaType.Custom:
                return powerValue;
            default:
                return 0.0;
            }
        }
    }
}
