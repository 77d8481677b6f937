/*
 * Checks UI rules inside the app that the shared "App" collection fixture has started. Converters
 * turn bound values into the text the pages show, the settings-list template selector picks the
 * cell for each row item's exact type, and the navigation service switches tabs, pushes and pops
 * while honouring a view model's veto and passing a result back. Any work that touches Forms
 * objects runs through _app.OnUi or _app.Tap. The navigation test swaps in its own container and
 * main page, then puts the app's own ones back at the end.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using NodeV2.Converters;
using NodeV2.Language;
using NodeV2.Services;
using NodeV2.Tests.Jobs;
using NodeV2.ViewModels;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Views.Settings;
using Plugin.Segmented.Control;
using TinyIoC;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Ioc.TinyIOC;
using Xunit;

namespace NodeV2.Tests.Ui
{
    [Collection("App")]
    public class UiRulesTests
    {
        /// <summary>
        /// Every converter call gets this same culture, so the culture argument does not differ
        /// from machine to machine.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
        private readonly StartedApp _app;

        public UiRulesTests(StartedApp app)
        {
            _app = app;
        }

        [Fact]
        public void Converters_TurnBoundValuesIntoWhatThePagesShow()
        {
            // Expected texts come from the app's own translation service, so these asserts hold
            // for whatever language it resolves.
            var translator = _app.Resolve<ITranslationService>();

            var initials = new NameToInitialsConverter();
            Assert.Equal("FY", initials.Convert("Front Yard", null, null, Culture));
            // The case of each initial is kept: the capital G in "backGarden" gives the second
            // initial.
            Assert.Equal("bG", initials.Convert("backGarden", null, null, Culture));
            Assert.Equal("ND", initials.Convert("NODE 12", null, null, Culture));

            var state = new DisplayedConnectionStateTextConverter();
            Assert.Equal(translator.Translate("DisplayedConnectionStateConnected"), state.Convert(DisplayedConnectionState.Connected, null, null, Culture));
            // A value that is not a DisplayedConnectionState is expected to come back unchanged as
            // its text.
            Assert.Equal("Pairing", state.Convert("Pairing", null, null, Culture));

            var date = new DateTime(2024, 5, 17);
            Assert.Equal("", new DateOnlyTextConverter().Convert(new DateTime(1999, 12, 31), null, null, Culture));
            Assert.Equal(translator.TranslateDate(date), new DateOnlyTextConverter().Convert(date, null, null, Culture));
            // DateTime.MinValue groups under the firmware update header, and any real date groups
            // under the battery reminder header.
            Assert.Equal(translator.Translate("FirmwareUpdateTitle"), new GroupingHeaderByDateConverter().Convert(DateTime.MinValue, null, null, Culture));
            Assert.Equal(translator.Translate("SettingsBatteryChangeReminderLabel"), new GroupingHeaderByDateConverter().Convert(date, null, null, Culture));
            // A slider value of 12 is expected to read as the Percentage text filled with 120.
            Assert.Equal(translator.Translate("Percentage", 120), new SeasonalAdjustSliderConverter().Convert(12, null, null, Culture));

            Assert.Equal(2, new SegmentSelectEventArgsConverter().Convert(new SegmentedControl { SelectedSegment = 2 }, null, null, Culture));
            // Anything other than a SegmentedControl is rejected with an ArgumentException.
            Assert.Throws<ArgumentException>(() => new SegmentSelectEventArgsConverter().Convert(new object(), null, null, Culture));

            var pin = new BooleanToStringConverter { True = "edit", False = "add" };
            Assert.Equal("edit", pin.Convert(true, null, null, Culture));
            // Null takes the False text, just as false would.
            Assert.Equal("add", pin.Convert(null, null, null, Culture));
            Assert.Equal(true, pin.ConvertBack("edit", null, null, Culture));
        }

        [Theory]
        [InlineData(typeof(TextListItem), typeof(TextListItemCell))]
        [InlineData(typeof(ButtonListItem), typeof(ButtonListItemCell))]
        [InlineData(typeof(NavListItem), typeof(NavListItemCell))]
        [InlineData(typeof(SubtitledNavListItem), typeof(SubtitledNavListItemCell))]
        [InlineData(typeof(ToggleListItem), typeof(ToggleListItemCell))]
        [InlineData(typeof(StateNavListItem), typeof(StateNavListItemCell))]
        [InlineData(typeof(string), null)]
        public void SettingsRows_GetTheCellOfTheirExactType(Type itemType, Type cellType)
        {
            var cell = _app.OnUi(() =>
            {
                // A plain string stands for a row type the selector does not know. Null is
                // expected back, hence the ?. before CreateContent.
                var item = itemType == typeof(string) ? "row" : Activator.CreateInstance(itemType);
                return new ListItemTypeDataTemplateSelector().SelectTemplate(item, null)?.CreateContent();
            });

            // When cellType is null, this passes only if no cell was built.
            Assert.Equal(cellType, cell?.GetType());
        }

        [Fact]
        public void Navigation_SwitchesTabsPushesAndPops_HonouringTheVetoAndPassingTheResultBack()
        {
            var navigation = ViewModelNavigationService.Instance;
            // The app's main page and container are saved so the end of the test can put them back
            // for the rest of the collection.
            var (appPage, appContainer) = _app.OnUi(() => (Application.Current.MainPage, navigation.Container));
            _app.Tap(async () =>
            {
                // A fresh container means only the three fake view model and page pairs below are
                // known.
                navigation.Container = new TinyContainer(new TinyIoCContainer());
                navigation.Register(typeof(HomeViewModel), typeof(HomePage));
                navigation.Register(typeof(OtherViewModel), typeof(OtherPage));
                navigation.Register(typeof(DetailViewModel), typeof(DetailPage));
                var home = new NavigationPage(new HomePage { ViewModel = new HomeViewModel() });
                var other = new NavigationPage(new OtherPage { ViewModel = new OtherViewModel() });
                var tabs = new TabbedPage { Children = { home, other } };
                Application.Current.MainPage = tabs;
                navigation.Initialize();

                await navigation.SwitchTabPageAsync<OtherViewModel>();
                var otherViewModel = ((OtherPage)other.RootPage).ViewModel;
                Assert.Same(other, tabs.CurrentPage);
                // Shown counts NavigatedToAsync calls, so switching tabs shows the target exactly
                // once.
                Assert.Equal(1, otherViewModel.Shown);

                // The initializer sets Result before the detail page is shown, and the page is
                // shown only once.
                await navigation.PushAsync<DetailViewModel>(d => d.Result = "opened");
                var detail = Assert.IsType<DetailPage>(other.CurrentPage).ViewModel;
                Assert.Equal(("opened", 1), (detail.Result, detail.Shown));
                Assert.Same(detail, navigation.CurrentViewModel);

                // With AllowLeave false, NavigatedFrom returns false. Both the pop and the tab
                // switch are then expected to be refused: the stack keeps 2 pages, the tab stays
                // put and no result is passed back.
                detail.AllowLeave = false;
                await navigation.PopAsync<OtherViewModel>(o => o.Result = "picked");
                await navigation.SwitchTabPageAsync<HomeViewModel>();
                Assert.Equal(2, other.Navigation.NavigationStack.Count);
                Assert.Same(other, tabs.CurrentPage);
                Assert.Null(otherViewModel.Result);

                detail.AllowLeave = true;
                // Once leaving is allowed, the pop returns to the root, sets Result on the page
                // beneath and shows it a second time.
                await navigation.PopAsync<OtherViewModel>(o => o.Result = "picked");
                Assert.Single(other.Navigation.NavigationStack);
                Assert.Equal(("picked", 2), (otherViewModel.Result, otherViewModel.Shown));
                Assert.Same(otherViewModel, navigation.CurrentViewModel);
                navigation.Container = appContainer;
                Application.Current.MainPage = appPage;
            });
        }

        /// <summary>
        /// NavigatedFrom returns AllowLeave as the leave veto, and Shown counts how many times the
        /// page was navigated to.
        /// </summary>
        public class FakeViewModel : IPageViewModel
        {
            public bool AllowLeave { get; set; } = true;

            public int Shown { get; private set; }

            public string Result { get; set; }

            public bool NavigatedFrom() => AllowLeave;

            public Task NavigatedToAsync()
            {
                Shown++;
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The subclasses are empty, but each type maps to its own page in the navigation registry.
        /// </summary>
        public class HomeViewModel : FakeViewModel
        {
        }

        public class OtherViewModel : FakeViewModel
        {
        }

        public class DetailViewModel : FakeViewModel
        {
        }

        /// <summary>
        /// ViewModel is stored in BindingContext, so it is the same object whether navigation or
        /// the test set it. The cast fails if BindingContext holds another type.
        /// </summary>
        public class FakePage<T> : ContentPage, IViewFor<T> where T : FakeViewModel
        {
            public T ViewModel
            {
                get => (T)BindingContext;
                set => BindingContext = value;
            }
        }

        public class HomePage : FakePage<HomeViewModel>
        {
        }

        public class OtherPage : FakePage<OtherViewModel>
        {
        }

        public class DetailPage : FakePage<DetailViewModel>
        {
        }
    }
}
