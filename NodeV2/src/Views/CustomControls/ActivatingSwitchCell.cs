/*
 * Runs a bindable command whenever the switch in this table cell is toggled. The command and its
 * argument are set through the two bindable properties below, and toggling the switch is the only
 * thing that triggers the command.
 */
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;

namespace NodeV2.Views.CustomControls
{
	public class ActivatingSwitchCell : SwitchCell
	{
		public ActivatingSwitchCell()
		{
			// The handler is attached once, in the constructor, so every toggle in either
			// direction reaches Changed.
			OnChanged += Changed;   
		}

		public static readonly BindableProperty ActivateCommandProperty =
		BindableProperty.Create(
			propertyName: nameof(ActivateCommand),
			returnType: typeof(ICommand),
			declaringType: typeof(ActivatingViewCell),
			defaultValue: default(ICommand));

		public ICommand ActivateCommand
		{
			get { return (ICommand)GetValue(ActivateCommandProperty); }
			set { SetValue(ActivateCommandProperty, value); }
		}

		public static readonly BindableProperty ActivateCommandParameterProperty =
		BindableProperty.Create(
			propertyName: nameof(ActivateCommandParameter),
			returnType: typeof(object),
			declaringType: typeof(ActivatingViewCell),
			defaultValue: default(object));

		public object ActivateCommandParameter
		{
			get { return GetValue(ActivateCommandParameterProperty); }
			set { SetValue(ActivateCommandParameterProperty, value); }
		}

		protected void Changed(object sender, ToggledEventArgs args)
		{
			// The new on/off state in args is not passed on; the command always receives
			// ActivateCommandParameter. CanExecute is not consulted, and a null command does
			// nothing.
			ActivateCommand?.Execute(ActivateCommandParameter);
		}
	}
}
