/*
 * Named controller states covering idle, the off and delay modes, scheduled program runs and
 * manual runs.
 */
namespace NodeV2.Service.Interface
{
    public enum ControllerState
    {
        Idle,
        ManualStation, 
        SystemOff,
        ProgrammableOff,
        RainOff,
        RainDelay,
        SoilOff,
        ProgramARunning,
        ProgramBRunning,
        ProgramCRunning,
        ManualRunAll,
        ManualProgramA,
        ManualProgramB,
        ManualProgramC
    }
}
