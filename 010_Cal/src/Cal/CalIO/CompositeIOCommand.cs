/*
 * Bundles an array of other IO command actions, replaceable through Actions, and always reports
 * the CompositeIO command type.
 */
namespace Cal.CalIO
{
    public class CompositeIOCommand : IIOCommandAction
    {
        private IIOCommandAction[] myActions;
        public IIOCommandAction[] Actions
        {
            get => myActions;
            set => myActions = value;
        }
        public IOCommandTypes CommandType => IOCommandTypes.CompositeIO;

        public CompositeIOCommand(IIOCommandAction[] actions)
          => myActions = actions;
    }
}
