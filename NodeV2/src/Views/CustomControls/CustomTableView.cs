/*
 * Extends TableView with two bindable group-header colors, both defaulting to Color.Default, and a
 * public Refresh that calls the protected OnModelChanged so callers can make the table react to
 * its model on demand.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
    public class CustomTableView : TableView
    {
        public static readonly BindableProperty GroupHeaderTextColorProperty = BindableProperty.Create(nameof(GroupHeaderTextColor), typeof(Color), typeof(CustomTableView), Color.Default);
        public Color GroupHeaderTextColor {
            get {
                return (Color)GetValue(GroupHeaderTextColorProperty);
            }
            set {
                SetValue(GroupHeaderTextColorProperty, value);
            }
        }
        public static readonly BindableProperty GroupHeaderBackgroundColorProperty = BindableProperty.Create(nameof(GroupHeaderBackgroundColor), typeof(Color), typeof(CustomTableView), Color.Default);
        public Color GroupHeaderBackgroundColor {
            get {
                return (Color)GetValue(GroupHeaderBackgroundColorProperty);
            }
            set {
                SetValue(GroupHeaderBackgroundColorProperty, value);
            }
        }
        public CustomTableView()
        {
            // Throws during construction unless Application.Current exists and its resources hold
            // a Color under LightBackgroundColor.
            BackgroundColor = (Color)Application.Current.Resources["LightBackgroundColor"];
        }
        public void Refresh()
        {
            OnModelChanged();
        }
    }
}
