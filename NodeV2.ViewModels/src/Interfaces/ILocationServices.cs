/*
 * Reports synchronously whether location is enabled.
 */
namespace NodeV2.ViewModels.Interfaces
{
    public interface ILocationServices
    {
        bool LocationIsEnabled();
    }
}
