/*
 * Holds the fixed table of meter ids the calibration code accepts, each tagged as built-in or
 * external, and answers lookups against it. The one instance lives in the static Meters field, and
 * the private constructor stops any other table from being built. The ReadOnlyCollection base
 * keeps callers from adding or removing entries. Every query scans Meters linearly, and the
 * category checks resolve an id through GetSupportedMeterCategory.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace WorkstationUI_WPF.peltavan.Models
{
    public class CalSupportedMeters : ReadOnlyCollection<CalSupportedMeters.CalMeterInfo>
    {
        /// <summary>
        /// Of the thirteen entries only id 84 is BuildIn and the rest are External. Ids must stay
        /// unique, because lookups take the first match in list order.
        /// </summary>
        private CalSupportedMeters()
            : base( new[]
          {
              new CalMeterInfo(35, CalMeterCategory.External),
              new CalMeterInfo(36, CalMeterCategory.External),
              new CalMeterInfo(39, CalMeterCategory.External),
              new CalMeterInfo(52, CalMeterCategory.External),

              new CalMeterInfo(59, CalMeterCategory.External),
              new CalMeterInfo(61, CalMeterCategory.External),

              new CalMeterInfo(69, CalMeterCategory.External),
              new CalMeterInfo(74, CalMeterCategory.External),
              new CalMeterInfo(75, CalMeterCategory.External),
              new CalMeterInfo(76, CalMeterCategory.External),

              new CalMeterInfo(84, CalMeterCategory.BuildIn),
              new CalMeterInfo(85, CalMeterCategory.External),
              new CalMeterInfo(86, CalMeterCategory.External),
          } )
        {
        }

        public static CalSupportedMeters Meters = new CalSupportedMeters();

        public static bool IsMeterSupported( int id )
        {
            return Meters.Any( i => i.MeterId == id );
        }

        public static bool IsBuildInMeter( int id )
        {
            return CalMeterCategory.BuildIn == GetSupportedMeterCategory( id );
        }

        public static bool IsExternalMeter( int id )
        {
            return CalMeterCategory.External == GetSupportedMeterCategory( id );
        }

        /// <summary>
        /// CalMeterInfo is a class, so FirstOrDefault yields null when nothing matches. An unknown
        /// id such as 40 therefore maps to Unsupported, and both IsBuildInMeter and IsExternalMeter
        /// return false for it.
        /// </summary>
        public static CalMeterCategory GetSupportedMeterCategory( int id )
        {
            var meter = Meters.FirstOrDefault( i => i.MeterId == id );
            return meter == null ?
                CalMeterCategory.Unsupported : meter.MeterCategory;
        }

        /// <summary>
        /// Immutable pair of id and category: the constructor fixes both values and they are
        /// exposed read-only.
        /// </summary>
        public class CalMeterInfo
        {
            public CalMeterInfo( int metertypeid, CalMeterCategory metercategory )
            {
                meterid = metertypeid;
                category = metercategory;
            }

            public int MeterId
            {
                get { return meterid; }
            }

            public CalMeterCategory MeterCategory
            {
                get { return category; }
            }

            private readonly int meterid;
            private readonly CalMeterCategory category;
        }
    }
}
