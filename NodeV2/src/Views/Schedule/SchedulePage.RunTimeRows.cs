/*
 * Builds in code the row layout for a schedule list, which binds to each row's Name, Label, Time,
 * ShowName and ShowTime. LoadScheduleItemTemplate makes one row's view tree, and
 * ScheduleItemTemplate wraps it in a DataTemplate. Styles, colours and the converter come from
 * LookupResource, which checks the page's resources before the application's.
 */
using NodeV2.ViewModels.Schedule;
using NodeV2.Views.UserControls;
using Xamarin.Forms;

namespace NodeV2.Views.Schedule
{
    public partial class SchedulePage : BusyContentPage, NodeV2.ViewModels.Infrastructure.IViewFor<SchedulePageViewModel>
    {
        /// <summary>
        /// Each read of this property creates a new DataTemplate, which calls
        /// LoadScheduleItemTemplate to build a separate view tree for every row.
        /// </summary>
        DataTemplate ScheduleItemTemplate => new DataTemplate(LoadScheduleItemTemplate);

        /// <summary>
        /// Page resources win over application resources. The application dictionary is indexed
        /// without a TryGetValue check, so a missing key is not handled here.
        /// </summary>
        object LookupResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }

        View LoadScheduleItemTemplate()
        {
            var plainLabel = new Label
            {
                Style = (Style)LookupResource("Label")
            };
            plainLabel.SetBinding(Label.TextProperty, "Label");
            // The InvertBoolean converter shows plainLabel only when ShowName is false. This is
            // the opposite of namedLayout, so only one of the two is visible at a time.
            plainLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("ShowName", converter: (IValueConverter)LookupResource("InvertBoolean")));

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)LookupResource("Label")
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var subLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)LookupResource("Label"),
                TextColor = (Color)LookupResource("SecondaryColor"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            // This binds the same Label text as plainLabel. When ShowName is true, that text moves
            // from the main line to a small secondary line under the name.
            subLabel.SetBinding(Label.TextProperty, "Label");

            var namedLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    nameLabel,
                    subLabel
                }
            };
            namedLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowName");

            var timeLabel = new Label
            {
                AutomationId = "RunTime",
                Style = (Style)LookupResource("Label"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            timeLabel.SetBinding(Label.TextProperty, "Time");
            // The time sits at the right end of the row and is shown only when ShowTime is true.
            timeLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowTime");

            // The 10-unit bottom padding plus the 1-unit BoxView draws a spaced divider under
            // every row.
            return new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 10),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Grid
                            {
                                // The Grid has no row or column definitions, so plainLabel and
                                // namedLayout overlap in one cell, and their opposite visibility
                                // bindings decide which one shows.
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Children =
                                {
                                    plainLabel,
                                    namedLayout
                                }
                            },
                            timeLabel
                        }
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = (Color)LookupResource("LightBorderColor")
                    }
                }
            };
        }
    }
}
