/*
 * Builds the dashboard view in code: a three-row grid with header panels, a scrolling station grid
 * overlaid in row 1 by a running-station banner, and a run/stop bar. Everything is bound by
 * property name to the binding context, and the grid is finally set as BusyContentPage's main
 * content.
 */
#pragma warning disable 1591

namespace NodeV2.Views.Dashboard {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using NodeV2.ViewModels.Dashboard;
    using NodeV2.ViewModels.Infrastructure;
    using NodeV2.Views.CustomControls;
    using NodeV2.Views.UserControls;

    public partial class DashboardPage : BusyContentPage, IViewFor<DashboardPageViewModel>, IViewFor {

        private DashboardPage DashboardContentPage;

        private NodeV2.Views.CustomControls.StationGrid StationGrid;

        private void InitializeComponent() {
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("DashboardContentPage", this);
            if (StyleId == null) {
                StyleId = "DashboardContentPage";
            }

            var stationGrid = new NodeV2.Views.CustomControls.StationGrid();
            nameScope.RegisterName("StationGrid", stationGrid);
            if (stationGrid.StyleId == null) {
                stationGrid.StyleId = "StationGrid";
            }
            DashboardContentPage = this;
            StationGrid = stationGrid;

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(Page.IconProperty, (FileImageSource)"md-play-circle-filled");
            SetBinding(Page.TitleProperty, new Binding("Title"));
            BackgroundColor = (Color)GetStaticResource("PrimaryColor");

            // Page content
            var contentGrid = new Grid();
            contentGrid.BackgroundColor = (Color)GetStaticResource("LightBackgroundColor");
            contentGrid.RowSpacing = 0d;
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Header area
            var headerStack = new StackLayout();

            var header = new HeaderContentView();
            header.SetBinding(HeaderContentView.HeadingProperty, new Binding("Heading"));
            header.SetBinding(HeaderContentView.SubHeadingProperty, new Binding("SubHeading"));
            header.SetValue(HeaderContentView.LeftImageProperty, "NodeV2.Resources.Drawable.suspend_02.svg");
            header.SetBinding(HeaderContentView.LeftButtonCommandProperty, new Binding("SuspendCommand"));
            header.SetValue(HeaderContentView.RightImageProperty, "NodeV2.Resources.Drawable.md-find-in-page.svg");
            header.SetBinding(HeaderContentView.RightButtonCommandProperty, new Binding("ReadLogsCommand"));
            header.BackgroundColor = (Color)GetStaticResource("PrimaryColor");
            headerStack.Children.Add(header);

            var lastRunPanel = new StackLayout();
            lastRunPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
            lastRunPanel.VerticalOptions = LayoutOptions.Start;
            lastRunPanel.BackgroundColor = (Color)GetStaticResource("MessageBackgroundColor");
            lastRunPanel.Padding = new Thickness(5d);
            lastRunPanel.Margin = new Thickness(0d, -6d, 0d, 0d);
            lastRunPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LastRunTimeVisible"));

            var lastRunLabel = new Forms9Patch.Label();
            lastRunLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("LastRunTime"));
            lastRunLabel.HorizontalOptions = LayoutOptions.Center;
            lastRunLabel.Style = (Style)GetStaticResource("Label");
            lastRunLabel.TextColor = (Color)GetStaticResource("LightOnDarkTextColor");
            lastRunLabel.SetValue(Forms9Patch.Label.LinesProperty, 1);
            lastRunLabel.SetValue(Forms9Patch.Label.AutoFitProperty, Forms9Patch.AutoFit.Width);
            lastRunPanel.Children.Add(lastRunLabel);
            headerStack.Children.Add(lastRunPanel);

            // Controller state and seasonal adjustment
            var stateGrid = new Grid();
            stateGrid.Margin = new Thickness(0d);
            stateGrid.Padding = new Thickness(0d);
            stateGrid.RowSpacing = 0d;
            stateGrid.ColumnSpacing = 0d;
            stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var statePanel = new StackLayout();
            statePanel.Orientation = StackOrientation.Horizontal;
            Grid.SetColumn(statePanel, 0);
            statePanel.VerticalOptions = LayoutOptions.CenterAndExpand;
            statePanel.Margin = new Thickness(0d);
            statePanel.Padding = new Thickness(10d, 5d, 10d, 0d);

