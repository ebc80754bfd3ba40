/*
 * Holds uniformity measurements: the same pattern set is read at every cell of a grid of screen
 * positions, one UniformityCollection per cell. SetArrays builds the grid from the options. It
 * links each cell to its right, bottom and centre neighbours and records each inner collection's
 * Colorspace in a tracker so it can be disposed later. CurrentRow and CurrentCol pick the cell
 * whose collection is exposed as the base Measurements, so inherited logic reads and writes one
 * cell at a time. Grid-wide results (neighbour dE statistics, contrast and luminance averages,
 * preview colours) are computed over all cells. Option changes and ClearData rebuild the grid.
 */
#region --- Using ---
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Reflection;

using CalAppPlatform;
#endregion

namespace Cal.CalIO
{
	#region --- UniformityDataSet ---
	/// <summary>
	/// The base Measurements is swapped to the UniformityCollection at the cursor cell whenever the
	/// cursor or the grid changes, so base members such as SetData act only on that cell.
	/// </summary>
	public class UniformityDataSet : XYZ_CalDataSet, IGridDataSet
	{
		#region --- Statics & Constants ---
		/// <summary>
		/// The only run types the UniformtiyRunType setter accepts; any other value leaves the
		/// stored run type unchanged.
		/// </summary>
		public static readonly ReadOnlyCollection<RunType> UniformityRunTypes = new ReadOnlyCollection<RunType>(
		new RunType[] { RunType.GrayScale, RunType.Gamut, RunType.ColorChecker});

		/// <summary>
		/// Reflection results are fetched once for the type and returned by DataSetProps. They
		/// include the neighbour and average properties declared further down.
		/// </summary>
		private static PropertyInfo[] _DataSetProps = typeof (UniformityDataSet).GetProperties();
		#endregion
		#region --- Public ---
		// inherits base Measurements
		public ReadOnlyCollection<UniformityCollection> UniformityCollections { get; protected set; }
		/// <summary>
		/// Changing the row looks up the cell at the new row and the current column with First,
		/// which throws when no cell matches. Values must therefore lie in 0..TotalRows-1. The
		/// field is assigned before the lookup because the lambda reads CurrentRow.
		/// </summary>
		public Int32 CurrentRow
		{
			get { return _CurrentRow; }
			set
			{
				if (value != _CurrentRow)
				{
					_CurrentRow = value;
					UniformityCollection myCollection = UniformityCollections.First(coll => (coll.Row == CurrentRow) && (coll.Col == CurrentCol));
					Measurements = myCollection;
					OnCursorMoved();
					OnPropertyChanged("CurrentRow");
				}
			}
		}
		/// <summary>
		/// Same as CurrentRow but for the column. The value must lie in 0..TotalCols-1 or First
		/// throws.
		/// </summary>
		public Int32 CurrentCol
		{
			get { return _CurrentCol; }
			set
			{
				if (value != _CurrentCol)
				{
					_CurrentCol = value;
					UniformityCollection myCollection = UniformityCollections.First(coll => (coll.Row == CurrentRow) && (coll.Col == CurrentCol));
					Measurements = myCollection;
					OnCursorMoved();
					OnPropertyChanged("CurrentCol");
				}
			}
		}
		/// <summary>
		/// Only SetArrays sets this, and only after the option value has been raised to at least 1.
		/// </summary>
		public Int32 TotalRows
		{
			get { return _TotalRows; }
			private set
			{
				if (value != _TotalRows)
				{
					_TotalRows = value;
					OnPropertyChanged("TotalRows");
				}
			}
		}
		/// <summary>
		/// Only SetArrays sets this, and only after the option value has been raised to at least 1.
		/// </summary>
		public Int32 TotalCols
		{
			get { return _TotalCols; }
			private set
			{
				if (value != _TotalCols)
				{
					_TotalCols = value;
					OnPropertyChanged("TotalCols");
				}
			}
		}
		#endregion

		#region --- Constructors ---
		/// <summary>
		/// The base class needs a collection up front, so a temporary GrayscaleCollection is
		/// passed. SetArrays then replaces Measurements with the cursor cell, and the temporary
		/// collection is disposed. The run type must be read before SetArrays, because
		/// GetMeasurementCollection uses it to build every cell.
		/// </summary>
		public UniformityDataSet(IOptionsProvider optionsProvider)
			: base(optionsProvider, new GrayscaleCollection(new Colorspace(optionsProvider, false, true)), RunType.Uniformity, typeof (MeasureDataPoint))
		{
			MeasureCollection coll = Measurements;
			_UniformtiyRunType = optionsProvider.Options.UniformityRunType;
			SetArrays();
			coll.Dispose();
			// The property list is the base names followed by the grid-wide names in
			// UniformityNeighbor. PropertyNames then exposes both kinds to callers.
			List<string> allProps = new List<string>();
			allProps.AddRange(thePropertyNames);
			allProps.AddRange(UniformityNeighbor);
			fullPropertyNames = allProps.ToArray();
		}
		#endregion
		/// <summary>
		/// Maps each inner collection made by GetMeasurementCollection to the Colorspace made for
		/// it. GetSerializedData reads from it. ClearOldCollections and DisposeManaged use it to
		/// dispose colour spaces no longer in use.
		/// </summary>
		readonly Dictionary<MeasureCollection, Colorspace> CurrentColorspaceTracker = new Dictionary<MeasureCollection, Colorspace>();
		protected override PropertyInfo[] DataSetProps
		{
			get { return _DataSetProps; }
		}

		public override string[] PropertyNames
		{
			get { return fullPropertyNames; }
		}

		protected string[] fullPropertyNames;
		RunType _UniformtiyRunType;
		/// <summary>
		/// A value outside UniformityRunTypes is ignored, but PropertyChanged is still raised.
		/// Setting this alone does not rebuild the grid; theOptions_PropertyChanged calls SetArrays
		/// right after setting it.
		/// </summary>
		public RunType UniformtiyRunType
		{
			get { return _UniformtiyRunType; }
			set {
				if (value != _UniformtiyRunType)
				{
					if (UniformityRunTypes.Contains(value))
					{
						_UniformtiyRunType = value;
					}
					OnPropertyChanged("UniformtiyRunType");
				}
			}
		}
		#region --- Internal Methods ---
		/// <summary>
		/// The base stores the reading in the active cell only. Colours are then recomputed across
		/// all cells for that pattern index, so every cell's preview is scaled by the same range.
		/// Change notifications come last, once colours are current.
		/// </summary>
		internal override void SetData(Int32 setIndex, ReadResult lastRead)
		{
			base.SetData(setIndex, lastRead);
			UpdateColorsForIndex(setIndex);
			OnDataChanged();
		}

