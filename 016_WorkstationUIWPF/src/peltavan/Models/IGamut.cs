/*
 * Defines the gamut kinds and a gamut contract that exposes the red, green and blue vertices as
 * read-only Vectors, with cloning.
 */
using System.Windows;

namespace WorkstationUI_WPF.peltavan.Models
{
    public enum GamutType
    {
        Adobe,
        sRGB,
        Rec709_sRGB,
        DCI_P3,
        Native,
        Custom
    }


    public interface IGamut
    {
        string Name { get; }
        bool   IsCustom { get; }
        GamutType GamutType { get; set; }
        
        /// <summary>
        /// [0.0,0.0] - [1.0,1.0]
        /// Red vertex coordinates [X,Y]
        /// </summary>
        Vector R { get; }
        /// <summary>
        /// [0.0,0.0] - [1.0,1.0]
        /// Green vertex coordiantes [X,Y]
        /// </summary>
        Vector G { get;  }
        /// <summary>
        /// [0.0,0.0] - [1.0,1.0]
        /// Blue vertex coordiantes [X,Y]
        /// </summary>
        Vector B { get;  }

        IGamut Clone();
        /// <summary>
        /// SetNative replaces all three vertices at once, while each SetCustomPos method moves one
        /// vertex by x and y.
        /// </summary>
        void SetNative(Vector r, Vector g, Vector b);
        void SetCustomPosR(double x,double y);
        void SetCustomPosG(double x,double y);
        void SetCustomPosB(double x, double y);
    }
}
