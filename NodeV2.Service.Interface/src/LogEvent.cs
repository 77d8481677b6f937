/*
 * Enumerates log event codes with explicit numeric values grouped by range: program and manual
 * starts below 100, rain and soil sensors from 100, Bluetooth at 120, programmable days off at
 * 130, and battery, reset and clear events from 200.
 */
namespace NodeV2.Service.Interface
{
    public enum LogEvent
    {
        /// <summary>
        /// Zero is the default for an unset value, so it maps to Unknown.
        /// </summary>
        Unknown = 0,
        ProgramAStart = 1,
        ProgramBStart = 2,
        ProgramCStart = 3,

        ManualStart = 11,

        RainClikSensorHasGoneActive = 100,
        RainClikSensorHasGoneInactive = 101,
        RainClikSensorEnabled = 102,
        RainClikSensorDisabled = 103,
        RainClikSensorDelayExpired = 104,

        SoilMoistureSensorAboveThreshold = 110,
        SoilMoistureSensorBelowThreshold = 111,

        BluetoothConnected = 120,
        BluetoothDisconnected = 121,

        ProgrammableDaysOffEnabled = 130,
        ProgrammableDaysOffDisabled = 131,

        BatteryCheckButtonPressed = 200,
        BatteryInserted = 250,

        FirmwareResetInternalToPic = 251,
        ClearLogViaApp = 252,

        FactoryResetViaApp = 253,
        FactoryResetViaUI = 254,
        FactoryPowerUp = 255
    }
}
