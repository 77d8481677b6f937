/*
 * Builds the tile shown for one station on the dashboard, as a ContentView whose bindings resolve
 * against whatever station item becomes its BindingContext. Tapping the tile runs the page view
 * model's select command with the station number. The tile's top row layers a background, a state
 * overlay that starts hidden, the station number and the station image. The bottom row is a title
 * bar holding a small number badge and the station name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.Services;

using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Views.CustomControls;
using NodeV2.Views.UserControls;
using XLabs.Ioc;
using Xamarin.Essentials;

namespace NodeV2.Views.Dashboard
{
    public partial class DashboardPage : BusyContentPage, IViewFor<DashboardPageViewModel>
    {

        private ContentView LoadDataTemplate()
        {
            // One recognizer serves the whole tile and is attached to the outer ContentView at the
            // end, after the layout is built.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The source is the page itself, so the command comes from the page's view model
            // rather than from the station item the tile is bound to.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectStationCommand", source: this));
            // With no source given, this path resolves against the binding context the recognizer
            // inherits from the tile, so each tile passes its own StationNumber.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "StationNumber");

            // Row 0 takes all height left over after row 1, which sizes to the title bar's
            // content. The bottom margin of 5 leaves a gap below each tile.
            ContentView contentView = new ContentView() { Content = new SquareGrid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0,0,0,5),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)}
                },
                Children =
                {
                    new BoxView()
                    {
                        // Each resource lookup casts the stored value, so every key used here must
                        // hold a value of the cast type. The background is input-transparent and
                        // spans both rows.
                        BackgroundColor = (Color)App.Current.Resources["SecondaryColor"],
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    }.Row(0).RowSpan(2).InputTransparent(true),
                    new StationStateOverlay { IsVisible = false }.Row(0).Bind(StationStateOverlay.TextProperty, "StationState.Remaining",stringFormat:" {0} min")
                    .Bind(StationStateOverlay.StationStateCodeProperty,"StationState.State"),
                    new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        TextColor = (Color)App.Current.Resources["LightOnDarkTextColor"],
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    }.Row(0).Bind(Label.TextProperty, "StationNumber"),
                    new Image
                    {
                        BackgroundColor = Color.Transparent,
                        Margin = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFill
                    }.Row(0).Bind(Image.SourceProperty,"StationImagePath"),
                    new BoxView{ BackgroundColor = (Color)App.Current.Resources["TitleTabBarColor"] }.Row(1),
                    new StackLayout
                    {
                        Margin = new Thickness(15, 10, 15, 9),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Grid()
                            {
                                 // Fixed 22 by 22 badge: a rounded box with the station number
                                 // centred on top of it.
                                 VerticalOptions = LayoutOptions.Center,
                                 RowDefinitions = { new RowDefinition { Height = new GridLength(22, GridUnitType.Absolute)} },
                                 ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(22, GridUnitType.Absolute)} },
                                 Children =
                                 {
                                    new BoxView { CornerRadius = 3,BackgroundColor = (Color)App.Current.Resources["DeselectedColor"]},
                                    new Label{}.Bind(Label.TextProperty,"StationNumber")
                                    .Style((Style)App.Current.Resources["LabelBold"])
                                    .TextCenterHorizontal().TextCenterVertical()
                                    .TextColor((Color)App.Current.Resources["LightOnDarkTextColor"])
                                 }
                            },
                            new Label{}.Bind(Label.TextProperty,"Name")
                            .Style((Style)App.Current.Resources["LabelMedium"])
                            .TextCenterVertical().LineBreakMode(LineBreakMode.TailTruncation)
                            .TextColor((Color)App.Current.Resources["LightOnDarkTextColor"])
                        }
                    }.Row(1)
                }
            }
            };
            // Because the recognizer sits on the outer view, a tap anywhere inside the tile
            // triggers the command.
            contentView.GestureRecognizers.Add(tapGestureRecognizer);
            // The view is returned without a binding context, so every binding above stays
            // unresolved until the caller assigns one.
            return contentView;
        }
    }
}
