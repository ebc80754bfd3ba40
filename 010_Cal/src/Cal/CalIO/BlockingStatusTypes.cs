namespace Cal.CalIO
{
	/// <summary>
	/// Kind of status a blocking IO session reports.
	/// </summary>
	public enum BlockingStatusTypes
	{
		StaticMessage,
		ReadBasedMessage,
		TimeBasedMessage,
		ValidateAndCompleteRead,
	}
}
