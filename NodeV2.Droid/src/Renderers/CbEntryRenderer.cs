/*
 * Records which kind of key each key event carries on the CbEntry element before the normal entry
 * handling runs.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using NodeV2.Views.CustomControls;
using Xamarin.Forms.Platform.Android;

namespace NodeV2.Droid.Renderers
{
    public class CbEntryRenderer : EntryRenderer
    {
        public CbEntryRenderer(Context context):base(context)
        {
        }

        /// <summary>
        /// Runs for key down and key up alike, so CurrentKeyPressed holds the key of the most
        /// recent event.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            ((CbEntry) Element).CurrentKeyPressed = MapKeyCodeToKeyType(e.KeyCode);
            return base.DispatchKeyEvent(e);
        }

        /// <summary>
        /// Back and Del both map to Backspace, and any other key, letters included, becomes Other.
        /// </summary>
        private KeyType MapKeyCodeToKeyType(Keycode keyCode)
        {
            switch (keyCode)
            {
                case Keycode.Back:
                    return KeyType.Backspace;
                case Keycode.Enter:
                    return KeyType.Enter;
                case Keycode.Del:
                    return KeyType.Backspace;
                default:
                    return KeyType.Other;
            }
        }
    }
}
