/*
 * A list cell that turns a switch's Toggled event into a bindable command call. Text, On,
 * ToggleCommand and ToggleCommandParameter are bindable properties that callers set through
 * bindings. The handler is attached each time the cell appears and removed when it disappears, so
 * the command only fires while the cell is on screen. Each toggle first asks the command whether
 * it can run with the current parameter.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
 	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CbSwitchCell : ViewCell, IDisposable
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                nameof(Text),
                typeof(string),
                typeof(CbSwitchCell),
                string.Empty,
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// On defaults to false and binds two-way, so a value set on this property flows back to
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty OnProperty =
            BindableProperty.Create(
                nameof(On),
                typeof(bool),
                typeof(CbSwitchCell),
                false,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// This property and the parameter below have no default value, so ToggleCommand stays null
        /// until it is bound, and Toggle_Toggled allows for that.
        /// </summary>
        public static readonly BindableProperty ToggleCommandProperty =
            BindableProperty.Create(
                nameof(ToggleCommand),
                typeof(ICommand),
                typeof(CbSwitchCell));

        public static readonly BindableProperty ToggleCommandParameterProperty =
            BindableProperty.Create(
                nameof(ToggleCommandParameter),
                typeof(object),
                typeof(CbSwitchCell));

        public CbSwitchCell()
        {
            Trace.WriteLine($"{nameof(CbSwitchCell)} Ctor {GetHashCode()}");
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Trace.WriteLine($"{nameof(CbSwitchCell)} OnAppearing {this.GetHashCode()}");

            // The handler is removed again in OnDisappearing, so each appearance adds exactly one
            // handler; without that removal, a cell that reappears would run the command several
            // times per toggle.
            toggle.Toggled += Toggle_Toggled;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Trace.WriteLine($"{nameof(CbSwitchCell)} OnDisappearing {this.GetHashCode()}");

            if (toggle != null)
            {
                toggle.Toggled -= Toggle_Toggled;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Only writes a trace line; it releases nothing and does not detach the Toggled handler.
        /// </summary>
        public void Dispose()
        {
            Trace.WriteLine($"{nameof(CbSwitchCell)} Dispose {this.GetHashCode()}");
        }

        public string Text
        {
            set => SetValue(TextProperty, value);
            get => (string)GetValue(TextProperty);
        }

        public bool On
        {
            set => SetValue(OnProperty, value);
            get => (bool)GetValue(OnProperty);
        }

        public ICommand ToggleCommand
        {
            set => SetValue(ToggleCommandProperty, value);
            get => (ICommand)GetValue(ToggleCommandProperty);
        }

        public object ToggleCommandParameter
        {
            set { SetValue(ToggleCommandParameterProperty, value); }
            get { return GetValue(ToggleCommandParameterProperty); }
        }

        private void Toggle_Toggled(object sender, ToggledEventArgs e)
        {
            // Comparing with true treats a null command as not executable, so the toggle is then
            // ignored.
            if (ToggleCommand?.CanExecute(ToggleCommandParameter) == true)
            {
                ToggleCommand?.Execute(ToggleCommandParameter);
            }
        }
    }
}
