/*
 * Enumerations for station and controller states, weather, program letters and a set of numbered
 * codes in Detail3. Only Detail3 sets explicit values; the others count up from zero in
 * declaration order.
 */
namespace NodeV2.ViewModels
{
    public enum StationStateType
    {
        Idle,
        WaitingToRun, 
        Suspended, 
        Running, 
        Soaking, 
        Delay, 
        Complete
    }

    public enum ControllerViewState
    {
        Unknown,
        Auto,
        Running,
        Suspended,
        ManualRun,
        SystemOff,
        Soaking
    }
    
    public enum Weather
    {
        Unknown,
        Sunny,
        PartlyCloudy,
        Cloudy,
    }
}

namespace NodeV2.ViewModels.Dashboard
{
    public enum ProgramType
    {
        A,
        B,
        C
    }

    public enum Detail3
    {
        NormalCompletion = 1,
        ManualEventStarted = 99,
        ClickSensorHasGoneActive = 100,
        MoistureSensorHasGoneActive = 111
    }
}
