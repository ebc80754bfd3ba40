/*
 * Models a white point either as one of the fixed standard types or as a custom coordinate pair.
 * WPType selects which: Pos, Name and Description are recomputed from it on each read, and the
 * stored custom point is only reported while WPType is Custom. SetCustomWhitePoint does not change
 * WPType, so callers set both to make a custom point take effect.
 */
using System;
using System.Windows;
using CalAppPlatform;

namespace WorkstationUI_WPF.peltavan.Models
{
    public class WhitePoint : IWhitePoint
    {
        /// <summary>
        /// Kept even while another type is selected, so switching WPType back to Custom restores
        /// the last custom pair.
        /// </summary>
        private Vector customPoint = new Vector(0.33, 0.34);

        public WhitePointType WPType { get; set; }

        public bool IsCustom => WPType == WhitePointType.Custom;

        public Vector Pos => ToWhitePointPos();

        public string Name => ToWhitePointName();

        public string Description => ToWhitePointDescription();

        public override string ToString() => Name;

        /// <summary>
        /// Copies both the type and the custom pair, so a clone keeps the hidden custom point too.
        /// </summary>
        public IWhitePoint Clone()
        {
            return new WhitePoint
            {
                WPType = this.WPType,
                customPoint = new Vector(customPoint.X, customPoint.Y)
            };
        }

        public void SetCustomWhitePoint(double x, double y)
        {
            customPoint = new Vector(x, y);
        }

        public void SetCustomWhitePoint(Vector v)
        {
            customPoint = new Vector(v.X, v.Y);
        }

        private Vector ToWhitePointPos()
        {
            switch (WPType)
            {
                case WhitePointType.D50:
                    return new Vector(0.346, 0.358);
                case WhitePointType.D55:
                    return new Vector(0.332, 0.347);
                case WhitePointType.D65:
                    return new Vector(0.3127, 0.329);
                case WhitePointType.DCI_P3:
                    return new Vector(0.314, 0.351);
                case WhitePointType.Custom:
                    return new Vector(customPoint.X, customPoint.Y);
            }
            // An unlisted type yields the zero vector, and the name and description switches
            // likewise give empty strings.
            return new Vector();
        }

        private string ToWhitePointName()
        {
            switch (WPType)
            {
                case WhitePointType.D50:
                    return "D50";
                case WhitePointType.D55:
                    return "D55";
                case WhitePointType.D65:
                    return "D65";
                case WhitePointType.DCI_P3:
                    return "DCI P3";
                case WhitePointType.Custom:
                    return Localizer.LOC("Custom");
            }
            return String.Empty;
        }

        private string ToWhitePointDescription()
        {
            switch (WPType)
            {
                case WhitePointType.D50:
                    return "D50";
                case WhitePointType.D55:
                    return "D55";
                case WhitePointType.D65:
                    // Only D65 differs from its name here, described by color temperature as 6500
                    // K.
                    return "6500 K";
                case WhitePointType.DCI_P3:
                    return "DCI P3";
                case WhitePointType.Custom:
                    return Localizer.LOC("Custom");
            }
            return String.Empty;
        }
    }
}
