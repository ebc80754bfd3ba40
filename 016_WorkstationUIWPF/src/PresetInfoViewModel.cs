/*
 * Exposes the current monitor's color presets to WPF binding, tracks which preset matches the
 * monitor's current profile, and shows remaining backlight hours. The constructor and any
 * CurrentPresetChangedEvent raised by a TrayWindow that points to a different preset both lead
 * into InitializePresetCollection. That method refills the list from the monitor's profiles,
 * selects the preset whose Id equals the current profile ID, and appends a localized marker to its
 * name. It then recomputes BacklightInfo and applies factory native gamut vertices from the OEM
 * table to every preset. The list is rebuilt in place, so views bound to Presets keep the same
 * collection instance.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using CalAppPlatform;

using ClientPlatform;

using LansaVex;

using XmlDB;


using WorkstationUI_Model;

using hpdca.ux.Common;
using WorkstationUI_WPF.peltavan.Events;
using WorkstationUI_WPF.peltavan.Models;


// Please avoid aliases where possible! It increases confusion and prevents easy cut + paste!
// Here, AbstractUIType (from CAL) is brought into scope as simply UIType, which could easily be confused
// with a different UIType, such as the Model and Architectural objects. Probably not even a good IDE can distinguish the two.

#endregion

namespace WorkstationUI_WPF
{
  public class PresetInfoViewModel : NotifyPropertyChangedBase, IHandleEvent<CurrentPresetChangedEvent>
  {
    private readonly WorkstationMainContext platform;
    private readonly ObservableCollection<IColorSpacePreset> presetCollection;
    private IColorSpacePreset currentPreset;
    private string backlightInfo;

    public PresetInfoViewModel(WorkstationMainContext platform)
    {
      this.platform = platform;
      // Subscribes before the collection exists, so the handler must not run until construction
      // finishes.
      EventAggregator.Instance.Subscribe(this);

      // Created once; every later rebuild clears and refills this same instance, so bindings to
      // Presets keep getting change notifications.
      presetCollection = new ObservableCollection<IColorSpacePreset>(CalibrateWizardWindowAdapter.ToColorPresets(platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.Profiles));

      InitializePresetCollection();
    }

    public ObservableCollection<IColorSpacePreset> Presets
    {
      get
      {
        return presetCollection;
      }
    }

    public IColorSpacePreset CurrentPreset
    {
      get
      {
        return currentPreset;
      }
      set
      {
        UpdateProperty(ref currentPreset, value);
      }
    }

    public string BacklightInfo
    {
      get
      {
        return backlightInfo;
      }
      set
      {
        UpdateProperty(ref backlightInfo, value);
      }
    }

    public void Handle(CurrentPresetChangedEvent message)
    {
      // Events from any other source are ignored.
      if (!(message.Source is TrayWindow))
        return;

      var selectedPreset = FindPreset(platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile.ProfileID);

      // If both are null, or the lookup returns the instance already selected, no rebuild happens.
      if (!object.Equals(selectedPreset, currentPreset))
      {
        InitializePresetCollection();
      }
    }

    private IColorSpacePreset FindPreset(int presetId)
    {
      // Returns null when the list is empty or no preset has this Id.
      return presetCollection.FirstOrDefault(i => i.Id == presetId);
    }

    private void UpdateSelectedPresetName()
    {
      if (CurrentPreset == null)
        return;

      // Built from Name each time, so repeated calls do not stack suffixes: Name "sRGB" becomes
      // "sRGB " plus the localized SelectedDD text.
      CurrentPreset.GivenName = string.Format("{0} {1}", CurrentPreset.Name, Localizer.LOC("SelectedDD"));
    }

    private void InitializePresetCollection()
    {
      presetCollection.Clear();

      CalibrateWizardWindowAdapter.ToColorPresets(platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.Profiles).ToList().ForEach(
        i =>
        {
          presetCollection.Add(i);
        });

      // An unknown profile ID leaves CurrentPreset null, and UpdateSelectedPresetName then does
      // nothing.
      CurrentPreset = FindPreset(platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile.ProfileID);
      UpdateSelectedPresetName();

      UpdateBacklightInfo();

      // A missing OEM table or missing DCD data skips the gamut update, and presets keep their
      // gamuts.
      var dcddata = DCD_BIOS_IO.GetOEM_Table()?.DCD_Data;

      if (dcddata != null)
      {
        // All presets get the same three vertices; the measurements are read again for each
        // preset.
        presetCollection
          .ToList().ForEach(p => {
            UpdateNativeGamutVertices(p.Gamut,
                                       ReadNativeGamutR(dcddata),
                                       ReadNativeGamutG(dcddata),
                                       ReadNativeGamutB(dcddata));
                                     });

      }
    }

    private void UpdateBacklightInfo()
    {
      // NOTE: Backlight reading is not asynchronous; it should be.
      if (IsBacklightCurrent(platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor))
      {
        BacklightInfo = GetBacklightHours(platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor);
      }
      else
      {
        BacklightInfo = "Not calibrated";
      }
    }

    /// <summary>
    /// True only when the monitor has a current profile, that profile holds a saved value under the
    /// backlight key, and the live back_up value is within 4 of it.
    /// </summary>
    private static bool IsBacklightCurrent(IMonitor monitor)
    {
      var currentProfile = monitor.CurrentProfile;

      if (currentProfile != null)
      {
        var backlightKey = monitor.MonitorDDC.BacklightKey;
        var savedBacklightControl = 0;

        if (currentProfile.GetSavedDDC(backlightKey, out savedBacklightControl))
        {
          ushort ll_ratio = 0;
          ushort back_up = 0;
          ushort backlight_ctrl = 0;
          ushort back_low = 0;
          ushort back_high = 0;

          /// NOTE: Another subject-to-restructure command call of MonitorDDC.
          monitor.MonitorDDC.GetLLCapVals((byte)backlightKey, ref ll_ratio, ref back_up, ref backlight_ctrl, ref back_low, ref back_high);

          /// NOTE: Overly fine-grained test of less-than-five between backlight control settings!!
          return (Math.Abs(back_up - savedBacklightControl) < 5);
        }
      }

      return false;
    }

    private static string GetBacklightHours(IMonitor monitor)
    {
      // No current profile or no targets gives an empty string.
      var currentCalibration = monitor.CurrentProfile?.CurrentProfileTargets;

      if (currentCalibration != null)
      {
        // Minutes of backlight use since calibration, from the difference of the two counters.
        var calibratedMinutes = TimeSpan.FromMinutes(monitor.BacklightMinutes - currentCalibration.BacklightCalibrationTime);

        // Hours left out of 500, floored at 0 and with partial hours truncated: 12000 minutes
        // total minus 3000 at calibration is 9000 minutes, or 150 h, so "350"; past 500 h the
        // result is "0".
        return (Math.Max(500 - (int)calibratedMinutes.TotalHours, 0).ToString());
      }

      return string.Empty;
    }

    /// <summary>
    /// A null point becomes (0,0), which IsValidVector later rejects.
    /// </summary>
    private static Vector ConvertXY(Facotry_xyY_Measurement dataPoint)
    {
      return new Vector(dataPoint?.x ?? 0, dataPoint?.y ?? 0);
    }

    /// <summary>
    /// R, G and B are the last three measurements, in that order, at count-3, count-2 and count-1;
    /// with three or fewer, (0,0) is returned.
    /// </summary>
    private static Vector ReadNativeGamutR(FactoryCalData dcddata)
    {
      if (dcddata != null && dcddata.Measurements != null)
      {
        var count = dcddata.Measurements.Count;

        if (count > 3)
        {
          /// NOTE: Ain't it fine how ReadNativeGamutG,B,R look so much like one another, yet differ in the 
          /// aspect that is distinct between them? Nope, methinks this is GOOD. Not BAD. Anyway.

          return ConvertXY(dcddata.Measurements[count - 3]);
        }
      }

      return default(Vector);
    }

    private static Vector ReadNativeGamutG(FactoryCalData dcddata)
    {
      if (dcddata != null && dcddata.Measurements != null)
      {
        var count = dcddata.Measurements.Count;

        if (count > 3)
        {
          return ConvertXY(dcddata.Measurements[count - 2]);
        }
      }

      return default(Vector);
    }

    private static Vector ReadNativeGamutB(FactoryCalData dcddata)
    {
      if (dcddata != null && dcddata.Measurements != null)
      {
        var count = dcddata.Measurements.Count;

        if (count > 3)
        {
          return ConvertXY(dcddata.Measurements[count - 1]);
        }
      }

      return default(Vector);
    }

    /// <summary>
    /// Both coordinates must be nonzero, so (0.3, 0) is rejected as well as (0,0).
    /// </summary>
    private static bool IsValidVector(object value)
    {
      return (value is Vector)
        ? ((((Vector)value).X != 0) && (((Vector)value).Y != 0))
        : false;
    }

    private static void UpdateNativeGamutVertices(IGamut gamut, Vector r, Vector g, Vector b)
    {
      if (gamut != null)
      {
        // If any vertex is invalid, none is applied and the native gamut stays unchanged.
        if (IsValidVector(r) && IsValidVector(g) && IsValidVector(b))
        {
          gamut.SetNative(r, g, b);
        }
      }
    }

  } // class
} // namespace
