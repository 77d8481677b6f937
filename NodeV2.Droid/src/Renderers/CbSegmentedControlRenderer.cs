/*
 * Renderer for the segmented control plugin that forces single-line text, cut off with an ellipsis
 * at the end, in every TextView inside the native control. It applies this when an element is
 * attached, and again when a property change makes the base renderer swap in a new Control. In
 * both cases it walks the native view tree recursively.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Plugin.Segmented.Control.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace NodeV2.Droid.Renderers
{
    public class CbSegmentedControlRenderer : SegmentedControlRenderer
    {
        public CbSegmentedControlRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Plugin.Segmented.Control.SegmentedControl> e)
        {
            base.OnElementChanged(e);

            FixLineBreakMode(Control);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var oldControl = Control;
            base.OnElementPropertyChanged(sender, e);

            // Comparing references re-applies truncation only when the base renderer built a new
            // native view, which avoids walking the tree on every property change.
            if (oldControl != Control)
            {
                FixLineBreakMode(Control);
            }
        }

        /// <summary>
        /// Depth-first walk: a TextView is styled and not searched further, a ViewGroup is searched
        /// child by child, and null or other views are ignored.
        /// </summary>
        private static void FixLineBreakMode(Android.Views.View view)
        {
            if (view == null)
            {
                return;
            }

            var textView = view as TextView;
            var viewGroup = view as ViewGroup;

            if (textView != null)
            {
                SetLineBreakMode(textView, LineBreakMode.TailTruncation);
                return;
            }
            else if (viewGroup != null)
            {
                for (int index = 0; index < viewGroup.ChildCount; index++)
                {
                    FixLineBreakMode(viewGroup.GetChildAt(index));
                }
            }
        }

        /// <summary>
        /// Sets the line break mode.
        /// </summary>
        /// <param name="textView">Text view.</param>
        /// <param name="lineBreakMode">Line break mode.</param>
        public static void SetLineBreakMode(TextView textView, LineBreakMode lineBreakMode)
        {
            // Defaults suit the wrap modes: unlimited lines and not single-line.
            int maxLines = int.MaxValue;
            bool singleLine = false;

            // Example: TailTruncation ends with one line, singleLine false and an ellipsis at the
            // end. Head and middle truncation also turn single-line on. A mode not listed here
            // leaves Ellipsize unchanged.
            switch (lineBreakMode)
            {
                case LineBreakMode.NoWrap:
                maxLines = 1;
                textView.Ellipsize = null;
                break;

                case LineBreakMode.WordWrap:
                textView.Ellipsize = null;
                break;

                case LineBreakMode.CharacterWrap:
                textView.Ellipsize = null;
                break;

                case LineBreakMode.HeadTruncation:
                maxLines = 1;
                singleLine = true;
                textView.Ellipsize = Android.Text.TextUtils.TruncateAt.Start;
                break;

                case LineBreakMode.TailTruncation:
                maxLines = 1;
                textView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
                break;

                case LineBreakMode.MiddleTruncation:
                maxLines = 1;
                singleLine = true;
                textView.Ellipsize = Android.Text.TextUtils.TruncateAt.Middle;
                break;
            }

            // Both settings are applied after the switch, so every mode sets them. WordWrap and
            // CharacterWrap end up alike: unlimited lines and no ellipsis.
            textView.SetSingleLine(singleLine);
            textView.SetMaxLines(maxLines);
        }
    }
}