		/// <summary>
		/// Gathers the point with the given PatternIndex from every cell. First throws if any cell
		/// lacks that index. All cells are built with the same run type in SetArrays.
		/// </summary>
		void UpdateColorsForIndex(int setIndex)
		{
			List<MeasureDataPoint> points = new List<MeasureDataPoint>();
			foreach (UniformityCollection thisCollection in UniformityCollections)
			{
				points.Add(thisCollection.First(point => point.PatternIndex == setIndex));
			}
			UpdatePointColors(points);
		}

		/// <summary>
		/// The pattern cursor is pushed into every cell, so moving the row or column cursor keeps
		/// the same pattern selected in the newly active cell.
		/// </summary>
		public override Int32 PatternCursor
		{
			get { return base.PatternCursor;}
			protected set
			{
				base.PatternCursor = value;
				Utility.ForEach(UniformityCollections, data => data.SetCursorPosition(value));
			}
		}

		/// <summary>
		/// Each cell gets its own new Colorspace, registered in the tracker against the new
		/// collection. Any run type not listed, including Uniformity itself, falls to a grayscale
		/// collection. Dictionary.Add would throw on a duplicate key, but each collection here is
		/// freshly created.
		/// </summary>
		MeasureCollection GetMeasurementCollection(IOptionsProvider optionProvider, RunType runType)
		{
			Colorspace newColor = new Colorspace(optionProvider, false, false);
			MeasureCollection theCollection = null;
			switch (runType)
			{
				case RunType.Gamut:
					theCollection = new GamutCollection(newColor);
					break;
				case RunType.ColorChecker:
					theCollection = new ColorCheckerCollection(newColor);
					break;
				case RunType.CGT:
					theCollection = new CGTCollection(newColor, optionProvider);
					break;
				case RunType.GrayScale:
				default:
					theCollection = new GrayscaleCollection(newColor);
					break;
			}

			if (theCollection != null)
			{
				CurrentColorspaceTracker.Add(theCollection, newColor);
			}
			else
			{
				newColor.Dispose();
			}
			return theCollection;
		}

