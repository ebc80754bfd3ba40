/*
 * Keeps one monitor's record in the XML calibration database, along with profile stores built from
 * that record's calibration presets. The constructor looks up the record by Name and
 * UniqueIdentifier, or builds a new one with a default preset list. It then wraps each preset in
 * an XML_MonitorProfileDBStore and picks the current profile from the record's SelectedProfileID.
 * Setting CurrentProfile writes the chosen ID back into the record and raises PropertyChanged, but
 * only the methods that call Provider.Save persist anything. The static preset builder picks each
 * preset's target luminance through lookup tables keyed on the monitor's FactTargetName and the
 * preset name.
 */
using Cal.CalIO;
using CalAppPlatform;
using ClientPlatform;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using XmlDB;

namespace XmlDB
{
    public class XML_MonitorDBStore : IMonitorDBStore, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list for Profiles. Profiles is a read-only view over this same list, so presets
        /// added later in the constructor still show through it.
        /// </summary>
        private readonly List<IMonitorProfileDBStore> profileList = new List<IMonitorProfileDBStore>();

        private XML_ClientDBProvier Provider;
        private XML_Monitor MonitorXML;


        /// <summary>
        /// monitorID receives the record's MonitorID, whether that record was found or newly
        /// created. The constructor throws if more than one stored record matches the monitor.
        /// </summary>
        public XML_MonitorDBStore(XML_ClientDBProvier provider, IMonitor monitor, out Int32 monitorID)
        {
            Boolean update = false;

            Provider = provider;
            // The view is created before the list is filled. That works because ReadOnlyCollection
            // wraps the list rather than copying it.
            Profiles = profileList.AsReadOnly();

            List<XML_Monitor> xmlMons = FindNonEDIDMonitorByAdpater(monitor, Provider);

            if (xmlMons.Count == 1)
            {
                MonitorXML = xmlMons[0];
            }
            else if (xmlMons.Count == 0)
            {
                // Marks that a new record was made, so it can be saved at the end of the
                // constructor.
                update = true;

                MonitorXML = CreateMonitor(monitor);
            }
            else
            {
                // More than one match means Name plus UniqueIdentifier did not single out a
                // record, and the constructor stops rather than choosing one.
                throw new Exception("Multiple Monitors Discovered");
            }

            monitorID = MonitorXML.MonitorID;

            // One profile store per stored preset, in stored order, so Profiles.First() below is
            // the first preset in the record.
            foreach (var profile in MonitorXML.CalibrationPresets)
            {
                profileList.Add(new XML_MonitorProfileDBStore(monitor, profile, Provider));
            }

            // If the stored SelectedProfileID matches no preset, the first profile is used
            // instead. First() throws InvalidOperationException when the record has no presets.
            // Because _CurrentProfile starts as null, this assignment always runs the setter,
            // which overwrites the stored ID with the chosen profile's ID.
            IMonitorProfileDBStore selectedProf = Profiles.FirstOrDefault(prof => prof.ProfileID == MonitorXML.SelectedProfileID);

            if (selectedProf == null)
            {
                selectedProf = Profiles.First();
            }
            CurrentProfile = selectedProf;

            // Saves only a newly created record of a persistent monitor. CreateMonitor does not
            // add non-persistent records to the database, so there would be nothing new to save
            // for them.
            if (update && monitor.IsPersistent)
            {
                Provider.Save();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        private void XML_MonitorDBStore_SaveRequest(object sender, EventArgs e)
        {
            Provider.Save();
        }

        /// <summary>
        /// Runs under Provider.SyncLock, so computing the next ID and adding the record happen as
        /// one step for any code that takes the same lock.
        /// </summary>
        private XML_Monitor CreateMonitor(IMonitor monitor)
        {
            lock (Provider.SyncLock)
            {
                Int32 nextID = 0;

                // IDs start at 0 for an empty database; otherwise they are the highest ID plus
                // one. For example, existing IDs 0, 1 and 4 give 5, and gaps are never refilled.
                if (Provider.CalibrationDB.Monitors.Count > 0)
                {
                    nextID = Provider.CalibrationDB.Monitors.Max(mon => mon.MonitorID) + 1;
                }

                XML_Monitor newMon = new XML_Monitor();

                newMon.MonitorID = nextID;
                newMon.MonitorSerial = monitor.SerailNumber;
                newMon.Name = monitor.Name;
                newMon.UniqueIdentifier = monitor.UniqueIdentifier;
                // 300 is the fallback luminance for the AdobeRGB and sRGB presets, and 100 is the
                // fallback for BT.709, used when the monitor's target name has no table.
                newMon.CalibrationPresets = CreateDefaultPresets(300, 100, monitor);
                {
                    // Default selection is preset 4 for this target name and preset 2 for all
                    // others. CreateDefaultPresets always emits both IDs, so the constructor's
                    // lookup finds them.
                    if (monitor.FactTargetName == "Venus")
                    {
                        newMon.SelectedProfileID = 4;
                    }
                    else
                    {
                        newMon.SelectedProfileID = 2;
                    }
                }
                // A non-persistent monitor gets a working record that lives only in this store and
                // is not added to the database's Monitors.
                if (monitor.IsPersistent)
                {
                    Provider.CalibrationDB.Monitors.Add(newMon);
                } 

                return newMon;
            }
        }


        public Int32 MonitorID
        {
            get
            {
                return MonitorXML.MonitorID;
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<IMonitorProfileDBStore> Profiles { get; private set; }

        private IMonitorProfileDBStore _CurrentProfile;
        /// <summary>
        /// The setter acts only when the reference changes. Assigning null still raises the
        /// notification but leaves SelectedProfileID untouched. The setter never saves; callers
        /// such as SetActiveProfile do that.
        /// </summary>
        public IMonitorProfileDBStore CurrentProfile
        {
            get
            { return _CurrentProfile; }
            protected set
            {
                if (value != _CurrentProfile)
                {
                    _CurrentProfile = value;
                    if (_CurrentProfile != null)
                    {
                        MonitorXML.SelectedProfileID = _CurrentProfile.ProfileID;
                    }

                    OnPropertyChanged("CurrentProfile");
                }
            }
        }

        /// <summary>
        /// First() throws InvalidOperationException when no profile has the given ID. If there is
        /// no current profile, the new one is set without saving. If the ID differs from the
        /// current one, it is set and saved. The same ID does nothing.
        /// </summary>
        public void SetActiveProfile(Int32 profileID)
        {
            IMonitorProfileDBStore selectedProfile = Profiles.First(prof => prof.ProfileID == profileID);
            if (CurrentProfile == null)
            {
                CurrentProfile = selectedProfile;
                return;
            }
            if (CurrentProfile.ProfileID != profileID)
            {
                CurrentProfile = selectedProfile;
                Provider.Save();
            }
        }

        public Boolean CreateProfile(String profileName, Boolean readOnly, out IMonitorProfileDBStore createdProfile)
        {
            createdProfile = null;

            lock (Provider.SyncLock)
            {
                
            }
            Provider.Save();
            return true;
        }

        public Boolean DeleteCurrentProfile()
        {
            return true;
        }

        /// <summary>
        /// Matching needs both Name and UniqueIdentifier to be equal. With no matches the result is
        /// a new empty list, which sends the constructor down its create path. The match count is
        /// logged either way.
        /// </summary>
        private static List<XML_Monitor> FindNonEDIDMonitorByAdpater(IMonitor monitor, XML_ClientDBProvier Provider)
        {
            var xmlMon = Provider.CalibrationDB.Monitors.Where(mon => (mon.Name == monitor.Name) && (mon.UniqueIdentifier == monitor.UniqueIdentifier));

            List<XML_Monitor> xmlMons = new List<XML_Monitor>();

            if (xmlMon.Count() > 0)
            {
                xmlMons = xmlMon.ToList();
            }
            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Serial_CellularModem, string.Format("Found {0} monitors", xmlMons.Count));
            return xmlMons;
        }

        /// <summary>
        /// Builds six presets in this order of ProfileID: 2, 1, 3, 4, 5, 6. AdobeRGB and sRGB fall
        /// back to maxVal, BT.709 falls back to refVal, and ID 4 has fixed fallbacks of its own.
        /// With a null monitor, every lookup returns its fallback.
        /// </summary>
        public static List<XML_CalibrationSet> CreateDefaultPresets(Double maxVal, Double refVal, IMonitor monitor = null)
        {
            List<XML_CalibrationSet> presetList = new List<XML_CalibrationSet>();

            String iccPrefix = "Studio Notebook Reference Screen_";

            // Every preset's ICC data comes from the same sRGB version 4.3 structure. Only the
            // profile name passed in, the prefix plus the preset label, differs between presets.
            ICC_Profile profile = ICC_Creator.ICC_FromICC_Data(ICC_Creator.Get_sRGB_ICC_Struct(ICC_Version.V4_3), iccPrefix + "AdobeRGB");

            XML_CalibrationSet defaultPreset = new XML_CalibrationSet()
            {
                Name = Localizer.LOC("AdobeRGB"),
                ProfileID = 2,
                BacklightCalibrationTime = 0,

                ICC_Data = profile.GetBytes(),
                White = new WhiteTarget() { WhitePoint = WhitePointTargets.D65 },
                GamutTarget = GamutPrimarySet.Adobe,
                EOTF = GammaFormulas.PowerFunction,
                Intent = ClientPlatform.CalibrationIntent.Graphics,
                Gamma = 2.19921875,
                TargetNits = GetTargetNitsBySubsystem(monitor, "AdobeRGB", maxVal),
            };

            presetList.Add(defaultPreset);

            profile = ICC_Creator.ICC_FromICC_Data(ICC_Creator.Get_sRGB_ICC_Struct(ICC_Version.V4_3), iccPrefix + "sRGB");

            XML_CalibrationSet sRGBPreset = new XML_CalibrationSet()
            {
                Name = Localizer.LOC("sRGB"),
                ProfileID = 1,
                BacklightCalibrationTime = 0,

                ICC_Data = profile.GetBytes(),
                White = new WhiteTarget() { WhitePoint = WhitePointTargets.D65 },
                GamutTarget = GamutPrimarySet.Rec709_sRGB,
                EOTF = GammaFormulas.StudioRGB,
                Intent = ClientPlatform.CalibrationIntent.Reference,
                TargetNits = GetTargetNitsBySubsystem(monitor, "sRGB", maxVal),
            };
            presetList.Add(sRGBPreset);

            profile = ICC_Creator.ICC_FromICC_Data(ICC_Creator.Get_sRGB_ICC_Struct(ICC_Version.V4_3), iccPrefix + "BT.709");

            XML_CalibrationSet rec709 = new XML_CalibrationSet()
            {
                Name = Localizer.LOC("BT.709"),
                ProfileID = 3,
                BacklightCalibrationTime = 0,

                ICC_Data = profile.GetBytes(),
                White = new WhiteTarget() { WhitePoint = WhitePointTargets.D65 },
                GamutTarget = GamutPrimarySet.Rec709_sRGB,
                EOTF = GammaFormulas.ITU_BT1886,
                Intent = ClientPlatform.CalibrationIntent.Broadcast,
                TargetNits = GetTargetNitsBySubsystem(monitor, "BT.709", refVal),
            };
            presetList.Add(rec709);

            XML_CalibrationSet rec709_Preset;
            // Both branches build ProfileID 4 with the DCI-P3 gamut, but they differ in white
            // point, gamma and fallback luminance. For a target name with no table, this branch
            // yields 500 nits, while the other branch falls back to 48. Target names that do have
            // a table take "DCI P3" from it instead, for example 100 from the first table.
            if (monitor != null && monitor.FactTargetName == "Venus")
            {
                profile = ICC_Creator.ICC_FromICC_Data(ICC_Creator.Get_sRGB_ICC_Struct(ICC_Version.V4_3), iccPrefix + "DCI-P3 Emulation");

                XML_CalibrationSet p3Preset = new XML_CalibrationSet()
                {
                    Name = Localizer.LOC("DCI P3"),
                    ProfileID = 4,
                    BacklightCalibrationTime = 0,

                    ICC_Data = profile.GetBytes(),
                    White = new WhiteTarget() { WhitePoint = WhitePointTargets.D65 },
                    GamutTarget = GamutPrimarySet.DCI_P3,
                    EOTF = GammaFormulas.PowerFunction,
                    Intent = ClientPlatform.CalibrationIntent.CinemaMaster,
                    Gamma = 2.2,
                    TargetNits = GetTargetNitsBySubsystem(monitor, "DCI P3", 500),
                };
                presetList.Add(p3Preset);
            }
            else
            {
                profile = ICC_Creator.ICC_FromICC_Data(ICC_Creator.Get_sRGB_ICC_Struct(ICC_Version.V4_3), iccPrefix + "DCI-P3 Emulation");

                rec709_Preset = new XML_CalibrationSet()
                {
                    Name = Localizer.LOC("DCI P3"),
                    ProfileID = 4,
                    BacklightCalibrationTime = 0,

                    ICC_Data = profile.GetBytes(),
                    White = new WhiteTarget() { WhitePoint = WhitePointTargets.D_Cinema },
                    GamutTarget = GamutPrimarySet.DCI_P3,
                    EOTF = GammaFormulas.PowerFunction,
                    Intent = ClientPlatform.CalibrationIntent.CinemaMaster,
                    Gamma = 2.6,
                    TargetNits = GetTargetNitsBySubsystem(monitor, "DCI P3", 48),
                };
                presetList.Add(rec709_Preset);
            }
            // The native preset sets no GamutTarget and relies on UseNativeGamut. Double.MaxValue
            // is passed straight through as TargetNits, with no lookup.
            profile = ICC_Creator.ICC_FromICC_Data(ICC_Creator.Get_sRGB_ICC_Struct(ICC_Version.V4_3), iccPrefix + "FullNative");

            XML_CalibrationSet nativePreset = new XML_CalibrationSet()
            {
                Name = Localizer.LOC("Native"),
                ProfileID = 5,
                BacklightCalibrationTime = 0,

                ICC_Data = profile.GetBytes(),
                White = new WhiteTarget() { WhitePoint = WhitePointTargets.D65 },
                EOTF = GammaFormulas.PowerFunction,
                Intent = ClientPlatform.CalibrationIntent.Reference,
                Gamma = 2.2,
                TargetNits = Double.MaxValue,
                UseNativeGamut = true,
            };
            presetList.Add(nativePreset);

            // Like the native preset, DICOM sets TargetNits to Double.MaxValue directly and skips
            // the per-target tables.
            profile = ICC_Creator.ICC_FromICC_Data(ICC_Creator.Get_sRGB_ICC_Struct(ICC_Version.V4_3), iccPrefix + "DICOM");

            XML_CalibrationSet medPreset = new XML_CalibrationSet()
            {
                Name = Localizer.LOC("DICOM"),
                ProfileID = 6,
                BacklightCalibrationTime = 0,

                ICC_Data = profile.GetBytes(),
                White = new WhiteTarget() { WhitePoint = WhitePointTargets.D65 },
                GamutTarget = GamutPrimarySet.Rec709_sRGB,
                EOTF = GammaFormulas.DICOM,
                Intent = ClientPlatform.CalibrationIntent.MedicalBasic,
                TargetNits = Double.MaxValue
            };
            presetList.Add(medPreset);


            return presetList;
        }


        /// <summary>
        /// Only the four preset names that reach it are matched here, and every other name returns
        /// the fallback. The tables differ only in their numbers: for example, this one gives 350
        /// for AdobeRGB where the next one gives 500.
        /// </summary>
        private static Double GetArmorhideTargetNitsByPreset(string presetName, double fallBackValue)
        {
            switch (presetName)
            {
                case "AdobeRGB":
                    return 350.0;

                case "sRGB":
                    return 350.0;

                case "BT.709":
                    return 160.0;

                case "DCI P3":
                    return 100.0;

                default:
                    return fallBackValue;
            }
        }

        private static Double GetVortexTargetNitsByPreset(string presetName, double fallBackValue)
        {
            switch (presetName)
            {
                case "AdobeRGB":
                    return 500.0;

                case "sRGB":
                    return 500.0;

                case "BT.709":
                    return 200.0;

                case "DCI P3":
                    return 100.0;

                default:
                    return fallBackValue;
            }
        }

        private static Double GetVenusTargetNitsByPreset(string presetName, double fallBackValue)
        {
            switch (presetName)
            {
                case "AdobeRGB":
                    return 500.0;

                case "sRGB":
                    return 500.0;

                case "BT.709":
                    return 200.0;

                case "DCI P3":
                    return 500.0;

                default:
                    return fallBackValue;
            }
        }

        private static Double GetZigZag360TargetNitsByPreset(string presetName, double fallBackValue)
        {
            switch (presetName)
            {
                case "AdobeRGB":
                    return 450.0;

                case "sRGB":
                    return 450.0;

                case "BT.709":
                    return 200.0;

                case "DCI P3":
                    return 100.0;

                default:
                    return fallBackValue;
            }
        }

        /// <summary>
        /// Routes by case-sensitive string equality on FactTargetName. Two names share the first
        /// table, two share the second, and two have tables of their own. A null monitor or an
        /// unmatched name returns the fallback. For example, AdobeRGB with maxVal 300 yields 300
        /// for an unmatched name and 350 for a name routed to the first table.
        /// </summary>
        private static Double GetTargetNitsBySubsystem(IMonitor monitor, string presetName, double fallBackValue)
        {
            if (monitor != null)
            {
                if ((monitor.FactTargetName == "ArmorHide") || (monitor.FactTargetName == "AnchorBay"))
                {
                    return GetArmorhideTargetNitsByPreset(presetName, fallBackValue);
                }
                else if ((monitor.FactTargetName == "Vortex") || (monitor.FactTargetName == "Zigzag"))
                {
                    return GetVortexTargetNitsByPreset(presetName, fallBackValue);
                }
                else if (monitor.FactTargetName == "Zigzag 360")
                {
                    return GetZigZag360TargetNitsByPreset(presetName, fallBackValue);
                }
                else if (monitor.FactTargetName == "Venus")
                {
                    return GetVenusTargetNitsByPreset(presetName, fallBackValue);
                }
            }

            return fallBackValue;
        }

        /// <summary>
        /// Read without the lock that IncrementBacklight takes on MonitorXML.
        /// </summary>
        public UInt32 BacklightMinutes
        {
            get
            { return MonitorXML.BacklightMinutes; }
        }

        /// <summary>
        /// Hands out the record's own list, so a caller's edits change the record directly and are
        /// not saved until something calls Provider.Save.
        /// </summary>
        public List<ProfileDDC_Defaults> DDC_Defaults
        {
            get
            {
                return MonitorXML.DDC_Defaults;
            }

        }

        /// <summary>
        /// Locks on the MonitorXML object, not on Provider.SyncLock, and does not save. In C#'s
        /// default unchecked context, the sum wraps around past UInt32.MaxValue.
        /// </summary>
        public void IncrementBacklight(UInt32 minutes)
        {
            lock (MonitorXML)
            {
                MonitorXML.BacklightMinutes += minutes;
            }
        }

        /// <summary>
        /// Copying the delegate to a local means that an unsubscribe between the null check and the
        /// call cannot make the call throw.
        /// </summary>
        protected void OnPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores the caller's list reference in the record and saves right away, so later changes
        /// to that list also appear in the record.
        /// </summary>
        public void SetDefaultDDC(List<ProfileDDC_Defaults> defaultVals)
        {
            MonitorXML.DDC_Defaults = defaultVals;
            Provider.Save();
        }
    }
}
