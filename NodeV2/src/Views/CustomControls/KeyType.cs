/*
 * Classifies a key press as Enter, Backspace, or any other key.
 */
namespace NodeV2.Views.CustomControls
{
    public enum KeyType
    {
        Other,
        Enter,
        Backspace
    }
}
