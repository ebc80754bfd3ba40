/*
 * Lists usage intentions and defines an intention contract that pairs a settable kind with a
 * read-only description.
 */
namespace WorkstationUI_WPF.peltavan.Models
{
    public enum IntentionType
    {
        GeneralOfficeUse,
        PhotoEditing,
        VideoEditing,
        DciPostProduction,
        WatchingMovies,
        PrePressProduction,
        PlayingGames
    }


    public interface IIntention
    {
        IntentionType Kind { get;  set; }
        string Description { get; }
    } // interface IIntention
}
