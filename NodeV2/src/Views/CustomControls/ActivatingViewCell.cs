/*
 * Runs a bindable command when this custom-layout list cell is tapped. The command and its
 * argument are bindable, and OnTapped checks CanExecute before running the command.
 */
using System.Windows.Input;

using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
	public class ActivatingViewCell : ViewCell
	{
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

		protected override void OnTapped()
		{
			// If ActivateCommand is null, the null-conditional gives null and "?? false" turns it
			// into false, so nothing runs. The command runs only when CanExecute accepts the same
			// parameter that Execute will get.
			if (ActivateCommand?.CanExecute(ActivateCommandParameter) ?? false)
			{
				ActivateCommand?.Execute(ActivateCommandParameter);
			}

			// Calling the base method after the command keeps the cell's ordinary Tapped event
			// firing, whether or not the command ran.
			base.OnTapped();
		}
	}
}
