/*
 * Keeps a rolling history of copied measurements, oldest first, capped at HistoryPointCount.
 * DuplicateDataPoint snapshots a point, gives it a label suffix and appends it through AddPoint.
 * AddPoint evicts the oldest point when the cap is reached. ClearData leaves one unmeasured
 * placeholder so the list is never emptied, and AddPoint replaces that placeholder on the next
 * add. Lowering the cap makes DoUpdateList trim the oldest points.
 */
using CalAppPlatform;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;

namespace Cal.CalIO
{
	
	public class HistoryCollection : MeasureCollection
	{
		public override PropertyInfo[] ColorspaceProperties => MeasureDataPoint.ColorspaceProperties;

		internal HistoryCollection(IColorspace tempColorspace) : base(tempColorspace, typeof (MeasureDataPoint), false)
		{
			UpdateList();
			UpdateLabels();
		}

		protected override void OptionsChanged(string propertyName)
		{
			switch (propertyName)
			{
				case "HistoryPointCount":
					UpdateList();
					break;
				default:
					base.OptionsChanged(propertyName);
					break;
			}
		}

		/// <summary>
		/// History points are not tied to a pattern, so every index maps to 0.
		/// </summary>
		public override ulong GetColorspaceIndexFromCollectionIndex(int index)
		{
			return 0;
		}

		public void DuplicateDataPoint(MeasureDataPoint dataPoint, int index, string patternSize)
		{
			MeasureDataPoint newPoint = dataPoint.CopyCurrentState(index);
			string countOrTime = "";
			// The suffix follows HistoryPointLabel; a value without a case leaves it empty, so the
			// label ends in " - ".
			switch (options.HistoryPointLabel)
			{
				case HistoryLabelTypes.PatternSize:
					countOrTime = patternSize;
					break;
				case HistoryLabelTypes.ReadTime:
					countOrTime = dataPoint.ReadTime;
					break;
				case HistoryLabelTypes.ReadCount:
					countOrTime = index.ToString();
					break;
			}
			newPoint.Label = dataPoint.Label + " - " + countOrTime;
			AddPoint(newPoint);
		}

		private void AddPoint(MeasureDataPoint dataPoint)
		{
			MeasureDataPoint oldPoint = null;
			lock (syncRoot)
			{
				// At the cap the oldest point goes first. Example: a cap of 10 with 10 points
				// removes one and adds one, leaving 10.
				if (items.Count >= options.HistoryPointCount && items.Count > 0)
				{
					oldPoint = items[0];
					items.RemoveAt(0);
				}
				else if (items.Count == 1 && !items[0].IsSet)
				{
					// A lone unmeasured point is the placeholder left by ClearData, and it is
					// replaced rather than kept.
					oldPoint = items[0];
					items.RemoveAt(0);
				}

				items.Add(dataPoint);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
			// Disposed only after the lock is released.
			oldPoint?.Dispose();
		}

		public void AddRestoredPoint(MeasureDataPoint point)
		{
			AddPoint(point);
		}

		public void ClearData()
		{
			lock (syncRoot)
			{
				List<MeasureDataPoint> oldPoints = new List<MeasureDataPoint>();
				//Keep one so the list isn't empty
				while (items.Count > 1)
				{
					oldPoints.Add(items[0]);
					items.RemoveAt(0);
				}
				// The kept point is marked unmeasured so that AddPoint will replace it.
				if (items.Count == 1)
				{
					items[0].IsSet = false;
				}
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

				foreach (var point in oldPoints)
				{
					point.Dispose();
				}
			}
		}

		/// <summary>
		/// Example: lowering the cap from 20 to 5 removes the 15 oldest points; raising it changes
		/// nothing.
		/// </summary>
		protected override void DoUpdateList()
		{
			lock (syncRoot)
			{
				List<MeasureDataPoint> oldPoints = new List<MeasureDataPoint>();
				//Only keep items that will fit
				while (items.Count > options.HistoryPointCount)
				{
					oldPoints.Add(items[0]);
					items.RemoveAt(0);
				}
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				foreach (var point in oldPoints)
				{
					point.Dispose();
				}
			}
		}

		/// <summary>
		/// Labels are set once when a point is duplicated, so there is nothing to refresh here.
		/// </summary>
		protected override void UpdateLabels()
		{
		}

		/// <summary>
		/// The colorspace and its options are read before the point is disposed and are disposed
		/// after it. The point's colorspace has to be a HistoryColorspace, or the cast throws.
		/// </summary>
		protected void DisposeHistoryPoint(MeasureDataPoint point)
		{
			var colorspace = (HistoryColorspace)point.colorSpace;
			var CS_Options = colorspace.CS_Options;
			point.Dispose(); //Probably not good design to do this here if another instance could be copied

			colorspace.Dispose(); //We're reading historical data so this Colorspace isn't worth keeping around
			CS_Options.Dispose();
		}
	}
}
