using System;
using System.Xml.Serialization;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Xml serializable Point for an Autocal command.
    /// </summary>
    public class AutoCalLog_Point_XML
    {
        /// <summary>
        /// Serializable stage name for this command. Stage names can change later.
        /// </summary>
        [XmlAttribute()]
        public string CommandStageName { get; set; }

        /// <summary>
        /// The type name of the command doing this.
        /// </summary>
        [XmlAttribute()]
        public string CommandTypeName { get; set; }

        /// <summary>
        /// Array of the loops.
        /// </summary>
        [XmlArray()]
        [XmlArrayItem("Loop")]
        public AutoCalLog_Point_LoopData[] Loops = new AutoCalLog_Point_LoopData[0];

        /// <summary>
        /// The formula to compute DeltaE for this point
        /// </summary>
        [XmlAttribute()]
        public DeltaEFormulas Formula;

        /// <summary>
        /// Target DE value for loops for this point
        /// </summary>
        [XmlAttribute()]
        public double TargetDeltaE;

        /// <summary>
        /// The type of ending for the autocal command
        /// </summary>
        [XmlAttribute()]
        public AutoCalPoint_Completion_Reasons CompletionType = AutoCalPoint_Completion_Reasons.StillActive;

        /// <summary>
        /// Decscription of the status at the end of the command.
        /// </summary>
        [XmlAttribute()]
        public string CompletionMessage;

        /// <summary>
        /// Whether this command was successful or not (end type is AutoCalPoint... Compeleted_Goal_Delta_E)
        /// </summary>
        [XmlAttribute()]
        public bool CompletedSuccessfully;

        /// <summary>
        /// the red index ranged 0->Range 
        /// </summary>
        [XmlAttribute()]
        public int RedIndex;

        /// <summary>
        /// the green index ranged 0->Range 
        /// </summary>
        [XmlAttribute()]
        public int GreenIndex;

        /// <summary>
        /// the blue index ranged 0->Range 
        /// </summary>
        [XmlAttribute()]
        public int BlueIndex;

        /// <summary>
        /// The Generation of the DLC colorspace
        /// </summary>
        [XmlAttribute()]
        public int DLC_Generation = -1;

        /// <summary>
        /// The Parent colorspace of the DLC colorspace
        /// </summary>
        [XmlAttribute()]
        public ulong DLC_Parent = ulong.MaxValue;


        /// <summary>
        /// The initial deltaE of the first reading in the command run
        /// </summary>
        [XmlAttribute()]
        public double InitialDe = ulong.MaxValue;

        /// <summary>
        /// Default constructor for serialization.
        /// </summary>
        public AutoCalLog_Point_XML()
        { 
        }

        /// <summary>
        /// Builds the serializable form of a point.
        /// </summary>
        public AutoCalLog_Point_XML(AutoCalLog_Point point)
            : this()
        {
            // Only the array is copied; the loop objects are shared with the live point.
            // ColorspaceIndex is not stored and is recomputed from the indices on load.
            this.Loops = point.Loops.ToArray();
            this.Formula = point.Formula;
            this.TargetDeltaE = point.TargetDeltaE;
            this.CompletionType = point.CompletionType;
            // The message holds every WriteMessageLine line, including the embedded "\n"
            // characters.
            this.CompletionMessage = point.CompletionMessage;
            this.CompletedSuccessfully = point.CompletedSuccessfully;
            this.RedIndex = point.RedIndex;
            this.GreenIndex = point.GreenIndex;
            this.BlueIndex = point.BlueIndex;
            this.CommandStageName = point.CommandStageName;
            // This is CommandType.ToString(), the full name without the assembly. Type.GetType can
            // resolve it on load only for types in the calling assembly or mscorlib.
            this.CommandTypeName = point.CommandTypeName;

            // The DLC fields are copied as they are, so their sentinel defaults of -1 and
            // ulong.MaxValue survive a save and load.
            this.DLC_Generation = point.DLC_Generation;
            this.DLC_Parent = point.DLC_Parent;
            this.InitialDe = point.InitialDe;
        }
    }

    /// <summary>
    /// Abstraction class for serialization of a X,Y,Z data point.
    /// </summary>
    public class XML_XYZ
    {
        /// <summary>
        /// Default constructor to allow serialization.
        /// </summary>
        public XML_XYZ()
        { 
        }

        /// <summary>
        /// The X component of an XYZ sample.
        /// </summary>
        [XmlAttribute()]
        public double X { get; set; }

        /// <summary>
        /// The Y component of an XYZ sample.
        /// </summary>
        [XmlAttribute()]
        public double Y { get; set; }

        /// <summary>
        /// The Z component of an XYZ sample.
        /// </summary>
        [XmlAttribute()]
        public double Z { get; set; }
    }
}
