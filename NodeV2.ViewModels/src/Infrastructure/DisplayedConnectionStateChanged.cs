/*
 * Carries the previous and the new displayed connection state as one message object.
 */
namespace NodeV2.ViewModels.Infrastructure
{
    public class DisplayedConnectionStateChanged
    {
        public DisplayedConnectionState OldState { get; set; }
        public DisplayedConnectionState NewState { get; set; }
    }
}
