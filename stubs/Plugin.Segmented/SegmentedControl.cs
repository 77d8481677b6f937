// Stands in for Plugin.Segmented.Control.SegmentedControl (Plugin.Segmented package): a row of segments with
// no drawing. Tapping a segment (SelectSegment) sets SelectedSegment first, then raises OnSegmentSelected with
// the control as sender. The control's BindingContext is passed on to its options.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Plugin.Segmented.Control
{
    public class SegmentedControl : View
    {
        public static readonly BindableProperty SelectedSegmentProperty =
            BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0);

        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        public event EventHandler<SegmentSelectEventArgs> OnSegmentSelected;

        public int SelectedSegment
        {
            get { return (int)GetValue(SelectedSegmentProperty); }
            set { SetValue(SelectedSegmentProperty, value); }
        }

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color SelectedTextColor
        {
            get { return (Color)GetValue(SelectedTextColorProperty); }
            set { SetValue(SelectedTextColorProperty, value); }
        }

        public IList<SegmentedControlOption> Children { get; } = new List<SegmentedControlOption>();

        /// <summary>
        /// The user taps the segment at this index.
        /// </summary>
        public void SelectSegment(int index)
        {
            SelectedSegment = index;
            OnSegmentSelected?.Invoke(this, new SegmentSelectEventArgs { NewValue = index });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var option in Children)
            {
                SetInheritedBindingContext(option, BindingContext);
            }
        }
    }

    public class SegmentedControlOption : Element
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    public class SegmentSelectEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }
}
