/*
 * Shows the latest firmware files offered by the firmware service and lets the user download them
 * to the phone, one at a time or all together. CheckFirmware fetches the latest versions and turns
 * them into file entries. It clears NeedDownload for any file already present at its local
 * firmware path, then replaces FirmwareCollection with display items. Each download calls the
 * service, switches the item's icon to the check mark, clears NeedDownload and recomputes
 * AllCurrent.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XamarinUniversity.Infrastructure;

namespace NodeV2.ViewModels.More
{
    public class FirmwareDownloadsViewModel : PageViewModelBase
    {
        private readonly ITranslationService _translationService;
        private IFirmwareService _awsS3FirmwareService;
        private List<FirmwareListItem> _firmwareList;
        private ObservableCollection<FirmwareListItem> _firmwareCollection;
        private IFileService _fileService;
        private ILocalFirmwareService _localFirmwareService;
        private bool _isEmpty;
        private bool _allCurrent;

        public FirmwareDownloadsViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITranslationService translationService,
            IFileService fileService,
            ILocalFirmwareService localFirmwareService,
            IFirmwareService awsS3FirmwareService)
            : base(navigationService, dialogService, translationService)
        {     
            _translationService = translationService;
            _awsS3FirmwareService = awsS3FirmwareService;
            _fileService = fileService;
            _localFirmwareService = localFirmwareService;          
            // Starts empty, so bindings have a collection before the first check completes.
            _firmwareCollection = new ObservableCollection<FirmwareListItem>();            
        }
               

        public override async Task NavigatedToAsync()
        {
            Title = _translationService.Translate("FirmwareDownloadsLabel");

            // The check is started without being awaited. Navigation finishes before the list is
            // filled, and an exception from the check does not reach this method's caller.
            CheckFirmware();
        }

        public Command CheckFirmwareCommand
        {
            get { return new Command(async () => await CheckFirmware()); }
        }

        public Command DownloadFirmwareCommand
        {
            get
            {
                // The command parameter must be a FirmwareListItem; a failed cast is caught by the
                // same handler as a failed download.
                return new Command(async (firmwareInfo) =>
                {
                    try
                    {
                        await DownloadFirmware((FirmwareListItem)firmwareInfo);
                    }
                    catch (Exception)
                    {
                        // The item keeps NeedDownload set, so the user can tap it again.
                    }
                });
            }
        }

        public Command DownloadAllFirmwaresCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await DownloadAllFirmwares();
                    }
                    catch (Exception)
                    {
                        // The items not yet downloaded keep NeedDownload set, so the user can tap again.
                    }
                });
            }
        }

        public string CheckFirmwareLabel
        {
            get { return _translationService.Translate("CheckFirmwareButtonLabel"); }
        }

        public string NotConnectedFirmwarePageLabel
        {
            get { return _translationService.Translate("NotConnectedFirmwarePageLabel"); }
        }

        public string NoInternet
        {
            get { return _translationService.Translate("NoInternetLabel"); }
        }

        public string AllFirmwareUpToDate
        {
            get { return _translationService.Translate("AllFirmwareUpToDateLabel"); }
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            set { SetProperty(ref _isEmpty, value); }
        }

        public bool AllCurrent
        {
            get { return _allCurrent; }
            set { SetProperty(ref _allCurrent, value); }
        }

        private async Task DownloadFirmware(FirmwareListItem firmwareInfo)
        {
            // Items already downloaded are skipped, so tapping one again does nothing.
            if (firmwareInfo.NeedDownload)
            {
                await _awsS3FirmwareService.DownloadFirmwareToPhoneAsync(firmwareInfo.Filename, System.Threading.CancellationToken.None);
                // The item is found again in the current collection by Filename. If none matches,
                // FirstOrDefault returns null and the assignment throws after the file has already
                // been downloaded; the command's catch absorbs this.
                FirmwareCollection.FirstOrDefault(f => f.Filename == firmwareInfo.Filename).IconName = "check_circle.png";
                FirmwareCollection.FirstOrDefault(f => f.Filename == firmwareInfo.Filename).NeedDownload = false;
                // True only when the list has entries and none still needs a download. With three
                // items and one pending it stays false until that one finishes; with no items it
                // is false.
                AllCurrent = FirmwareCollection.All(f => !f.NeedDownload) && !IsEmpty;
            }
        }

        private async Task DownloadAllFirmwares()
        {
            var result = await DialogService.ShowUntitledPromptAsync("DownloadAllFirmwareAlert", "Yes", "No");
            // Only a Yes answer starts the downloads.
            if (result)
            {
                // Downloads run one after another. If one throws, the loop stops there: earlier
                // items stay marked done and the rest keep NeedDownload.
                foreach (var firmware in FirmwareCollection.Where(f => f.NeedDownload))
                {
                    await _awsS3FirmwareService.DownloadFirmwareToPhoneAsync(firmware.Filename, System.Threading.CancellationToken.None);
                    FirmwareCollection.FirstOrDefault(f => f.Filename == firmware.Filename).IconName = "check_circle.png";
                    firmware.NeedDownload = false;
                    // Recomputed after each file, so the up-to-date state appears as soon as the
                    // last pending file finishes.
                    AllCurrent = FirmwareCollection.All(f => !f.NeedDownload) && !IsEmpty;
                }
            }
        } 
               
        public ObservableCollection<FirmwareListItem> FirmwareCollection
        {
            get { return _firmwareCollection; }
            set { SetProperty(ref _firmwareCollection, value); }
        }

        private async Task CheckFirmware()
        {
            // The versions are read from the service's LatestFirmwareVersions property right
            // after, so this call is awaited before that read.
            await _awsS3FirmwareService.GetLatestFirmwareVersionsAsync();

            var firmwares = _awsS3FirmwareService.LatestFirmwareVersions;
            var firmwareInfos = new ObservableCollection<FirmwareFileInfo>(_awsS3FirmwareService.GetFirmwareList(firmwares));

            foreach (var info in firmwareInfos)
            {
                var filePath = _localFirmwareService.GetFirmwareFilePath(info.Filename);
                // A file found at the path the local firmware service gives marks the entry as not
                // needing a download. A missing file leaves the flag as the service set it.
                bool fileExists = System.IO.File.Exists(filePath);               
                if (fileExists)
                {
                    info.NeedDownload = false;
                }
            }           

            // Replaces the whole collection, dropping items from an earlier check. Each entry gets
            // the download icon when it still needs a download and the check mark otherwise, plus
            // a label translated from the firmware type.
            FirmwareCollection = firmwareInfos.Select(x => new FirmwareListItem
            {               
                Label = _translationService.Translate("FirmwareTypeText", x.Type),
                Version = x.VersionString,
                IconName = x.NeedDownload ? "md_import.png" : "check_circle.png",
                Filename = x.Filename,
                NeedDownload = x.NeedDownload
            }).ToObservableCollection();

            // Set before AllCurrent, which reads it; an empty list gives IsEmpty true and
            // AllCurrent false.
            IsEmpty = FirmwareCollection.Count == 0;
            AllCurrent = FirmwareCollection.All(f => !f.NeedDownload) && !IsEmpty;

        }

    }

    /// <summary>
    /// Bindable row for one firmware file; every setter raises PropertyChanged, even when the value
    /// is unchanged.
    /// </summary>
    public class FirmwareListItem : System.ComponentModel.INotifyPropertyChanged
    {
        private string _label;
        private string _version;
        private string _iconName;
        private string _fileName;
        private bool _needDownload;

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Label"));
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Version"));
            }
        }

        public string IconName
        {
            get { return _iconName; }
            set
            {
                _iconName = value;
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IconName"));
            }
        }

        public string Filename
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Filename"));
            }
        }

        public bool NeedDownload
        {
            get { return _needDownload; }
            set
            {
                _needDownload = value;
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("NeedDownload"));
            }
        }

        /// <summary>
        /// Starting with an empty delegate lets the setters invoke the event without a null check.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Raises PropertyChanged using the calling member's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
