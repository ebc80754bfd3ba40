/*
 * Describes a set of red, green and blue primaries selected by GamutType. Named types return fixed
 * coordinate pairs. Native and Custom instead return positions held in instance fields, which
 * SetNative and the SetCustomPos methods replace. Changing those positions does not change
 * GamutType, so they only show through R, G and B while the matching type is selected. Clone
 * copies the type and all six stored positions, so a copy keeps its custom and native values even
 * if its type is switched later.
 */
using System.Windows;
using CalAppPlatform;

namespace WorkstationUI_WPF.peltavan.Models
{
    public class Gamut : IGamut
    {
        public string Name => ToGamutName();

        public bool IsCustom => GamutType.Custom == this.GamutType;

        /// <summary>
        /// Custom positions start at the values the sRGB case returns, so selecting Custom before
        /// any SetCustomPos call shows the sRGB coordinates.
        /// </summary>
        private Vector customPosR = new Vector( 0.64d, 0.33d );
        private Vector customPosG = new Vector( 0.3d, 0.6d );
        private Vector customPosB = new Vector( 0.15d, 0.06d );

        /// <summary>
        /// Native red and blue start at the sRGB values and native green at the Adobe green, until
        /// SetNative replaces them.
        /// </summary>
        private Vector nativePosR = new Vector(0.64d, 0.33d);
        private Vector nativePosG = new Vector(0.21, 0.71);
        private Vector nativePosB = new Vector(0.15d, 0.06d);

        public GamutType GamutType { get; set; }

        /// <summary>
        /// Each read recomputes the point from GamutType. An unrecognized type gives
        /// default(Vector), which is (0, 0).
        /// </summary>
        public Vector R => ToGamutPosR();

        public Vector G => ToGamutPosG();

        public Vector B => ToGamutPosB();

        public override string ToString()
        {
            return Name;
        }

        public IGamut Clone()
        {
            return new Gamut
            {
                GamutType = this.GamutType,
                customPosR = new Vector( customPosR.X, customPosR.Y ),
                customPosG = new Vector( customPosG.X, customPosG.Y ),
                customPosB = new Vector( customPosB.X, customPosB.Y ),
                nativePosR = new Vector( nativePosR.X, nativePosR.Y ),
                nativePosG = new Vector( nativePosG.X, nativePosG.Y ),
                nativePosB = new Vector( nativePosB.X, nativePosB.Y ),
            };
        }

        public void SetCustomPosR( double x, double y )
        {
            customPosR = new Vector( x, y );
        }

        public void SetCustomPosG( double x, double y )
        {
            customPosG = new Vector( x, y );
        }

        public void SetCustomPosB( double x, double y )
        {
            customPosB = new Vector( x, y );
        }

        /// <summary>
        /// Copies only the X and Y of each argument into new vectors. R, G and B use these points
        /// only while GamutType is Native.
        /// </summary>
        public void SetNative(Vector r, Vector g, Vector b)
        {
            nativePosR = new Vector(r.X, r.Y);
            nativePosG = new Vector(g.X, g.Y);
            nativePosB = new Vector(b.X, b.Y);
        }

        private string ToGamutName()
        {
            switch( this.GamutType )
            {
            // Rec709_sRGB is labelled BT.709 even though all three coordinate getters return the
            // same points for it as for sRGB.
            case GamutType.sRGB:
                return "sRGB";
            case GamutType.Adobe:
                return "Adobe RGB";
            case GamutType.DCI_P3:
                return "DCI P3";
            case GamutType.Rec709_sRGB:
                return "BT.709";
            case GamutType.Native:
                return Localizer.LOC( "Native" );
            case GamutType.Custom:
                return Localizer.LOC( "Custom" );
            default:
                return string.Empty;
            }
        }

        private Vector ToGamutPosR()
        {
            switch( this.GamutType )
            {
            case GamutType.sRGB:
                return new Vector( 0.64d, 0.33d );
            case GamutType.Adobe:
                return new Vector( 0.64d, 0.33d );
            case GamutType.DCI_P3:
                return new Vector( 0.68d, 0.32d );
            case GamutType.Rec709_sRGB:
                return new Vector( 0.64d, 0.33d );
            case GamutType.Native:
                return new Vector(nativePosR.X, nativePosR.Y);
            case GamutType.Custom:
                return new Vector( customPosR.X, customPosR.Y );
            default:
                return default(Vector);
            }
        }

        private Vector ToGamutPosG()
        {
            switch( this.GamutType )
            {
            case GamutType.sRGB:
                return new Vector( 0.3d, 0.6d );
            case GamutType.Adobe:
                return new Vector( 0.21d, 0.71d );
            case GamutType.DCI_P3:
                return new Vector( 0.265d, 0.69d );
            case GamutType.Rec709_sRGB:
                return new Vector( 0.3d, 0.6d );
            case GamutType.Native:
                return new Vector(nativePosG.X, nativePosG.Y);
            case GamutType.Custom:
                return new Vector( customPosG.X, customPosG.Y );
            default:
                return default( Vector );
            }
        }

        /// <summary>
        /// Blue is the same point for all four named types, so only Native and Custom can move it.
        /// </summary>
        private Vector ToGamutPosB()
        {
            switch( this.GamutType )
            {
            case GamutType.sRGB:
                return new Vector( 0.15d, 0.06d );
            case GamutType.Adobe:
                return new Vector( 0.15d, 0.06d );
            case GamutType.DCI_P3:
                return new Vector( 0.15d, 0.06d );
            case GamutType.Rec709_sRGB:
                return new Vector( 0.15d, 0.06d );
            case GamutType.Native:
                return new Vector(nativePosB.X, nativePosB.Y);
            case GamutType.Custom:
                return new Vector( customPosB.X, customPosB.Y );
            default:
                return default( Vector );
            }
        }
    }
}
