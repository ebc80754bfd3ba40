/*
 * Holds the program entry point; Main does nothing, so the program exits at once.
 */
namespace Network_Null
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
