/*
 * Wraps an Action as an Android menu item click listener: each click runs the callback and returns
 * true, marking the click handled.
 */
using System;
using Android.Views;
using Java.Lang;

namespace NodeV2.Droid.Renderers
{
    public class GenericMenuClickListener: Java.Lang.Object, IMenuItemOnMenuItemClickListener
    {
        private readonly Action _callback;
        public GenericMenuClickListener(Action callback)
        {
            _callback = callback;
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            _callback.Invoke();
            return true;
        }
    }
}
