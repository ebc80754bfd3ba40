/*
 * Defines white point types and a contract whose position is a read-only Vector. Custom positions
 * can be set from two coordinates or from one vector, and Clone returns a copy.
 */
using System.Windows;

namespace WorkstationUI_WPF.peltavan.Models
{
    public enum WhitePointType
    { 
        D50, 
        D55, 
        D65, 
        DCI_P3, 
        Custom 
    }
    

    /// <summary>
    /// Representation of White Point.
    /// </summary>
    public interface IWhitePoint
    {
        string Name { get; }
        string Description { get; }
        bool   IsCustom { get; }
        WhitePointType WPType { get;  set; }
        Vector Pos { get; }
        
        void SetCustomWhitePoint(double x, double y);
        void SetCustomWhitePoint(Vector vertex);
        IWhitePoint Clone();
    }
}
