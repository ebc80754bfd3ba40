/*
 * Describes a meter read for a run type: which read to perform and at which cursor positions.
 * MeterCommandTypes.ReadMultiple is set by the array constructor.
 */
namespace Cal.CalIO
{
    public class MeterCommand : IIOCommandAction
    {
        RunType myRunType;
        MeterCommandTypes myReadCommand;
        /// <summary>
        /// Defaults to a single -1 entry, so CursorPosition returns -1 when no position was given.
        /// </summary>
        int[] myCursorPosition = new int[] { -1 };
        public MeterCommand(RunType runType, MeterCommandTypes readCommand)
        {
            myRunType = runType;
            myReadCommand = readCommand;
            ForceBlackAfterRead = false;
        }
        public MeterCommand(RunType runType, MeterCommandTypes readCommand, int cursorPosition)
        {
            myRunType = runType;
            myReadCommand = readCommand;
            myCursorPosition = new int[] { cursorPosition };
        }
        public MeterCommand(RunType runType, int[] cursorPosition)
        {
            myRunType = runType;
            myReadCommand = MeterCommandTypes.ReadMultiple;
            myCursorPosition = cursorPosition;
        }
        public RunType RunType { get { return myRunType; } }
        public MeterCommandTypes ReadCommand { get { return myReadCommand; } }
        /// <summary>
        /// Returns only the first position, so for multi-position reads use CursorPositions.
        /// </summary>
        public int CursorPosition { get { return myCursorPosition[0]; } }
        public int[] CursorPositions { get { return myCursorPosition; } }
        public IOCommandTypes CommandType { get { return IOCommandTypes.MeterIO; } }
        public bool ForceBlackAfterRead { get; set; }

        public bool SupressPatternUpdate { get; set; }
    }
}
