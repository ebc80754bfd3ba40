using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Cal.CalIO
{
    /// <summary>
    /// Runtime log of one calibration point. The loop list belongs to this object; GetSaveData
    /// wraps it for XML, and the XML constructor rebuilds it.
    /// </summary>
    public class AutoCalLog_Point
    {
        /// <summary>
        /// A point counts as still active until a caller sets another completion type.
        /// </summary>
        private AutoCalPoint_Completion_Reasons _CompletionType = AutoCalPoint_Completion_Reasons.StillActive;
        private string _CompletionMessage = "";

        /// <summary>
        /// Defaults to 0 here, while the XML form defaults to ulong.MaxValue, so a point built from
        /// live data and one rebuilt from XML that lacks this attribute can disagree.
        /// </summary>
        public double InitialDe;

        /// <summary>
        /// The Generation from the DLC hardware.
        /// </summary>
        public int DLC_Generation = -1;

        /// <summary>
        /// The parent Colorspace index from the DLC hardware.
        /// </summary>
        public ulong DLC_Parent = ulong.MaxValue;


        /// <summary>
        /// List of the loops that were run by the AutoCal command
        /// </summary>
        public List<AutoCalLog_Point_LoopData> Loops { get; private set; }

        /// <summary>
        /// The current AutoCalLoopData.
        /// </summary>
        public AutoCalLog_Point_LoopData CurrentLoop { get; private set; }

        /// <summary>
        /// The DataPoint from the meter that this log pertains to.
        /// </summary>
        public MeasureDataPoint DataPoint { get; private set; }

        /// <summary>
        /// Whether the DeltaE values are for 1931 or 1976
        /// </summary>
        public DeltaEFormulas Formula { get; set; }

        /// <summary>
        /// The absolute deltaE value that is the target for being finished.
        /// </summary>
        public double TargetDeltaE { get; set; }

        /// <summary>
        /// The type of the completion at the end of this point.
        /// </summary>
        public AutoCalPoint_Completion_Reasons CompletionType
        {
            get
            {
                return this._CompletionType;
            }
            set
            {
                this._CompletionType = value;
            }
        }

        /// <summary>
        /// String of the state of the command at its completion.
        /// </summary>
        public string CompletionMessage
        {
            get { return _CompletionMessage; }
        }

        /// <summary>
        /// True if the CompletionType was AutoCalPoint_Completion_Reasons.Reached_Goal_Delta
        /// </summary>
        public bool CompletedSuccessfully { get; set; }

        /// <summary>
        /// The designated stage name of the command that output this point.
        /// </summary>
        public string CommandStageName { get; set; }

        /// <summary>
        /// The type of the command that output this point.
        /// </summary>
        public Type CommandType { get; set; }

        /// <summary>
        /// The name of the type of the command that output this point.
        /// </summary>
        public string CommandTypeName
        {
            // Throws a NullReferenceException when CommandType is null, which happens after XML
            // loading if Type.GetType could not resolve the saved name.
            get { return CommandType.ToString(); }
        }

        /// <summary>
        /// The red index from the parent scale.
        /// </summary>
        public int RedIndex { get; private set; }

        /// <summary>
        /// The green index from the parent scale.
        /// </summary>
        public int GreenIndex { get; private set; }

        /// <summary>
        /// The blue index from the parent scale.
        /// </summary>
        public int BlueIndex { get; private set; }

        /// <summary>
        /// The ColorspaceIndex of the DisplayLocation value.
        /// </summary>
        public ulong ColorspaceIndex { get; private set; }

        /// <summary>
        /// Text appropriate of the kind of log this is. Mostly for debugging
        /// </summary>
        public string Label
        {
            get
            {
                // Loops is set in both public constructors, so the null check only matters for the
                // private one.
                if (Loops != null && Loops.Count > 0)
                {
                    AutoCalLog_Point_LoopData lastLoop = Loops.Last();
                    // Gives the indices, the loop count and the last loop's adjustment target to
                    // two decimals, for example "12,12,12 Loops 3, DeltaE 0.85".
                    return string.Format("{0},{1},{2} Loops {3}, DeltaE {4}", this.RedIndex, this.GreenIndex, this.BlueIndex, this.Loops.Count, lastLoop.AdjustmentTargetDe.ToString("0.00"));
                }
                else
                {
                    return string.Format("{0},{1},{2}", this.RedIndex, this.GreenIndex, this.BlueIndex);
                }
            }
        }

        /// <summary>
        /// The last DeltaE value recorded.
        /// </summary>
        public double LastDeltaE
        {
            get
            {
                if (this.Loops != null && this.Loops.Count > 0)
                {
                    // This is the adjustment target of the newest loop, not a measured value. With
                    // no loops it returns 0, which cannot be told apart from a real target of 0.
                    return this.Loops.Last().AdjustmentTargetDe;
                }
                else
                {
                    return 0d;
                }
            }
        }

        /// <summary>
        /// Filled only through AddChannel. CommandChannels wraps this same list, so channels added
        /// later show up in it.
        /// </summary>
        private List<ChannelControls> _CommandChannels = new List<ChannelControls>();

        /// <summary>
        /// A read only list of the channels that the AutoCal command may adjust
        /// </summary>
        public ReadOnlyCollection<ChannelControls> CommandChannels { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commandType">The type of the autocal command</param>
        /// <param name="dataPoint">The data point object of the display</param>
        /// <param name="formula">The deltaE formula that will be used.</param>
        /// <param name="targetDeltaE">The target deltaE</param>
        public AutoCalLog_Point(Type commandType, MeasureDataPoint dataPoint, DeltaEFormulas formula, double targetDeltaE)
            : this()
        {

            this.CommandType = commandType;
            // The stage name starts as the full type name. A caller can rename it afterwards, and
            // the new name is what gets saved.
            this.CommandStageName = this.CommandTypeName;

            this.CompletedSuccessfully = false;

            this.DataPoint = dataPoint;
            this.RedIndex = dataPoint.RedIndex;
            this.GreenIndex = dataPoint.GreenIndex;
            this.BlueIndex = dataPoint.BlueIndex;
            // Each index is cast to ushort, so a negative value or one above 65535 wraps around
            // before encoding.
            this.ColorspaceIndex = Colorspace.EncodeRGB_Index((ushort)this.RedIndex, (ushort)this.GreenIndex, (ushort)this.BlueIndex);
            this.Formula = formula;
            this.TargetDeltaE = targetDeltaE;
            this.Loops = new List<AutoCalLog_Point_LoopData>();
        }

        /// <summary>
        /// Builds a point from the XML version with saved data.
        /// </summary>
        /// <param name="pointData"> The saved xml data.</param>
        public AutoCalLog_Point(AutoCalLog_Point_XML pointData) 
            : this()
        {
            // Type.GetType returns null when the saved name cannot be resolved from this assembly
            // or mscorlib. Reading CommandTypeName afterwards would then throw.
            this.CommandType = System.Type.GetType(pointData.CommandTypeName);
            this.CommandStageName = pointData.CommandStageName;
            this.RedIndex = pointData.RedIndex;
            this.GreenIndex = pointData.GreenIndex;
            this.BlueIndex = pointData.BlueIndex;
            this.ColorspaceIndex = Colorspace.EncodeRGB_Index((ushort)this.RedIndex, (ushort)this.GreenIndex, (ushort)this.BlueIndex);
            this.Formula = pointData.Formula;
            this.TargetDeltaE = pointData.TargetDeltaE;
            this.CompletionType = pointData.CompletionType;
            // Written to the backing field directly because CompletionMessage has no setter.
            this._CompletionMessage = pointData.CompletionMessage;
            this.CompletedSuccessfully = pointData.CompletedSuccessfully;

            this.DLC_Generation = pointData.DLC_Generation;
            this.DLC_Parent = pointData.DLC_Parent;
            this.InitialDe = pointData.InitialDe;

            // Copies the saved array into a new list, so adding loops later does not touch the XML
            // object.
            this.Loops = new List<AutoCalLog_Point_LoopData>(pointData.Loops);
            // Loops are ordered by UpdateTime rather than XML order. OrderBy is stable, so loops
            // with equal times keep their saved order.
            this.Loops = this.Loops.OrderBy<AutoCalLog_Point_LoopData, DateTime>((point) => { return point.UpdateTime; }).ToList();
        }

        /// <summary>
        /// Both public constructors chain here so that CommandChannels always wraps
        /// _CommandChannels.
        /// </summary>
        private AutoCalLog_Point()
        { 
            // The read-only view is created once and stays live over the private list.
            this.CommandChannels = new ReadOnlyCollection<ChannelControls>(this._CommandChannels);
        }

        /// <summary>
        /// Tells the log to start new loop
        /// </summary>
        /// <param name="loopCount"> The number representing the index of teh loop </param>
        /// <param name="adjustmentTargetDe"> The target DeltaE that remains set for the adjustment</param>
        /// <param name="absoluteTargetDe"> The absolute target DeltaE if it is different from the adjustment target.</param>
        /// <param name="message"> A string of text describing this loop.</param>
        public void SetNewLoop(int loopCount, double adjustmentTargetDe, double absoluteTargetDe, string message = "")
        {
            // Closes the previous loop first, taking each channel's end state before a new
            // snapshot is made. Swapping the order would leave the earlier loop's end values at
            // their start values.
            this.SetFinalVals();
            List<AutoCalLog_Point_LoopData_ChannelInfo> dataInfo = new List<AutoCalLog_Point_LoopData_ChannelInfo>();

            foreach (ChannelControls channel in this._CommandChannels)
            {
                // Channels with no hardware get no entry in the loop, so Channels can hold fewer
                // items than CommandChannels.
                if (channel.CurrentMode != ChannelChangeMethod.NoHardware)
                {
                    // Building the info also sets channel.CurrentLoopChannelLogData to it, so the
                    // channel then points at the newest loop.
                    AutoCalLog_Point_LoopData_ChannelInfo channelDatus = new AutoCalLog_Point_LoopData_ChannelInfo(channel);
                    dataInfo.Add(channelDatus);
                }
            }

            this.CurrentLoop = new AutoCalLog_Point_LoopData(
                this.DataPoint,
                loopCount,
                adjustmentTargetDe,
                absoluteTargetDe,
                message,
                dataInfo.ToArray());

            this.Loops.Add(this.CurrentLoop);
        }

        /// <summary>
        /// Instructs the log to set its final values. Typically called when exiting the command.
        /// </summary>
        public void SetFinalVals()
        {
            // Does nothing before the first SetNewLoop. Calling it again takes the end state
            // again, using the channel's latest step.
            if (this.CurrentLoop != null)
            {
                foreach (AutoCalLog_Point_LoopData_ChannelInfo channelData in this.CurrentLoop.Channels)
                {
                    channelData.SetEndDatas();
                }
            }
        }

        /// <summary>
        /// Adds a channel at the registration phase of a command. Used to track what channels are even in the command adjustment.
        /// </summary>
        /// <param name="channel">The channel controls object to track</param>
        public void AddChannel(ChannelControls channel)
        {
            this._CommandChannels.Add(channel);
        }

        /// <summary>
        /// Appends a new message to this point
        /// </summary>
        /// <param name="newMessage"> Text to add to the end of the message in the log.</param>
        public void WriteMessageLine(string newMessage)
        {
            // Adds a "\n" after every line. The first line starts from the empty initial value, or
            // from the loaded message after XML.
            this._CompletionMessage += newMessage + "\n";
        }

        /// <summary>
        /// Generates an object that can be serialized to store the data in this point.
        /// </summary>
        /// <returns></returns>
        public AutoCalLog_Point_XML GetSaveData()
        {
            // The XML object shares the loop objects; only the array that holds them is new.
            return new AutoCalLog_Point_XML(this);
        }
    }
}