            var stateIcon = new SvgIcon();
            stateIcon.AutomationId = "ControllerStateImage";
            stateIcon.WidthRequest = 50d;
            stateIcon.HeightRequest = 50d;
            stateIcon.Triggers.Add(CreateStateTrigger("Unknown", null));
            stateIcon.Triggers.Add(CreateStateTrigger("Auto", "NodeV2.Resources.Drawable.ic_status_auto.svg"));
            stateIcon.Triggers.Add(CreateStateTrigger("Running", "NodeV2.Resources.Drawable.ic_status_running.svg"));
            stateIcon.Triggers.Add(CreateStateTrigger("Suspended", "NodeV2.Resources.Drawable.ic_status_suspend.svg"));
            stateIcon.Triggers.Add(CreateStateTrigger("ManualRun", "NodeV2.Resources.Drawable.ic_status_manual.svg"));
            stateIcon.Triggers.Add(CreateStateTrigger("SystemOff", "NodeV2.Resources.Drawable.ic_status_system_off.svg"));
            statePanel.Children.Add(stateIcon);

            var stateTextPanel = new StackLayout();
            stateTextPanel.VerticalOptions = LayoutOptions.CenterAndExpand;
            stateTextPanel.HorizontalOptions = LayoutOptions.StartAndExpand;

            var stateLabel = new Xamarin.Forms.Label();
            stateLabel.AutomationId = "ControllerStateLabel";
            stateLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("StateText"));
            stateLabel.Style = (Style)GetStaticResource("LabelLargeBold");
            stateLabel.VerticalOptions = LayoutOptions.Center;
            stateLabel.HorizontalOptions = LayoutOptions.Start;
            stateLabel.Margin = new Thickness(5d, 0d, 0d, 0d);
            stateTextPanel.Children.Add(stateLabel);

