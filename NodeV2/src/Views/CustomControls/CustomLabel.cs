/*
 * Scales a label's font by a bindable factor: each change of FontSizeFactor sets FontSize to the
 * platform's default label size times the factor.
 */
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
    /// <summary>
    /// Label whose font is FontSizeFactor times the default label size.
    /// </summary>
    public class CustomLabel : Label
    {
        /// <summary>
        /// propertyChanged does not run for the default 1, so the label keeps its own FontSize
        /// until the factor is set. A factor of 1.5 on a default size of 14 gives 21, overwriting
        /// any FontSize set before.
        /// </summary>
        public static readonly BindableProperty FontSizeFactorProperty =
            BindableProperty.Create(
                propertyName: nameof(FontSizeFactor),
                returnType: typeof(double),
                declaringType: typeof(CustomLabel),
                defaultValue: 1d,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((CustomLabel)bindable).FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) * (double)newValue);

        public double FontSizeFactor
        {
            get { return (double)GetValue(FontSizeFactorProperty); }
            set { SetValue(FontSizeFactorProperty, value); }
        }
    }
}
