using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace CalTests
{
    public class Cal013Tests
    {
        [Fact]
        public void ScriptRunThroughMainWritesRowsThatFollowThePatterns()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string script = Path.Combine(dir, "script.txt");
            string output = Path.Combine(dir, "out.csv");
            File.WriteAllLines(script, new[]
            {
                "Misc.WRITELINE(\"start\")",
                "Misc.READXYZ(255,255,255,8)",
                "Misc.READXYZ(128,128,128,8)",
                "Misc.READXYZ(255,0,0,8)",
                "METER.WAIT(10);Misc.READXYZ(0,255,0,8)",
            });
            string currentDirectory = Environment.CurrentDirectory;
            try
            {
                Type program = Assembly.Load("CalCommand").GetType("CalMAN_Console.Program");
                program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                    .Invoke(null, new object[] { new[] { "-i", script, "-o", output } });
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
            }

            string[] lines = File.ReadAllLines(output);
            Assert.Equal("\"start\"", lines[0]);
            double[][] xyz = lines.Skip(1).Select(line => line.Split(',').Skip(4).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            Assert.Equal(4, xyz.Length);
            Assert.True(xyz[0][1] > xyz[1][1]);
            Func<double[], double> x = v => v[0] / (v[0] + v[1] + v[2]);
            Assert.True(x(xyz[2]) > x(xyz[3]));
            Directory.Delete(dir, true);
        }
    }
}
