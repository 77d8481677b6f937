/*
 * Enumerates details that qualify a log event, such as how it completed or stopped.
 */
namespace NodeV2.Service.Interface
{
    public enum LogEventDetail
    {
        Unknown = 0,
        NormalCompletion = 1,
        RemoteApp = 2,
        ControllerStopButton = 3
    }
}
