/*
 * Holds one feature's on/off flag; the type argument identifies the feature.
 */
namespace NodeV2.Utilities
{
    public class FeatureToggle<T> where T : IFeature
    {
        public bool Enabled { get; set; }

        public FeatureToggle(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
