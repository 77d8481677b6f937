// Stands in for Xamarin.Plugin.Calendar.Controls.Calendar (Xamarin.Plugin.Calendar package): a month calendar
// with no drawing. It follows its EventCollection when the collection is changed after binding and reports
// the change as a change of Events.
using System;
using Xamarin.Forms;
using Xamarin.Plugin.Calendar.Models;

namespace Xamarin.Plugin.Calendar.Controls
{
    public class Calendar : View
    {
        public static readonly BindableProperty EventsProperty =
            BindableProperty.Create(nameof(Events), typeof(EventCollection), typeof(Calendar), null,
                propertyChanged: (b, o, n) => ((Calendar)b).OnEventsChanged((EventCollection)o, (EventCollection)n));

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime), typeof(Calendar), DateTime.Today);

        public static readonly BindableProperty MonthProperty =
            BindableProperty.Create(nameof(Month), typeof(int), typeof(Calendar), DateTime.Today.Month);

        public EventCollection Events
        {
            get { return (EventCollection)GetValue(EventsProperty); }
            set { SetValue(EventsProperty, value); }
        }

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public int Month
        {
            get { return (int)GetValue(MonthProperty); }
            set { SetValue(MonthProperty, value); }
        }

        /// <summary>
        /// Plain properties here, so they cannot be bound and a change raises no PropertyChanged;
        /// in the plugin they are bindable properties.
        /// </summary>
        public bool FooterSectionVisible { get; set; }

        public bool OtherMonthDayIsVisible { get; set; }

        public bool ShowYearPicker { get; set; }

        public bool SwipeUpToHideEnabled { get; set; }

        public Color DisabledDayColor { get; set; }

        public Color EventIndicatorColor { get; set; }

        public Color SelectedDayBackgroundColor { get; set; }

        public Color EventIndicatorTextColor { get; set; }

        public Color DeselectedDayTextColor { get; set; }

        public Color TodayTextColor { get; set; }

        public Color TodayFillColor { get; set; }

        public Color MonthLabelColor { get; set; }

        void OnEventsChanged(EventCollection oldEvents, EventCollection newEvents)
        {
            if (oldEvents != null)
            {
                oldEvents.CollectionChanged -= OnEventCollectionChanged;
            }

            if (newEvents != null)
            {
                newEvents.CollectionChanged += OnEventCollectionChanged;
            }
        }

        void OnEventCollectionChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(Events));
    }
}
