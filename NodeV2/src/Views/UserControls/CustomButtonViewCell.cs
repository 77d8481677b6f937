/*
 * A list cell whose only content is a label tied to the cell's own Text and TextColor, so setting
 * or binding those on the cell updates the label.
 */
using NodeV2.Views.CustomControls;
using Xamarin.Forms;

namespace NodeV2.Views.UserControls
{
    /// <summary>
    /// Cell showing Text in TextColor like a button; a tap runs ActivateCommand.
    /// </summary>
    public class CustomButtonViewCell : ActivatingViewCell
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomButtonViewCell), default(string));

        /// <summary>
        /// Color.Default leaves the label in the platform's default text colour.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CustomButtonViewCell), Color.Default);

        public CustomButtonViewCell()
        {
            var label = new Label { VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(15, 0) };
            // The source is the cell itself, not the cell's BindingContext, so the label follows
            // the cell's properties; binding those to the row item is what connects them.
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            View = label;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
    }
}
