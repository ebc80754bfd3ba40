using System;

namespace Cal.CalIO
{
	/// <summary>
	/// Counts the reads of a run and the time they took.
	/// </summary>
	public class MeterReadsInfo
	{
		private object syncRoot = new object();

		public long ReadCount { get; private set; }
		public TimeSpan TotalReadTime { get; private set; }

		public void AddRead(TimeSpan readTime)
		{
			lock (syncRoot)
			{
				ReadCount++;
				TotalReadTime += readTime;
			}
		}

		public void ResetCounts()
		{
			lock (syncRoot)
			{
				ReadCount = 0;
				TotalReadTime = TimeSpan.Zero;
			}
		}
	}
}
