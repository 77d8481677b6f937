/*
 * Shows a row of single-digit numeric boxes and keeps the bindable Passcode equal to their joined
 * text. The number of boxes follows MaxLength, which defaults to 4, and changing it rebuilds the
 * row. Typing a digit moves focus forward, and backspace moves it back. Completing the last box
 * runs SubmitCommand. Handlers are detached before each rebuild and on Dispose, so removed boxes
 * stop calling back.
 */
using System;
using System.Linq;
using System.Windows.Input;
using NodeV2.Views.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PasscodeEntry : ContentView, IDisposable
	{
        public static readonly BindableProperty MaxLengthProperty =
				BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(PasscodeEntry), 4, BindingMode.OneWay, propertyChanged: OnMaxLengthChanged);

		/// <summary>
		/// TwoWay, so the digits joined in EntryOnTextChanged flow back to the binding source.
		/// </summary>
		public static readonly BindableProperty PasscodeProperty =
		        BindableProperty.Create("Passcode", typeof(string), typeof(PasscodeEntry), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty SubmitCommandProperty =
            BindableProperty.Create(nameof(SubmitCommand), typeof(ICommand), typeof(PasscodeEntry), defaultBindingMode: BindingMode.OneWay);

        public PasscodeEntry ()
		{
			InitializeComponent();
			// The change callback does not run for the default value, so the first row is built
			// here using MaxLength's default of 4.
			AddMaxLengthChildren(MaxLength);
            // Nothing has changed MaxLength yet at this point, so at least one box exists to take
            // focus.
            StackLayout.Children[0].Focus();

		}

		/// <summary>
		/// Unsubscribes from the entry events.
		/// </summary>
		public void Dispose()
		{
			UnsubscribeToEntryEvents();
		}
        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public string Passcode
		{
			get => (string)GetValue(PasscodeProperty);
			set => SetValue(PasscodeProperty, value);
		}

        public ICommand SubmitCommand
        {
			get => (ICommand)GetValue(SubmitCommandProperty);
			set => SetValue(SubmitCommandProperty, value);
        }

		/// <summary>
		/// Ons the maximum length changed.
		/// </summary>
		/// <param name="bindable">Bindable.</param>
		/// <param name="oldvalue">Oldvalue.</param>
		/// <param name="newvalue">Newvalue.</param>
		private static void OnMaxLengthChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var passCodeEntry = bindable as PasscodeEntry;
			// Rebuilds the row for the new length; a bindable of another type is ignored.
			passCodeEntry?.AddMaxLengthChildren((int)newvalue);
		}

		/// <summary>
		/// Adds the maximum length children.
		/// </summary>
		/// <param name="maxLength">The maximum length of the number.</param>
		private void AddMaxLengthChildren(int maxLength)
		{
			// Detaches handlers before the old boxes are cleared, so the discarded entries stop
			// raising events into this control.
			UnsubscribeToEntryEvents();
			StackLayout.Children.Clear();
			for (var i = 0; i < maxLength; i++)
			{
				var entry = new CbEntry()
				{
				    Keyboard = Keyboard.Numeric,
					MaxLength = 1,
					HorizontalTextAlignment = TextAlignment.Center,
					Margin = 1,
					WidthRequest = 50,
					BackgroundColor = (Color)Application.Current.Resources["LightBackgroundColor"],
					TextColor = (Color)Application.Current.Resources["DarkTextColor"]
                };
				StackLayout.Children.Add(entry);
			}
			SubscribeToEntryEvents();
		}

		/// <summary>
		/// Subscribes to entry events.
		/// </summary>
		private void SubscribeToEntryEvents()
		{
			// The row only ever holds the CbEntry boxes added in AddMaxLengthChildren, so the cast
			// in the loop holds.
			foreach (CbEntry entry in StackLayout.Children)
			{
				entry.TextChanged += EntryOnTextChanged;
                entry.KeyPressed += OnKeyPressed;
			}
            var last = StackLayout.Children.LastOrDefault() as CbEntry;
            // Only the last box submits. With a length of 0 there is no last box, so no submit
            // handler is attached.
            if (last != null) last.Completed += OnPassCodeSubmitted;

        }

		/// <summary>
		/// Unsubscribes to entry events.
		/// </summary>
		private void UnsubscribeToEntryEvents()
		{
			foreach (CbEntry entry in StackLayout.Children)
			{
				entry.TextChanged -= EntryOnTextChanged;
                entry.KeyPressed -= OnKeyPressed;
            }
            var last = StackLayout.Children.LastOrDefault() as CbEntry;
            if (last != null) last.Completed -= OnPassCodeSubmitted;

        }

        private void OnPassCodeSubmitted(object sender, EventArgs e)
        {
            this.SubmitCommand?.Execute(null);
        }

        private void OnKeyPressed(object sender, KeyPressedEventArgs e)
        {
            var entry = (CbEntry)sender;
            var index = StackLayout.Children.IndexOf(entry);
            if (e.KeyType == KeyType.Backspace)
			{
                // Focus on previous
				var prevIdx = index - 1;
				if (prevIdx >= 0)
				{
					var prevEntry = StackLayout.Children[prevIdx] as CbEntry;
					if (prevEntry != null)
					{
                        // KeyPressed on the previous box is detached while it is cleared and
                        // focused, then reattached. Clearing it still raises its TextChanged. For
                        // a backspace in box 2, box 1 is emptied, its TextChanged moves focus to
                        // box 0, and the Focus call below returns focus to box 1.
                        prevEntry.KeyPressed -= OnKeyPressed;
						prevEntry.Text = string.Empty;
						prevEntry.Focus();
                        prevEntry.KeyPressed += OnKeyPressed;
                    }
				}
			}
        }

        /// <summary>
        /// Entrys the on text changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="ea">Ea.</param>
        private void EntryOnTextChanged(object sender, TextChangedEventArgs ea)
		{
			var currentEntry = (CbEntry)sender;
			var index = StackLayout.Children.IndexOf(currentEntry);

			// Backspace
            if (ea.OldTextValue != null && ea.OldTextValue.Length == 1 && ea.NewTextValue.Length == 0)
			{
                // Focus on previous
                var prevIdx = index - 1;
				if (prevIdx >= 0)
				{
					StackLayout.Children[prevIdx].Focus();
				}
			}

			if (ea.NewTextValue.Length >= 1)
			{
				// Keeps only the newest character. A box holding "3" that receives "7" reads "37"
				// and is reset to "7".
				currentEntry.Text = ea.NewTextValue[ea.NewTextValue.Length - 1].ToString();
                // Focus next
                var nextIdx = index + 1;
				// The last box keeps focus, since there is no next box.
				if (nextIdx < StackLayout.Children.Count)
				{
					StackLayout.Children[nextIdx].Focus();
				}
			}

			// Empty boxes add nothing, so boxes "1", "" and "3" give "13".
			Passcode = string.Join("", StackLayout.Children.OfType<CbEntry>().Select(e => e.Text));
		}
	}

}
