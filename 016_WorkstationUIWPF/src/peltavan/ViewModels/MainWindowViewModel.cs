/*
 * Holds the main window's list of color-space presets and tracks two of them: the current preset
 * and the selected preset, which drives the gamut, white point and gamma selections. It also
 * offers fixed option lists for intentions, room lighting, gamuts, gammas, white points and
 * recommendations, and those lists' items are shared by every instance. It talks to the rest of
 * the program through EventAggregator.Instance, publishing preset-change, rename, calibrate and
 * close-app events and handling incoming preset, preset-list and brightness events. Each incoming
 * update replaces list items and then reassigns CurrentPreset with
 * disableBroadcastPresetChangeEvent set, so a change received from outside is not published again.
 */
using hpdca.ux.Common;
using hpdca.ux.Events;
using hpdca.ux.UI.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkstationUI_WPF.peltavan.Controls;
using WorkstationUI_WPF.peltavan.Events;
using WorkstationUI_WPF.peltavan.Models;

namespace WorkstationUI_WPF.peltavan.ViewModels
{
    /// <summary>
    /// Only the constructor that takes profiles calls EventAggregator.Instance.Subscribe, so the
    /// three Handle methods are reached only through instances built that way.
    /// </summary>
    public class MainWindowViewModel : NotifyPropertyChangedBase,
        IHandleEvent<CurrentPresetChangedEvent>,
        IHandleEvent<PresetsChangedEvent>,
        IHandleEvent<BrightnessChangedEvent>
    {
        /// <summary>
        /// Returns the static list itself, so every view model sees the same intention objects.
        /// </summary>
        public IEnumerable<IIntention> Intentions => IntentionCollection.Items;

        /// <summary>
        /// Like Intentions, this is the one static room-lighting list shared across instances.
        /// </summary>
        public IEnumerable<IRoomLighting> RoomLightings => RoomLightingCollection.Items;

        /// <summary>
        /// The private constructor plus the static Items field give exactly one list of seven
        /// intentions; ReadOnlyCollection stops adding or removing entries, but the entries
        /// themselves stay mutable.
        /// </summary>
        internal class IntentionCollection : ReadOnlyCollection<IIntention>
        {
            public static IntentionCollection Items = new IntentionCollection();

            private IntentionCollection() : base(
                new[]
                 {
                  new UseIntention { Kind = IntentionType.GeneralOfficeUse },
                  new UseIntention { Kind = IntentionType.PhotoEditing },
                  new UseIntention { Kind = IntentionType.VideoEditing },
                  new UseIntention { Kind = IntentionType.DciPostProduction },
                  new UseIntention { Kind = IntentionType.WatchingMovies },
                  new UseIntention { Kind = IntentionType.PrePressProduction },
                  new UseIntention { Kind = IntentionType.PlayingGames }
                 })
            { }
        }

        /// <summary>
        /// Single shared list of the four room-lighting kinds, built the same way as
        /// IntentionCollection.
        /// </summary>
        internal class RoomLightingCollection : ReadOnlyCollection<IRoomLighting>
        {
            public static RoomLightingCollection Items = new RoomLightingCollection();

            private RoomLightingCollection() : base(
              new[]
               {
                  new RoomLighting { Kind = RoomLightingType.VeryBright },
                  new RoomLighting { Kind = RoomLightingType.ModeratelyBright },
                  new RoomLighting { Kind = RoomLightingType.Dim },
                  new RoomLighting { Kind = RoomLightingType.Dark }
               })
            { }
        }

        /// <summary>
        /// Shared gamut instances. FindGamutInstance matches them by GamutType and NativeGamut
        /// matches them by Name; SetCustomPos and SetNative write into these objects, so custom
        /// vertices persist in the static list.
        /// </summary>
        internal class GamutCollection : ReadOnlyCollection<IGamut>
        {
            public static GamutCollection Items = new GamutCollection();

            private GamutCollection() : base(
              new[]
               {
                  new Gamut { GamutType = GamutType.Adobe },
                  new Gamut { GamutType = GamutType.sRGB },
                  new Gamut { GamutType = GamutType.Rec709_sRGB },
                  new Gamut { GamutType = GamutType.DCI_P3 },
                  new Gamut { GamutType = GamutType.Native },
                  new Gamut { GamutType = GamutType.Custom }
               })
            { }
        }

        /// <summary>
        /// Shared gamma instances; FindGammaInstance overwrites the PowerValue of the matching
        /// entry each time a preset is selected.
        /// </summary>
        internal class GammaCollection : ReadOnlyCollection<IGamma>
        {
            public static GammaCollection Items = new GammaCollection();

            private GammaCollection() : base(
              new[]
               {
                  new Gamma { Kind = GammaType.Standard_2_2 },
                  new Gamma { Kind = GammaType.Gamma_2_4 },
                  new Gamma { Kind = GammaType.DigitalCinema_2_6 },
                  new Gamma { Kind = GammaType.sRGB },
                  new Gamma { Kind = GammaType.Video_BT_1886 },
                  new Gamma { Kind = GammaType.DICOM },
                  new Gamma { Kind = GammaType.Custom },
               })
            { }
        }

        /// <summary>
        /// Shared white-point instances; FindWhitePointInstance writes custom positions into the
        /// matching entry.
        /// </summary>
        internal class WhitePointCollection : ReadOnlyCollection<IWhitePoint>
        {
            public static WhitePointCollection Items = new WhitePointCollection();

            private WhitePointCollection() : base(
              new[]
               {
                  new WhitePoint { WPType = WhitePointType.D50 },
                  new WhitePoint { WPType = WhitePointType.D55 },
                  new WhitePoint { WPType = WhitePointType.D65 },
                  new WhitePoint { WPType = WhitePointType.DCI_P3 },
                  new WhitePoint { WPType = WhitePointType.Custom }
               })
            { }
        }

        /// <summary>
        /// One recommendation slot per RecommendationType. UpdateRecommendations fills each slot's
        /// Value, and a null Value counts as no recommendation in HaveRecommendation and
        /// GetRecommendation. Kinds must stay unique, because lookups use SingleOrDefault, which
        /// throws on duplicates.
        /// </summary>
        internal class RecommendationCollection : ReadOnlyCollection<IRecommendation>
        {
            public static RecommendationCollection Items = new RecommendationCollection();

            private RecommendationCollection() : base(
              new[]
              {
                    new Recommendation() { Kind = RecommendationType.Gamut },
                    new Recommendation() { Kind = RecommendationType.Gamma },
                    new Recommendation() { Kind = RecommendationType.WhitePoint },
                    new Recommendation() { Kind = RecommendationType.Brightness },
                    new Recommendation() { Kind = RecommendationType.PresetName }
              })
            { }
        }

        /// <summary>
        /// Five built-in presets with ids 1 to 5; only the parameterless MainWindowViewModel
        /// constructor copies them into its observable list.
        /// </summary>
        internal class ColorSpacePresetCollection : ReadOnlyCollection<IColorSpacePreset>
        {
            public static ColorSpacePresetCollection Items = new ColorSpacePresetCollection();

            private ColorSpacePresetCollection() : base(
                new[]
                {
                    MockColorSpacePreset.Mock(1, "sRGB", new UseIntention { Kind = IntentionType.GeneralOfficeUse },
                        new Gamut { GamutType = GamutType.sRGB }, new WhitePoint { WPType = WhitePointType.D50 },
                        new Gamma { Kind = GammaType.Standard_2_2 }, 200, 48, 400),
                    MockColorSpacePreset.Mock(2, "Adobe RGB", new UseIntention { Kind = IntentionType.PhotoEditing },
                        new Gamut { GamutType = GamutType.Adobe }, new WhitePoint { WPType = WhitePointType.D55 },
                        new Gamma { Kind = GammaType.sRGB }, 300, 48, 400),
                    MockColorSpacePreset.Mock(3, "BT.709", new UseIntention { Kind = IntentionType.VideoEditing },
                        new Gamut { GamutType = GamutType.Rec709_sRGB }, new WhitePoint { WPType = WhitePointType.D65 },
                        new Gamma { Kind = GammaType.DigitalCinema_2_6 }, 200, 48, 400),
                    MockColorSpacePreset.Mock(4, "DCI-P3", new UseIntention { Kind = IntentionType.DciPostProduction },
                        new Gamut { GamutType = GamutType.DCI_P3 }, new WhitePoint { WPType = WhitePointType.DCI_P3 },
                        new Gamma { Kind = GammaType.DICOM }, 250, 48, 400),
                    MockColorSpacePreset.Mock(5, "Native",new UseIntention { Kind = IntentionType.GeneralOfficeUse },
                        new Gamut { GamutType = GamutType.Native }, new WhitePoint { WPType = WhitePointType.D50 },
                        new Gamma { Kind = GammaType.Gamma_2_4 }, 300, 48, 400)
                })
            { }
        }

        internal static class MockColorSpacePreset
        {
            /// <summary>
            /// Builds a ColorSpacePreset from the given parts; the last three numbers arrive as
            /// brightness, min and max.
            /// </summary>
            public static ColorSpacePreset Mock(int id, string name, UseIntention intention, IGamut gamut, IWhitePoint wp,
                IGamma gamma, double brightness, double min, double max)
            {
                var preset = new ColorSpacePreset
                {
                    Id = id,
                    OriginalName = name,
                    UseIntention = intention,
                    Gamut = gamut,
                    WhitePoint = wp,
                    Gamma = gamma
                };
                // The argument order here is max, min, brightness, which differs from the
                // parameter order: for preset 1 the call Mock(..., 200, 48, 400) results in
                // SetBrightness(400, 48, 200).
                preset.SetBrightness(max, min, brightness);
                return preset;
            }
        }

        #region Related to Color Space Preset
        /// <summary>
        /// Exposes the backing collection itself, so replacements made by index assignment reach
        /// bound views as Replace notifications.
        /// </summary>
        public ObservableCollection<IColorSpacePreset> ColorSpacePresets => colorPresetCollection;

        /// <summary>
        /// Returns the first preset with this Id, or null. The -1 used elsewhere for "no id" yields
        /// null unless some preset really has Id -1.
        /// </summary>
        public IColorSpacePreset FindPreset(int profileId)
        {
            return colorPresetCollection.FirstOrDefault(i => i.Id == profileId);
        }

        /// <summary>
        /// Swaps the preset with the same Id in place, keeping its position. An Id not in the list
        /// is ignored rather than added, and a null newPreset throws when its Id is read.
        /// </summary>
        public void ReplacePreset(IColorSpacePreset newPreset)
        {
            var currentPresetLocal = FindPreset(newPreset.Id);
            if (currentPresetLocal != null)
            {
                var oldIndex = colorPresetCollection.IndexOf(currentPresetLocal);
                colorPresetCollection[oldIndex] = newPreset;
            }
        }

        /// <summary>
        /// Each command below is created on its first get and then cached. The casts to
        /// DelegateCommand&lt;object&gt; elsewhere depend on these exact types.
        /// </summary>
        private ICommand closeAppCommand = null;

        public ICommand CloseAppCommand => closeAppCommand ?? (closeAppCommand =
                                               new DelegateCommand<object>(OnCloseApplication));

        private ICommand renamePresetCommand = null;

        /// <summary>
        /// Rename is enabled only while a current preset exists; OnCurrentPresetChanged re-raises
        /// CanExecuteChanged.
        /// </summary>
        public ICommand RenamePresetCommand => renamePresetCommand ?? (renamePresetCommand =
                                                   new DelegateCommand<object>(OnRenamePreset, CanRenamePreset));

        private ICommand cancelRenamePresetCommand = null;
        /// <summary>
        /// This command alone uses the non-generic DelegateCommand, so it is never cast the way the
        /// other commands are.
        /// </summary>
        public ICommand CancelRenamePresetCommand => cancelRenamePresetCommand ?? (cancelRenamePresetCommand =
                                                         new DelegateCommand(OnRenamePresetCancel));

        private ICommand acceptPresetNameCommand = null;

        public ICommand AcceptPresetNameCommand => acceptPresetNameCommand ?? (acceptPresetNameCommand =
                                                       new DelegateCommand<object>(OnAcceptPresetName));

        private ICommand recalibrateCommand = null;

        /// <summary>
        /// CanRecalibrate requires the selected preset, gamut, white point and gamma to be
        /// non-null; their setters and OnSelectedPresetChanged re-raise CanExecuteChanged.
        /// </summary>
        public ICommand RecalibrateCommand => recalibrateCommand ?? (recalibrateCommand =
                                                  new DelegateCommand<object>(OnRecalibrate, CanRecalibrate));

        #endregion
        
        /// <summary>
        /// Standalone setup: no event subscription and a visible caption, and the list is filled
        /// from the built-in presets. Because the broadcast flag starts false, setting
        /// CurrentPreset here publishes a CurrentPresetChangedEvent.
        /// </summary>
        public MainWindowViewModel()
        {
            CaptionVisibility = Visibility.Visible;
            SelectedTab = 0;
            colorPresetCollection = new ObservableCollection<IColorSpacePreset>(ColorSpacePresetCollection.Items);
            if (colorPresetCollection.Count > 0)
            {
                CurrentPreset = colorPresetCollection[0];
            }
        }

        /// <summary>
        /// Subscribes before setting state so incoming events are handled from the start. If
        /// currentProfileId matches no preset, FindPreset returns null, the setter ignores it, and
        /// CurrentPreset and SelectedPreset stay null, which disables rename and recalibrate.
        /// </summary>
        public MainWindowViewModel(IEnumerable<IColorSpacePreset> profiles, int currentProfileId)
        {
            EventAggregator.Instance.Subscribe(this);
            CaptionVisibility = Visibility.Collapsed;
            SelectedTab = 0;
            colorPresetCollection = new ObservableCollection<IColorSpacePreset>(profiles);
            disableBroadcastPresetChangeEvent = true; // Do not broadcast a Preset Change Event at initialization
            CurrentPreset = FindPreset(currentProfileId);
            disableBroadcastPresetChangeEvent = false;
        }

        /// <summary>
        /// OnRecalibrate applies recommendations only when this equals 1. Like the next
        /// auto-properties, it raises no change notification.
        /// </summary>
        public int SelectedTab { get; set; }
        /// <summary>
        /// Element the rename adorner attaches to; it must be set before the rename, cancel or
        /// accept commands run.
        /// </summary>
        public FrameworkElement RenameAdornerTarget { get; set; }

        public Visibility CaptionVisibility { get; set; }

        public IDictionary<RoomLightingType, double> RecommendedBrightness { get; set; }

        /// <summary>
        /// Null assignments are dropped, so once set the current preset cannot be cleared. Other
        /// values go through UpdateProperty, which is given OnCurrentPresetChanged as its callback.
        /// </summary>
        public IColorSpacePreset CurrentPreset
        {
            get { return currentPreset; }
            set
            {
                if (value != null)
                {
                    UpdateProperty(ref currentPreset, value, OnCurrentPresetChanged);
                }
            }
        }

        /// <summary>
        /// Unlike CurrentPreset, this accepts null; OnSelectedPresetChanged then leaves the gamut,
        /// white point and gamma selections as they were.
        /// </summary>
        public IColorSpacePreset SelectedPreset
        {
            get { return selectedPreset; }
            set
            {
                UpdateProperty(ref selectedPreset, value, OnSelectedPresetChanged);
            }
        }

        /// <summary>
        /// Each of the three selection setters tells the recalibrate command to re-query
        /// CanRecalibrate, because that check reads these values.
        /// </summary>
        public IGamut SelectedGamut
        {
            get { return selectedGamut; }
            set
            {
                ((DelegateCommand<object>)RecalibrateCommand).RaiseCanExecuteChanged();
                UpdateProperty(ref selectedGamut, value);
            }
        }

        public IWhitePoint SelectedWhitePoint
        {
            get { return selectedWhitePoint; }
            set
            {
                ((DelegateCommand<object>)RecalibrateCommand).RaiseCanExecuteChanged();
                UpdateProperty(ref selectedWhitePoint, value);
            }
        }

        public IGamma SelectedGamma
        {
            get { return selectedGamma; }
            set
            {
                ((DelegateCommand<object>)RecalibrateCommand).RaiseCanExecuteChanged();
                UpdateProperty(ref selectedGamma, value);
            }
        }

        /// <summary>
        /// Copies each incoming Value into the static slot of the same Kind, so values persist
        /// across instances. Kinds with no slot are skipped, an incoming null Value clears a slot,
        /// and a null sequence throws at ToList.
        /// </summary>
        public void UpdateRecommendations(IEnumerable<IRecommendation> recommendations)
        {
            recommendations.ToList().ForEach(i =>
            {
                var recommendation = Recommendations.SingleOrDefault(r => r.Kind == i.Kind);
                if (recommendation != null)
                    recommendation.Value = i.Value;
            });
        }

        /// <summary>
        /// All three vertices must pass IsValidVector, or nothing changes. The values are written
        /// into the shared gamut named "Native"; if no gamut has that name, nothing is written.
        /// </summary>
        public void UpdateNativeGamutVertices(Vector r, Vector g, Vector b)
        {
            if (IsValidVector(r) && IsValidVector(g) && IsValidVector(b))
            {
                NativeGamut?.SetNative(r, g, b);
            }
        }
        /// <summary>
        /// While true, OnCurrentPresetChanged skips publishing. Every programmatic CurrentPreset
        /// assignment driven by an incoming event sets it and then clears it.
        /// </summary>
        private bool disableBroadcastPresetChangeEvent;

        private IColorSpacePreset currentPreset;
        private IColorSpacePreset selectedPreset;
        private IGamut selectedGamut;
        private IWhitePoint selectedWhitePoint;
        private IGamma selectedGamma;

        /// <summary>
        /// Acts only on messages that carry an id but no preset object. This instance's own
        /// broadcasts carry a preset and -1, so they are ignored here. Example: NewPreset null and
        /// NewPresetId 3 make preset 3 current without publishing; an unknown id gives null, which
        /// the setter drops.
        /// </summary>
        public void Handle(CurrentPresetChangedEvent message)
        {
            if ((message.NewPreset == null) && (message.NewPresetId != -1))
            {
                disableBroadcastPresetChangeEvent = true;
                CurrentPreset = FindPreset(message.NewPresetId);
                disableBroadcastPresetChangeEvent = false;
            }
        }

        private ObservableCollection<IColorSpacePreset> colorPresetCollection;

        /// <summary>
        /// Replaces each incoming preset by Id, then re-points CurrentPreset at the list item with
        /// the remembered Id. The old current object may have been swapped out of the list, so this
        /// keeps CurrentPreset in step with the displayed item, with publishing suppressed.
        /// </summary>
        public void Handle(PresetsChangedEvent message)
        {
            var incomingPresets = message.NewPresets;
            if (incomingPresets != null)
            {
                // -1 when there is no current preset, so FindPreset later returns null and
                // CurrentPreset stays unchanged.
                var oldPresetId = CurrentPreset?.Id ?? -1;
                incomingPresets.ToList().ForEach(i =>
                {
                    ReplacePreset(i);
                });
                // restore to the original current preset for UI display.
                disableBroadcastPresetChangeEvent = true;
                CurrentPreset = FindPreset(oldPresetId);
                disableBroadcastPresetChangeEvent = false;
            }
        }

        /// <summary>
        /// All three checks must hold: a real id, current and selected presets with equal Ids, and
        /// a current preset whose Id matches the message. Because PresetId is not -1, the last
        /// check also proves CurrentPreset is non-null. Example: current 2, selected 2, message 2
        /// with brightness 250: a clone with brightness 250 replaces preset 2 and becomes current.
        /// </summary>
        public void Handle(BrightnessChangedEvent message)
        {
            if (message.PresetId != -1 &&
                CurrentPreset?.Id == SelectedPreset?.Id /* User is not making selection */&&
                (CurrentPreset?.Id ?? -1) == message.PresetId )
            {
                var newPreset = CurrentPreset.Clone();
                newPreset.OriginalName = CurrentPreset.Name;
                newPreset.SetBrightness(message.NewBrightness);

                ReplacePreset(newPreset);
                // Read after ReplacePreset, but the currentPreset field still points at the old
                // object, so this is the Id of the preset just replaced.
                var oldPresetId = CurrentPreset?.Id ?? -1;

                // restore to the original current preset for UI display.
                disableBroadcastPresetChangeEvent = true;
                CurrentPreset = FindPreset(oldPresetId);
                disableBroadcastPresetChangeEvent = false;
            }
        }

        /// <summary>
        /// Refreshes the rename command, seeds SelectedPreset only when none is selected yet, and
        /// otherwise leaves the user's selection alone. The published event carries the preset
        /// object and id -1, which Handle(CurrentPresetChangedEvent) in any instance ignores.
        /// </summary>
        private void OnCurrentPresetChanged(object arg)
        {
            ((DelegateCommand<object>)RenamePresetCommand).RaiseCanExecuteChanged();

            if (SelectedPreset == null)
            {
                SelectedPreset = CurrentPreset;
            }

            if (!disableBroadcastPresetChangeEvent)
            {
                EventAggregator.Instance.Publish(new CurrentPresetChangedEvent(this, CurrentPreset, -1));
            }
        }

        /// <summary>
        /// Maps the preset's parts onto the shared list instances of the same kind, so selectors
        /// bound to Gamuts, WhitePoints and Gammas can match them by reference.
        /// </summary>
        private void OnSelectedPresetChanged(object arg)
        {
            var newPreset = arg as IColorSpacePreset;
            if (newPreset != null)
            {
                SelectedGamut = FindGamutInstance(newPreset.Gamut);
                SelectedWhitePoint = FindWhitePointInstance(newPreset.WhitePoint);
                SelectedGamma = FindGammaInstance(newPreset.Gamma);
            }
            ((DelegateCommand<object>)RecalibrateCommand).RaiseCanExecuteChanged();
        }

        private void OnCloseApplication(object arg)
        {
            EventAggregator.Instance.Publish(new CloseAppRequestEvent(false));
        }

        private bool CanRenamePreset(object arg)
        {
            return currentPreset != null;
        }

        /// <summary>
        /// Existing adorners on the target are removed first, so at most one rename box is shown.
        /// The setup callback seeds the text box with the current name and wires its cancel and
        /// accept buttons to the commands here.
        /// </summary>
        private void OnRenamePreset(object arg)
        {
            AdornerActivator.RemoveAdorners(RenameAdornerTarget, RenameAdornerTarget);
            AdornerActivator.ActivateAdorner(RenameAdornerTarget, (t) => 
            new RenameAdorner(RenameAdornerTarget, x=>
            {
                if (x is RenameAdornerVisual visual)
                {
                    // string.Copy gives the adorner its own string instance rather than the
                    // preset's.
                    visual.Text = string.Copy(currentPreset.Name);
                    visual.CancelCommand = CancelRenamePresetCommand;
                    visual.AcceptCommand = AcceptPresetNameCommand;
                }
            }));
        }

        private void OnRenamePresetCancel()
        {
            AdornerActivator.RemoveAdorners(RenameAdornerTarget, RenameAdornerTarget);
        }

        /// <summary>
        /// The adorner is always closed. The rename happens only when the current preset is still
        /// in the list and the name is non-empty: a clone with GivenName replaces it at the same
        /// index and becomes current, which publishes a CurrentPresetChangedEvent because the flag
        /// is false here.
        /// </summary>
        private void OnAcceptPresetName(object arg)
        {
            AdornerActivator.RemoveAdorners(RenameAdornerTarget, RenameAdornerTarget);
            var index = colorPresetCollection.IndexOf(currentPreset);
            var newName = arg?.ToString();
            if (index >= 0 && !string.IsNullOrEmpty(newName))
            {
                var newModel = currentPreset.Clone();
                newModel.GivenName = newName;
                colorPresetCollection[index] = newModel;
                CurrentPreset = colorPresetCollection[index];
                // After the reassignment above, currentPreset refers to the renamed clone, and its
                // Id goes out with the new name.
                EventAggregator.Instance.Publish(new RenamePresetRequestEvent(currentPreset.Id, newName));
            }
        }

        private bool CanRecalibrate(object arg)
        {
            return SelectedPreset != null && SelectedGamma != null && SelectedWhitePoint != null && SelectedGamut != null;
        }

        /// <summary>
        /// Builds a new preset from the selected preset's id, intention, brightness and name.
        /// Gamma, white point and gamut are cloned rather than passing the shared list instances
        /// along in the request.
        /// </summary>
        private void OnRecalibrate(object arg)
        {
            var preset = new ColorSpacePreset();
            preset.Id = SelectedPreset.Id;
            preset.UseIntention = SelectedPreset.UseIntention;        
            preset.Brightness = SelectedPreset.Brightness;
            preset.OriginalName = SelectedPreset.Name;

            preset.Gamma = SelectedGamma.Clone();
            preset.WhitePoint = SelectedWhitePoint.Clone();
            preset.Gamut = SelectedGamut.Clone();
            // On tab 1, each recommendation with a non-null Value overrides the matching field,
            // and kinds with no value keep the selections. Example: a Gamma recommendation
            // converted to GammaType replaces the cloned gamma with a new Gamma of that kind.
            if (SelectedTab == 1)
            {
                if (HaveRecommendation(RecommendationType.Brightness))
                {
                    preset.Brightness = GetRecommendation<double>(RecommendationType.Brightness);
                }
                if (HaveRecommendation(RecommendationType.Gamma))
                {
                    var gammatype = GetRecommendation<GammaType>(RecommendationType.Gamma);
                    preset.Gamma = new Gamma() { Kind = gammatype };
                }
                if (HaveRecommendation(RecommendationType.WhitePoint))
                {
                    var wptype = GetRecommendation<WhitePointType>(RecommendationType.WhitePoint);
                    preset.WhitePoint = new WhitePoint() { WPType = wptype };
                }
                if (HaveRecommendation(RecommendationType.Gamut))
                {
                    var gamuttype = GetRecommendation<GamutType>(RecommendationType.Gamut);
                    preset.Gamut = new Gamut() { GamutType = gamuttype };
                }
                if (HaveRecommendation(RecommendationType.PresetName))
                {
                    preset.GivenName = GetRecommendation<string>(RecommendationType.PresetName);
                }
            }
            EventAggregator.Instance.Publish(new CalibrateRequestEvent(preset));
        }

        #region Custom Vector Handling

        /// <summary>
        /// The four custom commands below expect a Vector argument; any other argument is ignored
        /// by IsValidVector.
        /// </summary>
        public ICommand CustomWhitePointChangedCommand => customWhitePointChangedCommand ?? (customWhitePointChangedCommand = new DelegateCommand<object>(OnCustomWhitePointChanged)); 
        private ICommand customWhitePointChangedCommand = null;

        public ICommand CustomGamutRChangedCommand => customGamutRChangedCommand ?? (customGamutRChangedCommand = new DelegateCommand<object>(OnCustomGamutRChangedCommand));
        private ICommand customGamutRChangedCommand = null;

        public ICommand CustomGamutGChangedCommand => customGamutGChangedCommand ?? (customGamutGChangedCommand = new DelegateCommand<object>(OnCustomGamutGChangedCommand));
        private ICommand customGamutGChangedCommand = null;

        public ICommand CustomGamutBChangedCommand => customGamutBChangedCommand ?? (customGamutBChangedCommand = new DelegateCommand<object>(OnCustomGamutBChangedCommand));
        private ICommand customGamutBChangedCommand = null;

        /// <summary>
        /// Replaces SelectedWhitePoint with a modified clone instead of changing the shared list
        /// instance. If nothing is selected, the clone is null and SelectedWhitePoint is set to
        /// null again.
        /// </summary>
        private void OnCustomWhitePointChanged(object arg)
        {
            if (IsValidVector(arg))
            {
                var newWhitePoint = SelectedWhitePoint?.Clone();
                newWhitePoint?.SetCustomWhitePoint((Vector)arg);
                SelectedWhitePoint = newWhitePoint;
            }
        }

        /// <summary>
        /// Same clone-modify-assign pattern for the red vertex, so the shared gamut in
        /// GamutCollection keeps its own positions; the G and B handlers below differ only in the
        /// vertex they set.
        /// </summary>
        private void OnCustomGamutRChangedCommand(object arg)
        {
            if (IsValidVector(arg))
            {
                var newGamut = SelectedGamut?.Clone();
                newGamut?.SetCustomPosR(((Vector)arg).X, ((Vector)arg).Y);
                SelectedGamut = newGamut;
            }
        }

        private void OnCustomGamutGChangedCommand(object arg)
        {
            if (IsValidVector(arg))
            {
                var newGamut = SelectedGamut?.Clone();
                newGamut?.SetCustomPosG(((Vector)arg).X, ((Vector)arg).Y);
                SelectedGamut = newGamut;
            }
        }

        private void OnCustomGamutBChangedCommand(object arg)
        {
            if (IsValidVector(arg))
            {
                var newGamut = SelectedGamut?.Clone();
                newGamut?.SetCustomPosB(((Vector)arg).X, ((Vector)arg).Y);
                SelectedGamut = newGamut;
            }
        }

        /// <summary>
        /// True only for a Vector whose X and Y are both nonzero: (0.64, 0.33) passes, while (0,
        /// 0.5), null and non-Vector values fail.
        /// </summary>
        private bool IsValidVector(object value)
        {
            return (value is Vector) ? (((Vector)value).X !=0 && ((Vector)value).Y !=0) : false;
        }
        #endregion

        #region Gamma Instance Lookup
        public IEnumerable<IGamma> Gammas  => GammaCollection.Items;
        /// <summary>
        /// Returns the shared instance of the same Kind after overwriting its PowerValue with the
        /// given gamma's, a change visible to anything holding that instance. It returns null for
        /// null input or an unknown Kind.
        /// </summary>
        public IGamma FindGammaInstance(IGamma gamma)
        {
            if (gamma != null)
            {
                var instance = GammaCollection.Items.FirstOrDefault(i => i.Kind == gamma.Kind);
                instance?.SetPowerValue(gamma.PowerValue);
                return instance;
            }
            return null;
        }
        #endregion

        #region Gamut Instance Lookup
        public IEnumerable<IGamut> Gamuts => GamutCollection.Items;
        /// <summary>
        /// Matched by the Name string rather than by GamutType.
        /// </summary>
        public IGamut NativeGamut => GamutCollection.Items.FirstOrDefault(i => i.Name == "Native");
        /// <summary>
        /// Returns the shared gamut of the same GamutType. For a custom gamut it first copies the
        /// R, G and B vertices into that shared instance. It returns null for null input or an
        /// unmatched type.
        /// </summary>
        public IGamut FindGamutInstance(IGamut gamut)
        {
            if (gamut != null)
            {
                var instance = GamutCollection.Items.FirstOrDefault(i => i.GamutType == gamut.GamutType);
                if (gamut.IsCustom && instance != null)
                {
                    instance.SetCustomPosR(gamut.R.X, gamut.R.Y);
                    instance.SetCustomPosG(gamut.G.X, gamut.G.Y);
                    instance.SetCustomPosB(gamut.B.X, gamut.B.Y);
                }
                return instance;
            }
            return null;
        }

        public IEnumerable<IRecommendation> Recommendations => RecommendationCollection.Items;
        /// <summary>
        /// Converts the stored Value with Convert.ChangeType, so it must be convertible to T. With
        /// no slot or a null Value it returns default(T); for example, a missing brightness gives
        /// 0.0, which is why OnRecalibrate checks HaveRecommendation first.
        /// </summary>
        public T GetRecommendation<T>(RecommendationType kind)
        {
            var query = Recommendations.ToList().SingleOrDefault(i => i.Kind == kind);
            return ((query != null) && (query.Value !=null)) ? (T)Convert.ChangeType(query.Value, typeof(T)) : default(T);
        }

        /// <summary>
        /// Uses the same test as GetRecommendation: the slot exists and its Value is non-null.
        /// </summary>
        public bool HaveRecommendation(RecommendationType kind)
        {
            var query = Recommendations.ToList().SingleOrDefault(i => i.Kind == kind);
            return ((query != null) && (query.Value != null)) ? true : false;
        }
        #endregion

        #region White Point Lookup
        public IEnumerable<IWhitePoint> WhitePoints => WhitePointCollection.Items;
        /// <summary>
        /// Returns the shared white point of the same WPType. For a custom one it first copies Pos
        /// into that shared instance. It returns null for null input or an unmatched type.
        /// </summary>
        public IWhitePoint FindWhitePointInstance(IWhitePoint wp)
        {
            if (wp != null)
            {
                var instance = WhitePoints.FirstOrDefault(i => i.WPType == wp.WPType);
                if (wp.IsCustom && instance != null)
                {
                    instance.SetCustomWhitePoint(wp.Pos);
                }
                return instance;
            }
            return null;
        }
        #endregion
    }
}
