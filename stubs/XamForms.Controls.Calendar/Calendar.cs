// Stands in for XamForms.Controls.Calendar and SpecialDate (XamForms.Controls.Calendar package): a month
// calendar with no drawing. Tapping a day (SelectDate) writes SelectedDate first, then runs DateCommand;
// days outside MinDate..MaxDate cannot be tapped when DisableDatesLimitToMaxMinRange is set.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class Calendar : View
    {
        public static readonly BindableProperty MinDateProperty =
            BindableProperty.Create(nameof(MinDate), typeof(DateTime), typeof(Calendar), DateTime.MinValue);

        public static readonly BindableProperty MaxDateProperty =
            BindableProperty.Create(nameof(MaxDate), typeof(DateTime), typeof(Calendar), DateTime.MaxValue);

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime), typeof(Calendar), default(DateTime), BindingMode.TwoWay);

        public static readonly BindableProperty DateCommandProperty =
            BindableProperty.Create(nameof(DateCommand), typeof(ICommand), typeof(Calendar), null);

        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public ICommand DateCommand
        {
            get { return (ICommand)GetValue(DateCommandProperty); }
            set { SetValue(DateCommandProperty, value); }
        }

        public bool DisableDatesLimitToMaxMinRange { get; set; }

        /// <summary>
        /// SpecialDates and the colours below are only stored and never drawn, whereas
        /// XamForms.Controls.Calendar declares them as bindable properties and paints with them, so
        /// bindings to them do not work here.
        /// </summary>
        public List<SpecialDate> SpecialDates { get; set; }

        public Color BorderColor { get; set; }

        public Color DisabledBorderColor { get; set; }

        public Color DisabledTextColor { get; set; }

        public Color SelectedBackgroundColor { get; set; }

        public Color SelectedBorderColor { get; set; }

        public Color SelectedTextColor { get; set; }

        public Color TitleLabelTextColor { get; set; }

        public Color TitleLeftArrowTextColor { get; set; }

        public Color TitleRightArrowTextColor { get; set; }

        /// <summary>
        /// The user taps a day: false when the day is disabled.
        /// </summary>
        public bool SelectDate(DateTime date)
        {
            if (DisableDatesLimitToMaxMinRange && (date.Date < MinDate.Date || date.Date > MaxDate.Date))
            {
                return false;
            }

            SelectedDate = date.Date;
            if (DateCommand?.CanExecute(date.Date) ?? false)
            {
                DateCommand.Execute(date.Date);
            }

            return true;
        }
    }

    public class SpecialDate
    {
        public SpecialDate(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; }

        public FontAttributes FontAttributes { get; set; }

        public Color BackgroundColor { get; set; }

        public Color BorderColor { get; set; }

        public Color TextColor { get; set; }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
