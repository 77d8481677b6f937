/*
 * Pairs a station number with a seconds value that may be null.
 */
namespace NodeV2.ViewModels.Interfaces
{
    public interface ISelectedTimeForStation
    {
        int? SelectedNumberOfSeconds { get; set; }
        int StationNumber { get; set; }
    }
}
