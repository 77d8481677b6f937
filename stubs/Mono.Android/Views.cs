// Stands in for Android.Views and Android.Widget of Mono.Android: the activity Window and plain views that hold
// what is set on them (a renderer stand-in can build them; nothing is drawn).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Util;

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Always true and records nothing, where Android throws once content has been added.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId)
        {
            return true;
        }
    }

    public enum WindowFeatures
    {
        ActionBar = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string ContentDescription { get; set; }

        public Graphics.Color BackgroundColor { get; private set; }

        public TextAlignment TextAlignment { get; set; }

        /// <summary>
        /// Neither this event nor Click is raised anywhere in this stub.
        /// </summary>
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler Click;

        public void SetBackgroundColor(Graphics.Color color)
        {
            BackgroundColor = color;
        }

        /// <summary>
        /// Always false, so no key is handled; an Android view first offers the key to its
        /// OnKeyListener and its key callbacks.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            return false;
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index < _children.Count ? _children[index] : null;

        public void AddView(View child)
        {
            _children.Add(child);
        }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public Keycode KeyCode { get; }
    }

    public enum Keycode
    {
        Back = 4,
        Enter = 66,
        Del = 67
    }

    public enum TextAlignment
    {
        Center = 4
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3
    }

    public interface IMenuItem
    {
    }

    public interface IMenuItemOnMenuItemClickListener
    {
        bool OnMenuItemClick(IMenuItem item);
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public bool SingleLine { get; private set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        public Graphics.Color TextColor { get; private set; }

        public float TextSize { get; private set; }

        public GravityFlags Gravity { get; set; }

        public IKeyListener KeyListener { get; set; }

        public void SetSingleLine(bool singleLine)
        {
            SingleLine = singleLine;
        }

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        public void SetTextColor(Graphics.Color color)
        {
            TextColor = color;
        }

        /// <summary>
        /// The unit is ignored and TextSize keeps the number as given, where Android converts it
        /// and reports pixels: 14 dip at density 3 reads 42 there.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSize = size;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    public class TimePicker : View
    {
        public TimePicker(Context context) : base(context)
        {
        }
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            public static readonly TruncateAt Start = new TruncateAt();
            public static readonly TruncateAt Middle = new TruncateAt();
            public static readonly TruncateAt End = new TruncateAt();
        }
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }
}

namespace Android.Text.Format
{
    using System.Globalization;

    public static class DateFormat
    {
        /// <summary>The phone follows its locale: 24-hour unless the current culture's short time shows AM/PM.</summary>
        public static bool Is24HourFormat(Context context)
        {
            return !CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("t");
        }
    }
}
