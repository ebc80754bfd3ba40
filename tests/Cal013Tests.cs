using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Cal.CalIO;
using CalWinCOM;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// CalCommand (013) run through its own Main: options, the start on 012's platform over the stand-in engine,
    /// the virtual meter, the pattern source.
    /// </summary>
    [Collection("VirtualPanel")]
    public class Cal013Tests
    {
        static string RunMain(params string[] args)
        {
            return Run("Main", new object[] { args });
        }

        static string Run(string method, object[] args)
        {
            TextWriter console = Console.Out;
            string currentDirectory = Environment.CurrentDirectory;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                Type program = Assembly.Load("CalCommand").GetType("CalMAN_Console.Program");
                program.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
            }
            finally
            {
                Console.SetOut(console);
                Environment.CurrentDirectory = currentDirectory;
            }
            return printed.ToString();
        }

        /// <summary>
        /// Behind the refused licence: the virtual meter, and the virtual source made as the factory makes it once
        /// its licence is accepted, set on the context manager as ConnectLastHardware sets them.
        /// </summary>
        static ContextManager VirtualHardware()
        {
            Bootstrapper engine = new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            ContextManager manager = engine.GetNewContextManager(null);
            manager.MeterResponse = manager.AddMeter(new MeterInitObject(11, "12345678", engine.ConfigManager.SupportedMeters[11]));
            manager.SourceResponse = new SourceHardwareResponse(new CalPatternSource(new SourceInitObject("VirtualSource", 0, engine.ConfigManager.SupportedSources["VirtualSource"])));
            return manager;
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

        /// <summary>
        /// The program's own script path (DoFileIO) on the virtual hardware: a row per READXYZ with the XYZ of
        /// its pattern, the wavelength header and a row for READSPECTRUM, WRITELINE quoted as the code quotes it.
        /// </summary>
        [Fact]
        public void ScriptBehindTheLicenceWritesRowsThatFollowThePatterns()
        {
            string script = Path.GetTempFileName();
            string output = Path.GetTempFileName();
            File.WriteAllLines(script, new[] { "Misc.WRITELINE(\"a\"b\")", "Misc.READXYZ(255,255,255,8)", "METER.WAIT(10);Misc.READXYZ(128,128,128,8)",
                "Misc.READXYZ(255,0,0,8)", "Misc.READXYZ(0,255,0,8)", "Misc.READSPECTRUM(255,255,255,8)" });

            Run("DoFileIO", new object[] { script, output, VirtualHardware() });

            string[] rows = File.ReadAllLines(output);
            File.Delete(script);
            File.Delete(output);
            Assert.Equal("\"a\"\"b\"", rows[0]);
            double[][] xyz = rows.Skip(1).Take(4).Select(row => row.Split(',').Skip(4).Select(double.Parse).ToArray()).ToArray();
            Assert.Equal(new[] { "255", "255", "255" }, rows[1].Split(',').Skip(1).Take(3));
            Assert.True(xyz[0][1] > xyz[1][1] && xyz[1][1] > 0);
            Assert.True(xyz[2][0] / xyz[2].Sum() > xyz[3][0] / xyz[3].Sum());
            Assert.StartsWith(",,,,", rows[5]);
            Assert.Equal(rows[5].Split(',').Length, rows[6].Split(',').Length);
            Assert.Equal(7, rows.Length);
        }

        [Fact]
        public void ReadXyzRowKeepsSevenFieldsUnderADecimalCommaCulture()
        {
            string script = Path.GetTempFileName();
            string output = Path.GetTempFileName();
            File.WriteAllLines(script, new[] { "Misc.READXYZ(255,255,255,8)" });
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { Run("DoFileIO", new object[] { script, output, VirtualHardware() }); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

            string[] fields = File.ReadAllLines(output)[0].Split(',');
            File.Delete(script);
            File.Delete(output);
            Assert.Equal(7, fields.Length);
            Assert.Equal(100, double.Parse(fields[5], System.Globalization.CultureInfo.InvariantCulture), 1);
        }

        [Fact]
        public void MissingScriptBehindTheLicencePrintsWhereItLooked()
        {
            string script = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            string output = script + ".csv";

            string printed = Run("DoFileIO", new object[] { script, output, VirtualHardware() });

            Assert.Equal("Could not find input file at \"" + script + "\"", printed.Trim());
            Assert.False(File.Exists(output));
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
