/*
 * Builds the feature-toggle page as a grouped list. The constructor fills it straight away through
 * BuildListItems. That method sets the translated title, creates one ToggleListItem that starts
 * switched on, and groups all items by Section into SectionsAndItems for a sectioned list.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Services;
using NodeV2.Service.Interface;
using NodeV2.Language;
using NodeV2.ViewModels.Interfaces;
using Xamarin.Forms;
using XamarinUniversity.Infrastructure;

namespace NodeV2.ViewModels.More
{
    public class FeaturesPageViewModel : PageViewModelBase
    {
        private readonly IDialogService _dialogService;
        private readonly ITranslationService _translationService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IMessageGenerationService _messageGenerationService;

        private ObservableCollection<ListItem> _items;
        private ObservableCollection<XamarinUniversity.Infrastructure.GroupedObservableCollection<string, ListItem>> _sectionsAndItems;

        public FeaturesPageViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITranslationService translationService,
            IDeviceInfoService deviceInfoService,
            IMessageGenerationService messageGenerationService)
            : base(navigationService, dialogService, translationService)
        {
            _dialogService = dialogService;
            _translationService = translationService;
            _deviceInfoService = deviceInfoService;
            _messageGenerationService = messageGenerationService;

            // Built in the constructor, so SectionsAndItems is populated before the page is first
            // shown.
            BuildListItems();            
        }

        public ObservableCollection<XamarinUniversity.Infrastructure.GroupedObservableCollection<string, ListItem>> SectionsAndItems
        {
            get { return _sectionsAndItems; }
            set { SetProperty(ref _sectionsAndItems, value); }
        }

        public void BuildListItems()
        {
            // Writes this instance's hash code to the trace output.
            Trace.WriteLine(string.Format("### SettingsPageViewModel {0}", GetHashCode()));

            // Each call makes a new list, so rebuilding replaces the items rather than adding
            // duplicates.
            _items = new ObservableCollection<ListItem>();

            Title = _translationService.Translate("FeatureToggling");

            _items.Add(new ToggleListItem
            {
                Section = _translationService.Translate("Features"),
                Title = _translationService.Translate("CopyPasteFeatureTitle"),
                IsOn = true,
                ToggleCommand = ToggleFeatureCommand
            });


            // GroupBy keeps sections in the order they first appear among the items. The whole
            // grouped collection is replaced, raising one change notification for
            // SectionsAndItems.
            SectionsAndItems = _items.GroupBy(i => i.Section)
                .ToGroupedObservable()
                .ToObservableCollection();            
        }

        public Command ToggleFeatureCommand
        {
            // Each read creates a new Command, so the toggle item keeps the instance it captured
            // when the list was built.
            get{ return new Command(ToggleFeature); }
        }

        void ToggleFeature()
        {

        }
    }
}
