/*
 * Supplies the supporting types for showing patterns on a connected source: a parameter bag for
 * one pattern-showing job, an event argument carrying a qualified name, a registry that creates
 * and caches pattern sources keyed by their init object, an ANSI pattern description with value
 * equality, an XML-serializable copy of a source init object, and a single shared holder of
 * stopwatches. The factory holds the shared state. Every lookup, creation and removal in it runs
 * under syncRoot. A source is cached only after its connection check reports ConnectionOk.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Bundles the inputs for one pattern-showing job. The constructor sets only the pattern, cube,
    /// prompt flags, prompt object, show type and status message. The gamut, gamma formula, Y range
    /// and both insertion groups keep their defaults (null, 0, false) unless assigned afterward.
    /// </summary>
    public class ShowPatternWorkArg
    {
        public ISourcePattern Pattern;
        public bool ShowPopups;
        public bool ShowIRPrompts;
        public IUserInteraction UserPrompt;
        public PatternShowTypes ShowPattern;
        public PatternAdaptive3D_Spline PatternModifyCube;
        public CalGamut TargetGamut;
        public IGammaFormula GammaFormula;

        public double MaxY;
        public double MinY;

        public bool EnablePatternInsertion;
        public double InsertPatternFrequency;
        public double InsertPatternDuration;
        public double InsertPatternIntensity;

        /// <summary>
        /// A second set of insertion settings that mirrors the one above, except that its frequency
        /// is an integer.
        /// </summary>
        public bool EnablePatternInsertion_PCount;
        public int InsertPatternFrequency_PCount;
        public double InsertPatternDuration_PCount;
        public double InsertPatternIntensity_PCount;

        /// <summary>
        /// Internal, so code outside this assembly cannot read the status message passed to the
        /// constructor.
        /// </summary>
        internal string status_msg;

        public ShowPatternWorkArg(ISourcePattern pattern, PatternAdaptive3D_Spline patternModifyCube, bool showPopups, bool showIRPrompts,
                                  IUserInteraction userPrompt, PatternShowTypes showPattern, string status_msg)
        {
            Pattern = pattern;
            ShowPopups = showPopups;
            ShowIRPrompts = showIRPrompts;
            UserPrompt = userPrompt;
            ShowPattern = showPattern;
            PatternModifyCube = patternModifyCube;
            this.status_msg = status_msg;
        }
    }

    public class SourceIOEventArgs : EventArgs
    {
        public readonly string QualifiedName;
        public SourceIOEventArgs(string qualifiedName)
        {
            QualifiedName = qualifiedName;
        }
    }

    /// <summary>
    /// Keeps one cached source per init object, shared by all callers through static state.
    /// </summary>
    internal static class CalPatternSourceFactory
    {
        public static object syncRoot = new Object();
        static Dictionary<SourceInitObject, CalPatternSource> sourceDictionary = new Dictionary<SourceInitObject, CalPatternSource>();
        static ManualResetEvent RemoveWait = new ManualResetEvent(true);

        /// <summary>
        /// Returns the cached source if there is one. Otherwise it constructs a source and checks
        /// its connection. A source that is not connected is disposed, left uncached and returned
        /// as null, so the next call tries again. An exception from construction or from the check
        /// is logged and also yields null. Because everything runs under the lock, two callers with
        /// the same key cannot both construct a source.
        /// </summary>
        public static CalPatternSource FindOrAddSource(SourceInitObject sourceInit)
        {
            CalPatternSource retVal = null;
            lock (syncRoot)
            {
                if (sourceDictionary.ContainsKey(sourceInit))
                {
                    retVal = sourceDictionary[sourceInit];
                }
                else
                {
                    try
                    {
                        retVal = new CalPatternSource(sourceInit);
                        if(ContextHardwareResponse.GetConnectionStatus(retVal) == MeasureHardware.ConnectedStatus.ConnectionOk)
                        {
                            sourceDictionary[sourceInit] = retVal;
                        }
                        else
                        {
                            retVal.Dispose();
                            retVal = null;
                        }
                    }
                    catch(Exception ex)
                    {
                        AppLogger.WriteExceptionMessage(ex);
                        retVal = null;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Lookup only: never creates a source, and returns null for an init object that is not
        /// registered.
        /// </summary>
        public static CalPatternSource FindConnectedSource(SourceInitObject sourceInit)
        {
            lock (syncRoot)
            {
                if (sourceDictionary.ContainsKey(sourceInit))
                {
                    return sourceDictionary[sourceInit];
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the first entry whose value compares equal to the given source, then disposes
        /// that source even if no entry matched.
        /// </summary>
        public static void RemoveSource(CalPatternSource sourceToRemove)
        {
            lock (syncRoot)      
            {
                foreach (SourceInitObject key in sourceDictionary.Keys)
                {
                    if (sourceDictionary[key] == sourceToRemove)
                    {
                        sourceDictionary.Remove(key);
                        // Leaving the loop right after Remove matters, because continuing to
                        // enumerate a dictionary after changing it throws.
                        break;
                    }
                }
                sourceToRemove.Dispose();
            }
        }
    }

    public class ANSI_Pattern : ISourcePattern
    {
        /// <summary>
        /// Describes a 1x1 standard pattern with MaxY of 100. The three-argument constructor leaves
        /// MaxY at 0.
        /// </summary>
        public ANSI_Pattern()
        {
            Rows = 1;
            Cols = 1;
            IsInverse = false;
            MaxY = 100;
        }

        public ANSI_Pattern(int cols, int rows, bool inverse)
        {
            Rows = rows;
            Cols = cols;
            IsInverse = inverse;
        }

        public string Command
        {
            get { return "ANSI"; }
        }

        public int CommandWindowSize { get; set; }
        public bool Is8Bit { get; set; }
        public bool IsSpecialty
        {
            get { return true; }
        }
        public bool IsVideoLevel { get; set; }

        public string MetaCommand
        {
            // For example, Cols 4, Rows 3 and inverse give "ANSI_Inverse_4x3" here and "ANSI
            // Inverse, 4x3" from PatternName.
            get { return string.Format("{0}_{1}_{2}x{3}", "ANSI", IsInverse ? "Inverse" : "Standard", Cols, Rows); }
        }
        public string PatternName
        {
            get { return string.Format("{0} {1}, {2}x{3}", "ANSI", IsInverse ? "Inverse" : "Standard", Cols, Rows); }
        }

        public SourcePatternType PatternType
        {
            get { return SourcePatternType.ANSI_Command; }
        }
        public int Rows { get; set; }
        public int Cols { get; set; }
        public bool IsInverse { get; set; }

        public double MinY { get; set; }
        public double MaxY { get; set; }

        /// <summary>
        /// The casts to object compare references, so this operator does not call itself. Two nulls
        /// are equal; a single null is unequal to anything.
        /// </summary>
        public static bool operator ==(ANSI_Pattern lhObj, ANSI_Pattern rhOjb)
        {
            if ((object)lhObj == null || (object)rhOjb == null)
                return (object)rhOjb == (object)lhObj;

            return lhObj.Equals(rhOjb);
        }

        public static bool operator !=(ANSI_Pattern lhObj, ANSI_Pattern rhOjb)
        {
            return  !(lhObj == rhOjb);
        }

        /// <summary>
        /// Only Rows, Cols and IsInverse take part. Patterns that differ only in MinY, MaxY,
        /// Is8Bit, IsVideoLevel or CommandWindowSize count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ANSI_Pattern myPat = obj as ANSI_Pattern;

            return ((object)myPat != null && (Rows == myPat.Rows && Cols == myPat.Cols && IsInverse == myPat.IsInverse));
        }

        public override string ToString()
        {
            return this.PatternName;
        }

        /// <summary>
        /// Combines the same three fields that Equals uses, so equal patterns hash alike. Swapping
        /// Cols and Rows (2x3 versus 3x2) gives the same hash, though the patterns are not equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Cols.GetHashCode() ^ Rows.GetHashCode() ^ IsInverse.GetHashCode();
        }
    }

    /// <summary>
    /// Mirrors SourceInitObject as an XML element with attributes. XmlSerializer needs the empty
    /// constructor to rebuild it when reading.
    /// </summary>
    public class XML_SourceInit
    {
        [System.Xml.Serialization.XmlElement]
        public SourceDeviceInfo SourceInfo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttribute]
        public string SourceKey { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int SocketPort { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int CommPort { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string IP { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Delay { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int InstanceNumber { get; set; }

        public XML_SourceInit()
        {
        }

        public XML_SourceInit(SourceInitObject myInit)
        {
            this.SourceInfo = myInit.SourceInfo;
            this.SourceKey = myInit.SourceKey;
            this.InstanceNumber = myInit.InstanceNumber;
            this.CommPort = myInit.CommPort;
            SocketPort = myInit.SocketPort;
            IP = myInit.IP;
            Delay = myInit.Delay;
        }

        /// <summary>
        /// Rebuilds a SourceInitObject by passing the key, instance number and device info to its
        /// constructor. The initializer then assigns the instance number again, along with the
        /// port, IP and delay values, so a copy made by the constructor above comes back with the
        /// same fields.
        /// </summary>
        public SourceInitObject GetSourceInitObject()
        {
            return new SourceInitObject(SourceKey, InstanceNumber, SourceInfo)
            {
                InstanceNumber = InstanceNumber,
                CommPort = CommPort,
                SocketPort = SocketPort, IP = IP,
                Delay = Delay
            };
        }
    }

    /// <summary>
    /// A single process-wide set of stopwatches that callers start and stop themselves.
    /// </summary>
    public class ContextPerfMon
    {
        private static object singletonLock = new object();
        private static ContextPerfMon _ContextPerfMon;

        public System.Diagnostics.Stopwatch FullPass = new System.Diagnostics.Stopwatch();
        public System.Diagnostics.Stopwatch CreateContext = new System.Diagnostics.Stopwatch();
        public System.Diagnostics.Stopwatch CreateCalData = new System.Diagnostics.Stopwatch();
        public System.Diagnostics.Stopwatch SetCalDataCsOptions = new System.Diagnostics.Stopwatch();

        private ContextPerfMon() { }

        public static ContextPerfMon Instance
        {
            get
            {
                // The lock keeps concurrent first callers from creating two instances. After that,
                // every caller gets the same object.
                lock (singletonLock)
                {
                    if (_ContextPerfMon == null)
                    {
                        _ContextPerfMon = new ContextPerfMon();
                    }
                }
                return _ContextPerfMon;
            }
        }

        /// <summary>
        /// Stopwatch.Reset stops each timer and zeroes its elapsed time, so timing starts over only
        /// once a caller starts a stopwatch again.
        /// </summary>
        public void reset()
        {
            FullPass.Reset();
            CreateContext.Reset();
            CreateCalData.Reset();
            SetCalDataCsOptions.Reset();
        }
    }
}
