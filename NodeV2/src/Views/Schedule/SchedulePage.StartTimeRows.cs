/*
 * Builds the data template for schedule list items: a horizontal row with a bound Name on the left
 * and a bound Time pushed to the right, followed by a one-unit-high separator line, with label
 * styles and the border colour looked up first in the page's resources and then in the
 * application's.
 */
using Rg.Plugins.Popup.Pages;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Schedule;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace NodeV2.Views.Schedule
{
	public partial class SchedulePage : BusyContentPage, IViewFor<SchedulePageViewModel>, IViewFor
    {
        private DataTemplate CreateScheduleItemTemplate()
        {
            // The factory runs once for each created cell, so every cell gets its own label and
            // layout instances, and each resource lookup runs again for that cell.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.Style = (Style)FindStaticResource("Label");

                var timeLabel = new Label
                {
                    AutomationId = "StartTime"
                };
                timeLabel.SetBinding(Label.TextProperty, "Time");
                timeLabel.Style = (Style)FindStaticResource("Label");
                // EndAndExpand claims the row's remaining width, so the time stays at the right
                // edge even when the name is short.
                timeLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                timeLabel.HorizontalTextAlignment = TextAlignment.End;

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                row.Children.Add(nameLabel);
                row.Children.Add(timeLabel);

                var separator = new BoxView
                {
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = (Color)FindStaticResource("LightBorderColor")
                };

                var container = new StackLayout
                {
                    Padding = new Thickness(0d)
                };
                container.Children.Add(row);
                container.Children.Add(separator);
                return container;
            });
        }

        private object FindStaticResource(string key)
        {
            // A page-level resource takes precedence over an application-level one with the same
            // key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // A missing key fails while the cell is being built instead of giving a null style or
            // colour.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
