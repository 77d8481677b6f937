/*
 * Adapter power states, including transitions, with Unknown as the default and NotPresent.
 */
namespace NodeV2.Service.Interface
{
    public enum EnabledDisabledState
    {
        Unknown,
        Disabled,
        Disabling,
        Enabling,
        Enabled,
        NotPresent
    }
}
