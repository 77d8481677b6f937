/*
 * Shows or hides a slider table section in response to the view model's IsGlobalAdjustVisible
 * change notifications. The constructor keeps both sections and starts with the slider removed.
 * Setting ViewModel binds the page to it and subscribes to its changes, which Dispose undoes.
 */
using System;
using System.ComponentModel;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Settings;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeasonalAdjustPage : BusyContentPage, IViewFor<SeasonalAdjustPageViewModel>, IDisposable
    {
        /// <summary>
        /// References kept so a section removed from the root can be added back later.
        /// </summary>
        readonly TableSection _slider;
        readonly TableSection _monthly;
        SeasonalAdjustPageViewModel _vm;

        public SeasonalAdjustPage()
        {
            InitializeComponent();
            _slider = SliderSection;
            _monthly = MonthlySection;
            // The slider starts hidden and returns only after a notification.
            TableView.Root.Remove(_slider);
        }

        public void Dispose()
        {
            if (_vm != null)
            {
                _vm.PropertyChanged -= VmPropertyChanged;
            }
        }

        public SeasonalAdjustPageViewModel ViewModel
        {
            get => _vm;
            set
            {
                _vm = value;
                BindingContext = _vm;
                _vm.PropertyChanged += VmPropertyChanged;
            }
        }

        void VmPropertyChanged(object sender, PropertyChangedEventArgs ea)
        {
            // Each notification flips the slider's presence in the root without reading the
            // property's new value.
            if (ea.PropertyName == nameof(_vm.IsGlobalAdjustVisible))
            {
                ToggleGlobalAdjustSliderVisibility(sender, ea);
            }
        }

        void ToggleGlobalAdjustSliderVisibility(object sender, EventArgs e)
        {
            if (TableView.Root.Contains(_slider))
            {
                TableView.Root.Remove(_slider);
            }
            else
            {
                // Add appends at the end, so monthly is taken out and re-added to keep the slider
                // above it.
                TableView.Root.Remove(_monthly);
                TableView.Root.Add(_slider);
                TableView.Root.Add(_monthly);
            }
        }
    }
}
