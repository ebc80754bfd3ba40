using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CalAppPlatform;
using CalBinding;
using Newtonsoft.Json;

namespace Cal.CalIO
{
    internal static class Display_IO_Agent
	{
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern uint SetThreadExecutionState(EXECUTION_STATE esFlags);

		private static void KeepAlive()
		{
			// The return value is the thread's previous execution state. It is kept here so the
			// finally block in ProcessDisplayIO can restore it, and ES_CONTINUOUS makes the
			// requested flags persist until that restore.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				prevThreadExecutionState = Display_IO_Agent.SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_SYSTEM_REQUIRED | EXECUTION_STATE.ES_DISPLAY_REQUIRED);
		}

		private static void SetPreviousThreadExecutionState()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				Display_IO_Agent.SetThreadExecutionState((Display_IO_Agent.EXECUTION_STATE)Display_IO_Agent.prevThreadExecutionState);
		}

		public static void ProcessDisplayIO(DisplayCommand currentCommand, CalCommandOrderPosition commandPosition, CalContext currentContext)
		{
			KeepAlive(); 

			if (!Display_IO_Agent.CalibrationMessages.ContainsKey(currentContext))
			{
				object calibrationMessages = Display_IO_Agent.CalibrationMessages;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(calibrationMessages, ref lockTaken);
					// This repeats the check under the lock because Dictionary.Add throws on a
					// duplicate key. Both dictionaries gain the context together, so the later
					// CalibrationMessagesLock[currentContext] lookups find an entry.
					if (!Display_IO_Agent.CalibrationMessages.ContainsKey(currentContext))
					{
						Display_IO_Agent.CalibrationMessages.Add(currentContext, null);
						Display_IO_Agent.CalibrationMessagesLock.Add(currentContext, new object());
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(calibrationMessages);
					}
				}
			}
			ReadTypeInfo readInfo = new ReadTypeInfo(ReadTypes.XYZ, currentContext.Options.UI_Options.UseSoftwareCMF);
			CalPatternSource source = currentContext.Source;
			CalMeter meter = currentContext.Meter;
			CalDisplay display = currentContext.Display;
			IOptions options = currentContext.Options;
			CalDataSet data = null;
			using (new AutoResetEvent(false))
			{
				using (new AutoResetEvent(false))
				{
					using (AutoResetEvent displayReadyEvent = new AutoResetEvent(false))
					{
						IDisplayIOCommand dispCommand = null;
						int commandCount = 0;
						bool prefInitReads = false;
						bool ShowBlockingIO = true;

						if (currentCommand.CurrentReadPositions().Count() == 0)
						{
							// The blocking-IO display is skipped only for a CommitUpdates command
							// that has no read positions.
							ShowBlockingIO = currentCommand.DisplayCommandType != DisplayCommandTypes.CommitUpdates;
						}
						if (ShowBlockingIO)
						{
							IOManager.Instance.StartBlockingIO(currentContext, new BlockingIOEventArg(display.Name));
						}
						var watch = new System.Diagnostics.Stopwatch();
						watch.Start();
						// Make sure nothing has happened to the read count yet
						Meter_IO_Agent.ReadsInfo.ResetCounts();

						if (currentCommand.OptionsUpdater != null)
						{
							currentCommand.OptionsUpdater(currentContext.Options);
						}
						currentCommand.Log.SetContext(currentContext);

						// The ICC pattern setting is turned off for the run and restored in the
						// finally block.
						bool sICCsetting = source.ICC_PatternsEnabled;
						currentCommand.UpdateReadParams(currentContext, readInfo, source, meter, options);
						string completionMessage;
						try
						{
							source.ICC_PatternsEnabled = false;
							display.InCalibrationMode = true;
							// This lock is paired with UnLock in the finally block, so the data is
							// released even if a step throws.
							currentContext.Data.Lock();
							if (currentCommand.DisplayCommandType == DisplayCommandTypes.CreateICC)
							{
								(currentCommand as ICC_CommandBase).BuildStatusMessage(currentContext.Options);
								IOManager.Instance.OnBlockingIO_StatusChanged(currentCommand.StatusMessage, true);
								Display_IO_Agent_ICCHelper.DoGenerateICC(currentCommand as ICC_CommandBase, currentContext);
							}
							else
							{
								IOManager.Instance.OnRunTypeChanged(currentCommand.RunType);
								data = IOConductor.GetInitializedData(currentCommand, currentContext.Data);

								// The pattern source stays locked for all prerequisite reads, the
								// whole read loop and the final GoDark.
								lock (source.SyncRoot)
								{
									IOManager.Instance.OnBlockingIO_StatusChanged(Localizer.LOC("HANDLE_PRE_READINGS"), true);
									if (currentCommand.RunType != RunType.None && !currentContext.IOCancled)
										HandlePrereqReads(currentCommand, currentContext);

									// Each pass either runs the initial reads, or sends one
									// display command and reads its result. Cancellation is
									// checked again before each stage.
									while (!currentCommand.Completed && !currentContext.IOCancled)
									{
										AppLogger.LogMessage(LoggingCategory.DisplayIO, "  Command Count " + commandCount.ToString());
										if (!currentCommand.IsInitialized)
										{
											if (currentCommand is IFixedReadCommand fixedReadCommand)
											{
												// Each initialization pass of a fixed-read command
												// uses up one of its remaining reads.
												fixedReadCommand.ReadsRemaing = fixedReadCommand.ReadsRemaing - 1;
											}
											IOManager.Instance.OnBlockingIO_StatusChanged(currentCommand, true);
											DoReadUpdate(currentCommand, currentContext, readInfo, source, meter, options, data, prefInitReads);
											if (!currentContext.IOCancled)
												currentCommand.SetMeasuredState(display);
											IOManager.Instance.OnBlockingIO_StatusChanged(currentCommand, true);
										}
										if (!currentCommand.Completed && currentCommand.IsInitialized)
										{
											IOManager.Instance.OnBlockingIO_StatusChanged(currentCommand, true);
											dispCommand = currentCommand.GetCurrentIOCommand();
											if (!IOConductor.ContextIOCancled(new CalContext[] { currentContext }))
											{
												// A black pattern is shown before display commands
												// that take a long time.
												if (dispCommand.IsLongRunning)
												{
													Source_IO_Agent.DoSourceIO(
														new PatternSourceSpecialtyCommand("BLACK", "BLACK", Localizer.LOC("Black"), PatternShowTypes.DisplayExceptLocal),
														new CalContext[] { currentContext });
												}
												// DoDispalyIO signals displayReadyEvent. WaitOne has
												// no timeout, so this thread blocks until that
												// signal arrives.
												display.DoDispalyIO(dispCommand, displayReadyEvent, currentContext);
												displayReadyEvent.WaitOne();
											}
											IOManager.Instance.OnBlockingIO_StatusChanged(currentCommand, true);
											if (!currentCommand.Completed)
											{
												if (!currentContext.IOCancled)
													DoReadUpdate(currentCommand, currentContext, readInfo, source, meter, options, data, prefInitReads);
												if (!currentContext.IOCancled)
												{
													// Cube calibrations blank the source after each
													// read, before the measured state is applied.
													if (currentCommand.DisplayCommandType == DisplayCommandTypes.FullCubeCal
														|| currentCommand.DisplayCommandType == DisplayCommandTypes.CGTCubeCal)
													{
														Source_IO_Agent.GoDark(currentContext);
													}
													currentCommand.SetMeasuredState(display);
												}
											}
											IOManager.Instance.OnBlockingIO_StatusChanged(currentCommand, true);
											commandCount++;
											if (!currentContext.IOCancled &&
												(currentCommand.DisplayCommandType == DisplayCommandTypes.FullCubeCal
													&& currentContext.DisplayResponse.Enable3DUGS))
											{
												if (dispCommand.IsLongRunning)
												{
													Source_IO_Agent.DoSourceIO(
													new PatternSourceSpecialtyCommand("BLACK", "BLACK", Localizer.LOC("Black"), PatternShowTypes.DisplayExceptLocal),
													new CalContext[] { currentContext });
												}
												IOManager.Instance.OnBlockingIO_StatusChanged("Gathering data for unity grayscale...", true);
												// Unity grayscale is generated only after the first
												// pass and again once the command completes.
												// Intermediate passes only update the status.
												if (commandCount == 1 || currentCommand.Completed)
												{
													DoGenerateUnityGS(currentCommand, currentContext, commandCount);
												}
											}
										}             
									}
									// Only the last command of a series resets the ID controls:
									// show-ID to 0 and monitor ID to NotSet.
									if (commandPosition == CalCommandOrderPosition.SeriesFinalCommand)
									{
										DynamicControl monitorIdControl = currentContext.DisplayResponse.AvailableControls
											.FirstOrDefault(prop => prop.Key == CalDisplay.MonitorID_Key);
										DynamicControl showIdControl = currentContext.DisplayResponse.AvailableControls
											.FirstOrDefault(prop => prop.Key == CalDisplay.ShowID_Key);
										if (showIdControl != null)
										{
											showIdControl.Value = 0d;
										}
										if (monitorIdControl != null)
										{
											monitorIdControl.Value = DisplayWallSegment.NotSet.Value;
										}
									}
									Source_IO_Agent.GoDark(currentContext);
								}
								display.WriteToPersistentStorage();
							}
						}
						finally
						{
							// Command cleanup on cancel runs before the source, display and data
							// are restored.
							if (currentContext.IOCancled)
							{
								currentCommand.CleanUpOnCancel();
							}
							source.ICC_PatternsEnabled = sICCsetting;
							display.InCalibrationMode = false;
							source.EnableFullScreen(false);

							watch.Stop();
							currentContext.Data.UnLock();
							// The sound and EndBlockingIO happen only when StartBlockingIO was
							// called above.
							if (ShowBlockingIO)
							{
								if (meter != null && meter.PlaySound)
								{
									Sounds.PlaySeries();
								}
								IOManager.Instance.EndBlockingIO(currentContext, new BlockingIOEventArg(""));
							}
							SetPreviousThreadExecutionState();
						}

						bool success;
						completionMessage = "";
						// For CGTCubeCal, finishing the loop is not enough to count as success; it
						// must also report CompletedSuccessfully.
						success = currentCommand.DisplayCommandType == DisplayCommandTypes.CGTCubeCal 
							? currentCommand.CompletedSuccessfully 
							: currentCommand.Completed;
						if (success)
						{
							completionMessage = Localizer.LOC("COMPLETED_SUCCESSFULLY");
							AppLogger.LogMessage(LoggingCategory.DisplayIO, currentCommand.CommandType.ToString() +
																  " Completed Successfully in " + watch.Elapsed.ToString());
						}
						else
						{
							completionMessage = Localizer.LOC("INCOMPLETE");
							AppLogger.LogMessage(LoggingCategory.DisplayIO, currentCommand.CommandType.ToString() +
																  " Incomplete in " + watch.Elapsed.ToString());
						}
						AppLogger.LogMessage(LoggingCategory.DisplayIO, currentCommand.CommandType.ToString() +
															  " Total Reads:  " + Meter_IO_Agent.ReadsInfo.ReadCount.ToString());
						// Only the hours, minutes and seconds components are kept, so the "g" text
						// has no fraction. An elapsed time of 0:05:07.8 shows as "0:05:07". Any
						// days component is dropped.
						var elapsedSpan = new TimeSpan(watch.Elapsed.Hours, watch.Elapsed.Minutes, watch.Elapsed.Seconds);
						// The arguments are passed in the order command name, elapsed time, read
						// count. The localized text picks which of them it shows.
						completionMessage = string.Format(completionMessage,
														  Localizer.LOC(currentCommand.DisplayCommandType.ToString()),
														  elapsedSpan.ToString( "g"),
														  Meter_IO_Agent.ReadsInfo.ReadCount);
						// The log is written unless it already holds a full profile or the command
						// is a CubeAutoCal.
						if (!currentCommand.Log.HasFullProfile && !(currentCommand is CubeAutoCal))
						{
							WriteLogData(currentCommand, display);
						}

						// CommitUpdates never shows a completion message.
						if (currentCommand.DisplayCommandType != DisplayCommandTypes.CommitUpdates)
						{
							switch (commandPosition)
							{
								// Within a series, each command's result is added to the context's
								// accumulated text and not shown yet.
								case CalCommandOrderPosition.SeriesCommand:
									lock (Display_IO_Agent.CalibrationMessagesLock[currentContext])
									{
										Display_IO_Agent.AddCurrentMessage(currentContext, completionMessage);
										return;
									}
								case CalCommandOrderPosition.SeriesFinalCommand:
									// The final command of a series shows the accumulated text,
									// and GetFinalMessage clears it. The icon follows only this
									// command's success.
									string finalMessage = null;
									lock (Display_IO_Agent.CalibrationMessagesLock[currentContext])
									{
										AddCurrentMessage(currentContext, completionMessage);
										finalMessage = GetFinalMessage(currentContext);
										if (finalMessage.Split('\n').Length > 20)
											finalMessage = ".\n.\n.\n" + string.Join("\n", finalMessage.Split('\n').Reverse().Take<string>(17).Reverse());

									}
									if (success)
										UI_IUserInteraction.ShowUserMessage(finalMessage, "", MessageBoxIcon.Asterisk);
									else
										UI_IUserInteraction.ShowUserMessage(finalMessage, "", MessageBoxIcon.Hand);
									return;
								case CalCommandOrderPosition.SingleCommand:
									break;
								// Other positions add nothing and show nothing.
								default:
									return;
							}
							// A single command drops any text left from an earlier series and
							// shows only its own result.
							ClearFinalMessage(currentContext);
                            if (success)
								UI_IUserInteraction.ShowUserMessage(completionMessage, "", MessageBoxIcon.Asterisk);
							else
								UI_IUserInteraction.ShowUserMessage(completionMessage, "", MessageBoxIcon.Hand);
						}
						return;
					}
				}
			}
		}

		/// <summary>
		/// This reads white and the primaries, then passes their xy chromaticities and the white
		/// luminance to the display. It returns without calling UnityGrayscale if the reads were
		/// cancelled.
		/// </summary>
		public static void DoGenerateUnityGS(DisplayCommand theCommand, CalContext theContext, int loopCount)
		{
			var theContexts = new CalContext[] { theContext };
			var meters = new CalMeter[] { theContext.Meter };
			var grayscaleData = new GrayScaleDataSet[] { theContext.Data.GrayScaleData };
			var gamutData = new GamutDataSet[] { theContext.Data.GamutData };
			var readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext.Options.UI_Options.UseSoftwareCMF);
			var source = theContext.Source;
			var options = theContext.Options;
			var userPrompt = theContext.UserPrompt;

			// The virtual LUT is disabled before the primaries are read.
			theContext.DisplayResponse.IsVirtualLutEnabled = false;
			if (!GetPrimaries(theContext, theContexts, meters, gamutData, readInfo, source, options, userPrompt, out var iccData))
				return;

			if (theContext.IOCancled)  //result is still true if cancel is pressed while a measurmement is in progress.
				return;
			int targetGammaFormula = (short)theContext.Options.GammaFormula;
			double targetGamma = theContext.Options.Gamma;
			// Chromaticity is x = X/(X+Y+Z), and y uses Y the same way. For example, X=0.4, Y=0.2,
			// Z=0.4 gives x=0.4 and y=0.2. A zero sum gives NaN.
			double redX = iccData.Red_X / (iccData.Red_X + iccData.Red_Y + iccData.Red_Z);
			double redY = iccData.Red_Y / (iccData.Red_X + iccData.Red_Y + iccData.Red_Z);
			double greenX = iccData.Green_X / (iccData.Green_X + iccData.Green_Y + iccData.Green_Z);
			double greenY = iccData.Green_Y / (iccData.Green_X + iccData.Green_Y + iccData.Green_Z);
			double blueX = iccData.Blue_X / (iccData.Blue_X + iccData.Blue_Y + iccData.Blue_Z);
			double blueY = iccData.Blue_Y / (iccData.Blue_X + iccData.Blue_Y + iccData.Blue_Z);
			double whiteX = iccData.White_X / (iccData.White_X + iccData.White_Y + iccData.White_Z);
			double whiteY = iccData.White_Y / (iccData.White_X + iccData.White_Y + iccData.White_Z);
			// White luminance is the raw Y value, not a chromaticity.
			double whiteLuminance = iccData.White_Y;
			if (!theContext.Display.UnityGrayscale(
				loopCount,
				targetGammaFormula, 
				targetGamma,
				redX,
				redY,
				greenX,
				greenY,
				blueX,
				blueY,
				whiteX,
				whiteY,
				whiteLuminance))
					DllMessages.ReportError(theContext.Display, theContext.Display.LastError, "");
		}

		//Generates the ICC Model using Chromaticities as the data source
		private static bool GetPrimaries(CalContext theContext, CalContext[] theContexts, CalMeter[] meters, GamutDataSet[] gamutData, ReadTypeInfo readInfo, CalPatternSource source, IOptions options, IUserInteraction userPrompt, out ICC_Colorant_Data colorResult)
		{
			// The out value is assigned before any return, so a cancelled read leaves the caller
			// with an empty colorant set and false.
			colorResult = new ICC_Colorant_Data();
			if (theContext.IOCancled) 
				return false;
			//Test white first.
			Meter_IO_Agent.ReadOne(theContexts, (int)GamutColor.ReferenceWhite, meters, gamutData, source, readInfo, options, userPrompt, false);
			if (theContext.IOCancled)
				return false;
			//Test Red
			Meter_IO_Agent.ReadOne(theContexts, (int)GamutColor.Red, meters, gamutData, source, readInfo, options, userPrompt, false);
			if (theContext.IOCancled)
				return false;
			//Test Green
			Meter_IO_Agent.ReadOne(theContexts, (int)GamutColor.Green, meters, gamutData, source, readInfo, options, userPrompt, false);
			if (theContext.IOCancled)
				return false;
			//Test Blue
			Meter_IO_Agent.ReadOne(theContexts, (int)GamutColor.Blue, meters, gamutData, source, readInfo, options, userPrompt, false);
			// Black is shown once all four patches have been read. Their values are then taken
			// from the gamut data set.
			Source_IO_Agent.DoSourceIO(new PatternSourceSpecialtyCommand("BLACK", "BLACK", Localizer.LOC("Black"), PatternShowTypes.DisplayExceptLocal), new CalContext[] { theContext });

			//Get White
			gamutData[0].GoToColor(GamutColor.White);
			MeasureDataPoint whiteMeasure = gamutData[0].GetCurrentSingleMeasure();

			//Get Red
			gamutData[0].GoToColor(GamutColor.Red);
			MeasureDataPoint redMeasure = gamutData[0].GetCurrentSingleMeasure();

			//Get Green
			gamutData[0].GoToColor(GamutColor.Green);
			MeasureDataPoint greenMeasure = gamutData[0].GetCurrentSingleMeasure();

			//Get Blue
			gamutData[0].GoToColor(GamutColor.Blue);
			MeasureDataPoint blueMeasure = gamutData[0].GetCurrentSingleMeasure();
			colorResult = new ICC_Colorant_Data
			{
				White_X = (float)whiteMeasure.Xn,
				White_Y = (float)whiteMeasure.Yn,
				White_Z = (float)whiteMeasure.Zn,
				Red_X = (float)redMeasure.Xn,
				Red_Y = (float)redMeasure.Yn,
				Red_Z = (float)redMeasure.Zn,
				Green_X = (float)greenMeasure.Xn,
				Green_Y = (float)greenMeasure.Yn,
				Green_Z = (float)greenMeasure.Zn,
				Blue_X = (float)blueMeasure.Xn,
				Blue_Y = (float)blueMeasure.Yn,
				Blue_Z = (float)blueMeasure.Zn, 
			};
			return true;
		}

		#region Logging Stuff
		/// <summary>
		/// The final state is logged only when the display has AutoCalPoints. Write failures are
		/// logged and reported to the user, not thrown.
		/// </summary>
		public static void WriteLogData(DisplayCommand currentCommand, CalDisplay display)
        {
            if (display.AutoCalPoints != null)
                currentCommand.Log.LogFinalStateData(
					display, (int)Meter_IO_Agent.ReadsInfo.ReadCount);

            // The file name is the display name, the command type and a timestamp.
            string LogFile = display.Name + " - " + currentCommand.GetType()?.ToString() + " - " + GetDateTimeString();
            try
            {
                Bootstrapper.WriteAutoCalLog(currentCommand.Log, LogFile);

                if (currentCommand.Log.HasFullProfile)
                {
                    string ProfileFile = LogFile;
                    if (currentCommand is IProfileBasedCal Calcommand)
                    {
                        // Profile-based commands write the profile to their own path. Other
                        // commands reuse the log name.
                        ProfileFile = Calcommand.ProfilePath;
                    }
                    Bootstrapper.WriteCubeProfile(currentCommand.Log.GetProfileOnlyData(), ProfileFile);
                }
            }
            catch (Exception Ex)
            {
                AppLogger.WriteExceptionMessage(Ex);
                string message = Localizer.LOC("ERROR_LOG_FILE").Replace("{0}", LogFile);
                UI_IUserInteraction.ShowUserMessage(message, "", MessageBoxIcon.Asterisk);
            }
        }
        #endregion

        #region private methods

        private static void AddCurrentMessage(CalContext currentContext, string message)
		{
			// The first message is stored as it is. Later ones go in front, separated by a blank
			// line.
			if (Display_IO_Agent.CalibrationMessages[currentContext] == null)
			{
				Display_IO_Agent.CalibrationMessages[currentContext] = message;
				return;
			}
			Display_IO_Agent.CalibrationMessages[currentContext] = message + "\n\n" + Display_IO_Agent.CalibrationMessages[currentContext];
		}

		/// <summary>
		/// This returns the accumulated text and resets it to null, so the next series starts
		/// empty.
		/// </summary>
		private static string GetFinalMessage(CalContext currentContext)
		{
			string message = Display_IO_Agent.CalibrationMessages[currentContext];
			Display_IO_Agent.CalibrationMessages[currentContext] = null;
			return message;
		}

		private static void ClearFinalMessage(CalContext currentContext)
		{
			Display_IO_Agent.CalibrationMessages[currentContext] = null;
		}

		private static string GetDateTimeString()
		{
			DateTime SavedDate = DateTime.Now;

			// The fields are not zero-padded. For example, month 3, day 7, hour 9 and minute 5 add
			// "3795" after the year.
			return String.Format("{0}{1}{2}{3}{4}", SavedDate.Year, SavedDate.Month, SavedDate.Day, SavedDate.Hour, SavedDate.Minute);
		}

		/// <summary>
		/// Nothing is read when the command has no current positions or the context is cancelled.
		/// readOnce is passed inverted to the meter call.
		/// </summary>
		private static void DoReadUpdate(DisplayCommand currentCommand, CalContext currentContext, ReadTypeInfo readInfo,
												 CalPatternSource source, CalMeter meter, IOptions options, CalDataSet data,
												 bool readOnce)
		{
			var positions = currentCommand.CurrentReadPositions();
			if (positions.Length == 0)
				return;

			var contextArray = new CalContext[] { currentContext };
			if (IOConductor.ContextIOCancled(contextArray))
				return;

			Meter_IO_Agent.ReadMultipleControlPatternPausable(
				currentCommand, contextArray,
				positions,
				new CalMeter[] { meter }, new CalDataSet[] { data },
				source, readInfo, options, currentContext.UserPrompt,
				true, !readOnce, false);
		}

		/// <summary>
		/// RunType values not listed here, such as GamutLuminanceRamps, throw. The caller skips
		/// RunType.None.
		/// </summary>
		private static void HandlePrereqReads(DisplayCommand currentCommand, CalContext currentContext)
		{
			switch (currentCommand.RunType)
			{
				case RunType.GrayScale:
					DoGrayscalePreReqs(currentCommand, currentContext);
					return;
				case RunType.Gamut:
					DoGamutPreReqs(currentCommand, currentContext);
					return;
				case RunType.Cube:
					DoCubePreReqs(currentCommand, currentContext);
					return;
				case RunType.GamutSaturationRamps:
					DoSatPreReqs(currentContext);
					return;
				case RunType.ColorChecker:
				case RunType.Uniformity:
				case RunType.CGT:
					// Handled by normal read rates
					return;
				default:
					throw new ArgumentOutOfRangeException("currentCommand.RunType",
														  currentCommand.RunType + " is not supported");
			}
		}
		/// <summary>
		/// Level commands get their white and black state from InteractiveRequirement. Otherwise
		/// the 0% and 100% levels are checked against the pattern mask and treated as not yet
		/// measured.
		/// </summary>
		private static void DoGrayscalePreReqs(DisplayCommand currentCommand, CalContext currentContext)
		{
			bool isLevelCommand = currentCommand is IDisplayLevelCommand;

			bool hasWhite;
			bool hasBlack;
			bool measuredWhite;
			bool measuredBlack;
			int whiteLevel;
			int blackLevel;
			int level = -1;
			CalDataSet dataSet = currentContext.Data.GrayScaleData;

			if (isLevelCommand)
			{
				level = (currentCommand as IDisplayLevelCommand).Level;
				InteractiveRequirement.CheckStateForPoint(currentContext, level,
						out hasWhite, out hasBlack, out measuredWhite, out measuredBlack,
						out whiteLevel, out blackLevel);
			}
			else
			{
				blackLevel = Utility.GetBitFromPercent(0, currentContext.Options.Is8Bit, currentContext.Options.IsVideoLevels);
				whiteLevel = Utility.GetBitFromPercent(100, currentContext.Options.Is8Bit, currentContext.Options.IsVideoLevels);
				hasBlack = dataSet.Measurements.PatternMask[blackLevel];
				measuredBlack = false;
				hasWhite = dataSet.Measurements.PatternMask[whiteLevel];
				measuredWhite = false;
			}

			if (currentCommand.RunType == RunType.Uniformity)
				dataSet = currentContext.Data.UniformityData;

			// White is read only if it is in the pattern set, not yet measured, and not read by
			// the command itself.
			if (hasWhite && !measuredWhite &&
				!currentCommand.ReadsWhite)
			{
				var contextArray = new CalContext[] { currentContext };
				if (!IOConductor.ContextIOCancled(contextArray))
				{
					Meter_IO_Agent.ReadOneControlPattern(contextArray,
						whiteLevel, new CalMeter[] { currentContext.Meter }, new CalDataSet[] { dataSet },
						currentContext.Source, new ReadTypeInfo(ReadTypes.XYZ, currentContext.Options.UI_Options.UseSoftwareCMF),
						currentContext.Options, currentContext.UserPrompt, true, true, true, "");
				}
				// The data set is moved back to the command's level after the reference read. For
				// commands without a level, that is -1.
				dataSet.SetPosition(level);
			}
			if (hasBlack && !measuredBlack &&
				!currentCommand.ReadsBlack)
			{
				var contextArray = new CalContext[] { currentContext };
				if (!IOConductor.ContextIOCancled(contextArray))
				{
					Meter_IO_Agent.ReadOneControlPattern(contextArray,
						blackLevel, new CalMeter[] { currentContext.Meter }, new CalDataSet[] { dataSet },
						currentContext.Source, new ReadTypeInfo(ReadTypes.XYZ, currentContext.Options.UI_Options.UseSoftwareCMF),
						currentContext.Options, currentContext.UserPrompt, true, true, true, "");
				}
				dataSet.SetPosition(level);
			}
		}

		private static void DoGamutPreReqs(DisplayCommand currentCommand, CalContext currentContext)
		{
			bool measuredBlack = currentContext.Options.GamutUseNativeGamma;

			// The reference read happens only when no measurement is stored at that index, so
			// repeated runs reuse it.
			if (!((CalDataSet)currentContext.Data.GamutData).GetSingleMeasure(7).IsSet)
			{
				var contextArray = new CalContext[] { currentContext };
				if (!IOConductor.ContextIOCancled(contextArray))
				{
					Meter_IO_Agent.ReadOneControlPattern(contextArray,
						7, new CalMeter[] { currentContext.Meter }, new CalDataSet[] { currentContext.Data.GamutData },
						currentContext.Source, new ReadTypeInfo(ReadTypes.XYZ, currentContext.Options.UI_Options.UseSoftwareCMF),
						currentContext.Options, currentContext.UserPrompt, true, true, true, "");
				}
			}
			if (measuredBlack && !currentContext.Data.GamutData.GetSingleMeasure(GamutColor.White).IsSet)
			{
				var contextArray = new CalContext[] { currentContext };
				if (!IOConductor.ContextIOCancled(contextArray))
				{
					Meter_IO_Agent.ReadOneControlPattern(contextArray,
						0, new CalMeter[] { currentContext.Meter }, new CalDataSet[] { currentContext.Data.GamutData },
						currentContext.Source, new ReadTypeInfo(ReadTypes.XYZ, currentContext.Options.UI_Options.UseSoftwareCMF),
						currentContext.Options, currentContext.UserPrompt, true, true, true, "");
				}
			}
			// Single-colour commands leave the gamut cursor on their own colour.
			if (currentCommand is IGamutSingleCommand)
			{
				currentContext.Data.GamutData.GoToColor((currentCommand as IGamutSingleCommand).CommandColor);
			}
		}

		private static void DoCubePreReqs(DisplayCommand currentCommand, CalContext currentContext)
		{           
			bool measuredWhite = currentContext.Options.UseMeasuredWhite;
			int whiteVal = Utility.GetBitFromPercent(100, currentContext.Options.Is8Bit, currentContext.Options.IsVideoLevels);
			int blackVal = Utility.GetBitFromPercent(0, currentContext.Options.Is8Bit, currentContext.Options.IsVideoLevels);

			if (measuredWhite && !currentCommand.ReadsWhite)
			{
				var contextArray = new CalContext[] { currentContext };
				if (!IOConductor.ContextIOCancled(contextArray))
				{
					// A cube position is one packed value, with the same level on all three
					// channels.
					int white = CubeCollection.PackTo32Bit((ushort)whiteVal, (ushort)whiteVal, (ushort)whiteVal);
					Meter_IO_Agent.ReadOneControlPattern(contextArray,
						white, new CalMeter[] { currentContext.Meter }, new CalDataSet[] { currentContext.Data.CubeData },
						currentContext.Source, new ReadTypeInfo(ReadTypes.XYZ, currentContext.Options.UI_Options.UseSoftwareCMF),
						currentContext.Options, currentContext.UserPrompt, true, true, true, "");
				}
			}

			// Black is read for either measured-black or adjust-to-target, unless the command
			// reads black itself.
			if (currentContext.Options.UseMeasuredBlack || currentContext.Options.AdjustBlackToTarget)
			{
				if (!currentCommand.ReadsBlack)
				{
					var contextArray = new CalContext[] { currentContext };
					if (!IOConductor.ContextIOCancled(contextArray))
					{
                        int black = CubeCollection.PackTo32Bit((ushort)blackVal, (ushort)blackVal, (ushort)blackVal);
                        Meter_IO_Agent.ReadOneControlPattern(contextArray,
							black, new CalMeter[] { currentContext.Meter }, new CalDataSet[] { currentContext.Data.CubeData },
							currentContext.Source, new ReadTypeInfo(ReadTypes.XYZ, currentContext.Options.UI_Options.UseSoftwareCMF),
							currentContext.Options, currentContext.UserPrompt, true, true, true, "");
					}
				}
			}
		}

		/// <summary>
		/// This reads every pattern of the white saturation ramp.
		/// </summary>
		private static void DoSatPreReqs(CalContext currentContext)
		{
			bool measuredWhite = currentContext.Options.UseMeasuredWhite;

			int whiteVal = Utility.GetBitFromPercent(100, currentContext.Options.Is8Bit, currentContext.Options.IsVideoLevels);
			int blackVal = Utility.GetBitFromPercent(0, currentContext.Options.Is8Bit, currentContext.Options.IsVideoLevels);

			var dataSet = new CalDataSet[] { currentContext.Data.GamutSaturationData };
			currentContext.Data.GamutSaturationData.SetRamps(GamutColor.White);
			currentContext.Data.GamutSaturationData.GoToFirstPattern();
			var contextArray = new CalContext[] { currentContext };
			while (currentContext.Data.GamutSaturationData.CurrentRunIndex == 0)
			{
				// When cancelled, reads are skipped but the cursor still advances, so the loop
				// walks past the first run without measuring.
				if (!IOConductor.ContextIOCancled(contextArray))
				{
					Meter_IO_Agent.ReadOneControlPattern(contextArray,
					  currentContext.Data.GamutSaturationData.PatternCursor, new CalMeter[] { currentContext.Meter }, dataSet,
					  currentContext.Source, new ReadTypeInfo(ReadTypes.XYZ, currentContext.Options.UI_Options.UseSoftwareCMF),
					  currentContext.Options, currentContext.UserPrompt, true, true, true, "");
				}

				currentContext.Data.GamutSaturationData.NextPattern();
			}
		}

		/// <summary>
		/// This maps a run type to its data set. Unlisted types, including None, throw.
		/// </summary>
		private static CalDataSet GetDataSet(DisplayCommand command, CalContext currentContext)
		{
			switch (command.RunType)
			{
				case RunType.GrayScale:
					return currentContext.Data.GrayScaleData;
				case RunType.Gamut:
					return currentContext.Data.GamutData;
				case RunType.GamutSaturationRamps:
					return currentContext.Data.GamutSaturationData;
				case RunType.GamutLuminanceRamps:
					return currentContext.Data.GamutLuminanceData;
                case RunType.Cube:
                    return currentContext.Data.CubeData;
				case RunType.Uniformity:
					return currentContext.Data.UniformityData;
				case RunType.ColorChecker:
					return currentContext.Data.ColorCheckerData;
				case RunType.CGT:
					return currentContext.Data.CGTData;
				default:
					throw new ArgumentOutOfRangeException("command.RunType");
			}
		}
		#endregion

		#region Internal Types
		/// <summary>
		/// These values are the Win32 SetThreadExecutionState flags.
		/// </summary>
		[FlagsAttribute]
		private enum EXECUTION_STATE : uint
		{
			ES_CONTINUOUS = 0x80000000,
			ES_DISPLAY_REQUIRED = 0x00000002,
			ES_SYSTEM_REQUIRED = 0x00000001
		}
		#endregion

		#region Private Fields
		/// <summary>
		/// This starts as ES_CONTINUOUS alone. Restoring that value clears both the system and
		/// display requirements. It is one static field for all callers, so each KeepAlive call
		/// overwrites the saved state.
		/// </summary>
		private static uint prevThreadExecutionState = (uint)EXECUTION_STATE.ES_CONTINUOUS;
		private static readonly Dictionary<CalContext, string> CalibrationMessages =
			new Dictionary<CalContext, string>();
		private static readonly Dictionary<CalContext, object> CalibrationMessagesLock =
			new Dictionary<CalContext, object>();

		#endregion
	}

    /// <summary>
    /// This runs the meter's dark calibration. The pre-action and post-action do nothing.
    /// </summary>
    public class DoDarkCalCommand : IIOHardwareAction
    {
        private MeterHardwareResponse meterResponse;
        
        public DoDarkCalCommand(MeterHardwareResponse meterResponse)
        {
            this.meterResponse = meterResponse;
        }
        protected override void PreAction()
        {
        }

        protected override bool DoExecute()
        {
            return meterResponse.Meter.DoDarkCalibration(true, true);
        }

        protected override void PostAction()
        {
        }
    }
}
