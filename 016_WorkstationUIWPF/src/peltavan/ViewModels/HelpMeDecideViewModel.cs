/*
 * Drives the recommendation page. The user picks a use intention and a room lighting; once a
 * preset is also selected on the main view model, five recommendations (gamut, gamma, white point,
 * brightness and preset name) are recomputed through RecommendationFactory. The view model keeps
 * its own copy of the main view model's recommendations, made when MainViewModel is assigned. It
 * replaces matching entries in that copy and then hands the whole collection back through
 * UpdateRecommendations. Presets, intentions and lightings are read straight from the main view
 * model, so MainViewModel must be assigned before the page binds or any selection is made.
 */
using hpdca.ux.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WorkstationUI_WPF.peltavan.Models;

namespace WorkstationUI_WPF.peltavan.ViewModels
{
    /// <summary>
    /// Represents a ViewModel that supports the recommendation page.
    /// </summary>
    public class HelpMeDecideViewModel : NotifyPropertyChangedBase
    {
        private MainWindowViewModel mainViewModel;

        /// <summary>
        /// Assigning builds a fresh copy of the main view model's recommendations and replaces any
        /// earlier copy; changes to this copy reach the main view model only through
        /// UpdateRecommendationCollection. With a null value, the ?. yields null, and the
        /// ObservableCollection constructor then throws ArgumentNullException.
        /// </summary>
        public MainWindowViewModel MainViewModel
        {
            get { return mainViewModel; }
            set
            {
                mainViewModel = value;
                this.recommendationCollection = new ObservableCollection<IRecommendation>(value?.Recommendations);
            }
        }

        /// <summary>
        /// This and the next two pass-throughs return null while MainViewModel is unset.
        /// </summary>
        public ObservableCollection<IColorSpacePreset> ColorPresets
        {
            get { return this.MainViewModel?.ColorSpacePresets; }
        }

        public IEnumerable<IIntention> UseIntentions
        {
            get { return this.MainViewModel?.Intentions; }
        }

        public IEnumerable<IRoomLighting> RoomLightings
        {
            get { return this.MainViewModel?.RoomLightings; }
        }

        private ObservableCollection<IRecommendation> recommendationCollection;
        public ObservableCollection<IRecommendation> Recommendations
        {
            get { return this.recommendationCollection; }
        }

        private IIntention selectedIntention;
        /// <summary>
        /// Both selections pass OnUserSelection to UpdateProperty as the follow-up action, so
        /// either selection can start a recomputation.
        /// </summary>
        public IIntention SelectedIntention
        {
            get { return this.selectedIntention; }
            set { this.UpdateProperty(ref this.selectedIntention, value, this.OnUserSelection); }
        }

        private IRoomLighting selectedRoomLighting;
        public IRoomLighting SelectedRoomLighting
        {
            get { return this.selectedRoomLighting; }
            set { this.UpdateProperty(ref this.selectedRoomLighting, value, this.OnUserSelection); }
        }

        /// <summary>
        /// All three choices must be present. MainViewModel is dereferenced without a null check,
        /// so it must already be assigned when a selection is made.
        /// </summary>
        private bool CanMakeRecommendation
        {
            get { return this.MainViewModel.SelectedPreset != null && this.SelectedIntention != null && this.SelectedRoomLighting != null; }
        }

        /// <summary>
        /// The argument is ignored; results come only from the current selections. Gamut, gamma and
        /// white point depend on the intention alone. Brightness depends on the lighting and the
        /// main view model's RecommendedBrightness, and the preset name depends on all three. The
        /// preset name result serves as both the text and the value.
        /// </summary>
        private void OnUserSelection(object arg)
        {
            if (this.CanMakeRecommendation)
            {
                UpdateRecommendation(RecommendationType.Gamut, RecommendationFactory.ToGamutRecommendation(this.SelectedIntention), RecommendationFactory.ToGamut(this.SelectedIntention));
                UpdateRecommendation(RecommendationType.Gamma, RecommendationFactory.ToGammaRecommendation(this.SelectedIntention), RecommendationFactory.ToGamma(this.SelectedIntention));
                UpdateRecommendation(RecommendationType.WhitePoint, RecommendationFactory.ToWhitePointRecommendation(this.SelectedIntention), RecommendationFactory.ToWhitePoint(this.SelectedIntention));

                var values = MainViewModel?.RecommendedBrightness;
                UpdateRecommendation(RecommendationType.Brightness, RecommendationFactory.ToBrightnessText(this.SelectedRoomLighting, values), RecommendationFactory.ToBrightness(this.SelectedRoomLighting, values));
                UpdateRecommendation(RecommendationType.PresetName, RecommendationFactory.ToPresetName(this.SelectedIntention, this.SelectedRoomLighting, values), RecommendationFactory.ToPresetName(this.SelectedIntention, this.SelectedRoomLighting, values));

                // Runs only after all five entries have been replaced, so the main view model
                // receives the complete set in a single call.
                this.UpdateRecommendationCollection();
            }
        }

        private IRecommendation FindRecommendation(RecommendationType type)
        {
            return this.recommendationCollection.FirstOrDefault(i => i.Kind == type);
        }

        /// <summary>
        /// Replaces the matching entry through the indexer rather than changing it, so the
        /// ObservableCollection raises a replace notification for bound views. Only an existing
        /// entry of that kind is replaced: if the copy has, say, no WhitePoint entry, that result
        /// is dropped and nothing is added. If there are duplicates of a kind, only the first one
        /// is updated.
        /// </summary>
        private void UpdateRecommendation(RecommendationType type, string recommendationText, object data)
        {
            var value = FindRecommendation(type);
            if (value != null)
            {
                var idx = this.recommendationCollection.IndexOf(value);
                if (idx >= 0)
                {
                    this.recommendationCollection[idx] = new Recommendation
                    {
                        Kind = type,
                        RecommendationText = recommendationText,
                        Value = data,
                    };
                }
            }
        }

        private void UpdateRecommendationCollection()
        {
            this.MainViewModel.UpdateRecommendations(this.recommendationCollection);
        }
    }
}
