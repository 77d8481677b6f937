/*
 * Kinds of map pin, numbered from zero in declaration order.
 */
namespace NodeV2.ViewModels.Maps
{
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }
}
