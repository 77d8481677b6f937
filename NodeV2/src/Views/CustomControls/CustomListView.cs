/*
 * A ListView that runs a bindable command whenever any row is tapped. It recycles both cells and
 * templates, and it takes its background colour from the application's resources.
 */
using System.Windows.Input;

using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
	public class CustomListView : ListView
	{
		public CustomListView() : base(ListViewCachingStrategy.RecycleElementAndDataTemplate)
		{
			ItemTapped += OnItemTapped;
			// This needs Application.Current to exist and to define "LightBackgroundColor" as a
			// Color; otherwise building the control fails.
			BackgroundColor = (Color)Application.Current.Resources["LightBackgroundColor"];
		}

		private void OnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
		{
			// The bound parameter is passed, not the tapped item, so every row runs the same
			// command with the same argument. CanExecute is not checked.
			ActivateCommand?.Execute(ActivateCommandParameter);
		}

		public static readonly BindableProperty ActivateCommandProperty =
		BindableProperty.Create(
			propertyName: nameof(ActivateCommand),
			returnType: typeof(ICommand),
			declaringType: typeof(CustomListView),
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
			declaringType: typeof(CustomListView),
			defaultValue: default(object));

		public object ActivateCommandParameter
		{
			get { return GetValue(ActivateCommandParameterProperty); }
			set { SetValue(ActivateCommandParameterProperty, value); }
		}
	}
}
