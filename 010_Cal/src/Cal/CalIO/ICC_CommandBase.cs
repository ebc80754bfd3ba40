/*
 * Base display command that carries a fixed ICC version and requires a status-message builder.
 */
namespace Cal.CalIO
{
    public abstract class ICC_CommandBase : DisplayCommand
    {
        public int ICC_Ver { get; private set; }

        public abstract void BuildStatusMessage(IOptions options);

        public ICC_CommandBase(int ver) => ICC_Ver = ver;
    }
}
