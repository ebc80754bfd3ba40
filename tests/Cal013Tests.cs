using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// CalCommand (013) run through its own Main: options, the start on 012's platform over the stand-in engine,
    /// the virtual meter, the pattern source.
    /// </summary>
    public class Cal013Tests
    {
        static string RunMain(params string[] args)
        {
            TextWriter console = Console.Out;
            string currentDirectory = Environment.CurrentDirectory;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                Type program = Assembly.Load("CalCommand").GetType("CalMAN_Console.Program");
                program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
                Environment.CurrentDirectory = currentDirectory;
            }
            return printed.ToString();
        }

        /// <summary>
        /// The stand-in engine refuses every device licence, so the virtual pattern source is not connected and
        /// the context manager has no source: the start stops at the hardware, before the script is opened.
        /// </summary>
        [Fact]
        public void ScriptRunStopsAtTheHardwareWhereTheSourceLicenceIsRefused()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string script = Path.Combine(dir, "script.txt");
            string output = Path.Combine(dir, "out.csv");
            File.WriteAllLines(script, new[] { "Misc.WRITELINE(\"start\")", "METER.WAIT(10);Misc.READXYZ(255,255,255,8)" });

            string printed = RunMain("-i", script, "-o", output);

            Assert.Contains("Connecting Meters", printed);
            Assert.DoesNotContain("Source:", printed);
            Assert.False(File.Exists(output));
            Directory.Delete(dir, true);
        }

        [Theory]
        [InlineData(new[] { "-i" }, "CalCommand: Missing required value for option '-i'.")]
        [InlineData(new[] { "-x", "a" }, "Usage: CalCommand [Options]")]
        [InlineData(new[] { "-i", "a", "-i", "b", "-o", "c" }, "Usage: CalCommand [Options]")]
        public void WrongOptionsPrintWhatTheCodePrints(string[] args, string expected)
        {
            string printed = RunMain(args);

            Assert.StartsWith(expected, printed);
            Assert.DoesNotContain("Initializing CalMAN", printed);
        }
    }
}
