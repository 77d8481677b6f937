/*
 * Builds plain-text device reports from IDeviceInfoService: a block of name-value lines for the
 * phone, the app and the connected controller, and a feedback message that puts that block under
 * an empty area for the user's text.
 */
using NodeV2.ViewModels.Interfaces;

namespace NodeV2.ViewModels.Services
{
    public class MessageGenerationService : IMessageGenerationService
    {
        private readonly IDeviceInfoService _deviceInfoService;

        public MessageGenerationService(IDeviceInfoService deviceInfoService)
        {
            _deviceInfoService = deviceInfoService;
        }

        public string GenerateEmailFeedbackMessage()
        {
            // The extra line breaks after "Feedback:" leave blank lines for the user to type into,
            // and the dashed rule separates them from the device block.
            return "Feedback:\r\n\r\n\r\n\r\n\r\n---------------\r\n" + GenerateDeviceInfoMessage();
        }

        public string GenerateDeviceInfoMessage()
        {
            return
                $"Device Platform = {_deviceInfoService.DevicePlatform}\r\nDevice Model = {_deviceInfoService.DeviceModel}\r\nOS Version = {_deviceInfoService.OSVersion}\r\nDevice Screen Height = {_deviceInfoService.DeviceScreenHeight}\r\nDevice Screen Width = {_deviceInfoService.DeviceScreenWidth}\r\nDevice Screen Density = {_deviceInfoService.DeviceScreenDensity}\r\nApp Version = {_deviceInfoService.AppVersionName}\r\nController Serial Number: {_deviceInfoService.ControllerSerialNumber}\r\nController Station Count: {_deviceInfoService.StationCount}\r\nBootloader Firmware Version: {_deviceInfoService.BootloaderFirmwareVersion}\r\nBluetooth Firmware Version: {_deviceInfoService.BluetoothFirmwareVersion}\r\nController Firmware Version: {_deviceInfoService.ControllerFirmwareVersion}\r\nLanguage = {_deviceInfoService.CurrentLanguage}";
        }
    }
}
