/*
 * A list cell that shows a text label and an icon, where a tap flips a selection flag and the
 * icon's visibility follows that flag. Each bindable property with a change callback copies the
 * new value onto a child element of the cell's markup (Label, IconLabel or ToggleLayout), so
 * values reach the visuals only through those callbacks. A tap toggles IsSelected only while
 * ToggleOnTapped is true, and runs Command with CommandParameter only when that tap turns
 * selection on.
 */
using System;
using System.Windows.Input;
using NodeV2.Views.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ToggleViewCell : CbViewCell
	{
		/// <summary>
		/// Defaults to true, so a new cell toggles on tap unless a binding turns this off.
		/// </summary>
		public static readonly BindableProperty ToggleOnTappedProperty = BindableProperty.Create(nameof(ToggleOnTapped), typeof(bool), typeof(ToggleViewCell), true, BindingMode.TwoWay, null, ToggleOnTappedChanged);
		public ToggleViewCell()
		{
			InitializeComponent();
		}

		public bool ToggleOnTapped
		{
			get { return (bool)GetValue(ToggleOnTappedProperty); }
			set { SetValue(ToggleOnTappedProperty, value); }
		}

		private static void ToggleOnTappedChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			ToggleViewCell view = (ToggleViewCell)bindable;
			// A null new value is read as false.
			view.ToggleOnTapped = (bool?)newvalue ?? false;
		}

		/// <summary>
		/// Two-way, so a selection changed by a tap flows back to the bound source.
		/// </summary>
		public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ToggleViewCell), false, BindingMode.TwoWay, null, IsSelectedChanged);
		public bool IsSelected
		{
			get { return (bool?)GetValue(IsSelectedProperty) ?? false; }
			set { SetValue(IsSelectedProperty, value); }
		}

		private static void IsSelectedChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			ToggleViewCell view = (ToggleViewCell)bindable;
			// The icon is shown only while the cell is selected, and a null value hides it.
			view.IconLabel.IsVisible = (bool?)newvalue ?? false;
		}

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ToggleViewCell), "", BindingMode.TwoWay, null, TextChanged);
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		private static void TextChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			ToggleViewCell view = (ToggleViewCell)bindable;
			// A null value clears the label text.
			view.Label.Text = newvalue?.ToString();
		}

		public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(ToggleViewCell), "", BindingMode.TwoWay, null, IconChanged);
		public string Icon
		{
			get { return (string)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		private static void IconChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			ToggleViewCell view = (ToggleViewCell)bindable;
			// The icon string is handed to IconLabel as its resource identifier, and null passes
			// through unchanged.
			view.IconLabel.ResourceId = newvalue?.ToString();
		}

		public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(ToggleViewCell), Color.Default, BindingMode.TwoWay, null, IconColorChanged);
		public Color IconColor
		{
			get { return (Color)GetValue(IconColorProperty); }
			set { SetValue(IconColorProperty, value); }
		}

		private static void IconColorChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			ToggleViewCell view = (ToggleViewCell)bindable;
			view.IconLabel.FillColor = (Color)newvalue;
		}

		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ToggleViewCell), true, BindingMode.TwoWay, null, VisibleChanged);
		public bool IsVisible
		{
			get { return (bool)GetValue(IsVisibleProperty); }
			set { SetValue(IsVisibleProperty, value); }
		}
		private static void VisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			ToggleViewCell view = (ToggleViewCell)bindable;
			// Visibility is applied to the inner layout rather than to the cell itself, and a null
			// value hides it.
			view.ToggleLayout.IsVisible = (bool?)newvalue ?? false;
		}

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ToggleViewCell), null, BindingMode.OneWay);
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ToggleViewCell), null, BindingMode.OneWay);
		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		/// <summary>
		/// For example, with ToggleOnTapped true and IsSelected false, a tap sets IsSelected true,
		/// shows the icon through IsSelectedChanged and runs Command. A second tap sets it false,
		/// hides the icon and runs nothing.
		/// </summary>
		private void OnViewCellTapped(object sender, EventArgs e)
		{
			if (ToggleOnTapped)
			{
				IsSelected = !IsSelected;
				if (IsSelected)
				{
					// When Command is null, the tap still toggles selection but nothing is
					// executed.
					Command?.Execute(CommandParameter);
				}
			}
		}
	}
}
