/*
 * Runs one unattended command-line session. It parses the options, starts the platform with a
 * console prompt that answers every question OK, loads the settings, and connects a meter, a
 * pattern source and a display. It then reads the input file line by line. Each line is split on
 * semicolons into actions that go on the shared action queue. When a line ends in an output
 * command, the code waits for the queue and then runs that command on this thread, writing CSV
 * rows to the output file. Hardware must be connected before the file is processed, because the
 * output commands use the context's meter and source.
 */
using Cal.CalIO;
using CalAppPlatform;
using CalMAN_Workflow;
using CalWinCOM;
using Mono.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Valmenex.LorneBex;

namespace CalMAN_Console
{
   /// <summary>
   /// The console's prompt: messages are printed; a question is printed and answered OK, so a
   /// script runs unattended.
   /// </summary>
   class ConsolePrompt : IUserInteraction
   {
      /// <summary>
      /// Only the message text reaches standard output; the caption and icon are ignored.
      /// </summary>
      public void ShowUserMessage(string message, string caption = "", System.Windows.Forms.MessageBoxIcon boxIcon = System.Windows.Forms.MessageBoxIcon.Information)
      {
         Console.WriteLine(message);
      }

      /// <summary>
      /// Returns OK whatever buttons are offered, so a confirmation that would block a window is
      /// accepted and the script carries on.
      /// </summary>
      public System.Windows.Forms.DialogResult GetUserResponse(string message, string caption = "", System.Windows.Forms.MessageBoxButtons buttonOptions = System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon boxIcon = System.Windows.Forms.MessageBoxIcon.Information)
      {
         Console.WriteLine(message);
         return System.Windows.Forms.DialogResult.OK;
      }
   }

   class Program
   {
      /// <summary>
      /// 24-hour time with two fractional-second digits, used as the first CSV column of each read
      /// row.
      /// </summary>
      private static readonly string timeFormat = "HH:mm:ss.ff";
      /// <summary>
      /// Static, so the wavelength header row is written once per process; later READSPECTRUM rows,
      /// on this or any later input line, get no header of their own.
      /// </summary>
      private static bool HasWrittenNM = false;

      static void Main(string[] args)
      {
         // Points the working directory at the executable's folder, so relative paths such as
         // "Loader.ccfx" and a relative input or settings path resolve there rather than in the
         // shell's directory.
         Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
         try
         {
            bool show_help = false;
            List<string> inputFiles = new List<string>();
            List<string> outputFiles = new List<string>();
            List<string> settingsFiles = new List<string>();
            // Each option may repeat and appends to its list; the input and output lists must end
            // with exactly one entry, and only the first settings entry is used.
            var optionSet = new OptionSet()
            {
               { "i|inputFile=", "{PATH} for read sequence input file.",
                  (v) => inputFiles.Add(v)},
               { "o|outputFile=", "{PATH} for the output csv file.",
                  (v) => outputFiles.Add(v) },
               { "s|settings=", "{PATH} for the settings config file.",
                  (v) => settingsFiles.Add(v) },
               { "?|h|help",  "show this message and exit",
                  v => show_help = v != null },
            };
            try
            {
               // Parse returns any arguments it did not match as options; they are discarded here
               // rather than rejected.
               optionSet.Parse(args);
            }
            catch (OptionException e)
            {
               Console.Write("CalCommand: ");
               Console.WriteLine(e.Message);
               Console.WriteLine("Try '--help' for more information.");
               return;
            }
            // Two -i options, or none, count as a usage error: help is printed and nothing is
            // connected.
            if (show_help || inputFiles.Count != 1 || outputFiles.Count != 1)
            {
               ShowHelp(optionSet);
               return;
            }
            // Passed to the platform as is; nothing here installs a synchronization context first.
            SynchronizationContext uiContext = SynchronizationContext.Current;
            Bootstrapper platform = new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"),
               Environment.UserName, DateTime.Now), uiContext);

