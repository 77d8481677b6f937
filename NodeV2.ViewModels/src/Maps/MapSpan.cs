/*
 * Plain data for a map region: a center, its latitude and longitude extents in degrees, and a
 * radius as a Distance.
 */
using NodeV2.Service.Interface;

namespace NodeV2.ViewModels.Maps
{
    public class MapSpan
    {
        public Position Center { get; set; }
        public double LatitudeDegrees { get; set; }
        public double LongitudeDegrees { get; set; }
        public Distance Radius { get; set; }
    }
}
