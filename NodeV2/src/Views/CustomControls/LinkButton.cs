/*
 * A Label that acts as a tappable link: a recognizer added in the constructor forwards each tap to
 * the bindable Command, and a tap does nothing while Command is null.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
    class LinkButton : Label
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(propertyName: "Command",
                returnType: typeof(ICommand),
                declaringType: typeof(Grid),
                defaultValue: default(ICommand),
                defaultBindingMode: BindingMode.OneWay);
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public LinkButton()
        {
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(Tapped)
            });
        }

        /// <summary>
        /// obj is the recognizer's CommandParameter, which is never set here, so Execute receives
        /// null.
        /// </summary>
        void Tapped(object obj)
        {
            this.Command?.Execute(obj);
        }
    }
}