            var stateSubtextLabel = new Xamarin.Forms.Label();
            stateSubtextLabel.AutomationId = "StateSubtextLabel";
            stateSubtextLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("StateSubtext"));
            stateSubtextLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("StateSubtext", converter: (IValueConverter)GetStaticResource("NonEmptyToVisible")));
            stateSubtextLabel.Style = (Style)GetStaticResource("LabelMicro");
            stateSubtextLabel.HorizontalOptions = LayoutOptions.Start;
            stateSubtextLabel.Margin = new Thickness(5d, 0d, 0d, 0d);
            stateTextPanel.Children.Add(stateSubtextLabel);
            statePanel.Children.Add(stateTextPanel);
            stateGrid.Children.Add(statePanel);

            var seasonalAdjustPanel = new StackLayout();
            Grid.SetColumn(seasonalAdjustPanel, 1);
            seasonalAdjustPanel.Orientation = StackOrientation.Vertical;
            seasonalAdjustPanel.VerticalOptions = LayoutOptions.Center;
            seasonalAdjustPanel.HorizontalOptions = LayoutOptions.Start;
            seasonalAdjustPanel.Margin = new Thickness(10d, 0d, 10d, 0d);
            seasonalAdjustPanel.Padding = new Thickness(0d);
            var seasonalAdjustTap = new TapGestureRecognizer();
            seasonalAdjustTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateToSeasonalAdjustCommand"));
            seasonalAdjustPanel.GestureRecognizers.Add(seasonalAdjustTap);

            var seasonalAdjustRow = new StackLayout();
            seasonalAdjustRow.Orientation = StackOrientation.Horizontal;
            seasonalAdjustRow.HorizontalOptions = LayoutOptions.Center;
            seasonalAdjustRow.VerticalOptions = LayoutOptions.End;
            seasonalAdjustRow.Margin = new Thickness(0d, 0d, 0d, -6d);
            seasonalAdjustRow.Padding = new Thickness(0d);
            seasonalAdjustRow.Spacing = 0d;

            var seasonalAdjustValueLabel = new Xamarin.Forms.Label();
            seasonalAdjustValueLabel.AutomationId = "SeasonalAdjustment";
            seasonalAdjustValueLabel.Style = (Style)GetStaticResource("LabelLarge");
            seasonalAdjustValueLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("SeasonalAdjustLabel"));
            seasonalAdjustValueLabel.TextColor = (Color)GetStaticResource("ToolbarButtonColor");
            seasonalAdjustValueLabel.Margin = new Thickness(0d, 0d, 5d, 0d);
            seasonalAdjustRow.Children.Add(seasonalAdjustValueLabel);

            var seasonalAdjustIcon = new SvgIcon();
            seasonalAdjustIcon.SetValue(SvgIcon.ResourceIdProperty, "NodeV2.Resources.Drawable.ic_seasonal_adj.svg");
            seasonalAdjustIcon.WidthRequest = 15d;
            seasonalAdjustIcon.HeightRequest = 15d;
            seasonalAdjustIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
            seasonalAdjustIcon.SetValue(SvgIcon.FillColorProperty, GetStaticResource("PrimaryColor"));
            seasonalAdjustRow.Children.Add(seasonalAdjustIcon);
            seasonalAdjustPanel.Children.Add(seasonalAdjustRow);

            var seasonalAdjustCaptionLabel = new Xamarin.Forms.Label();
            seasonalAdjustCaptionLabel.Style = (Style)GetStaticResource("LabelMicro");
            seasonalAdjustCaptionLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("SeasonalAdjustmentLabel"));
            seasonalAdjustCaptionLabel.HorizontalOptions = LayoutOptions.Center;
            seasonalAdjustCaptionLabel.VerticalOptions = LayoutOptions.Start;
            seasonalAdjustCaptionLabel.Margin = new Thickness(0d);
            seasonalAdjustPanel.Children.Add(seasonalAdjustCaptionLabel);
            stateGrid.Children.Add(seasonalAdjustPanel);
            headerStack.Children.Add(stateGrid);

            // Watering schedule and next start time
            var scheduleGrid = new Grid();
            scheduleGrid.BackgroundColor = (Color)GetStaticResource("LightBorderColor");
            scheduleGrid.RowSpacing = 0d;
            scheduleGrid.ColumnSpacing = 0d;
            scheduleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            scheduleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d) });
            scheduleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            scheduleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });
            scheduleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            scheduleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });

            var wateringSwatch = new WateringTimeSwatch();
            Grid.SetRow(wateringSwatch, 1);
            Grid.SetColumn(wateringSwatch, 0);
            wateringSwatch.SetBinding(WateringTimeSwatch.WateringScheduleProperty, new Binding("WateringSchedule"));
            wateringSwatch.BackgroundColor = (Color)GetStaticResource("LightBackgroundColor");
            wateringSwatch.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(10d));
            scheduleGrid.Children.Add(wateringSwatch);

            var nextStartPanel = new StackLayout();
            nextStartPanel.Orientation = StackOrientation.Vertical;
            Grid.SetRow(nextStartPanel, 1);
            Grid.SetColumn(nextStartPanel, 2);
            nextStartPanel.BackgroundColor = (Color)GetStaticResource("LightBackgroundColor");
            nextStartPanel.Padding = new Thickness(0d, 10d, 0d, 10d);

            var nextStartDateLabel = new Forms9Patch.Label();
            nextStartDateLabel.AutomationId = "NextStartTimeDateLabel";
            nextStartDateLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("NextStartTimeDate"));
            nextStartDateLabel.Style = (Style)GetStaticResource("LabelMicro");
            nextStartDateLabel.SetValue(Forms9Patch.Label.AutoFitProperty, Forms9Patch.AutoFit.Width);
            nextStartDateLabel.SetValue(Forms9Patch.Label.LinesProperty, 1);
            nextStartPanel.Children.Add(nextStartDateLabel);

            var nextStartTimeLabel = new Forms9Patch.Label();
            nextStartTimeLabel.AutomationId = "NextStartTimeTimeLabel";
            nextStartTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("NextStartTimeTime"));
            nextStartTimeLabel.Style = (Style)GetStaticResource("LabelLarge");
            nextStartPanel.Children.Add(nextStartTimeLabel);

            var nextStartCaptionLabel = new Forms9Patch.Label();
            nextStartCaptionLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("NextStartTimeLabel"));
            nextStartCaptionLabel.Style = (Style)GetStaticResource("LabelMicro");
            nextStartPanel.Children.Add(nextStartCaptionLabel);
            scheduleGrid.Children.Add(nextStartPanel);
            headerStack.Children.Add(scheduleGrid);
            contentGrid.Children.Add(headerStack);

            // Stations
            var stationScroll = new ScrollView();
            Grid.SetRow(stationScroll, 1);

            stationGrid.AutomationId = "StationGrid";
            stationGrid.SetBinding(NodeV2.Views.CustomControls.StationGrid.ItemsSourceProperty, new Binding("Stations"));
            stationGrid.BackgroundColor = (Color)GetStaticResource("LightBackgroundColor");
            stationGrid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(10d, 10d, 10d, 5d));
            stationGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            stationGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            stationGrid.HeightRequest = 50d;

            var stationTemplate = new DataTemplate(LoadDataTemplate);
            stationGrid.SetValue(NodeV2.Views.CustomControls.StationGrid.ItemTemplateProperty, stationTemplate);
            stationScroll.Content = stationGrid;
            contentGrid.Children.Add(stationScroll);

            // Running station banner
            var stationToastGrid = new Grid();
            Grid.SetRow(stationToastGrid, 1);
            stationToastGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsStationToastVisible"));
            stationToastGrid.InputTransparent = true;
            stationToastGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            stationToastGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var stationToastPanel = new StackLayout();
            Grid.SetRow(stationToastPanel, 1);
            stationToastPanel.BackgroundColor = (Color)GetStaticResource("TitleTabBarColor");
            stationToastPanel.Orientation = StackOrientation.Horizontal;

            var stationImageGrid = new Grid();
            stationImageGrid.HeightRequest = 85d;

            var stationImage = new Image();
            stationImage.SetBinding(Image.SourceProperty, new Binding("CurrentRunningStationImage"));
            stationImage.HeightRequest = 75d;
            stationImage.WidthRequest = 75d;
            stationImage.Margin = new Thickness(10d);
            stationImage.Aspect = Aspect.AspectFill;
            stationImageGrid.Children.Add(stationImage);
            stationToastPanel.Children.Add(stationImageGrid);

            var stationNamePanel = new StackLayout();
            stationNamePanel.VerticalOptions = LayoutOptions.FillAndExpand;

            var stationNameLabel = new Forms9Patch.Label();
            stationNameLabel.HorizontalOptions = LayoutOptions.Start;
            stationNameLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            stationNameLabel.HorizontalTextAlignment = TextAlignment.Start;
            stationNameLabel.VerticalTextAlignment = TextAlignment.Center;
            stationNameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("CurrentRunningStationName"));
            stationNameLabel.Style = (Style)GetStaticResource("LabelMediumBold");
            stationNameLabel.TextColor = (Color)GetStaticResource("LightOnDarkTextColor");
            stationNameLabel.SetValue(Forms9Patch.Label.LinesProperty, 1);
            stationNameLabel.SetValue(Forms9Patch.Label.AutoFitProperty, Forms9Patch.AutoFit.Width);
            stationNameLabel.SetValue(Xamarin.Forms.Label.LineBreakModeProperty, LineBreakMode.NoWrap);
            stationNamePanel.Children.Add(stationNameLabel);
            stationToastPanel.Children.Add(stationNamePanel);

            var remainingTimeLabel = new Forms9Patch.Label();
            remainingTimeLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            remainingTimeLabel.VerticalOptions = LayoutOptions.Center;
            remainingTimeLabel.HorizontalTextAlignment = TextAlignment.End;
            remainingTimeLabel.Style = (Style)GetStaticResource("LabelLarge");
            remainingTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty,
                new Binding("RemainingTimeSpan", stringFormat: "{0:hh\\:mm\\:ss}"));
            remainingTimeLabel.SetValue(Forms9Patch.Label.LinesProperty, 1);
            remainingTimeLabel.SetValue(Forms9Patch.Label.AutoFitProperty, Forms9Patch.AutoFit.Width);
            remainingTimeLabel.TextColor = (Color)GetStaticResource("LightOnDarkTextColor");
            remainingTimeLabel.Margin = new Thickness(0d, 0d, 5d, 0d);
            remainingTimeLabel.SetValue(Xamarin.Forms.Label.PaddingProperty, new Thickness(20d, 0d, 0d, 0d));
            stationToastPanel.Children.Add(remainingTimeLabel);
            stationToastGrid.Children.Add(stationToastPanel);
            contentGrid.Children.Add(stationToastGrid);

            // Calendar and run/stop buttons
            var runButtonGrid = new Grid();
            Grid.SetRow(runButtonGrid, 2);
            runButtonGrid.Padding = new Thickness(10d);
            runButtonGrid.BackgroundColor = (Color)GetStaticResource("BackgroundColor");
            runButtonGrid.AutomationId = "RunButton";
            runButtonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50d) });

            var runButtonRow = new StackLayout();
            runButtonRow.Orientation = StackOrientation.Horizontal;
            runButtonRow.Spacing = 0d;

            var calendarButton = new StackLayout();
            calendarButton.Orientation = StackOrientation.Horizontal;
            calendarButton.WidthRequest = 50d;
            calendarButton.HorizontalOptions = LayoutOptions.Fill;
            calendarButton.VerticalOptions = LayoutOptions.FillAndExpand;
            calendarButton.Margin = new Thickness(0d);
            calendarButton.IsVisible = true;
            calendarButton.Padding = new Thickness(5d);
            calendarButton.BackgroundColor = Color.FromRgb(0, 102, 138);
            var calendarTap = new TapGestureRecognizer();
            calendarTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("MyCalCommand"));
            calendarButton.GestureRecognizers.Add(calendarTap);

            var calendarImage = new Image();
            calendarImage.Source = ImageSource.FromFile("baseline_today_white_48dp.png");
            calendarImage.InputTransparent = true;
            calendarImage.HorizontalOptions = LayoutOptions.CenterAndExpand;
            calendarImage.VerticalOptions = LayoutOptions.CenterAndExpand;
            calendarButton.Children.Add(calendarImage);
            runButtonRow.Children.Add(calendarButton);

            var runOrStopButton = new StackLayout();
            runOrStopButton.Orientation = StackOrientation.Horizontal;
            runOrStopButton.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IsRunOrStopExecuting", converter: (IValueConverter)GetStaticResource("DisabledConverterInverse")));
            runOrStopButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            runOrStopButton.VerticalOptions = LayoutOptions.FillAndExpand;
            runOrStopButton.Margin = new Thickness(0d);
            var runOrStopTap = new TapGestureRecognizer();
            runOrStopTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RunOrStopCommand"));
            runOrStopButton.GestureRecognizers.Add(runOrStopTap);

            var runOrStopContent = new StackLayout();
            runOrStopContent.Orientation = StackOrientation.Horizontal;
            runOrStopContent.HorizontalOptions = LayoutOptions.CenterAndExpand;
            runOrStopContent.VerticalOptions = LayoutOptions.Center;
            runOrStopContent.InputTransparent = true;

            var runButtonIcon = new SvgIcon();
            runButtonIcon.SetBinding(SvgIcon.ResourceIdProperty, new Binding("RunButtonIcon"));
            runButtonIcon.SetValue(SvgIcon.FillColorProperty, GetStaticResource("LightOnDarkTextColor"));
            runButtonIcon.HeightRequest = 30d;
            runButtonIcon.WidthRequest = 30d;
            runButtonIcon.HorizontalOptions = LayoutOptions.Center;
            runButtonIcon.VerticalOptions = LayoutOptions.Center;
            runButtonIcon.InputTransparent = true;
            runOrStopContent.Children.Add(runButtonIcon);

            var runButtonLabel = new Xamarin.Forms.Label();
            runButtonLabel.SetBinding(Xamarin.Forms.Label.TextProperty,
                new Binding("RunButtonLabel", converter: (IValueConverter)GetStaticResource("ToUppercase")));
            runButtonLabel.TextColor = (Color)GetStaticResource("LightOnDarkTextColor");
            runButtonLabel.Style = (Style)GetStaticResource("LabelSmall");
            runButtonLabel.VerticalTextAlignment = TextAlignment.Center;
            runButtonLabel.InputTransparent = true;
            runOrStopContent.Children.Add(runButtonLabel);
            runOrStopButton.Children.Add(runOrStopContent);
            runButtonRow.Children.Add(runOrStopButton);
            runButtonGrid.Children.Add(runButtonRow);
            contentGrid.Children.Add(runButtonGrid);

            SetValue(BusyContentPage.MainContentProperty, contentGrid);
        }

        /// <summary>
        /// Each trigger swaps the icon's resource id when the bound State string equals state; the
        /// Unknown trigger sets it to null.
        /// </summary>
        private static DataTrigger CreateStateTrigger(string state, string resourceId) {
            var trigger = new DataTrigger(typeof(SvgIcon));
            trigger.Binding = new Binding("State");
            trigger.Value = state;
            trigger.Setters.Add(new Setter { Property = SvgIcon.ResourceIdProperty, Value = resourceId });
            return trigger;
        }

        /// <summary>
        /// Page resources win over application resources; a key found in neither throws
        /// KeyNotFoundException.
        /// </summary>
        private object GetStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out object value)) {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            throw new KeyNotFoundException($"Static resource '{key}' not found.");
        }
    }
}

#pragma warning restore 1591
