/*
 * Builds two message strings, one with device info and one for email feedback.
 */
namespace NodeV2.ViewModels.Services
{
    public interface IMessageGenerationService
    {
        string GenerateDeviceInfoMessage();
        string GenerateEmailFeedbackMessage();
    }
}
