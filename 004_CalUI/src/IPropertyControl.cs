using System;

namespace CalUI
{
    /// <summary>
    /// A control that edits one kind of property view model; ViewModelType names that kind.
    /// </summary>
    public interface IPropertyControl
    {
        Type ViewModelType { get; }
    }
}
