using System.ComponentModel;

namespace Cal.CalIO
{
    /// <summary>
    /// Anything a chart or table shows as one measured point.
    /// </summary>
    public interface IMeasurePoint : INotifyPropertyChanged
    {
    }
}
