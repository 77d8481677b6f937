/*
 * Tests for the More tab's jobs: a controller firmware update that must restore the settings,
 * firmware downloads, deletion of saved schedules, and the app-info links. Firmware tests call
 * UseS3 and write files into the bucket folder under S3Root. RemoveFirmware, run in finally
 * blocks, clears that folder, the downloaded copies and the service's cached versions so later
 * tests start without them. More() brings the More tab back to its root page before each job.
 * Environment variables switch the app offline or limit intent handlers and are cleared again in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NodeV2.Service.Interface;
using NodeV2.Services.BLE;
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.More;
using NodeV2.ViewModels.Settings;
using Xamarin.Forms;
using Xunit;

namespace NodeV2.Tests.Jobs
{
    [Collection("App")]
    public class MoreJobsTests
    {
        private readonly StartedApp _app;

        public MoreJobsTests(StartedApp app)
        {
            _app = app;
        }

        /// <summary>
        /// Folder under the app's S3 root named for the firmware bucket; the files the tests write
        /// here are what the app finds.
        /// </summary>
        private string Bucket => Path.Combine(_app.S3Root, "nodev2firmwareupdates");

        [Fact]
        public void ControllerFirmwareFromTheDetailsRow_IsUploadedAndTheSettingsRestored()
        {
            _app.UseS3();
            _app.Connect("Front Yard", "1234");
            // A 1000-byte image whose byte values count 0 to 255 and wrap, so the upload can be
            // compared byte for byte.
            var image = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(Bucket, "N_Target_02_03.efi"), image);
            var controller = _app.Controller("Front Yard");
            var current = _app.Resolve<IDeviceStateManager>().Current;
            // Station 2's name and program A's run times are captured before the controller is
            // changed, so the restore can be checked against them.
            var (station2, runTimes) = (current.Station_2.Name, current.Program_A.RunTime);
            // What a flash loses: changed behind the app's back, so only the restore can bring it back.
            controller.Handle("{\"Set\":{\"Station_2\":{\"Name\":\"lost\"},\"Program_A\":{\"RunTime\":[9,9,9,9]}}}");
            try
            {
                _app.Tap(More().ControllerSettingsCommand);
                _app.WaitUntil(() => _app.Page<SettingsPageViewModel>() != null);
                _app.Tap(_app.Page<SettingsPageViewModel>().NavigateToControllerCommand);
                _app.WaitUntil(() => _app.Page<ControllerSettingsPageViewModel>() != null);
                _app.Tap(_app.Page<ControllerSettingsPageViewModel>().DownloadAndInstallLatestFirmwareCommand);
                _app.WaitUntil(() => _app.Page<FirmwareUpdatePageViewModel>() != null);
                var update = _app.Page<FirmwareUpdatePageViewModel>();
                // The update ends by returning to the dashboard; this wait is given a limit of 120
                // instead of the default.
                _app.WaitUntil(() => _app.Page<DashboardPageViewModel>() != null, 120);

                Assert.Equal(100, update.UploadPercentage);
                // The controller must have received exactly the written image under the controller
                // firmware service.
                Assert.Equal(image, controller.Firmware[BleGuids.ControllerFirmwareService]);
                var state = JObject.Parse(controller.Handle("{\"Read\":\"All\"}"));
                // The values changed on the controller before the update must be back after it.
                Assert.Equal(station2, (string)state["Station_2"]["Name"]);
                Assert.Equal(runTimes, state["Program_A"]["RunTime"].ToObject<int[]>());
                Assert.Contains(_app.Dialogs, d => d.Contains("Controller firmware was updated successfully"));
                Assert.True(_app.Resolve<IDeviceStateManager>().Connection.IsSuccessful);
            }
            finally
            {
                RemoveFirmware();
            }
        }

        [Fact]
        public void FirmwareDownloads_NewestPerType_OneAndAll_OfflineAndUpToDate()
        {
            _app.UseS3();
            // None newer than the stand-in controller's (2.2, 1.00, 1.02), so no connect offers them.
            foreach (var name in new[] { "N_Target_02_01.efi", "N_Target_02_02.efi", "N_Bootloader_01_00.efi", "N_BluetoothLE_01_02.gbl" })
            {
                File.WriteAllText(Path.Combine(Bucket, name), name);
            }
            var more = More();
            try
            {
                // With NODEV2_OFFLINE set the downloads page is expected to show as empty; the
                // variable is cleared before the second check.
                Environment.SetEnvironmentVariable("NODEV2_OFFLINE", "1");
                _app.Tap(more.FirmwareDownloadsCommand);
                _app.WaitUntil(() => _app.Page<FirmwareDownloadsViewModel>()?.IsEmpty == true);
                Environment.SetEnvironmentVariable("NODEV2_OFFLINE", null);
                var page = _app.Page<FirmwareDownloadsViewModel>();
                _app.Tap(page.CheckFirmwareCommand);
                // Four files give three entries because two are Target images; only 2.02, the
                // newer of them, is listed.
                _app.WaitUntil(() => page.FirmwareCollection.Count == 3);
                var target = page.FirmwareCollection.Single(f => f.Version == "2.02");

                _app.Tap(page.DownloadFirmwareCommand, target);
                _app.WaitUntil(() => target.IconName == "check_circle.png");
                // The downloaded file keeps the bucket's content, here its own name, under the
                // app's firmware/Controller folder.
                Assert.Equal("N_Target_02_02.efi", File.ReadAllText(Path.Combine(_app.DataDir, "firmware", "Controller", "N_Target_02_02.efi")));
                _app.Tap(page.DownloadAllFirmwaresCommand);
                // Download-all must mark every entry done and no longer needing download, and the
                // page must report all current; a fresh check must still find them current.
                _app.WaitUntil(() => page.FirmwareCollection.All(f => f.IconName == "check_circle.png" && !f.NeedDownload) && page.AllCurrent);
                _app.Tap(page.CheckFirmwareCommand);
                _app.WaitUntil(() => page.AllCurrent);
                // Exactly three files on the phone, even after downloading 2.02 first and then
                // all, shows each entry was stored once.
                Assert.Equal(3, Directory.GetFiles(Path.Combine(_app.DataDir, "firmware"), "*", SearchOption.AllDirectories).Length);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NODEV2_OFFLINE", null);
                RemoveFirmware();
            }
        }

        [Fact]
        public void SavedSchedules_DeleteOneThenAll()
        {
            _app.Connect("Front Yard", "1234");
            var schedules = _app.Resolve<ICopyProgramService>();
            schedules.SaveScheduleWithNameAndCreatedDate("Summer", DateTime.Now);
            schedules.SaveScheduleWithNameAndCreatedDate("Winter", DateTime.Now);
            // The service stores them without waiting; the list is opened once both are stored.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => schedules.GetScheduleList().GetAwaiter().GetResult().Count(i => i.Name == "Summer" || i.Name == "Winter") == 2, 20000));
            _app.Tap(More().SavedSchedulesCommand);
            _app.WaitUntil(() => _app.Page<SchedulesPageViewModel>()?.ScheduleItems?.Count(i => i.Name == "Summer" || i.Name == "Winter") == 2);
            var page = _app.Page<SchedulesPageViewModel>();

            // Deleting Winter shows a confirmation dialog whose text is checked at the end.
            _app.Tap(page.DeleteScheduleCommand, page.ScheduleItems.First(i => i.Name == "Winter"));
            _app.WaitUntil(() => page.ScheduleItems.All(i => i.Name != "Winter"));
            Assert.Contains(page.ScheduleItems, i => i.Name == "Summer");
            _app.Tap(page.DeleteAllSchedulesCommand);
            _app.WaitUntil(() => page.ScheduleItems.Count == 0);
            // Delete-all must empty the service's store, not only the page's list.
            Assert.Empty(schedules.GetScheduleList().GetAwaiter().GetResult());
            Assert.Contains(_app.Dialogs, d => d.Contains("Delete the saved schedule \"Winter\"?"));
        }

        [Fact]
        public void AppInfo_OpensLinksMailAndStore_AboutShowsTheVersion()
        {
            // Opening links, mail and the store writes to the console here, so Console.Out is
            // captured for the whole block and restored in finally even if a step fails.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                _app.Tap(More().AppInfoCommand);
                _app.WaitUntil(() => _app.Page<AppInfoPageViewModel>() != null);
                var info = _app.Page<AppInfoPageViewModel>();
                _app.Tap(info.NavigateToSupportCommand);
                _app.Tap(info.NavigateToHunterWebsiteCommand);
                _app.Tap(info.NavigateToSubmitFeedbackCommand);
                _app.Tap(info.NavigateToRateUsCommand);
                // Limiting the handlers to market and https leaves none for the mail intent, so
                // the second feedback tap shows "No e-mail app"; the first tap, made before the
                // variable was set, produced the mailto line checked below.
                Environment.SetEnvironmentVariable("NODEV2_INTENT_HANDLERS", "market,https");
                _app.Tap(info.NavigateToSubmitFeedbackCommand);
                _app.WaitUntil(() => _app.Dialogs.Any(d => d.Contains("No e-mail app")));
                _app.Tap(info.NavigateToAboutCommand);
                _app.WaitUntil(() => _app.Page<AboutPageViewModel>() != null);
                Assert.Equal("Version 1.0", _app.Page<AboutPageViewModel>().AppVersion);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NODEV2_INTENT_HANDLERS", null);
                Console.SetOut(console);
            }

            // Each NavigateTo command is checked by its console line: the support and website
            // opens, the mail intent and the store view.
            var opened = output.ToString();
            Assert.Contains("would open https://support.example/nodebthelp", opened);
            Assert.Contains("would open https://www.vendor.example/", opened);
            Assert.Contains("SENDTO mailto: android.intent.extra.EMAIL=NODEBT@vendor.example", opened);
            Assert.Contains("VIEW market://details?id=", opened);
        }

        /// <summary>The More tab at its first page, as tapping the tab and pressing back would leave it.</summary>
        private MorePageViewModel More()
        {
            _app.Tabs();
            // The last tab is taken as More; it is selected and its navigation page returned.
            var tab = _app.OnUi(() =>
            {
                var tabs = (TabbedPage)Application.Current.MainPage;
                tabs.CurrentPage = tabs.Children.Last();
                return (NavigationPage)tabs.CurrentPage;
            });
            // Presses back one page at a time until only the root remains, waiting each time for
            // the depth to drop so a back press is never sent before the previous pop has
            // finished.
            for (int depth; (depth = _app.OnUi(() => tab.StackDepth)) > 1;)
            {
                _app.OnUi(() => tab.SendBackButtonPressed());
                _app.WaitUntil(() => tab.StackDepth < depth);
            }
            return _app.Page<MorePageViewModel>();
        }

        /// <summary>Takes the test's firmware files out of the bucket, the phone and the app's cached list.</summary>
        private void RemoveFirmware()
        {
            // Only files directly in the bucket are deleted; subfolders are left.
            foreach (var file in Directory.GetFiles(Bucket))
            {
                File.Delete(file);
            }
            if (Directory.Exists(Path.Combine(_app.DataDir, "firmware")))
            {
                Directory.Delete(Path.Combine(_app.DataDir, "firmware"), true);
            }
            // Resets the firmware service's cached latest versions, so the next firmware test does
            // not see versions from this one.
            _app.Resolve<IFirmwareService>().LatestFirmwareVersions = new Dictionary<FirmwareType, FirmwareFileInfo>();
        }
    }
}
