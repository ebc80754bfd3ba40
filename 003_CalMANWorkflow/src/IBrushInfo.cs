/*
 * Describes a brush that reports its BrushType and notifies when its properties change.
 */
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public interface IBrushInfo : INotifyPropertyChanged
    {
        BrushTypes BrushType { get; }
    }
}