		/// <summary>
		/// Grid size changes rebuild the grid. A run type change is copied through the validating
		/// setter first, so SetArrays builds cells of the accepted type. The base handler runs last
		/// for every property name.
		/// </summary>
		protected override void theOptions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "UniformityColumns" || e.PropertyName == "UniformityRows")
			{
				SetArrays();
			}
			else if (e.PropertyName == "UniformityRunType")
			{
				UniformtiyRunType = theOptionsProvider.Options.UniformityRunType;
				SetArrays();
			}
			base.theOptions_PropertyChanged(sender, e);
		}

		/// <summary>
		/// Rebuilds the whole grid, and with it every cell's readings. Row and column counts below
		/// 1 are raised to 1. A centre exists only when both counts are odd. For 3 columns and 3
		/// rows, centreCol = round(2/2.0) = 1 and centreRow = 1, giving centre index 1*3+1 = 4. For
		/// 4 columns, centreCol stays -1 and no cell gets a centre.
		/// </summary>
		void SetArrays()
		{
			int Cols = theOptionsProvider.Options.UniformityColumns;
			int Rows = theOptionsProvider.Options.UniformityRows;

			if (Cols < 1)
			{
				Cols = 1;
			}
			if (Rows < 1)
			{
				Rows = 1;
			}

			// Determine which index is in the exact center of the collections matrix
			int centerCol = -1;
			if ((Cols % 2) == 1)
			{
				centerCol = (Int32)Math.Round(((Cols - 1)/2.0));
			}

			int centerRow = -1;
			if ((Rows % 2) == 1)
			{
				centerRow = (Int32)Math.Round(((Rows - 1) / 2.0));
			}

			
			List < UniformityCollection > newUniCollection = new List<UniformityCollection>();
			// Indexed [column, row], while the list below is filled row by row, so list index =
			// row * Cols + col.
			MeasureCollection[,] tempCollections = new MeasureCollection[Cols, Rows];

			// Create the array of Collection Rows/Cols
			for (int row = 0; row < Rows; row++)
			{
				for (int col = 0; col < Cols; col++)
				{
					tempCollections[col, row] = GetMeasurementCollection(theOptionsProvider, UniformtiyRunType);

					UniformityCollection thisCollection = new UniformityCollection(tempCollections[col, row], col, row);
						// Each cell's collection changes and target changes feed the handlers
						// further down. The target handler keeps read min/max shared across cells.
						thisCollection.CollectionChanged += myMeasurements_CollectionChanged;
						thisCollection.FullColorspace.TargetsChanged += UpdateAllUniformityMinMax;
					// ReverseIndex counts down from the cell count to 1 in row-major order. In a
					// 3x3 grid, cell (0,0) gets 9 - 0 = 9 and cell (2,2) gets 9 - 8 = 1.
					var rev = Rows * Cols;
					var cur = row * Cols + col;
					thisCollection.ReverseIndex = rev - cur;
					newUniCollection.Add(thisCollection);
				}
			}
			Int32 centerwhitePatch = -1;
			if (centerRow != -1 && centerCol != -1)
			{
				centerwhitePatch = (centerRow) * Cols + centerCol;
			}
			// Now attach the Neighbors
			for (int Index = 0; Index < newUniCollection.Count; Index++)
			{
				if (newUniCollection[Index].Col < (Cols - 1))
				{
					newUniCollection[Index].RightCollection = newUniCollection[Index + 1];
				}
				if (newUniCollection[Index].Row < (Rows - 1))
				{
					newUniCollection[Index].BottomCollection = newUniCollection[(Index + Cols)];
				}

				if (centerwhitePatch != -1 && centerwhitePatch != Index)
				{
					newUniCollection[Index].CenterCollection = newUniCollection[centerwhitePatch];
				}
				else
				{
					if (newUniCollection.Count == 1)
					{
						newUniCollection[Index].CenterCollection = newUniCollection[centerwhitePatch];
					}
				}
			}
			// The cursor is clamped to the new grid by writing the fields directly. The setters
			// would look up a cell in the old UniformityCollections.
			if (_CurrentRow >= Rows)
			{
				_CurrentRow = (Rows - 1);
			}
			if (_CurrentCol >= Cols)
			{
				_CurrentCol = (Cols - 1);
			}
			
			TotalRows = Rows;
			TotalCols = Cols;

			// The new cells are published before the old ones are unhooked and disposed.
			// Measurements therefore never points into a list that is being torn down.
			List<UniformityCollection> oldCollections = new List<UniformityCollection>();
			if (UniformityCollections != null)
			{
				oldCollections = UniformityCollections.ToList();
			}
			UniformityCollections = new ReadOnlyCollection<UniformityCollection>(newUniCollection);
			foreach (UniformityCollection collection in oldCollections)
			{
				collection.CollectionChanged -= myMeasurements_CollectionChanged;
				collection.Dispose();
			}

			// Measurements follows the clamped cursor row and column after a rebuild.
			Measurements = newUniCollection.First(collection => (collection.Row == _CurrentRow) && (collection.Col == _CurrentCol));

			// Order matters. Measurements is already the new cursor cell before active points and
			// the pattern cursor are refreshed. ClearOldCollections must run after
			// UniformityCollections is replaced, since it keeps only colour spaces whose
			// collection is inside the current grid.
			UpdateActiveDataPoints();
			Utility.ForEach(UniformityCollections, data => data.SetCursorPosition(PatternCursor));
			OnPropertyChanged("CurrentRow");
			OnPropertyChanged("CurrentCol");
			OnPropertyChanged("UniformityCollections");
			ClearOldCollections();
		}
		/// <summary>
		/// Set while UpdateAllUniformityMinMax runs. A lock is re-entrant on the same thread, so
		/// this flag is what makes nested calls return at once.
		/// </summary>
		bool updatingUniformityMinMax;
		readonly object updateMinMaxLocker = new object();
		/// <summary>
		/// When any cell's targets change, finds one cell's read max by its MaxY and one cell's
		/// read min by its MinY, both among cells with ReadMaxSet. It then pushes those triples
		/// into every cell so all cells share one range. The starting values 0 and 10 mean a cell
		/// only counts if MaxY is above 0 or MinY is below 10. Nothing is pushed when no cell
		/// qualified.
		/// </summary>
		private void UpdateAllUniformityMinMax(object sender, EventArgs e)
		{
			if (!updatingUniformityMinMax)
			{
				lock (updateMinMaxLocker)
				{
					updatingUniformityMinMax = true;
					double maxX = 0.0;
					double maxY = 0.0;
					double maxZ = 0.0;

					double minX = 10.0;
					double minY = 10.0;
					double minZ = 10.0;
					var maxSet = false;
					var minSet = false;
					foreach (UniformityCollection collection in UniformityCollections)
					{
						if (collection.FullColorspace.MaxY > maxY && collection.FullColorspace.ReadMaxSet)
						{
							maxX = collection.FullColorspace.ReadMaxX;
							maxY = collection.FullColorspace.ReadMaxY;
							maxZ = collection.FullColorspace.ReadMaxZ;
							maxSet = true;
						}

						if (collection.FullColorspace.MinY < minY && collection.FullColorspace.ReadMaxSet)
						{
							minX = collection.FullColorspace.ReadMinX;
							minY = collection.FullColorspace.ReadMinY;
							minZ = collection.FullColorspace.ReadMinZ;
							minSet = true;
						}
					}
					// Writing the shared values raises no recursive recalculation here, because
					// the flag above is still set.
					foreach (UniformityCollection collection in UniformityCollections)
					{
						if(maxSet)
							collection.FullColorspace.SetReadMax(maxX, maxY, maxZ);
						if(minSet)
							collection.FullColorspace.SetReadMin(minX, minY, minZ);
					}
					updatingUniformityMinMax = false;
				}
			}
		}

		#region Patterns
		/// <summary>
		/// Builds an RGB pattern from the current point and includes the grid size. Returns null
		/// when there is no current single measurement.
		/// </summary>
		internal override ISourcePattern GetCurrentPattern()
		{
			MeasureDataPoint myPoint = GetCurrentSingleMeasure();
			if (myPoint != null)
			{
				return new RGB_SourcePattern
				       	{
				       		Is8Bit = (theOptionsProvider.Options.Is8Bit),
							IsUniformity = true,
				       		RedLevel = myPoint.RedIndex,
				       		GreenLevel = myPoint.GreenIndex,
				       		BlueLevel = myPoint.BlueIndex,
				       		PatternName = myPoint.Label,
				       		Rows = TotalRows,
				       		Cols = TotalCols,
				       	};
			}
			return null;
		}

		/// <summary>
		/// Both checks always report ready, so this set never holds back measuring for lack of
		/// initial data.
		/// </summary>
		internal override bool CurrentDataInitialized()
		{
			return true;
		}
 
		internal override bool AllDataInitialized()
		{
			return true;
		}
		#endregion
		#endregion
		#region --- Public Overrides and Virtuals ---
		/// <summary>
		/// Clearing rebuilds the grid rather than resetting points in place, so cells, neighbour
		/// links and colour spaces are all created afresh.
		/// </summary>
		public override void ClearData()
		{
			SetArrays();
			OnCursorMoved();
		}
		#endregion
		#region --- Internal Overrides ---

		#region --- serialization ---
		#region --- setup & cleanup ---
		/// <summary>
		/// Keys are copied to an array first because entries are removed from the dictionary inside
		/// the loop. A colour space is dropped only when no current cell contains its collection;
		/// both the colour space and that collection are then disposed.
		/// </summary>
		void ClearOldCollections()
		{
			MeasureCollection[] allKeys = CurrentColorspaceTracker.Keys.ToArray();
			for (int i = 0; i < allKeys.Length; i++)
			{
				MeasureCollection collection = allKeys[i];
				if (!UniformityCollections.Any(uniformityColl => uniformityColl.ContainedCollection == collection))
				{
					Colorspace thisSpace = CurrentColorspaceTracker[collection];
					CurrentColorspaceTracker.Remove(collection);
					thisSpace.TargetsChanged -= UpdateAllUniformityMinMax;
					thisSpace.Dispose();
					collection.Dispose();
				}
			}
		 } 
		#endregion
		/// <summary>
		/// The array is sized from the current option values, and each slot is filled from the
		/// colour space of the cell at that column and row. Slots with no matching cell stay null.
		/// Rows and Cols in the result come from TotalRows and TotalCols.
		/// </summary>
		internal override XML_CalDataSet GetSerializedData()
		{
			Int32 Cols = theOptionsProvider.Options.UniformityColumns;
			Int32 Rows = theOptionsProvider.Options.UniformityRows;
			XML_CalDataSet returnValue = new XML_CalDataSet();
			returnValue.DataRunType = theType;
			XML_CalDataSet[,] tempArray = new XML_CalDataSet[Cols,Rows];
			for (int col = 0; col < Cols; col++)
			{
				for (int row = 0; row < Rows; row++)
				{
					UniformityCollection thisCol = UniformityCollections.FirstOrDefault(coll => coll.Row == row && coll.Col == col);
					if (thisCol != null)
					{
						tempArray[col, row] = GenerateSerializableData(CurrentColorspaceTracker[thisCol.ContainedCollection]);
					}
				}
			}

			returnValue.Uniformity = tempArray;
			returnValue.Rows = TotalRows;
			returnValue.Cols = TotalCols;

			return returnValue;
		}

		/// <summary>
		/// Each current cell reads its data from the flat array at col + persisted Cols * row. With
		/// persisted Cols = 3, cell column 1, row 2 reads index 1 + 6 = 7. Indexes past the end are
		/// skipped, so extra cells in a larger current grid stay unset. Once one cell fails, the
		/// &amp;&amp; skips the restore call for every later cell.
		/// </summary>
		internal override bool RestoreSerializedData(XML_CalDataSet PersistedData)
		{
			// InRestore stops OnDataChanged from raising the neighbour notifications for each
			// restored cell.
			InRestore = true;
			bool returnValue = true;
			if (PersistedData.FlatUniformityData!= null)
			{
				// note -- we can, since we're reconstructing the data, blindly use the
				// serialized colorspace
				foreach (UniformityCollection theCollection in UniformityCollections)
				{
					int targetCol = theCollection.Col;
					int targetRow = theCollection.Row;

					int flatIndex = targetCol + (PersistedData.Cols * targetRow);
					if (PersistedData.FlatUniformityData.Length > flatIndex)
					{
						returnValue = returnValue
							&& SetColorSpaceFromXMLData(PersistedData.FlatUniformityData[flatIndex], theCollection);
					}
				}
			}
			InRestore = false;
			OnDataChanged(); // not really needed with new data set
			OnCursorMoved();
			// After a restore, colours are recomputed for every active pattern index, so all cells
			// share one normalisation as they do after SetData.
			foreach (int index in ActiveDataPoints)
			{
				UpdateColorsForIndex(index);
			}

			return returnValue;
		}
		#endregion
		#endregion

		#region --- Protected Events & Virtuals ---
		/// <summary>
		/// Changes are forwarded to the base only when every cell's PatternMask matches the active
		/// cell's. While cells disagree on which patterns are active, the event is dropped.
		/// </summary>
		protected override void myMeasurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (UniformityCollections.All(coll => Utility.CompareBitArrays(coll.PatternMask, Measurements.PatternMask)))
			{
				base.myMeasurements_CollectionChanged(sender, e);
			}
		}
		/// <summary>
		/// Converts each set point from XYZ to linear RGB under D65, then finds the lowest and
		/// highest channel over all points. The range starts at [0, 1], so it only ever widens.
		/// Values within the tolerance of 1 or 0 snap to them. Each colour is shifted by -min and
		/// scaled by the span: channels from -0.2 to 1.5 give span 1.7 and offset 0.2.
		/// </summary>
		protected void UpdatePointColors(List<MeasureDataPoint> points)
		{
			XnYnZn aD65 = new XnYnZn(CalGamut.GetD65().White.Xn, CalGamut.GetD65().White.Yn, CalGamut.GetD65().White.Zn);
			Dictionary<MeasureDataPoint, LinearRGB> calculatedColors = new Dictionary<MeasureDataPoint, LinearRGB>();
			foreach (MeasureDataPoint thisPoint in points)
			{
				if (thisPoint.IsSet)
				{
					calculatedColors.Add(thisPoint,
						Formulas.XYZtoRGB_(new XnYnZn(thisPoint.Xn, thisPoint.Yn, thisPoint.Zn), CalGamut.GetD65()));
				}
			}
			double maxValue = 1.0;
			double minValue = 0.0;
			foreach (LinearRGB RGBcolor in calculatedColors.Values)
			{
				maxValue = Math.Max(maxValue, 
					Math.Max(RGBcolor.LinearRed, Math.Max(RGBcolor.LinearGreen, RGBcolor.LinearBlue)));
				minValue = Math.Min(minValue,
					Math.Min(RGBcolor.LinearRed, Math.Min(RGBcolor.LinearGreen, RGBcolor.LinearBlue)));
			}
			if (maxValue.AlmostEqualWithError(1.0, 0.0001))
			{
				maxValue = 1.0;
			}
			if (minValue.AlmostEqualWithError(0.0, 1e-05))
			{
				minValue = 0.0;
			}
			if (maxValue > 0.0 || minValue < 0.0)
			{
				double rangeSpan = maxValue - minValue;
				double thisMin = 0.0 - minValue;
				foreach (MeasureDataPoint thisPoint in calculatedColors.Keys)
				{
					var normalized = Formulas.NormalizeRGB(calculatedColors[thisPoint], rangeSpan, thisMin);
					Color thisColor = Formulas.LinearRGB_to_sRGB_Color(normalized);
					(thisPoint as UniformityDataPoint).UniformityColor = thisColor;
				}
			}
		}

		#endregion

		#region --- Internal & Private ---
		/// <summary>
		/// Names of the grid-wide properties below. They feed PropertyNames, the notifications in
		/// OnDataChanged, and the reflection lookup in GetPropertyValue. Each entry must match a
		/// public property name exactly.
		/// </summary>
		protected static readonly ReadOnlyCollection<string> UniformityNeighbor = new ReadOnlyCollection<string>(
		new string[]
		{
			"NeighborAvg_dE76_LUV",
			"NeighborAvg_dE76_Lab",
			"NeighborAvg_dE94",
			"NeighborAvg_dE94_L",
			"NeighborAvg_dE94_C",
			"NeighborAvg_dE94_H",
			"NeighborAvg_dE2000",
			"NeighborAvg_dE_ICtCp_240",
			"NeighborAvg_dE_ITP",
			"NeighborAvg_dEuv",
			"NeighborAvg_dEMax",
			"NeighborAvg_dE_uv_TG18",
			"NeighborMax_dE76_LUV",
			"NeighborMax_dE76_Lab",
			"NeighborMax_dE94",
			"NeighborMax_dE94_L",
			"NeighborMax_dE94_C",
			"NeighborMax_dE94_H",
			"NeighborMax_dE2000",
			"NeighborMax_dE_ICtCp_240",
			"NeighborMax_dE_ITP",
			"NeighborMax_dEuv",
			"NeighborMax_dEMax",
			"NeighborMax_dE_uv_TG18",
			"RedNeighborAvg_dE2000",
			"RedNeighborMax_dE2000",
			"GreenNeighborAvg_dE2000",
			"GreenNeighborMax_dE2000",
			"BlueNeighborAvg_dE2000",
			"BlueNeighborMax_dE2000",
			"CyanNeighborAvg_dE2000",
			"CyanNeighborMax_dE2000",
			"MagentaNeighborAvg_dE2000",
			"MagentaNeighborMax_dE2000",
			"YellowNeighborAvg_dE2000",
			"YellowNeighborMax_dE2000",
			"WhiteNeighborAvg_dE2000",
			"WhiteNeighborMax_dE2000",
			"RedNeighborAvg_dE_ICtCp_240",
			"RedNeighborAvg_dE_ITP",
			"RedNeighborMax_dE_ICtCp_240",
			"RedNeighborMax_dE_ITP",
			"GreenNeighborAvg_dE_ICtCp_240",
			"GreenNeighborAvg_dE_ITP",
			"GreenNeighborMax_dE_ICtCp_240",
			"GreenNeighborMax_dE_ITP",
			"BlueNeighborAvg_dE_ICtCp_240",
			"BlueNeighborAvg_dE_ITP",
			"BlueNeighborMax_dE_ICtCp_240",
			"BlueNeighborMax_dE_ITP",
			"CyanNeighborAvg_dE_ICtCp_240",
			"CyanNeighborAvg_dE_ITP",
			"CyanNeighborMax_dE_ICtCp_240",
			"CyanNeighborMax_dE_ITP",
			"MagentaNeighborAvg_dE_ICtCp_240",
			"MagentaNeighborAvg_dE_ITP",
			"MagentaNeighborMax_dE_ICtCp_240",
			"MagentaNeighborMax_dE_ITP",
			"YellowNeighborAvg_dE_ICtCp_240",
			"YellowNeighborAvg_dE_ITP",
			"YellowNeighborMax_dE_ICtCp_240",
			"YellowNeighborMax_dE_ITP",
			"WhiteNeighborAvg_dE_ICtCp_240",
			"WhiteNeighborAvg_dE_ITP",
			"WhiteNeighborMax_dE_ICtCp_240",
			"WhiteNeighborMax_dE_ITP",
			"CurrentContrastRatio",
			"AverageContrastRatio",
			"AverageY_Max",
			"AverageY_Max_fL",
			"AverageY_Max_Unit",
			"AverageY_Min",
			"AverageY_Min_fL",
			"AverageY_Min_Unit"
		}
		);
		// NeighborAvg
		public double NeighborAvg_dE76_LUV { get { return GetNeighborAvg(DeltaEFormulas.dE76_LUV); } }
		/// <summary>
		/// Each average and max in this block covers every right and bottom neighbour pair in every
		/// cell, using one dE formula.
		/// </summary>
		public double NeighborAvg_dE76_Lab { get { return GetNeighborAvg(DeltaEFormulas.dE76_Lab); } }
		public double NeighborAvg_dE94 { get { return GetNeighborAvg(DeltaEFormulas.dE94); } }
		public double NeighborAvg_dE94_L { get { return GetNeighborAvg(DeltaEFormulas.dE94_L); } }
		public double NeighborAvg_dE94_C { get { return GetNeighborAvg(DeltaEFormulas.dE94_C); } }
		public double NeighborAvg_dE94_H { get { return GetNeighborAvg(DeltaEFormulas.dE94_H); } }
		public double NeighborAvg_dE2000 { get { return GetNeighborAvg(DeltaEFormulas.dE2000); } }
		public double NeighborAvg_dE_ICtCp_240 { get { return GetNeighborAvg(DeltaEFormulas.dE_ICtCp_240); } }
		public double NeighborAvg_dE_ITP { get { return GetNeighborAvg(DeltaEFormulas.de_ITP); } }
		public double NeighborAvg_dEuv { get { return GetNeighborAvg(DeltaEFormulas.dEuv); } }
		public double NeighborAvg_dEMax { get { return GetNeighborAvg(DeltaEFormulas.dE_Max); } }
		public double NeighborAvg_dE_uv_TG18 { get { return GetNeighborAvg(DeltaEFormulas.dE_uv_TG18); } }

		// NeighborMax
		public double NeighborMax_dE76_LUV { get { return GetNeighborMax(DeltaEFormulas.dE76_LUV); } }
		public double NeighborMax_dE76_Lab { get { return GetNeighborMax(DeltaEFormulas.dE76_Lab); } }
		public double NeighborMax_dE94 { get { return GetNeighborMax(DeltaEFormulas.dE94); } }
		public double NeighborMax_dE94_L { get { return GetNeighborMax(DeltaEFormulas.dE94_L); } }
		public double NeighborMax_dE94_C { get { return GetNeighborMax(DeltaEFormulas.dE94_C); } }
		public double NeighborMax_dE94_H { get { return GetNeighborMax(DeltaEFormulas.dE94_H); } }
		public double NeighborMax_dE2000 { get { return GetNeighborMax(DeltaEFormulas.dE2000); } }
		public double NeighborMax_dE_ICtCp_240 { get { return GetNeighborMax(DeltaEFormulas.dE_ICtCp_240); } }
		public double NeighborMax_dE_ITP { get { return GetNeighborMax(DeltaEFormulas.de_ITP); } }
		public double NeighborMax_dEuv { get { return GetNeighborMax(DeltaEFormulas.dEuv); } }
		public double NeighborMax_dEMax { get { return GetNeighborMax(DeltaEFormulas.dE_Max); } }
		public double NeighborMax_dE_uv_TG18 { get { return GetNeighborMax(DeltaEFormulas.dE_uv_TG18); } }

		// Color Specials
		public double RedNeighborAvg_dE2000 { get { return GetNeighborAvg(GamutColor.Red, DeltaEFormulas.dE2000); } }
		/// <summary>
		/// The colour variants only count points whose contained point is a GamutMeasureDataPoint
		/// of that colour. The averages also return 0 outright unless the run type is Gamut; the
		/// max variants rely on the point-type filter alone.
		/// </summary>
		public double RedNeighborAvg_dE_ICtCp_240 { get { return GetNeighborAvg(GamutColor.Red, DeltaEFormulas.dE_ICtCp_240); } }
		public double RedNeighborAvg_dE_ITP { get { return GetNeighborAvg(GamutColor.Red, DeltaEFormulas.de_ITP); } }
		public double RedNeighborMax_dE2000 { get { return GetNeighborMax(GamutColor.Red, DeltaEFormulas.dE2000); } }
		public double RedNeighborMax_dE_ICtCp_240 { get { return GetNeighborMax(GamutColor.Red, DeltaEFormulas.dE_ICtCp_240); } }
		public double RedNeighborMax_dE_ITP { get { return GetNeighborMax(GamutColor.Red, DeltaEFormulas.de_ITP); } }

		public double GreenNeighborAvg_dE2000 { get { return GetNeighborAvg(GamutColor.Green, DeltaEFormulas.dE2000); } }
		public double GreenNeighborMax_dE2000 { get { return GetNeighborMax(GamutColor.Green, DeltaEFormulas.dE2000); } }
		public double GreenNeighborAvg_dE_ICtCp_240 { get { return GetNeighborAvg(GamutColor.Green, DeltaEFormulas.dE_ICtCp_240); } }
		public double GreenNeighborAvg_dE_ITP { get { return GetNeighborAvg(GamutColor.Green, DeltaEFormulas.de_ITP); } }
		public double GreenNeighborMax_dE_ICtCp_240 { get { return GetNeighborMax(GamutColor.Green, DeltaEFormulas.dE_ICtCp_240); } }
		public double GreenNeighborMax_dE_ITP { get { return GetNeighborMax(GamutColor.Green, DeltaEFormulas.de_ITP); } }

		public double BlueNeighborAvg_dE2000 { get { return GetNeighborAvg(GamutColor.Blue, DeltaEFormulas.dE2000); } }
		public double BlueNeighborMax_dE2000 { get { return GetNeighborMax(GamutColor.Blue, DeltaEFormulas.dE2000); } }
		public double BlueNeighborAvg_dE_ICtCp_240 { get { return GetNeighborAvg(GamutColor.Blue, DeltaEFormulas.dE_ICtCp_240); } }
		public double BlueNeighborAvg_dE_ITP { get { return GetNeighborAvg(GamutColor.Blue, DeltaEFormulas.de_ITP); } }
		public double BlueNeighborMax_dE_ICtCp_240 { get { return GetNeighborMax(GamutColor.Blue, DeltaEFormulas.dE_ICtCp_240); } }
		public double BlueNeighborMax_dE_ITP { get { return GetNeighborMax(GamutColor.Blue, DeltaEFormulas.de_ITP); } }

		public double CyanNeighborAvg_dE2000 { get { return GetNeighborAvg(GamutColor.Cyan, DeltaEFormulas.dE2000); } }
		public double CyanNeighborMax_dE2000 { get { return GetNeighborMax(GamutColor.Cyan, DeltaEFormulas.dE2000); } }
		public double CyanNeighborAvg_dE_ICtCp_240 { get { return GetNeighborAvg(GamutColor.Cyan, DeltaEFormulas.dE_ICtCp_240); } }
		public double CyanNeighborAvg_dE_ITP { get { return GetNeighborAvg(GamutColor.Cyan, DeltaEFormulas.de_ITP); } }
		public double CyanNeighborMax_dE_ICtCp_240 { get { return GetNeighborMax(GamutColor.Cyan, DeltaEFormulas.dE_ICtCp_240); } }
		public double CyanNeighborMax_dE_ITP { get { return GetNeighborMax(GamutColor.Cyan, DeltaEFormulas.de_ITP); } }

		public double MagentaNeighborAvg_dE2000 { get { return GetNeighborAvg(GamutColor.Magenta, DeltaEFormulas.dE2000); } }
		public double MagentaNeighborMax_dE2000 { get { return GetNeighborMax(GamutColor.Magenta, DeltaEFormulas.dE2000); } }
		public double MagentaNeighborAvg_dE_ICtCp_240 { get { return GetNeighborAvg(GamutColor.Magenta, DeltaEFormulas.dE_ICtCp_240); } }
		public double MagentaNeighborAvg_dE_ITP { get { return GetNeighborAvg(GamutColor.Magenta, DeltaEFormulas.de_ITP); } }
		public double MagentaNeighborMax_dE_ICtCp_240 { get { return GetNeighborMax(GamutColor.Magenta, DeltaEFormulas.dE_ICtCp_240); } }
		public double MagentaNeighborMax_dE_ITP { get { return GetNeighborMax(GamutColor.Magenta, DeltaEFormulas.de_ITP); } }

		public double YellowNeighborAvg_dE2000 { get { return GetNeighborAvg(GamutColor.Yellow, DeltaEFormulas.dE2000); } }
		public double YellowNeighborMax_dE2000 { get { return GetNeighborMax(GamutColor.Yellow, DeltaEFormulas.dE2000); } }
		public double YellowNeighborAvg_dE_ICtCp_240 { get { return GetNeighborAvg(GamutColor.Yellow, DeltaEFormulas.dE_ICtCp_240); } }
		public double YellowNeighborAvg_dE_ITP { get { return GetNeighborAvg(GamutColor.Yellow, DeltaEFormulas.de_ITP); } }
		public double YellowNeighborMax_dE_ICtCp_240 { get { return GetNeighborMax(GamutColor.Yellow, DeltaEFormulas.dE_ICtCp_240); } }
		public double YellowNeighborMax_dE_ITP { get { return GetNeighborMax(GamutColor.Yellow, DeltaEFormulas.de_ITP); } }

		public double WhiteNeighborAvg_dE2000 { get { return GetNeighborAvg(GamutColor.White, DeltaEFormulas.dE2000); } }
		public double WhiteNeighborMax_dE2000 { get { return GetNeighborMax(GamutColor.White, DeltaEFormulas.dE2000); } }
		public double WhiteNeighborAvg_dE_ICtCp_240 { get { return GetNeighborAvg(GamutColor.White, DeltaEFormulas.dE_ICtCp_240); } }
		public double WhiteNeighborAvg_dE_ITP { get { return GetNeighborAvg(GamutColor.White, DeltaEFormulas.de_ITP); } }
		public double WhiteNeighborMax_dE_ICtCp_240 { get { return GetNeighborMax(GamutColor.White, DeltaEFormulas.dE_ICtCp_240); } }
		public double WhiteNeighborMax_dE_ITP { get { return GetNeighborMax(GamutColor.White, DeltaEFormulas.de_ITP); } }

		// Contrast Ratios
		public double CurrentContrastRatio
		{
			// Reports the active cell's on/off contrast ratio. It is 0.0 when the active cell does
			// not hold a grayscale collection.
			get
			{
				double ReturnValue = 0.0; // special defined value
				if ((Measurements as UniformityCollection).ContainedCollection is GrayscaleCollection)
				{
					ReturnValue = ((Measurements as UniformityCollection).ContainedCollection as GrayscaleCollection).OnOffCR;
				}
				return ReturnValue;
			}
		}

		public double AverageContrastRatio
		{
			// Averages OnOffCR over cells whose ratio is nonzero, so unmeasured cells do not pull
			// the result down. Ratios 1000, 0 and 1200 give 1100. Casting every cell to
			// GrayscaleCollection relies on all cells sharing the active cell's run type, as
			// SetArrays builds them.
			get
			{
				double ReturnValue = 0.0;
				if ((Measurements as UniformityCollection).ContainedCollection is GrayscaleCollection)
				{
					var filteredCollections = UniformityCollections.Where(col =>
						((col.ContainedCollection as GrayscaleCollection).OnOffCR != 0.0));
					if (filteredCollections.Count() > 0)
					{
						ReturnValue = filteredCollections.Average(
							col => (col.ContainedCollection as GrayscaleCollection).OnOffCR);
					}
				}
				return ReturnValue;
			}
		}

		public double AverageY_Max
		{
			// Averages Y of the first white point in each cell, counting only points that are set.
			// Y values of 100 and 110 plus one unset cell give 105. Returns 0 when nothing is set
			// or the cells are not grayscale.
			get
			{
				double avg = 0.0;
				int numSet = 0;

				if ((Measurements as UniformityCollection).ContainedCollection is GrayscaleCollection)
				{
					foreach (UniformityCollection collection in UniformityCollections)
					{
						MeasureDataPoint point = 
							collection.Where(dataPoint => dataPoint.IsWhite).FirstOrDefault();
						if (point != null && point.IsSet)
						{
							avg += point.Y;
							numSet++;
						}
					}
				}
				if (numSet != 0)
				{
					return avg / (double)numSet;
				}
				return 0;
			}
		}

		public double AverageY_Max_fL
		{
			get
			{
				return Formulas.ftL(AverageY_Max);
			}
		}

		public double AverageY_Max_Unit
		{
			// Converts the average to the UI luminance unit. cdm, and any unit not listed, returns
			// the value unchanged.
			get
			{
				LumaUnits lumaUnit = theOptionsProvider.Options.UI_Options.LumaUnit;
				switch (lumaUnit)
				{
					case LumaUnits.cdm:
						return AverageY_Max;
					case LumaUnits.fL:
						return Formulas.ftL(AverageY_Max);
					case LumaUnits.fc:
						return Formulas.ftC(AverageY_Max);
				}
				return AverageY_Max;
			}
		}


		public double AverageY_Min
		{
			// Same as AverageY_Max but uses the first black point in each cell.
			get
			{
				double avg = 0.0;
				int numSet = 0;

				if ((Measurements as UniformityCollection).ContainedCollection is GrayscaleCollection)
				{
					foreach (UniformityCollection collection in UniformityCollections)
					{
						MeasureDataPoint point = collection.Where(dataPoint => dataPoint.IsBlack).FirstOrDefault();
						if (point != null && point.IsSet)
						{
							avg += point.Y;
							numSet++;
						}
					}
				}
				if (numSet != 0)
				{
					return avg / (double)numSet;
				}
				return 0;
			}
		}

		public double AverageY_Min_fL
		{
			get
			{
				return Formulas.ftL(AverageY_Min);
			}
		}

		public double AverageY_Min_Unit
		{
			get
			{
				// Converts the black average to the UI luminance unit. cdm, and any unit not
				// listed, returns the value unchanged.
				LumaUnits lumaUnit = theOptionsProvider.Options.UI_Options.LumaUnit;
				switch (lumaUnit)
				{
					case LumaUnits.cdm:
						return AverageY_Min;
					case LumaUnits.fL:
						return Formulas.ftL(AverageY_Min);
					case LumaUnits.fc:
						return Formulas.ftC(AverageY_Min);
				}
				return AverageY_Min;
			}
		}

		/// <summary>
		/// Y_Min and Y_Max describe only the active cell, not the whole grid.
		/// </summary>
		public override double Y_Min
		{
			get { return (Measurements as UniformityCollection).Y_Min; }
		}

		public override double Y_Max
		{
			get { return (Measurements as UniformityCollection).Y_Max; }
		}

		#region OnChanged Overrides
		/// <summary>
		/// Each neighbour property depends on every cell, so all of them are announced whenever
		/// data changes. This is skipped while InRestore is set.
		/// </summary>
		protected override void OnDataChanged()
		{
			base.OnDataChanged();
			if (!InRestore)
			{
				foreach (string thisString in UniformityNeighbor)
				{
					OnPropertyChanged(thisString);
				}
			}
		}
		#endregion

		/// <summary>
		/// Grid-wide names are resolved by reflection on this type, and an exception is thrown when
		/// no field value can be built. Every other name goes to the base.
		/// </summary>
		public override IFieldValue GetPropertyValue(string propertyName)
		{
			if (UniformityNeighbor.Contains(propertyName))
			{
				PropertyInfo propInfo = typeof(UniformityDataSet).GetProperties().FirstOrDefault(prop => prop.Name == propertyName);
				IFieldValue returnValue = SetupReturnField(propInfo, this);
				if (returnValue == null)
				{
					throw new Exception("Could not create IField Value for property name " + propertyName);
				}
				return returnValue;
			}

			return base.GetPropertyValue(propertyName);
		}

		#region Neighbor AVG
		/// <summary>
		/// Each point can add two samples, its right and its bottom dE, and only when both points
		/// of the pair are set. The result is their mean, or 0 when no pair qualifies. A 0
		/// therefore also means no data.
		/// </summary>
		double GetNeighborAvg(DeltaEFormulas formula)
		{
			double runningTotal = 0.0;
			double runningSamples = 0.0;
			foreach (UniformityCollection collection in UniformityCollections)
			{
				foreach (UniformityDataPoint dataPoint in collection)
				{
					if (dataPoint.Right_dEs != null && dataPoint.IsSet && dataPoint.RightPoint.IsSet)
					{
						double thisdE = DeltaEs.GetDE(dataPoint.Right_dEs, formula);
						runningTotal += thisdE;
						runningSamples++;
					}
					if (dataPoint.Bottom_dEs != null && dataPoint.IsSet && dataPoint.BottomPoint.IsSet)
					{
						double thisdE = DeltaEs.GetDE(dataPoint.Bottom_dEs, formula);
						runningTotal += thisdE;
						runningSamples++;
					}
				}
			}
			if (runningSamples != 0.0)
			{
				return runningTotal / runningSamples;
			}
			return 0;
		}

		/// <summary>
		/// Starts from 0, so the result is never below 0. It is also 0 when no pair qualifies.
		/// </summary>
		double GetNeighborMax(DeltaEFormulas formula)
		{
			double maxValue = 0;
			foreach (UniformityCollection collection in UniformityCollections)
			{
				foreach (UniformityDataPoint dataPoint in collection)
				{
					if (dataPoint.Right_dEs != null && dataPoint.IsSet && dataPoint.RightPoint.IsSet)
					{
						double thisdE = DeltaEs.GetDE(dataPoint.Right_dEs, formula);
						maxValue = Math.Max(maxValue, thisdE);
					}
					if (dataPoint.Bottom_dEs != null && dataPoint.IsSet && dataPoint.BottomPoint.IsSet)
					{
						double thisdE = DeltaEs.GetDE(dataPoint.Bottom_dEs, formula);
						maxValue = Math.Max(maxValue, thisdE);
					}
				}
			}
			return maxValue;
		}

		/// <summary>
		/// Same pairing and averaging as the single-formula version, restricted to points of one
		/// gamut colour.
		/// </summary>
		double GetNeighborAvg(GamutColor color, DeltaEFormulas formula)
		{
			double runningTotal = 0.0;
			double runningSamples = 0.0;
			if (UniformtiyRunType != RunType.Gamut)
			{
				return 0;
			}
			foreach (UniformityCollection collection in UniformityCollections)
			{
				foreach (UniformityDataPoint dataPoint in collection)
				{
					GamutMeasureDataPoint gamutPoint = dataPoint.ContaintedDataPoint as GamutMeasureDataPoint;
					if (gamutPoint != null && gamutPoint.Color == color)
					{
						if (dataPoint.Right_dEs != null && dataPoint.IsSet && dataPoint.RightPoint.IsSet)
						{
							double thisdE = DeltaEs.GetDE(dataPoint.Right_dEs, formula);
							runningTotal += thisdE;
							runningSamples++;
						}
						if (dataPoint.Bottom_dEs != null && dataPoint.IsSet && dataPoint.BottomPoint.IsSet)
						{
							double thisdE = DeltaEs.GetDE(dataPoint.Bottom_dEs, formula);
							runningTotal += thisdE;
							runningSamples++;
						}
					}
				}
			}
			if (runningSamples != 0.0)
			{
				return runningTotal / runningSamples;
			}
			return 0;
		}

		/// <summary>
		/// Same pairing as the single-formula max, restricted to points of one gamut colour. It has
		/// no run-type check.
		/// </summary>
		double GetNeighborMax(GamutColor color, DeltaEFormulas formula)
		{
			double maxValue = 0;
			foreach (UniformityCollection collection in UniformityCollections)
			{
				foreach (UniformityDataPoint dataPoint in collection)
				{
					GamutMeasureDataPoint gamutPoint = dataPoint.ContaintedDataPoint as GamutMeasureDataPoint;
					if (gamutPoint != null && gamutPoint.Color == color)
					{
						if (dataPoint.Right_dEs != null && dataPoint.IsSet && dataPoint.RightPoint.IsSet)
						{
							double thisdE = DeltaEs.GetDE(dataPoint.Right_dEs, formula);
							maxValue = Math.Max(maxValue, thisdE);
						}
						if (dataPoint.Bottom_dEs != null && dataPoint.IsSet && dataPoint.BottomPoint.IsSet)
						{
							double thisdE = DeltaEs.GetDE(dataPoint.Bottom_dEs, formula);
							maxValue = Math.Max(maxValue, thisdE);
						}
					}
				}
			}
			return maxValue;
		}
		#endregion

		#endregion
		/// <summary>
		/// Disposes every current cell and every tracked colour space, then empties the tracker,
		/// before the base cleans up.
		/// </summary>
		protected override void DisposeManaged()
		{
			foreach (UniformityCollection collection in UniformityCollections)
			{
				collection.Dispose();
			}
			foreach (KeyValuePair<MeasureCollection, Colorspace> keyValuePair in CurrentColorspaceTracker)
			{
				keyValuePair.Value.Dispose();
			}
			CurrentColorspaceTracker.Clear();
			base.DisposeManaged();
		}
		#region --- Private ---
		/// <summary>
		/// Backing fields for the cursor and grid size. SetArrays writes the cursor fields directly
		/// when clamping, to avoid the setters' lookups.
		/// </summary>
		Int32 _CurrentRow;
		Int32 _CurrentCol;
		Int32 _TotalRows;
		Int32 _TotalCols;
		#endregion
	}
	#endregion
}
