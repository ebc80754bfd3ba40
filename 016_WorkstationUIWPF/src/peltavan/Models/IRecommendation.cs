namespace WorkstationUI_WPF.peltavan.Models
{
    public enum RecommendationType
    {
        Gamut,
        Gamma,
        WhitePoint,
        Brightness,
        PresetName
    }  // enum RecommendationType
    

    /// <remarks>
    ///   According to IRecommendation definition, this abstraction
    ///   is extensible and transparently supports addition of new feature
    ///   recommendations in future.
    /// </remarks>
    public interface IRecommendation
    {
        RecommendationType Kind { get;  set; }
        string Title { get;  }
        string RecommendationText { get; set; }
        /// <summary>
        /// Value is untyped, so a consumer must cast it according to Kind.
        /// </summary>
        object Value { get; set; }
    }
}
