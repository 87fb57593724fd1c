/*
 * Declares read-write X and Y locations stored as doubles.
 */
namespace zallaLia.Mobile.Core.ViewModels
{
    public interface ICoordinateStore
    {
        double XLocation { get; set; }
        double YLocation { get; set; }
    }
}
