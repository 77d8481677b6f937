/*
 * Declares sending one email to several recipients, reporting the outcome as a boolean.
 */
namespace NodeV2.Service.Interface
{
    public interface IMessageService
    {
        bool SendEmail(string[] recipients, string subject, string messageBody);
    }
}