            Console.WriteLine("Initializing CalMAN");
            // The prompt is set before the context manager is created, because that manager is
            // built around it.
            UI_IUserInteraction.Prompt = new ConsolePrompt();
            ContextManager IO_ContextManager = platform.GetNewContextManager(UI_IUserInteraction.Prompt);
            ConfigurationManager configManager = platform.ConfigManager;
            string settingsFilePath = platform.ConfigManager.UsersFileInfo.SettingsFilePath;
            // Surrounding quotes are stripped so a quoted path from a script still matches a file
            // name.
            if (settingsFiles.Count > 0)
            {
               settingsFilePath = settingsFiles[0].Replace("\"", "");
            }
            // A missing settings file is only reported; startup continues and GetSettings is still
            // called with that path.
            if (!System.IO.File.Exists(settingsFilePath))
            {
               Console.WriteLine("The settings file specified is missing.");
            }
            try
            {
               // A trial deserialisation that checks whether the file is readable; the result is
               // discarded and a failure is reported but is not fatal.
               Object o = (AppSettings)CalXML_Writer.GetSerializedData(typeof(AppSettings), settingsFilePath);
            }
            catch
            {
               Console.WriteLine("The settings file specified is corrupt or invalid.");
            }

            AppSettings settings = AppSettings.GetSettings(settingsFilePath, platform.ConfigManager, IO_ContextManager);
            ConnectLastHardware(configManager, IO_ContextManager, settings);
            // A relative output path is resolved against the reports directory, whereas the input
            // path is resolved against the executable's folder set at startup.
            string outputFile = outputFiles[0].Replace("\"", "");
            if (!System.IO.Path.IsPathRooted(outputFile))
            {
               outputFile = System.IO.Path.Combine(configManager.UsersFileInfo.ReportsDirPath, outputFile);
            }
            DoFileIO(inputFiles[0].Replace("\"", ""), outputFile, IO_ContextManager);
         }
         catch (Exception ex)
         {
            // Any startup or processing failure ends up here; the key wait keeps the console
            // window open so the message can be read.
            Console.WriteLine(ex.Message);
            Console.ReadKey();
         }
      }


      static void ShowHelp(OptionSet optionSet)
      {
         Console.WriteLine("Usage: CalCommand [Options] ");
         Console.WriteLine();
         Console.WriteLine("Options:");
         optionSet.WriteOptionDescriptions(Console.Out);
      }

      /// <summary>
      /// One context is shared by every line of the file. The output file is created or truncated
      /// only when the input exists, even if the input is empty, and blank lines produce nothing.
      /// </summary>
      private static void DoFileIO(string inputPath, string outputFile, ContextManager contextManager)
      {
         OptionsMaster options = new OptionsMaster("Command line options");
         CalContext IO_Context = contextManager.GetNewContext(options);
         if (System.IO.File.Exists(inputPath))
         {
            using (var reader = new System.IO.StreamReader(inputPath))
            {
               using (var writer = new System.IO.StreamWriter(outputFile, false))
               {
                  while (!reader.EndOfStream)
                  {
                     DoAction(reader.ReadLine(), IO_Context, writer);
                  }
               }
            }
         }
         else
         {
            Console.WriteLine("Could not find input file at \"" + inputPath + "\"");
         }
      }

      /// <summary>
      /// Builds the actions of one input line and queues them in order. Only the line's last action
      /// can be treated as an output command; any earlier one is queued like any other action.
      /// </summary>
      private static void DoAction(string actionString, CalContext IO_Context, System.IO.StreamWriter outputFile)
      {
         string[] actionStringSeperator = new string[] { ";" };
         AppActionContainer appContainer = new AppActionContainer();
         // Stays null: every action on every line is built with no app context.
         CalAppContext calAppContext = null;
         if (!String.IsNullOrEmpty(actionString))
         {
            // Empty entries are dropped, so "A;;B;" gives two actions, A and B.
            string[] actionStrings = actionString.Split(actionStringSeperator, StringSplitOptions.RemoveEmptyEntries);
            // Index of the last action; with a single action the loop below runs zero times.
            int buildActionsTill = actionStrings.Length - 1;
            DecodedAppAction laststAction = null;
            if (actionStrings.Length > 0)
            {
               // A METER.NOACTION action is queued ahead of each line's own actions.
               laststAction = new DecodedAppAction("METER.NOACTION", appContainer, calAppContext, IO_Context, null);
               AppActionQueue.Instance.EnqueueSyncCommand(laststAction);
               for (int i = 0; i < buildActionsTill; i++)
               {
                  laststAction = new DecodedAppAction(actionStrings[i], appContainer, calAppContext, IO_Context, null);
                  AppActionQueue.Instance.EnqueueSyncCommand(laststAction);
               }
               laststAction = new DecodedAppAction(actionStrings[buildActionsTill], appContainer, calAppContext, IO_Context, null);
               // Example "A;B;C": NOACTION, A and B are already queued; C is queued too unless its
               // agent is Misc, in which case it never enters the queue.
               if (laststAction.Agent == ActionAgents.Misc)
               {
                  // The output command reads what the queued actions did, so it waits for them.
                  using (ManualResetEvent queueDone = new ManualResetEvent(false))
                  {
                     // The marker's callback sets the event, and this thread blocks on it with no
                     // timeout until the marker action has run.
                     AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("METER.NOACTION", appContainer, calAppContext, IO_Context, x => queueDone.Set()));
                     queueDone.WaitOne();
                  }
                  HandleOutputCommand(laststAction, outputFile, IO_Context);
               }
               else
               {
                  AppActionQueue.Instance.EnqueueSyncCommand(laststAction);
               }
            }
         }

      }


      /// <summary>
      /// The command is upper-cased, so matching is case-insensitive. Commands other than the three
      /// below return without writing anything.
      /// </summary>
      private static void HandleOutputCommand(DecodedAppAction action, System.IO.StreamWriter writer, CalContext ioContext)
      {
         int redIndex = 0;
         int greenIndex = 0;
         int blueIndex = 0;
         switch (action.Command.ToUpper())
         {
            case "READXYZ":
               {
                  // If DoPattern fails because of bad parameters or a source error, no read is
                  // taken and no row is written.
                  if (DoPattern(action.Parameters, ioContext, out redIndex, out greenIndex, out blueIndex))
                  {
                     // DoRead signals the event when the read finishes; the wait has no timeout.
                     using (AutoResetEvent autoReset = new AutoResetEvent(false))
                     {
                        bool useCmf = ioContext.Options.UI_Options.UseSoftwareCMF;
                        ioContext.Meter.DoRead(autoReset, new ReadTypeInfo(ReadTypes.XYZ, useCmf));
                        autoReset.WaitOne();
                     }
                     var IO_ReadResult = ioContext.Meter.LastRead;
                     double X = 0;
                     double Y = 0;
                     double Z = 0;
                     // If the result is neither kind, X, Y and Z stay 0 and a row is still
                     // written.
                     if (IO_ReadResult is SpectrumReadResult)
                     {
                        var IO_SpectrumData = new SpectrumReadData((SpectrumReadResult)IO_ReadResult);
                        Formulas.ConvertSpectrumToXYZ(ioContext.Options.UI_Options.SPD_ConversionMode, IO_SpectrumData, ref X, ref Y, ref Z);
                     }
                     else if (IO_ReadResult is XYZReadResult)
                     {
                        XYZReadResult reading = (XYZReadResult)IO_ReadResult;
                        X = reading.X;
                        Y = reading.Y;
                        Z = reading.Z;
                     }
                     // The row holds the quoted time, the three levels as written in the command
                     // (before any bit-depth shift), and then X, Y and Z. Invariant culture keeps
                     // the decimal point from turning into a comma that would split a column.
                     writer.WriteLine("\"{0}\",{1},{2},{3},{4},{5},{6}", DateTime.Now.ToString(timeFormat), redIndex, greenIndex, blueIndex, X.ToString(System.Globalization.CultureInfo.InvariantCulture), Y.ToString(System.Globalization.CultureInfo.InvariantCulture), Z.ToString(System.Globalization.CultureInfo.InvariantCulture));
                  }
               }
               return;
            case "READSPECTRUM":
               {
                  // A meter that is not a spectrometer skips this entirely; because of
                  // short-circuiting, DoPattern is not called and no pattern is shown.
                  if (ioContext.Meter.IsSpectrometer && DoPattern(action.Parameters, ioContext, out redIndex, out greenIndex, out blueIndex))
                  {
                     using (AutoResetEvent autoReset = new AutoResetEvent(false))
                     {
                        ioContext.Meter.DoRead(autoReset, new ReadTypeInfo(ReadTypes.Spectrum, true));
                        autoReset.WaitOne();
                     }
                     // The cast assumes a spectrum read returns a spectrum result.
                     var IO_ReadResult = (SpectrumReadResult)ioContext.Meter.LastRead;
                     var wavelengths = string.Join(",", IO_ReadResult.SpectrumData.Select(data => data.NM.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                     var intensities = string.Join(",", IO_ReadResult.SpectrumData.Select(data => data.Intensity.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                     if (!HasWrittenNM)
                     {
                        // Four empty cells line the wavelengths up under the intensities, which
                        // follow the time and three level columns.
                        writer.WriteLine(",,,,{0}", wavelengths);
                        HasWrittenNM = true;
                     }
                     writer.WriteLine("\"{0}\",{1},{2},{3},{4}", DateTime.Now.ToString(timeFormat), redIndex, greenIndex, blueIndex, intensities);
                  }
               }
               return;
            case "WRITELINE":
               {
                  // Only the first parameter is written; with no parameters a blank line is
                  // written.
                  if (action.Parameters.Length != 0)
                  {
                     string output = action.Parameters[0];
                     // Remove the first quote if available
                     if (output.Length > 0 && output[0] == '"')
                     {
                        output = output.Substring(1);
                     }
                     // Remove the last quote if available
                     if (output.Length > 0 && output[output.Length - 1] == '"')
                     {
                        output = output.Substring(0, output.Length - 1);
                     }
                     // Escape every quote by doubling it
                     output = output.Replace("\"", "\"\"");
                     // Trace: the parameter "a"b" loses its outer quotes to a"b, the inner quote
                     // doubles to a""b, and the line written is "a""b" in CSV quoting.
                     writer.WriteLine("\"" + output + "\"");
                  }
                  else
                  {
                     writer.WriteLine();
                  }
               }
               return;
            default:
               return;
         }

      }

      /// <summary>
      /// Expects exactly four parameters: red, green and blue levels, then the bit depth they are
      /// expressed in. It rescales the levels to the source's bit depth by shifting and shows the
      /// pattern at once. Any parse or source failure returns false; levels parsed before the
      /// failure stay in the out values.
      /// </summary>
      private static bool DoPattern(string[] param, CalContext currentContext, out int redIndex, out int greenIndex, out int blueIndex)
      {
         redIndex = 0;
         greenIndex = 0;
         blueIndex = 0;
         try
         {
            if (param.Length != 4)
            {
               return false;
            }
            redIndex = int.Parse(param[0]);
            greenIndex = int.Parse(param[1]);
            blueIndex = int.Parse(param[2]);
            int sourceRed = redIndex;
            int sourceGreen = greenIndex;
            int sourceBlue = blueIndex;

            int patternBitdepth = int.Parse(param[3]);
            int sourceBitdepth = currentContext.Source.BitDepth;
            // The 8-bit flag follows the source's depth, not the pattern's.
            bool is8Bit = sourceBitdepth == 8;
            // Example: level 255 at 8 bits on a 10-bit source shifts left by 2 to 1020; level 1020
            // at 10 bits on an 8-bit source shifts right by 2 to 255. Equal depths leave shiftLeft
            // null and the levels unchanged.
            int bitShiftValue = Math.Abs(sourceBitdepth - patternBitdepth);
            bool? shiftLeft = null;
            if (bitShiftValue != 0)
            {
               shiftLeft = patternBitdepth < sourceBitdepth;
            }
            if (shiftLeft == true)
            {
               sourceRed <<= bitShiftValue;
               sourceGreen <<= bitShiftValue;
               sourceBlue <<= bitShiftValue;
            }
            else if (shiftLeft == false)
            {
               sourceRed >>= bitShiftValue;
               sourceGreen >>= bitShiftValue;
               sourceBlue >>= bitShiftValue;
            }

            RGB_SourcePattern pattern = new RGB_SourcePattern()
            {
               RedLevel = sourceRed,
               GreenLevel = sourceGreen,
               BlueLevel = sourceBlue,
               Is8Bit = is8Bit,
            };
            PatternSourceSpecialtyRGBCommand patternCMD = new PatternSourceSpecialtyRGBCommand(pattern, PatternShowTypes.DisplayNow);
            // The pattern is shown only on the current context's source.
            Source_IO_Agent.DoSourceIO(patternCMD, new CalContext[] { currentContext });
         }
         catch
         {
            return false;
         }

         return true;

      }

      /// <summary>
      /// Always adds the virtual meter first as a fallback. Then, if the preference allows, it
      /// tries the saved meters and scans USB when needed, restores the meter profile, and connects
      /// the saved pattern source and display.
      /// </summary>
      private static void ConnectLastHardware(ConfigurationManager configManager, ContextManager contextManager, AppSettings settings)
      {
         Console.WriteLine("Connecting Meters");
         const int virtualMeterSerial = 11;
         MeterInitObject virtualMeterInit = new MeterInitObject(virtualMeterSerial, "12345678", configManager.SupportedMeters[virtualMeterSerial]);
         var meterResponse = contextManager.AddMeter(virtualMeterInit);
         // The virtual meter's response becomes current first, so a later success has to replace
         // it explicitly.
         contextManager.MeterResponse = meterResponse;
         bool foundPreviousHardware = false;
         bool connectedToPrevious = false;
         // Saved meters are tried only when the reconnect-on-startup preference is set.
         if (settings.RestoredMeters != null && settings.UI_Preferences.ReconnectHardwareOnStartup)
         {
            foreach (var restoredMeter in settings.RestoredMeters)
            {
               var meterInitObj = restoredMeter.GetMeterInitObj();
               meterResponse = contextManager.AddMeter(meterInitObj);
               if (meterResponse != null)
               {
                  // A simulated response does not count as found hardware, even when it connects.
                  if (!meterResponse.IsSimulated)
                  {
                     foundPreviousHardware = true;
                  }
                  // A later success replaces an earlier one. A failure is removed, and any other
                  // status stays added but is not selected.
                  if (meterResponse.Status == HardwareConnectionStatus.Success)
                  {
                     connectedToPrevious = true;
                     contextManager.MeterResponse = meterResponse;
                  }
                  else if (meterResponse.Status == HardwareConnectionStatus.Failure)
                  {
                     contextManager.RemoveMeter(meterResponse);
                  }
               }
            }
         }
         // The USB scan is skipped only when a non-simulated saved meter was found and some saved
         // meter connected successfully.
         if (!foundPreviousHardware || !connectedToPrevious)
         {
            if (settings.UI_Preferences.ReconnectHardwareOnStartup)
            {
               var usbResponses = contextManager.GetMetersUSB();
               if (usbResponses.Length != 0)
               {

                  // USB meters are scanned from the end of the list, so the last successful entry
                  // wins. If none succeeds, the earlier choice is kept. An empty list aborts
                  // startup only when no meter, not even the virtual one, is connected.
                  for (int i = usbResponses.Length - 1; i >= 0; i--)
                  {
                     if (usbResponses[i].Status == HardwareConnectionStatus.Success)
                     {
                        contextManager.MeterResponse = usbResponses[i];
                        break;
                     }
                  }
               }
               else if (contextManager.MeterResponse == null)
               {
                  Console.WriteLine("Could not connect to simulated meter");
                  throw new Exception("Could not connect to simulated meter");
               }
            }
         }

         // The meter's previous profile is made current before its details are printed.
         contextManager.MeterResponse.Meter.CurrentProfile = contextManager.MeterResponse.Meter.SettingsAndProfiles.PreviousProfile;
         Console.WriteLine(String.Format("Meter: {0},  Cal Table: {1}, Profile: {2}", contextManager.MeterResponse.DisplayName, contextManager.MeterResponse.Meter.MeterMode.Name, contextManager.MeterResponse.Meter.CurrentProfile.Name));
         PerformanceCounters.MeterConnect.Stop();

         Console.WriteLine("Connecting Pattern Source");
         PerformanceCounters.SourceConnect.Start();
         // The saved source is connected only with the reconnect preference set, and a source
         // whose setup has WaitConnect set is not added here.
         if (settings.RestoredSource != null && settings.UI_Preferences.ReconnectHardwareOnStartup)
         {
            var sourceInit = settings.RestoredSource.GetSourceInitObject();
            if (!settings.RestoredSource.SourceInfo.Setup.WaitConnect)
            {
               var sourceRepsonse = contextManager.AddSource(sourceInit);
               contextManager.SourceResponse = sourceRepsonse;
               // A failed source is removed from the context manager.
               if (sourceRepsonse.Status == HardwareConnectionStatus.Failure)
               {
                  contextManager.RemoveSource(sourceRepsonse);
               }
            }
         }
         PerformanceCounters.SourceConnect.Stop();
         // The source is read back from the context manager whether or not one was added above.
         var source = contextManager.SourceResponse;
         string windowSize;
         const int customWindowValue = 999;
         // A window-size value of 999 selects a custom label. Without the custom controls the
         // label falls back to "Window 10%, APL 18%".
         if (source.CurrentWindowSize.Value == customWindowValue)
         {
            double windowValue = 10;
            if (source.Source.AvailableControls.ContainsKey(CalPatternSource.CustomSizeKey))
            {
               windowValue = source.Source.AvailableControls[CalPatternSource.CustomSizeKey].Value;
            }
            double aplValue = 18;
            if (source.Source.AvailableControls.ContainsKey(CalPatternSource.CustomAplKey))
            {
               aplValue = source.Source.AvailableControls[CalPatternSource.CustomAplKey].Value;
            }
            windowSize = $"Window {windowValue}%, APL {aplValue}%";
         }
         else
         {
            // For other window sizes, the entry's key is used as the label.
            windowSize = source.CurrentWindowSize.Key;
         }
         Console.WriteLine(String.Format("Source: {0}, Delay {1}, Window Size: {2}", source.DisplayName, source.Delay.ToString("0.00"), windowSize));
         Console.WriteLine("Connecting Display Source");
         PerformanceCounters.DisplayConnect.Start();
         // The display is handled like the meters: a success becomes current, a failure is
         // removed, and any other status is neither.
         if (settings.RestoredDisplay != null && settings.UI_Preferences.ReconnectHardwareOnStartup)
         {
            DisplayInitObject displayInit = settings.RestoredDisplay.GetDisplayInitObject();
            var displayResponse = contextManager.AddDisplay(displayInit);
            if (displayResponse != null)
            {
               if (displayResponse.Status == HardwareConnectionStatus.Success)
               {
                  contextManager.DisplayResponse = displayResponse;
               }
               if (displayResponse.Status == HardwareConnectionStatus.Failure)
               {
                  contextManager.RemoveDisplay(displayResponse);
               }

            }
         }
         // Called after the meter, source and display stages have all been attempted.
         DllErrorHandler.EndStartUp();
         PerformanceCounters.DisplayConnect.Stop();
      }
   }
}
