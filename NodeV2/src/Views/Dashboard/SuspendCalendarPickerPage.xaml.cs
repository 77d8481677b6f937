/*
 * Shows a calendar with today's date highlighted in the app's shared colours, and exposes a view
 * model that also becomes the page's binding context, so XAML bindings resolve against whatever
 * model is assigned.
 */
using System;
using System.Collections.Generic;
using NodeV2.Language;
using NodeV2.Services;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Infrastructure;
using XamForms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;

namespace NodeV2.Views.Dashboard {
    /// <summary>
    /// Suspend calendar picker page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuspendCalendarPickerPage : IViewFor<SuspendPageCalendarPickerViewModel> {
        /// <summary>
        /// View model backing field.
        /// </summary>
        SuspendPageCalendarPickerViewModel _viewModel;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SuspendCalendarPickerPage () {
            // Must run first, because it builds the XAML tree and sets the Calendar field used
            // below.
            InitializeComponent ();

            // DateTime.Today is read once, so the highlight stays on that day if the page outlives
            // midnight.
            var currentDate = new SpecialDate (DateTime.Today) {
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                BorderColor = (Color)Application.Current.Resources["PrimaryColor"],
                TextColor = (Color)Application.Current.Resources["LightOnDarkTextColor"],
            };

            // A new list replaces any special dates set in XAML, leaving today as the only marked
            // day.
            Calendar.SpecialDates = new List<SpecialDate> { currentDate };
        }

        /// <summary>
        /// View model.
        /// </summary>
        public SuspendPageCalendarPickerViewModel ViewModel {
            get => _viewModel;
            set {
                _viewModel = value;
                // The getter returns this same object, so reading ViewModel yields exactly what
                // the bindings use.
                BindingContext = _viewModel;
            }
        }
    }
}
