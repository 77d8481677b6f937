// Stands in for Forms9Patch.Label and Forms9Patch.AutoFit (Forms9Patch package): a Xamarin.Forms label whose
// Lines caps the number of lines shown (MaxLines). AutoFit is kept as given; nothing is measured or drawn here.
namespace Forms9Patch
{
    public enum AutoFit
    {
        None,
        Width
    }

    public class Label : Xamarin.Forms.Label
    {
        public static readonly Xamarin.Forms.BindableProperty LinesProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(Lines), typeof(int), typeof(Label), 0,
                propertyChanged: (b, o, n) => ((Label)b).MaxLines = (int)n);

        public static readonly Xamarin.Forms.BindableProperty AutoFitProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(AutoFit), typeof(AutoFit), typeof(Label), AutoFit.None);

        public int Lines
        {
            get { return (int)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }

        public AutoFit AutoFit
        {
            get { return (AutoFit)GetValue(AutoFitProperty); }
            set { SetValue(AutoFitProperty, value); }
        }
    }
}
