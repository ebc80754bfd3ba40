using System.Xml.Serialization;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Stores information about a channel and its state during an AutoCal command.
    /// </summary>
    public class AutoCalLog_Point_LoopData_ChannelInfo
    {
        /// <summary>
        /// Reference to the channel that the data is from.
        /// </summary>
        private ChannelControls ChannelInfo;

        /// <summary>
        /// The name of this channel.
        /// </summary>
        [XmlAttribute]
        public string ChannelName { get; set; }

        /// <summary>
        /// Returns the first letter of the channelName
        /// </summary>
        [XmlIgnore]
        public string ChannelAbr
        {
            // Throws when ChannelName is null or empty, for example after deserializing data that
            // has no ChannelName attribute.
            get { return ChannelName.Substring(0, 1); }
        }

        /// <summary>
        /// The current measured value read back from the sensor for this channel.
        /// </summary>
        [XmlAttribute]
        public double MeasuredVal { get; set; }

        /// <summary>
        /// The target measured value that this channel is an adjustment towards.
        /// </summary>
        [XmlAttribute]
        public double TargetVal { get; set; }

        /// <summary>
        /// The percentage of the display value gamut that the standard adjustment gain may be below.
        /// </summary>
        [XmlAttribute]
        public double Threshold { get; set; }


        /// <summary>
        /// The corresponding start display value of the last scalestep (or this run if loop ran over)
        /// </summary>
        [XmlAttribute]
        public double StartDisplayValue { get; set; }

        /// <summary>
        /// The method of adjusting this channel.
        /// </summary>
        [XmlAttribute]
        public ChannelChangeMethod ChannelStartMode { get; set; }

        /// <summary>
        /// The active state of this channel.
        /// </summary>
        [XmlAttribute]
        public bool StartActive { get; set; }

        /// <summary>
        /// The difference between the measured value and the target for this channel.
        /// </summary>
        [XmlIgnore]
        public double DistanceFromTarget
        {
            // Positive when the reading is above the target. When the channel had no steps at
            // creation, both values are 0 and this gives 0.
            get { return this.MeasuredVal - this.TargetVal; }
        }

        /// <summary>
        /// The change of display value at the end of the loop
        /// </summary>
        [XmlIgnore]
        public double DisplayChange
        {
            // NaN when the channel had no steps at start and has none at the end either.
            get { return this.EndDisplayValue - this.StartDisplayValue; }
        }

        /// <summary>
        /// The corresponding start display value at the end. 
        /// </summary>
        [XmlAttribute]
        public double EndDisplayValue { get; set; }

        /// <summary>
        /// The method of adjustign this channel at the end of the run.
        /// </summary>
        [XmlAttribute]
        public ChannelChangeMethod ChannelEndMode { get; set; }

        /// <summary>
        /// The active state of this channel at the end of the run.
        /// </summary>
        [XmlAttribute]
        public bool EndActive { get; set; }

        /// <summary>
        /// Whether the channel was at the real minimum of its path.
        /// </summary>
        [XmlIgnore]
        public bool IsChannelMinStart
        {
            get
            {
                // AlmostEqual is used because exact equality on doubles would miss the limits. A
                // NaN start value is never flagged.
                if (this.StartDisplayValue.AlmostEqual(this.MinValue))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Whether the channel is currently at the real minimum of its path
        /// </summary>
        [XmlIgnore]
        public bool IsChannelMinEnd
        {
            get
            {
                if (this.EndDisplayValue.AlmostEqual(this.MinValue))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Whether the channel was at the real maximum of its path.
        /// </summary>
        [XmlIgnore]
        public bool IsChannelMaxStart
        {
            get
            {
                if (this.StartDisplayValue.AlmostEqual(this.MaxValue))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Whether the channel is currently at the real maximum of its path
        /// </summary>
        [XmlIgnore]
        public bool IsChannelMaxEnd
        {
            get
            {
                if (this.EndDisplayValue.AlmostEqual(this.MaxValue))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The messages for this channel for this loopCount
        /// </summary>
        [XmlAttribute]
        public string Messages { get; set; }


        /// <summary>
        /// The minimum possible value of this channel's path in the scale
        /// </summary>
        [XmlAttribute]
        public double MinValue { get; set; }

        /// <summary>
        /// The maximum possible value of this channel's path in the scale
        /// </summary>
        [XmlAttribute]
        public double MaxValue { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channelInfo">Reference to the channel object this data is of.</param>
        public AutoCalLog_Point_LoopData_ChannelInfo(ChannelControls channelInfo)
        {
            // This reference is private and not serialized. On a deserialized instance it is null,
            // and both SetEndDatas overloads would throw.
            this.ChannelInfo = channelInfo;
            this.ChannelName = channelInfo.Name;
            channelInfo.CurrentLoopChannelLogData = this;

            this.ChannelStartMode = channelInfo.CurrentMode;
            this.StartActive = channelInfo.Active;
            this.Threshold = channelInfo.TerminateThresholdPercentage;
            // NaN marks that there was no prior step, since 0 could be a real display value.
            this.StartDisplayValue = double.NaN;


            if (channelInfo.Steps.Count > 0)
            {
                // The start state comes from the channel's most recent step.
                ScaleStep step = channelInfo.Steps.Last();

                this.MeasuredVal = step.MeasuredValue;
                this.TargetVal = step.TargetValue;
                this.StartDisplayValue = step.DisplayValue;
            }

            this.MaxValue = channelInfo.Max;
            this.MinValue = channelInfo.Min;

            // End values begin as a copy of the start values, so a loop that is never closed shows
            // no change.
            this.EndDisplayValue = this.StartDisplayValue;
            this.ChannelEndMode = this.ChannelStartMode;
            this.EndActive = this.StartActive;
        }

        /// <summary>
        /// Empty contructor for serialization.
        /// </summary>
        public AutoCalLog_Point_LoopData_ChannelInfo()
        { 
        }

        /// <summary>
        /// Sets the end display value explicitly instead of reading it from the last step. Mode and
        /// active state still come from the live channel.
        /// </summary>
        public void SetEndDatas(double endValue)
        {
            this.EndDisplayValue = endValue;
            this.ChannelEndMode = this.ChannelInfo.CurrentMode;
            this.EndActive = this.ChannelInfo.Active;
        }

        public void SetEndDatas()
        {
            ScaleStep step = this.ChannelInfo.Steps.LastOrDefault();
            // With no steps, the end display value keeps its earlier value, which is the start
            // value or NaN.
            if (step != null)
            {
                this.EndDisplayValue = step.DisplayValue;
            }

            this.ChannelEndMode = this.ChannelInfo.CurrentMode;
            this.EndActive = this.ChannelInfo.Active;
        }

        /// <summary>
        /// Adds a line of messgae to the end of the this channel's log.
        /// </summary>
        /// <param name="message">The text to add</param>
        public void AddMessage(string message)
        {
            // The first message is appended to null, and C# concatenation treats null as empty.
            this.Messages += message + "\n";
        }
    }
}
