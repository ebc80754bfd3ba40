/*
 * Maps a window type to the concrete ChildWindow subclass to build, in some cases refined by a sub
 * type read from saved data. Both public entry points go through GetActualChildWindow. It first
 * creates a fresh ChildWindowBaseVM for the page, then passes that context to the new window. A
 * new window gets null saved data; a restore passes the snapshot and uses its ItemType. Types with
 * no case return null.
 */
using System.Collections.Generic;
using System.Linq;

using CalApp = CalAppPlatform;
using CalAppPlatform;

namespace CalMAN_Workflow
{
	public static class ChildWindowFactory
	{
		static List<ChartPropertiesDefinition> ChartProps;
		static List<ChartPropertiesDefinition> ToolProps;

		/// <summary>
		/// Stores both lists in static fields shared by all callers; a later call replaces them.
		/// </summary>
		public static void InitFacotry(List<ChartPropertiesDefinition> chartProps, List<ChartPropertiesDefinition> toolProps)
		{
			ChartProps = chartProps;
			ToolProps = toolProps;
		}

		public static ChildWindow ItemTypesEnumToChildWindow(ChildWindowTypes itemType, DataHistoryReportPageBase dh, CalAppContext mainAppContext)
		{
			return GetActualChildWindow(itemType, null, dh, mainAppContext);
		}

		/// <summary>
		/// saveData must be non-null because its ItemType selects the window.
		/// </summary>
		public static ChildWindow RestoreChildWindowSaved(ChildWindowSaved saveData,
            DataHistoryReportPageBase dh, CalAppContext mainAppContext)
		{
			return GetActualChildWindow(saveData.ItemType, saveData, dh, mainAppContext);
		}

