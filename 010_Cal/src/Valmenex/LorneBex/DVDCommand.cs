using Cal.CalIO;

namespace Valmenex.LorneBex
{
    /// <summary>
    /// A disc player navigation command and the Pronto IR code learnt for it.
    /// </summary>
    public class DVDCommand
    {
        public DVDCommands Command { get; set; }
        public string Pronto { get; set; }
    }
}
