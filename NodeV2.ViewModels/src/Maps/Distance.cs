/*
 * Plain holder of one distance in three units; nothing keeps the three values in agreement.
 */
namespace NodeV2.ViewModels.Maps
{
    public class Distance
    {
        public double Meters { get; set; }
        public double Kilometers { get; set; }
        public double Miles { get; set; }
    }
}
