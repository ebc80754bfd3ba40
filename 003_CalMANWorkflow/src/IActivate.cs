/*
 * Describes an element that extends IRunTypeProvider and can be activated and deactivated. It
 * exposes its active state, property controls, help content, lock property and element name.
 */
using System.Collections.ObjectModel;

namespace CalMAN_Workflow
{
    public interface IActivate : IRunTypeProvider
    {
        void Activate();
        void Deactivate();

        bool Active { get; }

        ReadOnlyObservableCollection<PropertiesControlVM> Properties { get; }

        IHelpContent Help { get; }

        ILockerProperty LockProp { get; }

        string ElementName { get; }
    }
}
