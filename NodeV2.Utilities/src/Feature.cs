/*
 * Forwards feature checks and toggles for a feature type to the shared static registry.
 */
namespace NodeV2.Utilities
{
    public static class Feature
    {
        public static bool IsEnabled<T>() where T : IFeature
        {
            return FeatureToggleRegistry.ContainsEnabled<T>();
        }

        public static void Toggle<T>() where T : IFeature
        {
            FeatureToggleRegistry.Toggle<T>();
        }
    }
}
