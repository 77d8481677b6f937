/*
 * Extension methods that let a view tree be built as one chained expression, e.g. new
 * Label().Row(1).TextCenterHorizontal(). Each method applies one setting to the element it is
 * called on and returns that same element typed as it came in, so calls can follow one another.
 */
using Xamarin.Forms;

namespace NodeV2.Views.Dashboard
{
    /// <summary>
    /// Fluent setters used by the station tile template (DashboardPage.StationTile); each sets one value and
    /// returns the element.
    /// </summary>
    public static class DashboardPageMarkup
    {
        /// <summary>
        /// Sets the attached Grid value on the view itself; like RowSpan, it takes effect only once
        /// the view is placed in a Grid.
        /// </summary>
        public static T Row<T>(this T view, int row) where T : BindableObject
        {
            Grid.SetRow(view, row);
            return view;
        }

        public static T RowSpan<T>(this T view, int rowSpan) where T : BindableObject
        {
            Grid.SetRowSpan(view, rowSpan);
            return view;
        }

        public static T InputTransparent<T>(this T view, bool inputTransparent) where T : VisualElement
        {
            view.InputTransparent = inputTransparent;
            return view;
        }

        /// <summary>
        /// With no source, the path is resolved against the element's BindingContext; a
        /// stringFormat of "{0}%" shows 40 as "40%".
        /// </summary>
        public static T Bind<T>(this T bindable, BindableProperty property, string path, string stringFormat = null) where T : BindableObject
        {
            bindable.SetBinding(property, new Binding(path, stringFormat: stringFormat));
            return bindable;
        }

        /// <summary>
        /// An explicit Style replaces any implicit style the element would otherwise get for its
        /// type.
        /// </summary>
        public static T Style<T>(this T view, Style style) where T : VisualElement
        {
            view.Style = style;
            return view;
        }

        public static T TextCenterHorizontal<T>(this T label) where T : Label
        {
            label.HorizontalTextAlignment = TextAlignment.Center;
            return label;
        }

        public static T TextCenterVertical<T>(this T label) where T : Label
        {
            label.VerticalTextAlignment = TextAlignment.Center;
            return label;
        }

        public static T TextColor<T>(this T label, Color color) where T : Label
        {
            label.TextColor = color;
            return label;
        }

        public static T LineBreakMode<T>(this T label, LineBreakMode lineBreakMode) where T : Label
        {
            label.LineBreakMode = lineBreakMode;
            return label;
        }
    }
}
