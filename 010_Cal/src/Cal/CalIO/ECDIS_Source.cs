using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// The ECDIS Day, Dusk and Night palettes, read from Config/ECDIS_Colors.csv beside the
    /// program (the application base folder): one colour a line, "Day|Dusk|Night,name,x,y,Yn", in palette order. The colour
    /// tables are the chart standard's and are supplied with that file.
    /// </summary>
    public static class ECDIS_Source
    {
        public static readonly ReadOnlyCollection<IColorDefinition> ECDIS_Day = Read("Day");
        public static readonly ReadOnlyCollection<IColorDefinition> ECDIS_Dusk = Read("Dusk");
        public static readonly ReadOnlyCollection<IColorDefinition> ECDIS_Night = Read("Night");

        private static ReadOnlyCollection<IColorDefinition> Read(string table)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ECDIS_Colors.csv");
            return new ReadOnlyCollection<IColorDefinition>(File.ReadAllLines(path)
                .Select(line => line.Split(','))
                .Where(fields => fields.Length >= 5 && fields[0].Trim().Equals(table, StringComparison.OrdinalIgnoreCase))
                .Select(fields => (IColorDefinition)new ColorDefinition_xyYn(Parse(fields[2]), Parse(fields[3]), Parse(fields[4]), fields[1].Trim()))
                .ToList());
        }

        private static double Parse(string field)
        {
            return double.Parse(field, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
