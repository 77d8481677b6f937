/*
 * Event names; nameof makes each value equal its own identifier.
 */
namespace NodeV2.ViewModels.Constants
{
    public class EventNameConstants
    {
        public const string UnintendedDisconnect = nameof(UnintendedDisconnect);
    }
}
