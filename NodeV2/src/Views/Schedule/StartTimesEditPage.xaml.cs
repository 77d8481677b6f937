/*
 * Code-behind for a Xamarin.Forms page where setting ViewModel also sets the page's binding
 * context, plus an event handler that moves focus to the StartTimePicker control.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Schedule
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartTimesEditPage : NodeV2.Views.UserControls.BusyContentPage, NodeV2.ViewModels.Infrastructure.IViewFor<NodeV2.ViewModels.Schedule.StartTimesEditPageViewModel>, NodeV2.ViewModels.Infrastructure.IViewFor

    {
        private NodeV2.ViewModels.Schedule.StartTimesEditPageViewModel vm;

        public NodeV2.ViewModels.Schedule.StartTimesEditPageViewModel ViewModel
        {
            get { return vm; }
            // Assigning null clears the binding context as well.
            set
            {
                vm = value;
                BindingContext = vm;
            }
        }
        public StartTimesEditPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sender and event arguments are ignored.
        /// </summary>
        void FocusTimePicker(object sender, EventArgs e)
        {
            StartTimePicker.Focus();
        }
    }
}
