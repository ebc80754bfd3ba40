/*
 * Carries out OPTIONS actions by changing the options of the action's IO context: black level and
 * white point choices, target sets, arbitrary option properties and the history point count.
 * Commands must match an OptionActions name exactly, with case, and unknown names do nothing.
 * Target import, export and editing run through CalUISync's synchronous send. Automatic target
 * creation blocks until all gamut data has been read.
 */
using System;
using System.Linq;
using CalAppPlatform;
using Cal.CalIO;
using System.Windows.Forms;
using System.Threading;

namespace CalMAN_Workflow
{
    public class OptionsActionAgent : ActionBase
    {
        public static void ExecuteOptionsCommand(IAppAction action)
        {
            CalAppContext appContext = action.CurrentAppContext;
            CalContext IO_Context = action.IO_Context;

            OptionActions actionID = new OptionActions();
            bool success = Enum.TryParse(action.Command, out actionID);
            if (!success)
            {
                return;
            }

            switch (actionID)
            {
                case OptionActions.SetTargetBlackToAmbientRatio:
                    {
                        double refValue = 0.0;
                        // The ratio may be a number or a data field reference. Raw parameters are
                        // used because this call does its own resolution.
                        if (action.RawParameters.Length > 0 && TryResolveToDouble(new BasicDataFieldProviderSource(appContext, IO_Context), action.RawParameters[0], out refValue))
                        {
                            // Example: an ambient offset Y of 0.4 and a ratio of 2.5 give a black
                            // target of 1.0. A negative or NaN product is clamped to 0.
                            double newBlack = IO_Context.Options.AmbientOffset_Y * refValue;
                            if (newBlack < 0.0 || Double.IsNaN(newBlack))
                            {
                                newBlack = 0.0;
                            }

                            // Measured black is switched off whenever a target is set here.
                            IO_Context.Options.UseMeasuredBlack = false;
                            IO_Context.Options.BlackLevelTarget = newBlack;
                        }
                    }
                    break;

                case OptionActions.LoadTargetsFromWorkstation:
                    {
                        IO_Context.Options.SetFromTargets(appContext.ActiveCalibrationSession.Workstation.AuxData.Targets);
                    }
                    break;

                case OptionActions.ImportTargets:
                    {
                        // DoSendSync_ waits for the delegate, so the action thread stays blocked
                        // while the import runs.
                        CalUISync.Instance.DoSendSync_((object blank) =>
                        {
                            appContext.ImportTargets();
                        });
                    }
                    break;

                case OptionActions.ExportTargets:
                    {
                        CalUISync.Instance.DoSendSync_((object blank) =>
                        {
                            appContext.ExportTargets();
                        });
                    }
                    break;

                case OptionActions.EditTargets:
                    {
                        CalUISync.Instance.DoSendSync_((object blank) => 
                        {
                            appContext.ShowGamutTargetEditor();
                        });
                    }
                    break;

                case OptionActions.AutoCreateCustomTargets:
                    {
                        // Both view models are disposed when the case ends; the gamut given to the
                        // options is read from the editor before that.
                        using (ChildWindowBaseVM targetVm = new ChildWindowBaseVM(appContext))
                        {
                            using (GamutTargetEditorVM gamutTargetEditor = new GamutTargetEditorVM(targetVm))
                            {
                                bool disable10bit = false;
                                // Parameter 0 disables 10-bit when it parses as true; a missing or
                                // unparsable value leaves it false.
                                if (action.RawParameters.Length >= 1)
                                    Boolean.TryParse(action.RawParameters[0], out disable10bit);
                                gamutTargetEditor.NewGamutIsTemp = true;
                                gamutTargetEditor.SetupQuickGamut(disable10bit);

                                CalLevels requestedLevels;
                                if (action.RawParameters.Length >= 2)
                                {
                                    // Parameter 1 picks a grayscale ramp by its level family key;
                                    // an unknown key leaves the selected levels unchanged.
                                    requestedLevels = gamutTargetEditor.BlackAndWhiteRamps.FirstOrDefault(levels => levels.LevelFamily.Key == action.RawParameters[1]);
                                    if (requestedLevels != null)
                                    {
                                        gamutTargetEditor.GamutContext.Options.SelectedGrayscaleLevels = requestedLevels;
                                    }
                                }

                                WaitHandle theWait = gamutTargetEditor.ReadAllGamutData();
                                // Blocks the action thread until ReadAllGamutData signals, so the
                                // gamut has all its data before it is copied to the options.
                                theWait.WaitOne();
                                WhitePointTargets whitepointtype;
                                // Parameter 2, if it names a WhitePointTargets value, overrides
                                // the white point type.
                                if (action.RawParameters.Length >= 3 && AppUtility.EnumTryParse(action.RawParameters[2], out whitepointtype))
                                {
                                    gamutTargetEditor.CurrentGamut.White.WhitePointType = whitepointtype;
                                }
                                IO_Context.Options.GamutCoordinates = gamutTargetEditor.CurrentGamut;
                            }
                        }
                    }
                    break;

                case OptionActions.SetUseMeasuredWhite:
                    {
                        IO_Context.Options.UseMeasuredWhite = true;
                    }
                    break;

                case OptionActions.SetUseTargetWhite:
                    {
                        IO_Context.Options.UseMeasuredWhite = false;
                    }
                    break;

                case OptionActions.SetProperty:
                    {
                        // Exactly two parameters are required: a property name and its value.
                        if (action.RawParameters.Length == 2)
                        {
                            string resultString;
                            // The return value is ignored because on failure resultString holds
                            // the literal parameter, so both "5" and a data field reference work.
                            TryGetDataFieldValueAsString(new BasicDataFieldProviderSource(appContext, IO_Context), action.RawParameters[1], out resultString);

                            IO_Context.Options.TrySetProperty(action.RawParameters[0], resultString);
                        }
                    }
                    break;

                case OptionActions.SetHistoryCount:
                    {
                        if (action.RawParameters.Length != 0)
                        {
                            int tmpInt;
                            string resultString;
                            TryGetDataFieldValueAsString(new BasicDataFieldProviderSource(appContext, IO_Context), action.RawParameters[0], out resultString);

                            // A value that is not an integer after resolution leaves
                            // HistoryPointCount unchanged.
                            if (int.TryParse(resultString, out tmpInt))
                            {
                                IO_Context.Options.HistoryPointCount = tmpInt;
                            }
                        }
                    }
                    break;
            }
        }
    }
}
