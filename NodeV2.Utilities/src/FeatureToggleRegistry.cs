/*
 * Keeps process-wide feature toggles in one static list and finds each by its exact runtime type
 * FeatureToggle<T>.
 */
using System.Collections.Generic;
using System.Linq;

namespace NodeV2.Utilities
{
    public static class FeatureToggleRegistry
    {
        public static List<object> Features { get; private set; }

        static FeatureToggleRegistry()
        {
            Features = new List<object>();
        }

        /// <summary>
        /// Duplicates are not checked, and lookups use the first matching entry, so later entries
        /// for the same T are ignored.
        /// </summary>
        public static void Add<T>(bool enabled) where T : IFeature
        {
            Features.Add(new FeatureToggle<T>(enabled));
        }

        /// <summary>
        /// A feature that was never added reads as disabled, and Toggle leaves it absent.
        /// </summary>
        public static bool ContainsEnabled<T>() where T : IFeature
        {
            var feature = Features.FirstOrDefault(f => f.GetType() == typeof(FeatureToggle<T>));
            return feature != null && ((FeatureToggle<T>)feature).Enabled;
        }

        public static void Toggle<T>() where T : IFeature
        {
            var feature = Features.FirstOrDefault(f => f.GetType() == typeof(FeatureToggle<T>));
            if (feature != null) ((FeatureToggle<T>)feature).Enabled = !((FeatureToggle<T>)feature).Enabled;
        }
    }
}
