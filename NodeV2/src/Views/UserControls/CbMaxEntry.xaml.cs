/*
 * Limits an inner entry's text to MaxBytes bytes of UTF-8, not to a character count. User edits
 * arrive through the entry's TextChanged event. Text that fits is copied to the two-way Text
 * property. Text that is too long shows the error icon and puts the entry back to its previous
 * text. Text, Placeholder, PlaceholderColor and FontSize are pushed down to the entry by their
 * change callbacks.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CbMaxEntry : ContentView, IDisposable
    {
        /// <summary>
        /// Set just before the old text is written back into the entry, so that the TextChanged
        /// event raised by that write is skipped once rather than checked again.
        /// </summary>
        private bool triggeringChange = false;

        public CbMaxEntry()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent because that call creates the entry field;
            // Dispose detaches this same handler.
            this.entry.TextChanged += Entry_TextChanged;
        }

		public void Dispose()
		{
			if (this.entry != null)
				this.entry.TextChanged -= Entry_TextChanged;
		}

		private void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
            OnTextChanged(e.OldTextValue, e.NewTextValue);
        }

		#region define accessors for MaxBytesProperty

		/// <summary>
		/// With the default of 0, any non-empty text is over the limit and is rejected.
		/// </summary>
		public static readonly BindableProperty MaxBytesProperty = BindableProperty.Create(
			propertyName: "MaxBytes",
			returnType: typeof(int),
			declaringType: typeof(CbMaxEntry),
			defaultValue: default(int),
			defaultBindingMode: BindingMode.OneWay);

		public int MaxBytes
		{
			get { return (int)GetValue(MaxBytesProperty); }
			set { SetValue(MaxBytesProperty, value); }
		}

		#endregion

		#region define accessors for TextProperty

		/// <summary>
		/// Two-way, so text accepted in OnTextChanged flows back to the bound source.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(
			propertyName: "Text",
			returnType: typeof(string),
			declaringType: typeof(CbMaxEntry),
			defaultValue: string.Empty,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: NotifyOnTextChanged);

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Writing the entry raises its TextChanged, so text set from outside also goes through the
		/// byte check.
		/// </summary>
		private static void NotifyOnTextChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((CbMaxEntry)bindable).entry.Text = (string)newValue;
		}
		#endregion

		#region define accessors for PlaceholderProperty

		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
			propertyName: "Placeholder",
			returnType: typeof(string),
			declaringType: typeof(CbMaxEntry),
			defaultValue: string.Empty,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: NotifyOnPlaceholderChanged);

		public string Placeholder
		{
			get { return (string)GetValue(PlaceholderProperty); }
			set { SetValue(PlaceholderProperty, value); }
		}

		private static void NotifyOnPlaceholderChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((CbMaxEntry)bindable).entry.Placeholder = (string)newValue;
		}

		#endregion

		#region define accessors for PlaceholderColorProperty

		public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(
			propertyName: "PlaceholderColor",
			returnType: typeof(Color),
			declaringType: typeof(CbMaxEntry),
			defaultValue: default(Color),
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: NotifyOnPlaceholderColorChanged);

		public Color PlaceholderColor
		{
			get { return (Color)GetValue(PlaceholderColorProperty); }
			set { SetValue(PlaceholderColorProperty, value); }
		}

		private static void NotifyOnPlaceholderColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((CbMaxEntry)bindable).entry.PlaceholderColor = (Color)newValue;
		}

		#endregion

		#region define accessors for FontSizeProperty

		/// <summary>
		/// Change callbacks run only when a value changes, so this -1.0 default is never copied to
		/// the entry; the entry keeps its own size until FontSize is set.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty =
	BindableProperty.Create(
		propertyName: nameof(FontSize),
		returnType: typeof(double),
		declaringType: typeof(CbMaxEntry),
		defaultValue: -1.0,
		defaultBindingMode: BindingMode.OneWay,
		propertyChanged: OnFontSizeChanged);

		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize
		{
			get { return (double)GetValue(FontSizeProperty); }
			set { SetValue(FontSizeProperty, value); }
		}

		private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((CbMaxEntry)bindable).entry.FontSize = (double)newValue;
		}
		#endregion
		#region notification

		/// <summary>
		/// CallerMemberName fills memberName, so the trace shows which handler reported the change.
		/// </summary>
		private void OnTextChanged(string oldTextValue, string newTextValue, [CallerMemberName] string memberName = null)
        {
            Trace.WriteLine($"### {memberName} Text={this.Text} entry={this.entry.Text} ({oldTextValue}->{newTextValue})");

            // Null text skips the byte check and is copied to Text as it is.
            if (newTextValue == null)
            {
                if (this.Text != newTextValue)
                {
                    this.Text = newTextValue;
                }
                return;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(newTextValue);
            // This is the echo of the revert below; clearing the flag here means only that one
            // event is ignored.
            if (this.triggeringChange)
            {
                this.triggeringChange = false;
                return;
            }

            // Text of exactly MaxBytes bytes passes neither test, so the icon keeps its current
            // state while the text is still accepted.
            if (bytes.Length < this.MaxBytes)
            {
                this.errorIcon.IsVisible = false;
            }
            // With MaxBytes 6, "abcé" is 5 bytes and is accepted; typing another "é" makes 7
            // bytes, so the icon shows and the entry returns to "abcé".
            if (bytes.Length > this.MaxBytes)
            {
                this.errorIcon.IsVisible = true;
                this.triggeringChange = true;
                this.entry.Text = oldTextValue;
            }
            else
            {
                // Comparing first avoids setting Text to an equal value, which would only run
                // NotifyOnTextChanged to write the same string back.
                if (this.Text != newTextValue)
                {
                    this.Text = newTextValue;
                }
            }
        }

        #endregion
    }
}
