/*
 * Lets a user pick hours, minutes and seconds from three index-based pickers and keeps that choice
 * in sync with a two-way bindable TimeSpan. When the user changes a picker, the three indexes are
 * read back into a new TimeSpan. When the TimeSpan changes, the property callback sets the three
 * indexes, with the handlers detached meanwhile so those writes do not feed back. The handlers are
 * attached in the constructor and removed by Dispose.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HourMinuteSecondTimePicker : ContentView, IDisposable
    {
        /// <summary>
        /// TwoWay by default so picker edits flow back to the bound source; every change goes
        /// through SelectedTimeChanged.
        /// </summary>
        public static readonly BindableProperty TimeSpanProperty = BindableProperty.Create(
            propertyName: "TimeSpan",
            returnType: typeof(TimeSpan),
            declaringType: typeof(HourMinuteSecondTimePicker),
            defaultBindingMode: BindingMode.TwoWay,
            defaultValue: default(TimeSpan),
            propertyChanged: SelectedTimeChanged);

        /// <summary>
        /// Defaults to true and binds one-way.
        /// </summary>
        public static readonly BindableProperty ShouldShowSecondsProperty = BindableProperty.Create(
            propertyName: "ShouldShowSeconds",
            returnType: typeof(bool),
            declaringType: typeof(HourMinuteSecondTimePicker),
            defaultBindingMode: BindingMode.OneWay,
            defaultValue: true);

        public HourMinuteSecondTimePicker()
        {
            InitializeComponent();

            // Each list starts at 0, so an index equals its value: index 5 means 5 hours. Hours
            // run 0 through 12.
            HoursPicker.ItemsSource = Enumerable.Range(0, 13).ToList();
            MinutesPicker.ItemsSource = Enumerable.Range(0, 60).ToList();
            SecondsPicker.ItemsSource = Enumerable.Range(0, 60).ToList();

            // Attached only after the item sources are filled.
            SubscribeToIndexChanged(this);
        }

        /// <summary>
        /// Detaches the same three handlers the constructor attached.
        /// </summary>
        public void Dispose() => UnsubscribeFromIndexChanged(this);

        public TimeSpan TimeSpan
        {
            set => SetValue(TimeSpanProperty, value);
            get => (TimeSpan)GetValue(TimeSpanProperty);
        }

        public bool ShouldShowSeconds
        {
            set => SetValue(ShouldShowSecondsProperty, value);
            get => (bool)GetValue(ShouldShowSecondsProperty);
        }

        private void OnSelectedIndexChanged(object sender, int args)
        {
            // A negative index, such as an unset selection, is clamped to 0, so an unset picker
            // counts as zero.
            SelectedHour = Math.Max(Convert.ToInt32(HoursPicker.SelectedIndex), 0);
            SelectedMinute = Math.Max(Convert.ToInt32(MinutesPicker.SelectedIndex), 0);
            SelectedSecond = Math.Max(Convert.ToInt32(SecondsPicker.SelectedIndex), 0);

            // For example, indexes 1, 30 and 15 give 01:30:15. Setting this fires
            // SelectedTimeChanged, which writes the same indexes back with the handlers detached.
            TimeSpan = new TimeSpan(SelectedHour, SelectedMinute, SelectedSecond);
        }

        public int SelectedHour { set; get; }

        public int SelectedMinute { set; get; }

        public int SelectedSecond { set; get; }

        private static void SelectedTimeChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var myControl = (HourMinuteSecondTimePicker)bindable;

            // Without detaching, each index assignment below would re-enter OnSelectedIndexChanged
            // and store a partly updated TimeSpan.
            UnsubscribeFromIndexChanged(myControl);

            var timeSpan = (TimeSpan)newvalue;
            // Uses the component parts, so 1:05:30 selects indexes 1, 5 and 30.
            myControl.HoursPicker.SelectedIndex = timeSpan.Hours;
            myControl.MinutesPicker.SelectedIndex = timeSpan.Minutes;
            myControl.SecondsPicker.SelectedIndex = timeSpan.Seconds;

            SubscribeToIndexChanged(myControl);
        }

        /// <summary>
        /// Static and taking the control so the static property callback can share it with the
        /// constructor.
        /// </summary>
        private static void SubscribeToIndexChanged(HourMinuteSecondTimePicker self)
        {
            self.HoursPicker.SelectedIndexChanged += self.OnSelectedIndexChanged;
            self.MinutesPicker.SelectedIndexChanged += self.OnSelectedIndexChanged;
            self.SecondsPicker.SelectedIndexChanged += self.OnSelectedIndexChanged;
        }

        private static void UnsubscribeFromIndexChanged(HourMinuteSecondTimePicker self)
        {
            self.HoursPicker.SelectedIndexChanged -= self.OnSelectedIndexChanged;
            self.MinutesPicker.SelectedIndexChanged -= self.OnSelectedIndexChanged;
            self.SecondsPicker.SelectedIndexChanged -= self.OnSelectedIndexChanged;
        }
    }
}