		private static ChildWindow GetActualChildWindow(ChildWindowTypes windowType, ChildWindowSaved saveData, DataHistoryReportPageBase dh, CalAppContext mainAppContext)
		{
			// The context is created before the switch. Each case that builds a window passes the
			// context to it; CUSTOMERDATABASE disposes it instead and returns null.
			var childContext = new ChildWindowBaseVM(mainAppContext, dh);

			ChildWindow newW = null;
			ChartSubType selSubType;
		
			switch (windowType)
			{
				case ChildWindowTypes.BRIGHTNESS:
					newW = new BrightnessWindow(childContext, dh, saveData);
					break;

				// The JND window is chosen only when the saved sub type parses to DE_JND. A new
				// window has no saved data and becomes a DeltaEWindow.
				case ChildWindowTypes.DELTAE:
					bool isJND = false;
					if (GetWindowSubType(saveData, out selSubType))
					{
						isJND = (selSubType == ChartSubType.DE_JND);			
					}
					if (isJND)
					{
						newW = new JND_Window(childContext, dh, saveData);
					}
					else
					{
						newW = new DeltaEWindow(childContext, dh, saveData);
					}
					break;

				case ChildWindowTypes.GRAYSCALE:
					newW = new RGB_BalanceWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.GAMMA:
					// The success flag is ignored. Without saved data or a sub-type node,
					// selSubType is NOSUBTYPE and the default case builds a GammaWindow.
					GetWindowSubType(saveData, out selSubType);
					
					switch(selSubType)
					{
						case ChartSubType.LUMINANCE:
							newW = new LuminanceWindow(childContext, dh, saveData);
							break;
						case ChartSubType.JND:
							newW = new JND_Window(childContext, dh, saveData);
							break;
						default:
							newW = new GammaWindow(childContext, dh, saveData);
							break;
					}
					
					break;

				case ChildWindowTypes.LUMINANCE:
					newW = new LuminanceWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.JND:
					newW = new JND_Window(childContext, dh, saveData);
					break;

				case ChildWindowTypes.GAMUT_CIE:
					newW = new CIE_ChartWindow(childContext, dh, saveData);
					break;
				case ChildWindowTypes.GAMUT_CIE_3D:
					newW = new CIE_3D_ChartWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.GAMUT_LUMINANCE:
					newW = new GamutLuminanceWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.SPECTRUM:
					newW = new SpectrumWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.CCT:
					newW = new CCTWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.DATAGRID:
					newW = new DatagridWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.DISPLAY_DATAGRID:
					newW = new DisplayDatagridWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.PATTERN_WINDOW:
					newW = new PatternWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.DATAFIELD:
					newW = new DataFieldWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.LABEL:
					newW = new LabelWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.PASS_FAIL_LOGIC:
					newW = new PassFailWindow(childContext, dh, saveData);
					break;

                case ChildWindowTypes.ACTIONBUTTON:
                    newW = new ActionButtonWindow(childContext, dh, saveData);
					break;

                case ChildWindowTypes.SLIDER:
                    newW = new SliderWindow(childContext, dh, saveData);
                    break;

				case ChildWindowTypes.GRAPHIC:
					newW = new GraphicWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.TEXTAREA:
					newW = new TextWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.SETTINGS:
					// The four hardware sub types (dark cal, meter, source and display settings)
					// all map to one hardware window. LICENSE and LOGGING get their own windows,
					// and anything else, including a window with no saved sub-type node, becomes a
					// PreferencesWindow.
					bool MODE_Hardware = false;
					if (GetWindowSubType(saveData, out selSubType))
					{
						MODE_Hardware = (selSubType == ChartSubType.DARKCAL ||
							selSubType == ChartSubType.METERSETTINGS ||
							selSubType == ChartSubType.SOURCESETTINGS ||
							selSubType == ChartSubType.DISPLAYSETTINGS);
					}
					if (MODE_Hardware)
					{
						newW = new HardwareSettingsWindow(childContext, dh, saveData);
					}
					else
					{
						// selSubType is always assigned here because GetWindowSubType sets it as
						// an out parameter even when it returns false.
						switch (selSubType)
						{
							case ChartSubType.LICENSE:
								newW = new LicenseSettingsWindow(childContext, dh, saveData);
								break;
							
							case ChartSubType.LOGGING:
								newW = new LoggingWindow(childContext, dh, saveData);
								break;
							
							case ChartSubType.PREFERENCES:
							default:
								newW = new PreferencesWindow(childContext, dh, saveData);
								break;
						}
					}
					break;

				case ChildWindowTypes.HARDWARE_SETTINGS:
					newW = new HardwareSettingsWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.LICENSING:
					newW = new LicenseSettingsWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.LOGGING:
					newW = new LoggingWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.PREFERENCES:
					newW = new PreferencesWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.EDITOR:
					// Editor windows need a readable sub type. Without one, newW stays null and
					// null is returned.
					if (GetWindowSubType(saveData, out selSubType))
					{
						switch (selSubType)
						{
							case ChartSubType.REMOTE_EDITOR:
								newW = new Disc_IR_EditorWindow(childContext, dh, saveData);
								break;
							
							case ChartSubType.COLOR_EDITOR:
								newW = new GamutTargetEditorWindow(childContext, dh, saveData);
								break;

                            case ChartSubType.ICC_Creator:
                                newW = new ICC_CreatorWindow(childContext, dh, saveData);
                                break;

							// PROFILE_EDITOR and any unrecognized sub type both build a
							// MeterProfilerWindow.
							case ChartSubType.PROFILE_EDITOR:
							default:
								newW = new MeterProfilerWindow(childContext, dh, saveData);
								break;
						}
					}
					break;

				case ChildWindowTypes.DISC_IR_EDITOR:
					newW = new Disc_IR_EditorWindow(childContext, dh, saveData);
					break;

                case ChildWindowTypes.ICC_CREATOR:
                    newW = new ICC_CreatorWindow(childContext, dh, saveData);
                    break;

				case ChildWindowTypes.GAMUT_EDITOR:
					newW = new GamutTargetEditorWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.METER_PROFILER:
					newW = new MeterProfilerWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.DISPLAY_MATCHING_TOOL:
					newW = new DisplayMatchingWindow(childContext, dh, saveData);
					break;

				case ChildWindowTypes.CUSTOMERDATABASE:
					childContext.Dispose();
					break;

                case ChildWindowTypes.COLOR_COMPARATOR:
                    newW = new ColorComparatorWindow(childContext, dh, saveData);
                    break;

                case ChildWindowTypes.UNIFORMITY:
                    newW = new UniformityWindow(childContext, dh, saveData);
                    break;

                case ChildWindowTypes.ANSI:
                    newW = new ANSIWindow(childContext, dh, saveData);
                    break;

                case ChildWindowTypes.dE_CrossCheck:
                    newW = new DeltaE_CrossCheckWindow(childContext, dh, saveData);
                    break;

                case ChildWindowTypes.ECIDS_Check:
                    newW = new ECIDS_CheckWindow(childContext, dh, saveData);
                    break;

				// Callers receive null for any type not listed above.
				default:
					break;
			}
			return newW;

			
		}

		/// <summary>
		/// Sets NOSUBTYPE first so that the out value is assigned on every path. It searches only
		/// top-level properties for the first one named SUBTYPE_KEY. It returns false when there is
		/// no data, no list or no such node; otherwise it returns the result of parsing the node's
		/// value into the enum.
		/// </summary>
		private static bool GetWindowSubType(ChildWindowSaved saveData, out ChartSubType subType)
		{
			subType = ChartSubType.NOSUBTYPE;
			if (saveData != null && saveData.Properties != null)
			{
				var subTypeProp = saveData.Properties.FirstOrDefault((prop) => { return prop.Name == SubTypeChartProperty.SUBTYPE_KEY; });
				if (subTypeProp != null)
				{
					return CalApp.AppUtility.EnumTryParse<ChartSubType>(subTypeProp.Value, out subType);
				}
			}
			return false;
		}
	}
}
