/*
 * Builds the text of a colour table with three sections, DAY, DUSK and NIGHT, each holding one
 * semicolon-separated row per key in ECDIS_Keys. For every row, BuildLine finds the entry of that
 * section's map that lists the key. It uses the entry's number as a position in the section's
 * colour collection from ECDIS_Source, and asks that colour for its red, green and blue values.
 * The gamut, gamma formula and Y range given to GetECDIS_File reach every row unchanged. The key
 * list and the three maps are static read-only collections, and the class keeps no other state
 * between calls.
 */
using System;
using System.Linq;
using System.Text;

namespace Cal.CalIO
{
    /// <summary>
    /// Creates the ECDIS color table text with Day, Dusk and Night tables.
    /// </summary>
    public static class ECDIS_Export
    {
        /// <summary>
        /// Builds the three tables one after another into one string, in the order DAY, DUSK,
        /// NIGHT. Every table takes its rows from the same key list, so all three have the same
        /// rows in the same order; only the map and the colour collection change. An exception in
        /// any row, such as a key that no map entry lists, ends the whole call and no partial text
        /// is returned.
        /// </summary>
        public static string GetECDIS_File(CalGamut gamutCoordinates, IGammaFormula gammaController, double minY, double maxY)
        {
            // AppendLine ends each line with Environment.NewLine, so the line breaks in the result
            // follow the platform the code runs on.
            StringBuilder content = new StringBuilder();

            // Section header; every row from here up to the first empty line belongs to the day
            // table.
            content.AppendLine("Table:DAY");


            // These three only receive the out values of BuildLine. Each call overwrites them, and
            // the same numbers are already written into the row text.
            ushort red;
            ushort green;
            ushort blue;
            
            // Rows follow the order of ECDIS_Keys, not the order of the map entries, so the first
            // row of every table is NODTA and the last is BKAJ2.
            foreach (string key in ECDIS_Keys)
            {
                // The Day map must go with the Day colours, because the numbers in a map are
                // positions in its own colour collection. Pairing a map with another table's
                // colours would give each row the colour found at that position in the other
                // collection.
                string keyLine = BuildLine(key, ECDIS_DayMap, ECDIS_Source.ECDIS_Day, gamutCoordinates, gammaController, minY, maxY, out red, out green, out blue);
                // BuildLine returns the row without a line break, so AppendLine supplies it.
                content.AppendLine(keyLine);
            }
            // The empty line separates the last day row from the dusk header.
            content.AppendLine();
            // Dusk header, written straight after the separating empty line.
            content.AppendLine("Table:DUSK");

            // Second pass over the same key list, so the dusk table has as many rows as the day
            // table.
            foreach (string key in ECDIS_Keys)
            {
                // Same lookup with the Dusk map and colours. A key can fall into a different group
                // in each table. CHBLK shares entry 0 with SNDG2 in the Day map, but entry 1 with
                // DEPSC and CSTLN in the Dusk map, so its colour comes from another position.
                string keyLine = BuildLine(key, ECDIS_DuskMap, ECDIS_Source.ECDIS_Dusk, gamutCoordinates, gammaController, minY, maxY, out red, out green, out blue);
                content.AppendLine(keyLine);
            }
            // Second separator, between the last dusk row and the night header.
            content.AppendLine();
            content.AppendLine("Table:NIGHT");

            // Third pass; the night table again has one row per key, in key-list order.
            foreach (string key in ECDIS_Keys)
            {
                // The Night map puts TRFCF in entry 10 together with TRFCD, so the two share one
                // colour. The Day and Dusk maps put TRFCF in a separate entry with CHMGF.
                string keyLine = BuildLine(key, ECDIS_Night, ECDIS_Source.ECDIS_Night, gamutCoordinates, gammaController, minY, maxY, out red, out green, out blue);
                content.AppendLine(keyLine);
            }

            // No empty line follows the night table, so the text ends with the line break of its
            // last row. The string is only returned here; writing it anywhere is left to the
            // caller.
            return content.ToString();
        }
        /// <summary>
        /// Turns one key into one row of a table. It resolves the key to a colour through codeMap
        /// and then mapColors, lets that colour compute its RGB values, and formats the row. The
        /// same three values also come back to the caller through the out parameters.
        /// </summary>
        private static string BuildLine(string key, 
            System.Collections.ObjectModel.ReadOnlyCollection<Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>> codeMap, 
            System.Collections.ObjectModel.ReadOnlyCollection<IColorDefinition> mapColors,CalGamut gamutCoordinates, IGammaFormula gammaController, double minY, double maxY,
            out ushort red, out ushort green, out ushort blue)
        {
            // First scans the entries in list order and returns the first one whose list contains
            // the key, compared without regard to case. That is how the mixed-case entries
            // "Depit", "Plrte" and "Landf" match DEPIT, PLRTE and LANDF. When a key appears in two
            // entries, the earlier one wins: in the Day map OUTLL is listed under 19 and under 21,
            // and resolves to 19. If no entry lists the key, First throws
            // InvalidOperationException and the whole export stops.
            var mapColorLocation = codeMap.First(map => map.Item2.Contains(key, StringComparer.InvariantCultureIgnoreCase));
            // Item1 is used as a position in mapColors, not as an ID searched for by value. It
            // must be below mapColors.Count, or the indexer throws ArgumentOutOfRangeException.
            // The Day map numbers run from 0 to 24, so the Day collection needs at least 25
            // colours. The Dusk and Night maps stop at 23, so their collections need at least 24.
            var colorDefinition = mapColors[mapColorLocation.Item1];
            // The colour computes its own red, green and blue from the gamut, gamma formula and Y
            // range. The three flags are the same fixed values for every row of every table, and
            // the results are written into the row below.
            colorDefinition.GetRGB_Vals(gamutCoordinates, gammaController, minY, maxY,true,false,true,out red,out green, out blue);

            // The line has the form KEY;name;x;y;Yn;r;g;b; and ends with a separator. The name is
            // the first word of the definition name, in lower case. x and y always get two
            // decimals, while Yn gets at most two. For example, x 0.3127 gives "0.31", and Yn 5.0
            // gives "5". The three casts assume that every colour is a ColorDefinition_xyYn. Any
            // other type gives null here and throws. The number formats use the invariant
            // culture, so the decimal separator is always a dot on every machine.
            string keyLine = $"{key.ToUpper()};{colorDefinition.Name.Split(' ')[0].ToLower()};{(colorDefinition as ColorDefinition_xyYn).x.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)};{(colorDefinition as ColorDefinition_xyYn).y.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)};{(colorDefinition as ColorDefinition_xyYn).Yn.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)};{red};{green};{blue};";
            // The name field keeps only the text before the first space, so a definition named
            // "Dark Grey" gives "dark", and a name that starts with a space gives an empty field.
            // The returned row has no line break of its own.
            return keyLine;
        }
        /// <summary>
        /// Collection of ECDIS keys that we will use for the output file.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<string> ECDIS_Keys =
            new System.Collections.ObjectModel.ReadOnlyCollection<string>( new string[]
        {
            "NODTA"
        ,"CURSR"
        ,"CHBLK"
        ,"CHGRD"
        ,"CHGRF"
        ,"CHRED"
        ,"CHGRN"
        ,"CHYLW"
        ,"CHMGD"
        ,"CHMGF"
        ,"CHBRN"
        ,"CHWHT"
        ,"SCLBR"
        ,"CHCOR"
        ,"LITRD"
        ,"LITGN"
        ,"LITYW"
        ,"ISDNG"
        ,"DNGHL"
        ,"TRFCD"
        ,"TRFCF"
        ,"LANDA"
        ,"LANDF"
        ,"CSTLN"
        ,"SNDG1"
        ,"SNDG2"
        ,"DEPSC"
        ,"DEPCN"
        ,"DEPDW"
        ,"DEPMD"
        ,"DEPMS"
        ,"DEPVS"
        ,"DEPIT"
        ,"RADHI"
        ,"RADLO"
        ,"ARPAT"
        ,"NINFO"
        ,"RESBL"
        ,"ADINF"
        ,"RESGR"
        ,"SHIPS"
        ,"PSTRK"
        ,"SYTRK"
        ,"PLRTE"
        ,"APLRT"
        ,"UINFD"
        ,"UINFF"
        ,"UIBCK"
        ,"UIAFD"
        ,"UINFR"
        ,"UINFG"
        ,"UINFO"
        ,"UINFB"
        ,"UINFM"
        ,"UIBDR"
        ,"UIAFF"
        ,"OUTLW"
        ,"OUTLL"
        ,"RES01"
        ,"RES02"
        ,"RES03"
        ,"BKAJ1"
        ,"BKAJ2"});
        /// <summary>
        /// Collection of colors id numbers with their map keys for Day map creation
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>> ECDIS_DayMap =
            new System.Collections.ObjectModel.ReadOnlyCollection<Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>>(new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>[]
        {
            new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(0, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"sndg2", "ships", "pstrk", "chblk", "uinfd", "outlw" }))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(1, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"bkaj1"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(2, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"bkaj2"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(3, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depsc","cstln","chgrd","uinff","uibdr"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(4, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"sndg1","depcn","chgrf","sytrk","resgr","res01","res02","res03"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(5, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"nodta"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(6, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depdw","chwht","uibck"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(7, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"resbl","uinfb"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(8, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depvs","uiafd"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(9, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depms"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(10, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depmd"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(11, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"isdng","trfcd","chmgd","uinfm"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(12, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"trfcf","chmgf"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(13, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"radhi","chgrn","litgn","uinfg"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(14, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"radlo"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(15, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"arpat"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(16, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"Depit"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(17, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"chylw","lityw"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(18, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"adinf" }))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(19, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"landf", "outll"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(20, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"chbrn" }))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(21, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"landa", "outll","uiaff"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(22, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"cursr", "ninfo", "chcor", "aplrt", "sclbr", "uinfo"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(23, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"Plrte"}))
        ,new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(24, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"dnghl","chred","litrd","uinfr"}))
        });

        /// <summary>
        /// Collection of colors id numbers with their map keys for Dusk map creation
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>> ECDIS_DuskMap =
            new System.Collections.ObjectModel.ReadOnlyCollection<Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>>(new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>[]
        {
              new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(0, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"ships","pstrk","sndg2","chwht","uinfd" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(1, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depsc","cstln","chgrd","chblk","uibdr","uinff" ,"resgr"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(2, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depcn","chgrf","sndg1","sytrk","res01","res02","res03" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(3, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"nodta"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(4, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"bkaj2" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(5, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depdw","uibck","outlw","bkaj1"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(6, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"resbl","uinfb"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(7, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depvs","uiafd"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(8, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depms"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(9, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depmd"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(10, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"trfcd","chmgd","isdng","uinfm"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(11, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"trfcf","chmgf"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(12, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"radhi","chgrn","litgn","uinfg"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(13, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"radlo" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(14, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"arpat" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(15, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"Depit"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(16, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"chylw","lityw" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(17, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"adinf" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(18, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"landf", "uiaff"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(19, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"chbrn" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(20, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"landa", "outll" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(21, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"cursr", "ninfo", "chcor", "aplrt", "sclbr" ,"uinfo"}))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(22, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"Plrte" }))
            , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(23, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{ "dnghl", "chred", "litrd","uinfr" }))
        });

        /// <summary>
        /// Collection of colors id numbers with their map keys for Night map creation
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>> ECDIS_Night =
            new System.Collections.ObjectModel.ReadOnlyCollection<Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>>(new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>[]
            {
                  new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(0, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"sndg2","chwht","ships","pstrk","uinfd" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(1, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"chgrd","chblk","cstln","depsc","uibdr","uinff" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(2, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"chgrf","sndg1","depcn","resgr","sytrk","res01","res02","res03"}))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(3, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"nodta"}))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(4, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"bkaj2" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(5, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depdw","uibck","outlw","bkaj1"}))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(6, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"resbl","uinfb" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(7, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depvs","uiafd" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(8, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depms" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(9, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"depmd" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(10, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"isdng","trfcd","trfcf","chmgd","chmgf","uinfm"}))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(11, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"radhi","chgrn","litgn","uinfg"}))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(12, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"radlo"}))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(13, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"arpat" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(14, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"Depit" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(15, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"chylw","lityw" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(16, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"adinf" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(17, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"uiaff" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(18, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"Landf"}))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(19, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"chbrn" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(20, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"landa","outll" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(21, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"cursr", "sclbr", "ninfo", "aplrt", "chcor" ,"uinfo"}))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(22, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"dnghl", "chred", "litrd","uinfr" }))
                , new Tuple<int, System.Collections.ObjectModel.ReadOnlyCollection<string>>(23, new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{"Plrte" }))
            });
    }
}
