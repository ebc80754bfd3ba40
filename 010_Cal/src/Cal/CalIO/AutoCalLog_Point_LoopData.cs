using System;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// One adjust-and-read loop of a calibrated point: the reading the loop started from, the
    /// error targets, and each channel's start and end state.
    /// </summary>
    public class AutoCalLog_Point_LoopData
    {
        public AutoCalLog_Point_LoopData()
        {
        }

        public AutoCalLog_Point_LoopData(MeasureDataPoint dataPoint, int loopCount, double adjustmentTargetDe, double absoluteTargetDe, string message, AutoCalLog_Point_LoopData_ChannelInfo[] channels)
        {
            LoopCount = loopCount;
            AdjustmentTargetDe = adjustmentTargetDe;
            AbsoluteTargetDe = absoluteTargetDe;
            Message = message;
            Channels = channels;
            Read_X = dataPoint.X;
            Read_Y = dataPoint.Y;
            Read_Z = dataPoint.Z;
            UpdateTime = DateTime.Now;
        }

        [XmlAttribute]
        public int LoopCount { get; set; }
        [XmlAttribute]
        public double AdjustmentTargetDe { get; set; }
        [XmlAttribute]
        public double AbsoluteTargetDe { get; set; }
        [XmlAttribute]
        public string Message { get; set; }
        [XmlAttribute]
        public double Read_X { get; set; }
        [XmlAttribute]
        public double Read_Y { get; set; }
        [XmlAttribute]
        public double Read_Z { get; set; }
        [XmlAttribute]
        public DateTime UpdateTime { get; set; }
        [XmlArray]
        [XmlArrayItem("Channel")]
        public AutoCalLog_Point_LoopData_ChannelInfo[] Channels { get; set; } = new AutoCalLog_Point_LoopData_ChannelInfo[0];

        public void WriteMessageLine(string newMessage)
        {
            Message += newMessage + "\n";
        }

        /// <summary>
        /// Writes the line unless it was already written on this loop (writtenOnLoop is the loop count it was last written on).
        /// </summary>
        public void WriteMessageLineIfNewLoop(string newMessage, int writtenOnLoop)
        {
            if (LoopCount != writtenOnLoop)
            {
                WriteMessageLine(newMessage);
            }
        }
    }
}
