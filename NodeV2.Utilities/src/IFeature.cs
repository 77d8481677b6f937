namespace NodeV2.Utilities
{
    /// <summary>
    /// Marks a type that can be switched on and off through FeatureToggleRegistry.
    /// </summary>
    public interface IFeature
    {
    }
}
