/*
 * Shows four tappable dot swatches and, for the selected one, the running time and description of
 * the matching entry in a bound list of daily watering schedules. Setting WateringSchedule runs
 * OnScheduleChanged, which caches the list and refreshes the labels. Each tap advances the shared
 * index _currentSwatch, wrapping from 3 back to 0, then recolors the dots and refreshes the
 * labels.
 */
using System;
using System.Collections.Generic;
using NodeV2.ViewModels.Dashboard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WateringTimeSwatch : ContentView
    {
        /// <summary>
        /// Selected swatch, from 0 to 3; SetDisplay also uses it as the index into the schedule
        /// list.
        /// </summary>
        private int _currentSwatch;
        private List<DailyWateringScheduleViewModel> _wateringSchedule;

        protected internal Color _secondaryColor = (Color) Application.Current.Resources["SecondaryColor"];
        protected internal Color _primaryColor = (Color) Application.Current.Resources["PrimaryColor"];

        public WateringTimeSwatch()
        {
            _currentSwatch = 0;
            InitializeComponent();
        }

        public static readonly BindableProperty WateringScheduleProperty = BindableProperty.Create(nameof(WateringSchedule), typeof(List<DailyWateringScheduleViewModel>), typeof(StationStateOverlay), null, BindingMode.TwoWay, null, OnScheduleChanged);

        public List<DailyWateringScheduleViewModel> WateringSchedule
        {
            get => (List<DailyWateringScheduleViewModel>) GetValue(WateringScheduleProperty);

            set => SetValue(WateringScheduleProperty, value);
        }

        private static void OnScheduleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (WateringTimeSwatch) bindable;
            // Cached so SetDisplay can read the list without going through GetValue.
            control._wateringSchedule = (List<DailyWateringScheduleViewModel>) newvalue;
            control.SetDisplay();
        }


        private void OnTapped(object sender, EventArgs e)
        {
            // Wraps after the fourth swatch: when it is 3, (3 + 1) % 4 gives 0.
            _currentSwatch = (_currentSwatch + 1) % 4;
            // Recoloring is queued to the main thread, so it may run after SetDisplay below has
            // already updated the labels.
            Device.BeginInvokeOnMainThread(SetColors);
            SetDisplay();
        }

        private void SetColors()
        {
            // Every dot is grayed first so that only the selected one ends up blue.
            ResetColors();

            switch (_currentSwatch)
            {
                case 0:
                    Swatch1.ResourceId = "NodeV2.Resources.Drawable.ic_dot_blue.svg";
                    break;
                case 1:
                    Swatch2.ResourceId = "NodeV2.Resources.Drawable.ic_dot_blue.svg";
                    break;
                case 2:
                    Swatch3.ResourceId = "NodeV2.Resources.Drawable.ic_dot_blue.svg";
                    break;
                case 3:
                    Swatch4.ResourceId = "NodeV2.Resources.Drawable.ic_dot_blue.svg";
                    break;
            }
        }

        private void ResetColors()
        {
            Swatch1.ResourceId = "NodeV2.Resources.Drawable.ic_dot_gray.svg";
            Swatch2.ResourceId = "NodeV2.Resources.Drawable.ic_dot_gray.svg";
            Swatch3.ResourceId = "NodeV2.Resources.Drawable.ic_dot_gray.svg";
            Swatch4.ResourceId = "NodeV2.Resources.Drawable.ic_dot_gray.svg";
        }

        private void SetDisplay()
        {
            // With a null list, or with fewer entries than the selected index (index 3 on a 2-item
            // list, say), the labels keep their previous text.
            if (_wateringSchedule == null || _currentSwatch >= _wateringSchedule.Count)
            {
                return;
            }

            RunningTime.Text = _wateringSchedule[_currentSwatch].RunningTime;
            Description.Text = _wateringSchedule[_currentSwatch].Description;
        }
    }
}
