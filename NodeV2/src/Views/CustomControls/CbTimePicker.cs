/*
 * A TimePicker that forwards a chosen time to a bindable command. Outside code calls OnTimeWasSet,
 * which logs the time and runs the command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
	public class CbTimePicker : TimePicker
	{
		public static readonly BindableProperty TimeWasSetCommandProperty =
			BindableProperty.Create(
				propertyName: nameof(TimeWasSetCommand),
				returnType: typeof(ICommand),
				declaringType: typeof(CbTimePicker),
				defaultValue: null);

		public ICommand TimeWasSetCommand
		{
			get => (ICommand)GetValue(TimeWasSetCommandProperty);
			set => SetValue(TimeWasSetCommandProperty, value);
		}

		/// <summary>
		/// The TimeSpan itself is the command parameter, and CanExecute is not checked. The log
		/// format gives "09:05" for 9 hours 5 minutes.
		/// </summary>
		public void OnTimeWasSet(TimeSpan time)
		{
			System.Diagnostics.Trace.WriteLine(this.GetType().Name + ".OnTimeWasSet: " + time.ToString("hh\\:mm"));
			TimeWasSetCommand?.Execute(time);
		}
	}
}
