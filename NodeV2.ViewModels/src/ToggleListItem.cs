/*
 * Text list row for a switch: IsOn holds the displayed state, and ToggleCommand with its parameter
 * is what a binding runs. All three raise change notifications when set.
 */
using Xamarin.Forms;

namespace NodeV2.ViewModels
{
    public class ToggleListItem : TextListItem
    {
        private bool _isOn;
        public bool IsOn
        {
            get { return _isOn; }
            set { SetProperty(ref _isOn, value); }
        }

        private Command _toggleCommand;
        public Command ToggleCommand
        {
            get { return _toggleCommand; }
            set { SetProperty(ref _toggleCommand, value); }
        }

        private object _toggleCommandParameter;
        public object ToggleCommandParameter
        {
            get { return _toggleCommandParameter; }
            set { SetProperty(ref _toggleCommandParameter, value); }
        }

    }
}
